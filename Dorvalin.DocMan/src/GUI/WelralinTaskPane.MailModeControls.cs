/*
 * Builds the mail-mode part of the task pane, with one row of controls for the mail and one for
 * each attachment, split between a panel for items still to be checked in and a panel for items
 * already checked in. CreateMailModeControls drives the flow. It loads the checked-in records for
 * the message once, sizes and resets the per-row selection arrays in _thisContext, and clears both
 * panels. It then matches the mail and each attachment to a record and hands each row to
 * AddMailGui, AddAttachmentGui or AddCheckedGui. Those builders lay controls out in 32-pixel rows
 * and write combo choices back into _thisContext by row index.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;

namespace Dorvalin.DocMan.GUI
{
    public partial class WelralinTaskPane : System.Windows.Forms.UserControl, IDocManTaskPane
    {
        #region Functions
        /// <summary>
        /// Adds one row to pnlMailMode for the whole mail: n is the vertical slot within this
        /// panel, so the row sits at y = 8 + n * 32, while index is the slot in
        /// _thisContext.SelectedClasses/SelectedFormats, which can differ from n when earlier rows
        /// went to the checked panel; enabled comes from whether loading checked-in records
        /// succeeded.
        /// </summary>
        void AddMailGui(Microsoft.Office.Interop.Outlook.MailItem item, Int32 n, int index, bool enabled)
        {
            // The PictureBox control displays an image representing the item's type
            System.Windows.Forms.PictureBox img = new System.Windows.Forms.PictureBox()
            {
                Location = new Point(8, 8 + n * 32),
                Name = "imgItem" + n.ToString(),
                Size = new Size(24, 24),
                SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage,
                TabStop = false,
                Image = Properties.Resources.img_icon_mailitem
            };
            // Each control is added to the panel through the same helper action; the later
            // controls take their X from the previous control's position and width, so the order
            // of creation matters.
            JaltaRix.Helpers.SafetyTools.InvokeControlAction(pnlMailMode, (System.Windows.Forms.Panel obj) => obj.Controls.Add(img));

            // The Textbox allows the user to specify a name for the item
            System.Windows.Forms.TextBox txt = new System.Windows.Forms.TextBox()
            {
                Location = new Point(img.Location.X + img.Width + 8, 8 + n * 32),
                Name = "txtItem" + n.ToString(),
                Size = new Size(184, 20),
                Text = item.Subject,
            };

            // With n = 2 the text box lands at x = 8 + 24 + 8 = 40, y = 72, and the class combo
            // after it at x = 40 + 184 + 8 = 232.
            JaltaRix.Helpers.SafetyTools.InvokeControlAction(pnlMailMode, (System.Windows.Forms.Panel obj) => obj.Controls.Add(txt));

            // The ComboBox1 allows the user to specify the file format
            System.Windows.Forms.ComboBox cboF = new System.Windows.Forms.ComboBox()
            {
                Location = new Point(txt.Location.X + txt.Width + 16 + cbWidth, 8 + n * 32),
                Name = "fmtItem" + n.ToString(),
                Size = new Size(cbWidth, 21),
				Sorted = true,
                DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList,
                FlatStyle = System.Windows.Forms.FlatStyle.Standard,
            };

            // The format combo is placed at 40 + 184 + 16 + cbWidth, i.e. to the right of the
            // class combo with an 8-pixel gap, even though it is created first so that the class
            // combo can hold it in its Tag.
            JaltaRix.Helpers.SafetyTools.InvokeControlAction(pnlMailMode, (System.Windows.Forms.Panel obj) => obj.Controls.Add(cboF));

            // The ComboBox2 allows the user to specify the document class
            System.Windows.Forms.ComboBox cboC = new System.Windows.Forms.ComboBox()
            {
                Location = new Point(txt.Location.X + txt.Width + 8, 8 + n * 32),
                Name = "clsItem" + n.ToString(),
                Size = new Size(cbWidth, 21),
				Sorted = true,
                Tag = cboF,
                DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList,
                FlatStyle = System.Windows.Forms.FlatStyle.Standard,
            };
            // The class combo's Tag holds its paired format combo, so code that only has the class
            // combo can reach the format combo of the same row.
            JaltaRix.Helpers.SafetyTools.InvokeControlAction(pnlMailMode, (System.Windows.Forms.Panel obj) => obj.Controls.Add(cboC));

            // When _docClasses is null no data source is set, the combo stays empty and the else
            // branch below leaves nothing selected.
            if (_docClasses != null)
            {
                // Each combo gets its own copy of the class list; combos bound to one shared list
                // object would share a single binding position and change selection together.
                JaltaRix.Helpers.SafetyTools.InvokeControlAction(cboC, (System.Windows.Forms.ComboBox obj) => obj.DataSource = new List<JaltaRix.DocClass>(_docClasses));
            }
            // Display and value members are set after the data source, naming the DocClass members
            // used for the shown text and the value.
            JaltaRix.Helpers.SafetyTools.InvokeControlAction(cboC, (System.Windows.Forms.ComboBox obj) => obj.DisplayMember = JaltaRix.DocClass.TitleDescription);
            JaltaRix.Helpers.SafetyTools.InvokeControlAction(cboC, (System.Windows.Forms.ComboBox obj) => obj.ValueMember = JaltaRix.DocClass.TitleValue);
            // The stored class index for this row is restored only when the combo has items;
            // CreateMailModeControls resets every SelectedClasses entry to -1 before building
            // rows, so the restored value there is -1.
            if (cboC.Items.Count > 0)
            {
                JaltaRix.Helpers.SafetyTools.InvokeControlAction(cboC, (System.Windows.Forms.ComboBox obj) => obj.SelectedIndex = _thisContext.SelectedClasses[index]);
            }
            else
            {
                JaltaRix.Helpers.SafetyTools.InvokeControlAction(cboC, (System.Windows.Forms.ComboBox obj) => obj.SelectedIndex = -1);
            }
            // Handlers on an event run in the order they were added, so
            // CboClassSelectedIndexChanged runs before the row's choice is written back to
            // SelectedClasses[index].
            cboC.SelectedIndexChanged += new EventHandler(CboClassSelectedIndexChanged);
            // The anonymous handler captures index, so every later change of this combo updates
            // the same slot for this row.
            cboC.SelectedIndexChanged += new EventHandler(delegate (object sender, EventArgs e)
            {
                _thisContext.SelectedClasses[index] = cboC.SelectedIndex;
            });

            // A stored format index is used only while it is below the current item count; for
            // example a stored 3 with two items gives -1, no selection.
            if (cboF.Items.Count > 0)
            {
                JaltaRix.Helpers.SafetyTools.InvokeControlAction(cboF, (System.Windows.Forms.ComboBox obj) => obj.SelectedIndex = (_thisContext.SelectedFormats[index] < cboF.Items.Count) ? _thisContext.SelectedFormats[index] : -1);
            }
            // Keeps SelectedFormats[index] in step with the format combo for this row.
            cboF.SelectedIndexChanged += new EventHandler(delegate (object sender, EventArgs e)
            {
                _thisContext.SelectedFormats[index] = cboF.SelectedIndex;
            });

            // Trigger error if something went wrong
            System.Windows.Forms.PictureBox redIcon = new System.Windows.Forms.PictureBox()
            {
                Location = new Point(cboF.Location.X + cboF.Width + 8, 8 + n * 32 + 4),
                Name = "redItem" + n.ToString(),
                Size = new Size(12, 12),
                SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage,
                TabStop = false,
                Image = Properties.Resources.exclamation,
                Visible = false
            };
            // The warning icon starts hidden, sits 4 pixels lower than the row top to centre its
            // 12-pixel height, and is hidden again by any change of class or format or a click in
            // the name box.
            JaltaRix.Helpers.SafetyTools.InvokeControlAction(pnlMailMode, (System.Windows.Forms.Panel obj) => obj.Controls.Add(redIcon));
            // Nothing in this file shows the icon; these handlers only clear it.
            cboC.SelectedValueChanged += new EventHandler(delegate (object sender, EventArgs e)
            {
                redIcon.Visible = false;
            });
            cboF.SelectedValueChanged += new EventHandler(delegate (object sender, EventArgs e)
            {
                redIcon.Visible = false;
            });
            // Hiding here uses Click, so tabbing into the name box does not clear the icon.
            txt.Click += new EventHandler(delegate (object sender, EventArgs args)
            {
                redIcon.Visible = false;
            });

            // The Button for the item (starts CheckIn)
            System.Windows.Forms.Button btn = new System.Windows.Forms.Button()
            {
                Location = new Point(redIcon.Location.X + redIcon.Width + 8, 8 + n * 32),
                Name = "btnItem" + n.ToString(),
                Size = new Size(128, 23),
                Text = Properties.Resources.btnCheckInClose_Label,
                UseVisualStyleBackColor = true,
                Tag = item,
                Enabled = enabled
            };
            // The button carries the mail item in its Tag, which is how the shared
            // BtnCheckinItemClick handler can tell which row's item to check in.
            btn.Click += new EventHandler(BtnCheckinItemClick);
            JaltaRix.Helpers.SafetyTools.InvokeControlAction(pnlMailMode, (System.Windows.Forms.Panel obj) => obj.Controls.Add(btn));
        }

        /// <summary>
        /// Same row layout and bindings as AddMailGui, but for an attachment: the icon is chosen by
        /// file extension, double-clicking it opens a copy, and the name box starts with the
        /// display name without extension.
        /// </summary>
        void AddAttachmentGui(Microsoft.Office.Interop.Outlook.Attachment item, Int32 n, int index, bool enabled)
        {
            // The PictureBox control displays an image representing the attachment's type
            System.Windows.Forms.PictureBox img = new System.Windows.Forms.PictureBox()
            {
                Location = new Point(8, 8 + n * 32),
                Name = "imgItem" + n.ToString(),
                Size = new Size(24, 24),
                SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage,
                TabStop = false,
                Image = ImgConverter.GetImageByExtension(System.IO.Path.GetExtension(item.FileName))
            };
            // Double-click writes the attachment to a temporary path and opens it with the program
            // associated with its extension.
            img.DoubleClick += new EventHandler(delegate (object o, EventArgs e)
            {
                // GetTempFileName creates an empty file; it is deleted because changing the
                // extension gives a different path, and the original file would otherwise be left
                // behind.
                string path = System.IO.Path.GetTempFileName();
                System.IO.File.Delete(path);
                // The new extension comes from the attachment's FileName, so the opened copy keeps
                // its type, e.g. a .pdf attachment is saved as a .pdf file.
                path = System.IO.Path.ChangeExtension(path, System.IO.Path.GetExtension(item.FileName));
                item.SaveAsFile(path);
                System.Diagnostics.Process.Start(path);
            });
            JaltaRix.Helpers.SafetyTools.InvokeControlAction(pnlMailMode, (System.Windows.Forms.Panel obj) => obj.Controls.Add(img));

            // The Textbox allows the user to specify a name for the attachment
            System.Windows.Forms.TextBox txt = new System.Windows.Forms.TextBox()
            {
                Location = new Point(img.Location.X + img.Width + 8, 8 + n * 32),
                Name = "txtItem" + n.ToString(),
                Size = new Size(184, 20),
                Text = System.IO.Path.GetFileNameWithoutExtension(item.DisplayName),
            };
            // The text box and combos below reuse the names txtItem, fmtItem and clsItem with the
            // same n as mail rows, so names stay unique only because n counts new rows across both
            // builders.
            JaltaRix.Helpers.SafetyTools.InvokeControlAction(pnlMailMode, (System.Windows.Forms.Panel obj) => obj.Controls.Add(txt));

            // The ComboBox1 allows the user to specify the file format
            System.Windows.Forms.ComboBox cboF = new System.Windows.Forms.ComboBox()
            {
                Location = new Point(txt.Location.X + txt.Width + 16 + cbWidth, 8 + n * 32),
                Name = "fmtItem" + n.ToString(),
                Size = new Size(cbWidth, 21),
				Sorted = true,
                DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList,
                FlatStyle = System.Windows.Forms.FlatStyle.Standard,
            };
            JaltaRix.Helpers.SafetyTools.InvokeControlAction(pnlMailMode, (System.Windows.Forms.Panel obj) => obj.Controls.Add(cboF));

            // The ComboBox2 allows the user to specify the document class
            System.Windows.Forms.ComboBox cboC = new System.Windows.Forms.ComboBox()
            {
                Location = new Point(txt.Location.X + txt.Width + 8, 8 + n * 32),
                Name = "clsItem" + n.ToString(),
                Size = new Size(cbWidth, 21),
				Sorted = true,
                Tag = cboF,
                DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList,
                FlatStyle = System.Windows.Forms.FlatStyle.Standard
            };
            JaltaRix.Helpers.SafetyTools.InvokeControlAction(pnlMailMode, (System.Windows.Forms.Panel obj) => obj.Controls.Add(cboC));

            if (_docClasses != null)
            {
                // A separate list copy for each row, as in AddMailGui, keeps the class combos of
                // different rows independent.
                JaltaRix.Helpers.SafetyTools.InvokeControlAction(cboC, (System.Windows.Forms.ComboBox obj) => obj.DataSource = new List<JaltaRix.DocClass>(_docClasses));
            }
            JaltaRix.Helpers.SafetyTools.InvokeControlAction(cboC, (System.Windows.Forms.ComboBox obj) => obj.DisplayMember = JaltaRix.DocClass.TitleDescription);
            JaltaRix.Helpers.SafetyTools.InvokeControlAction(cboC, (System.Windows.Forms.ComboBox obj) => obj.ValueMember = JaltaRix.DocClass.TitleValue);
            if (cboC.Items.Count > 0)
            {
                // SelectedIndex comes from the row's saved slot, looked up by index, not by the
                // panel position n.
                JaltaRix.Helpers.SafetyTools.InvokeControlAction(cboC, (System.Windows.Forms.ComboBox obj) => obj.SelectedIndex = _thisContext.SelectedClasses[index]);
            }
            else
            {
                JaltaRix.Helpers.SafetyTools.InvokeControlAction(cboC, (System.Windows.Forms.ComboBox obj) => obj.SelectedIndex = -1);
            }
            // Same handler order as for mail rows: the shared class handler first, then the
            // write-back to SelectedClasses.
            cboC.SelectedIndexChanged += new EventHandler(CboClassSelectedIndexChanged);
            cboC.SelectedIndexChanged += new EventHandler(delegate (object sender, EventArgs e)
            {
                _thisContext.SelectedClasses[index] = cboC.SelectedIndex;
            });

            if (cboF.Items.Count > 0)
            {
                // An out-of-range stored format falls back to -1 instead of being applied.
                JaltaRix.Helpers.SafetyTools.InvokeControlAction(cboF, (System.Windows.Forms.ComboBox obj) => obj.SelectedIndex = (_thisContext.SelectedFormats[index] < cboF.Items.Count) ? _thisContext.SelectedFormats[index] : -1);
            }
            cboF.SelectedIndexChanged += new EventHandler(delegate (object sender, EventArgs e)
            {
                _thisContext.SelectedFormats[index] = cboF.SelectedIndex;
            });

            // Trigger error if something went wrong
            System.Windows.Forms.PictureBox redIcon = new System.Windows.Forms.PictureBox()
            {
                Location = new Point(cboF.Location.X + cboF.Width + 8, 8 + n * 32 + 4),
                Name = "redItem" + n.ToString(),
                Size = new Size(12, 12),
                SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage,
                TabStop = false,
                Image = Properties.Resources.exclamation,
                Visible = false
            };
            // The icon is placed right of the format combo; the button below is placed right of
            // the icon, 8 pixels further.
            JaltaRix.Helpers.SafetyTools.InvokeControlAction(pnlMailMode, (System.Windows.Forms.Panel obj) => obj.Controls.Add(redIcon));
            cboC.SelectedValueChanged += new EventHandler(delegate (object sender, EventArgs e)
            {
                redIcon.Visible = false;
            });
            cboF.SelectedValueChanged += new EventHandler(delegate (object sender, EventArgs e)
            {
                redIcon.Visible = false;
            });
            txt.Click += new EventHandler(delegate (object sender, EventArgs args)
            {
                redIcon.Visible = false;
            });

            // The Button for the item (starts CheckIn)
            System.Windows.Forms.Button btn = new System.Windows.Forms.Button()
            {
                Location = new Point(redIcon.Location.X + redIcon.Width + 8, 8 + n * 32),
                Name = "btnItem" + n.ToString(),
                Size = new Size(128, 23),
                Text = Properties.Resources.btnCheckInClose_Label,
                UseVisualStyleBackColor = true,
                Tag = item,
                Enabled = enabled
            };
            // The button's Tag is the Attachment rather than a MailItem, so BtnCheckinItemClick
            // receives either type.
            btn.Click += new EventHandler(BtnCheckinItemClick);
            JaltaRix.Helpers.SafetyTools.InvokeControlAction(pnlMailMode, (System.Windows.Forms.Panel obj) => obj.Controls.Add(btn));
        }

        /// <summary>
        /// Adds one row to pnlMailChecked for an already checked-in item; item is null for the
        /// whole mail, and then the icon gets no double-click action. The icon is chosen from the
        /// stored FileExtension with a leading dot added, not from the attachment name.
        /// </summary>
        void AddCheckedGui(Microsoft.Office.Interop.Outlook.Attachment item, JaltaRix.MailItemProperties props, Int32 n)
        {
            // The PictureBox control displays an image representing the attachment's type
            System.Windows.Forms.PictureBox img = new System.Windows.Forms.PictureBox()
            {
                Location = new Point(8, 8 + n * 32),
                Name = "imgChecked" + n.ToString(),
                Size = new Size(24, 24),
                SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage,
                TabStop = false,
                Image = ImgConverter.GetImageByExtension("." + props.FileExtension)
            };
            // Only attachments can be opened from the icon; a null item would fail on FileName and
            // SaveAsFile.
            if (item != null)
            {
                img.DoubleClick += new EventHandler(delegate (object o, EventArgs e)
                {
                    string path = System.IO.Path.GetTempFileName();
                    System.IO.File.Delete(path);
                    path = System.IO.Path.ChangeExtension(path, System.IO.Path.GetExtension(item.FileName));
                    item.SaveAsFile(path);
                    System.Diagnostics.Process.Start(path);
                });
            }
            // The checked rows use their own counter n, so they stack from the top of
            // pnlMailChecked independently of the new rows.
            JaltaRix.Helpers.SafetyTools.InvokeControlAction(pnlMailChecked, (System.Windows.Forms.Panel obj) => obj.Controls.Add(img));

            // The LinkLabel allows the user to open the CheckedIn Item
            System.Windows.Forms.LinkLabel lnk = new System.Windows.Forms.LinkLabel
            {
                AutoSize = true,
                Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(204))),
                Location = new Point(40, 16 + n * 32),
                Name = "lnkChecked" + n.ToString(),
                Text = props.DocNumber,
                Tag = props
            };
            // The link shows the document number and keeps the full properties record in its Tag
            // for LnkCheckedLinkClicked.
            lnk.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(LnkCheckedLinkClicked);
            JaltaRix.Helpers.SafetyTools.InvokeControlAction(pnlMailChecked, (System.Windows.Forms.Panel obj) => obj.Controls.Add(lnk));

            // The Label shows the Title of the CheckedIn Item
            System.Windows.Forms.Label lbl1 = new System.Windows.Forms.Label
            {
                AutoSize = true,
                Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(204))),
                Location = new Point(40 + lnk.Width + 20, 16 + n * 32),
                Name = "lblCheckedTitle" + n.ToString(),
                Text = (props.Title.Length > 128) ? props.Title.Substring(0, 125) + "..." : props.Title
            };
            // Titles longer than 128 characters are cut to 125 characters plus "...", which gives
            // exactly 128; a title of 128 or fewer is shown whole. A null Title would throw on
            // Length.
            JaltaRix.Helpers.SafetyTools.InvokeControlAction(pnlMailChecked, (System.Windows.Forms.Panel obj) => obj.Controls.Add(lbl1));

            // The Label shows CheckedIn By
            System.Windows.Forms.Label lbl2 = new System.Windows.Forms.Label
            {
                AutoSize = true,
                Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(204))),
                Location = new Point(lbl1.Location.X + lbl1.Width + 20, 16 + n * 32),
                Name = "lblCheckedUser" + n.ToString(),
                Text = string.Format(Properties.Resources.lblCheckedInBy, props.UserCheckedIn, props.DateTimeCheckedIn)
            };
            // Places the checked-in-by text after the title label; with AutoSize the labels'
            // widths decide where each next label begins.
            JaltaRix.Helpers.SafetyTools.InvokeControlAction(pnlMailChecked, (System.Windows.Forms.Panel obj) => obj.Controls.Add(lbl2));
        }

        /// <summary>
        /// Removes all child controls of the panel and disposes them, together with any font
        /// that a child set for itself.
        /// </summary>
        private static void ClearAndDisposeControls(System.Windows.Forms.Control parent)
        {
            // The children are copied to an array first because Clear empties the Controls
            // collection that would otherwise be enumerated.
            System.Windows.Forms.Control[] children = parent.Controls.Cast<System.Windows.Forms.Control>().ToArray();
            // Fonts are read before any child is disposed; fonts that are the parent's own object
            // are skipped so the parent's font stays usable, and Distinct keeps a font shared by
            // several children from being disposed twice.
            Font[] fonts = children.Select(ch => ch.Font).Where(f => !ReferenceEquals(f, parent.Font)).Distinct().ToArray();
            // Removing the children before disposing them detaches them from the panel so it no
            // longer lays them out.
            parent.Controls.Clear();
            // Fonts are disposed only after all children, so no live control still refers to a
            // disposed font.
            foreach (System.Windows.Forms.Control child in children) { child.Dispose(); }
            foreach (Font font in fonts) { font.Dispose(); }
        }

        /// <summary>
        /// Rebuilds the whole mail view for the current mail; any exception is caught at the end
        /// and shown with its message and stack trace, so a failure leaves whatever was built so
        /// far.
        /// </summary>
        void CreateMailModeControls()
        {
            try
            {
                // Counter variables
                Int32 nNew = 0; Int32 nChecked = 0;
                // eErrGetItems stays true unless loading the checked-in records reports an error,
                // and is passed on as the enabled state of every check-in button.
                bool eErrGetItems = true;

                // Get all Attachments and E-Mail object
                Microsoft.Office.Interop.Outlook.MailItem mailItem = ((JaltaRix.ApplicationAPI.OutlookApi)_applicationObject).GetMailItem();
                // The message id is logged before any lookup so failed loads can be traced to the
                // mail.
                string messageId = JaltaRix.Globals.GetMessageId(mailItem);
                Welralin.Fnd.Base.WelralinDebug.Instance.WriteLine("[CreateMailModeControls] MessageId: " + messageId);

                // Get MailItem - Groupware ---> SPP
                if (_thisContext.MailItems.Count == 0 && !string.IsNullOrEmpty(messageId))
                {
                    // Load the already checked in items of this message
                    JaltaRix.DataAccess da = new JaltaRix.DataAccess();
                    // Records are loaded only when none are cached and a message id exists; a mail
                    // without an id is treated as having nothing checked in.
                    _thisContext.MailItems = da.GetMailItems(messageId);
                    
                    // Check for errors
                    string strErrGetItems = da.GetLastError();
                    // An error text from the data access layer is shown to the user and disables
                    // the check-in buttons, but building the rows still continues.
                    if (!string.IsNullOrEmpty(strErrGetItems))
                    {
                        // False here means the buttons are disabled; the name reads as an error
                        // flag but carries the enabled state.
                        eErrGetItems = false;
                        JaltaRix.OfficeDialog.ShowMessage(strErrGetItems);
                    }
                }

                // Create new SelectedClassFormats
                if (_thisContext.SelectedClassFormats == null)
                {
                    // Row 0 is the mail and rows 1..Count are attachments, so Count + 1 slots are
                    // used; the arrays hold Count + 2.
                    _thisContext.SelectedClassFormats = new JaltaRix.DocClassFormat[mailItem.Attachments.Count + 2];
                }

                // Create new SelectedClasses and SelectedFormats, set them to undefined ("-1")
                if (_thisContext.SelectedClasses == null)
                {
                    // Both arrays are created together, only when SelectedClasses is null, so they
                    // keep the same length.
                    _thisContext.SelectedClasses = new Int32[mailItem.Attachments.Count + 2];
                    _thisContext.SelectedFormats = new Int32[mailItem.Attachments.Count + 2];
                }
                // Every class slot is reset to -1 on each rebuild, while SelectedFormats keeps its
                // values.
                for (int i = 0; i < mailItem.Attachments.Count + 2; i++) { _thisContext.SelectedClasses[i] = -1; }

                // c = row counter
                Int32 c = 0;

                // Clear MailMode Pane
                ClearAndDisposeControls(pnlMailMode);

                // Clear MailChecked Pane
                ClearAndDisposeControls(pnlMailChecked);

                // Clear DataGridView and add new Row for E-Mail
                dgvOutlookItems1.Rows.Clear();
                // The grid's Tag holds the mail item that its rows were built from.
                JaltaRix.Helpers.SafetyTools.InvokeControlAction(dgvOutlookItems1, (DataGridViewDocMan obj) => obj.Tag = mailItem);

                // Check if the whole E-Mail is already CheckedIn
                JaltaRix.MailItemProperties miP = _thisContext.MailItems.FirstOrDefault(en => en.FileName == string.Empty);
                // Add item to grid and mark unchecked items
                dgvOutlookItems1.CreateItemRow(mailItem, miP);
                // The whole mail is found by a record whose FileName is empty; with no such record
                // the mail gets a new row at slot 0, otherwise a checked row.
                if (miP == null)
                {
                    // The post-increment passes the current count as the row position, e.g. 0 for
                    // the first new row, then raises it.
                    AddMailGui(mailItem, nNew++, c, eErrGetItems);
                }
                else
                {
                    // Null is passed because a checked mail row offers no double-click to open the
                    // mail.
                    AddCheckedGui(null, miP, nChecked++);
                }

                // Go through all Attachments, generate the GUI for them
                foreach (Microsoft.Office.Interop.Outlook.Attachment attachmentItem in mailItem.Attachments)
                {
                    // Increase row-counter
                    c++;
                    // Get attachments file name
                    string fname = attachmentItem.FileName;
                    // Check if the attachment is already CheckedIn
                    JaltaRix.MailItemProperties miP_attachment;
                    // Names of up to 100 characters are matched against the stored FileName,
                    // longer ones against UserFileName.
                    if (fname.Length <= 100)
                    {
                        // FirstOrDefault takes the first record with a matching name, so two
                        // attachments with the same name both match the same record.
                        miP_attachment = _thisContext.MailItems.FirstOrDefault(en => en.FileName == fname);
                    }
                    else
                    {
                        miP_attachment = _thisContext.MailItems.FirstOrDefault(en => en.UserFileName == fname);
                    }
                   // Add item to grid and mark unchecked items
                    dgvOutlookItems1.CreateItemRow(attachmentItem, miP_attachment);
                    // c is the attachment's slot in the selection arrays while nNew and nChecked
                    // give its position in a panel; e.g. with the mail checked in and two new
                    // attachments, the attachments get slots 1 and 2 but rows 0 and 1.
                    if (miP_attachment == null)
                    {
                        AddAttachmentGui(attachmentItem, nNew++, c, eErrGetItems);
                    }
                    else
                    {
                        AddCheckedGui(attachmentItem, miP_attachment, nChecked++);
                    }
                }

                // Sum up the widths of the DataGridView columns
                int w = 0;
                // The widths of the first ten grid columns are summed; the grid must have at least
                // ten columns.
                for (Int32 i = 0; i < 10; i++)
                {
                    // w is compared with the task pane width below.
                    w += dgvOutlookItems1.Columns[i].Width;
                }
                // Hide "groupware", show "sharepoint"
                JaltaRix.Helpers.SafetyTools.InvokeControlAction(dgvOutlookItems1, (DataGridViewDocMan obj) => obj.Visible = !JaltaRix.Globals.IsSppUrlGroup());
                // Set Height for MailModeControl
                JaltaRix.Helpers.SafetyTools.InvokeControlAction(dgvOutlookItems1, (DataGridViewDocMan obj) => obj.Height = dgvOutlookItems1.ColumnHeadersHeight + (mailItem.Attachments.Count + 1) * (int)(22f * _dpiY));

                // Set MailModePanel Visible depending on NEW items > 0
                JaltaRix.Helpers.SafetyTools.InvokeControlAction(pnlMailMode, (System.Windows.Forms.Panel obj) => obj.Visible = nNew > 0 && JaltaRix.Globals.IsSppUrlGroup());
                // Set MailModePanel Height
                JaltaRix.Helpers.SafetyTools.InvokeControlAction(pnlMailMode, (System.Windows.Forms.Panel obj) => obj.Height = nNew > 0 ? nNew * 32 + 16 : 0);
                // Set MailCheckedPanel Visible depending on CHECKED items > 0
                JaltaRix.Helpers.SafetyTools.InvokeControlAction(pnlMailChecked, (System.Windows.Forms.Panel obj) => obj.Visible = nChecked > 0 && JaltaRix.Globals.IsSppUrlGroup());
                // Move MailCheckedPanel under MailModePanel
                JaltaRix.Helpers.SafetyTools.InvokeControlAction(pnlMailChecked, (System.Windows.Forms.Panel obj) => obj.Location = new Point(0, lblDocTitle.Location.Y + lblDocTitle.Height + pnlMailMode.Height));
                // Set MailCheckedPanel Height
                JaltaRix.Helpers.SafetyTools.InvokeControlAction(pnlMailChecked, (System.Windows.Forms.Panel obj) => obj.Height = nChecked > 0 ? nChecked * 32 + 16 : 0);

                // Set TaskPane Height depending on which pane is visible
                if (_taskPaneControl != null)
                {
                    // With IsSppUrlGroup the pane ends 32 scaled pixels below the checked panel,
                    // otherwise 24 scaled pixels below the grid.
                    _taskPaneControl.Height = JaltaRix.Globals.IsSppUrlGroup() ? pnlMailChecked.Location.Y + pnlMailChecked.Height + (int)(32f * _dpiY) :
                        dgvOutlookItems1.Location.Y + dgvOutlookItems1.Height + (int)(24f * _dpiY);
                    
                    // Resize (enlarge) the Taskpane up to DataGridView
                    if (_taskPaneControl.Width < w)
                    {
                        // When the pane is narrower than the summed column widths, it is made 16
                        // scaled pixels taller.
                        _taskPaneControl.Height += (int)(16f * _dpiY);
                    }
                }
            }
            catch (Exception exc)
            {
                // The message and stack trace are shown on two lines joined by a newline.
                JaltaRix.OfficeDialog.ShowMessage(string.Format("{0}\n{1}", exc.Message, exc.StackTrace));
            }
        }
        #endregion
    }
}
