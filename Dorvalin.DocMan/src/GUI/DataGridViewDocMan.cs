/*
 * Extends the WinForms grid that lists Outlook mail items and attachments for check-in, one row
 * per item. Each row has a selection checkbox, an icon, type, title, class/format tree, format
 * list, two connection buttons, a document number link and a check-in status. SetData or
 * SetDataForNewRev must run first: SetData stores the class and format lists the rows use, and
 * both install the checkbox header that CreateItemRow reads from column 0. CreateItemRow adds
 * cells in a fixed order that UpdateItemRow and UpdateItemRowFailed address by index. Value-change
 * handlers keep the header checkbox, the class/format pair and the row-updated flag in step, and
 * clicks on the number and image columns are raised as LinkClick and ImageDoubleClick.
 */
namespace Dorvalin.DocMan.GUI
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Windows.Forms;
  using JaltaRix;
  using System.Drawing;
  using System.IO;
  using Microsoft.Office.Core;
  using System.Windows.Interop;
  using WelveVia.UI.Windows.ObjectConnectionWindow;
  using WelveVia.UI.Windows.QuickConnectionsWindow;
  using Microsoft.Office.Interop.Outlook;
  using static JaltaRix.Helpers.SafetyTools;

  public class DataGridViewDocMan : DataGridView
  {
    /// <summary>
    /// Pixels by which the column header currently exceeds its 21-pixel base height; the grid and
    /// task pane have already grown by this much, so each change applies only the difference.
    /// </summary>
    int _delta;

    // The imported SafetyTools method is an extension, which a plain call does not reach.
    private static void InvokeControlAction(DataGridViewDocMan control, Action<DataGridViewDocMan> action) => JaltaRix.Helpers.SafetyTools.InvokeControlAction(control, action);
    /// <summary>
    /// Copies made by SetData; each new row's class tree is filled from both lists, and a row's
    /// format list is later rebound to the formats of its chosen class.
    /// </summary>
    private List<DocClass> _classes = new List<DocClass>();
    private List<DocFormat> _formats = new List<DocFormat>();

    public delegate void ImageDoubleClickEventHandler(object sender, DataGridViewCellEventArgs e);
    public event ImageDoubleClickEventHandler ImageDoubleClick;
    /// <summary>
    /// Raised only from OnCellDoubleClick, for the colImage column of a data row.
    /// </summary>
    protected virtual void OnImageDoubleClick(DataGridViewCellEventArgs e)
    {
      if (ImageDoubleClick != null)
      {
        ImageDoubleClick(this, e);
      }
    }

    public delegate void LinkClickEventHandler(object sender, DataGridViewCellEventArgs e);

    public event LinkClickEventHandler LinkClick;
    /// <summary>
    /// Raised only from OnCellClick, for the colNumber column of a data row.
    /// </summary>
    protected virtual void OnLinkClick(DataGridViewCellEventArgs e)
    {
      if (LinkClick != null)
      {
        LinkClick(this, e);
      }
    }

    public DataGridViewDocMan() : base()
    {
      this.ColumnHeadersHeightChanged += new EventHandler(DataGridViewDocMan_ColumnHeadersHeightChanged);
    }

    /// <summary>
    /// Optional Office task pane hosting the grid; when set, its height follows the grid's header
    /// growth.
    /// </summary>
    public Microsoft.Office.Core.CustomTaskPane ParentTaskPane { get; set; }

    /// <summary>
    /// Keeps the grid's height tracking its header height outside the designer. Example: header
    /// 21→35 gives growth 14 and _delta 14; then 35→40 gives growth 40−21−14=5 and _delta 19;
    /// dropping back to 21 or below shrinks by the stored 19 and resets _delta to 0.
    /// </summary>
    private void DataGridViewDocMan_ColumnHeadersHeightChanged(object sender, EventArgs e)
    {
      if (!this.DesignMode)
      {
        if (this.ColumnHeadersHeight > 21)
        {
          int growth = this.ColumnHeadersHeight - 21 - _delta;
          _delta = this.ColumnHeadersHeight - 21;
          this.Height = this.Height + growth;

          if (ParentTaskPane != null)
          {
            // The hosting task pane grows by the same amount so the taller grid still fits without
            // clipping.
            ParentTaskPane.Height = this.ParentTaskPane.Height + growth;
          }

        }
        else if (_delta != 0)
        {
          this.Height = this.Height - _delta;

          if (ParentTaskPane != null)
          {
            ParentTaskPane.Height = this.ParentTaskPane.Height - _delta;
          }

          _delta = 0;
        }
      }
    }

    /// <summary>
    /// Sets header texts from localized resources; each column is looked up by name and skipped
    /// when the grid lacks it, and colClassFormat takes the class header.
    /// </summary>
    public void Translate()
    {
      var colType = this.Columns["colType"];
      if (colType != null)
      {
        colType.HeaderText = Properties.Resources.headerType;
      }
      var colTitle = this.Columns["colTitle"];
      if (colTitle != null)
      {
        colTitle.HeaderText = Properties.Resources.headerTitle;
      }
      var colClass = this.Columns["colClassFormat"];
      if (colClass != null)
      {
        colClass.HeaderText = Properties.Resources.headerClass;
      }
      var colFormat = this.Columns["colFormat"];
      if (colFormat != null)
      {
        colFormat.HeaderText = Properties.Resources.headerFormat;
      }
      var colConnections = this.Columns["colConnections"];
      if (colConnections != null)
      {
        colConnections.HeaderText = Properties.Resources.headerConnections;
      }
      var colQuickConnections = this.Columns["colQuickConnections"];
      if (colQuickConnections != null)
      {
        colQuickConnections.HeaderText = Properties.Resources.headerQuickConnections;
      }
    }

    /// <summary>
    /// Empty override that never calls the base, so cell data errors raise no DataError event and
    /// show no default error dialog.
    /// </summary>
    protected override void OnDataError(bool displayErrorDialogIfNoHandler, DataGridViewDataErrorEventArgs e)
    {
    }

    /// <summary>
    /// Releases the task pane and list references once the base control has been disposed.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      base.Dispose(disposing);

      ParentTaskPane = null;
      _classes = null;
      _formats = null;
    }

    protected override void OnCellClick(DataGridViewCellEventArgs e)
    {
      base.OnCellClick(e);
      // RowIndex is -1 for header clicks; those are handled by OnColumnHeaderMouseClick instead.
      if (e.RowIndex < 0 || e.RowIndex >= this.Rows.Count)
      {
        return;
      }

      if (this.Columns[e.ColumnIndex].Name == "colNumber")
      {
        this.OnLinkClick(e);
      }
    }

    protected override void OnCellDoubleClick(DataGridViewCellEventArgs e)
    {
      base.OnCellDoubleClick(e);
      if (e.RowIndex < 0 || e.RowIndex >= this.Rows.Count)
      {
        return;
      }

      if (this.Columns[e.ColumnIndex].Name == "colImage")
      {
        this.OnImageDoubleClick(e);
      }
    }

    protected override void OnCellValueChanged(DataGridViewCellEventArgs e)
    {
      base.OnCellValueChanged(e);
      if (e.RowIndex < 0 || e.RowIndex >= this.Rows.Count)
      {
        return;
      }

      if (this.Columns[e.ColumnIndex].Name == "colSelect")
      {
        // Select-Column all cells can be looked at without considering if a row was added with the import button or not!
        bool selectAll = false;
        bool selectNothing = false;
        // selectAll ends true if any row is checked, selectNothing if any row is unchecked.
        // Example: rows true, false, true set both, so the header stays as it was; only
        // all-checked sets CheckAll and only all-unchecked clears it, and with no rows both stay
        // false.
        for (int i = 0; i < this.RowCount; i++)
        {
          selectAll |= (bool)this.Rows[i].Cells[e.ColumnIndex].Value;
          selectNothing |= !(bool)this.Rows[i].Cells[e.ColumnIndex].Value;
        }

        DataGridViewCheckBoxHeader header = (DataGridViewCheckBoxHeader)this.Columns[e.ColumnIndex].HeaderCell;
        if (selectAll && !selectNothing)
        {
          header.CheckAll = true;
        }
        else if (selectNothing && !selectAll)
        {
          header.CheckAll = false;
        }
        // Repaints the column so the header checkbox shows its new state.
        this.InvalidateColumn(e.ColumnIndex);
      }
      else if (this.Columns[e.ColumnIndex].Name == "colClassFormat")
      {
        DocClassFormat docClassFormat = (DocClassFormat)this.Rows[e.RowIndex].Cells["colClassFormat"].Value;

        // Rebinds this row's format list to the formats whose DocClass equals the chosen class
        // value.
        List<DocFormat> filteredList = this._formats.Where(f => f.DocClass == docClassFormat.DocClass.Value).ToList();

        DataGridViewComboBoxCell cboCell = (DataGridViewComboBoxCell)this.Rows[e.RowIndex].Cells["colFormat"];
        cboCell.DataSource = filteredList;

        // Keeps the previous format when the new list has one with the same Value; otherwise
        // FirstOrDefault yields null and the format is cleared.
        if (docClassFormat.DocFormat != null)
        {
          DocFormat inFilteredList = filteredList.FirstOrDefault(f => f.Value == docClassFormat.DocFormat.Value);
          cboCell.Value = inFilteredList;
        }
        else
        {
          cboCell.Value = null;
        }

        DataGridViewTextBoxButtonCell cell = (DataGridViewTextBoxButtonCell)this.Rows[e.RowIndex].Cells["colConnections"];
        // Marks the row as changed through its connections cell.
        cell.IsRowUpdated = true;
      }
      else if (this.Columns[e.ColumnIndex].Name == "colFormat")
      {
        // Row got updated
        DataGridViewTextBoxButtonCell cell = (DataGridViewTextBoxButtonCell)this.Rows[e.RowIndex].Cells["colConnections"];
        cell.IsRowUpdated = true;

        // Sync CellClassFormat
        DataGridViewComboBoxCell cboCellClass = (DataGridViewComboBoxCell)this.Rows[e.RowIndex].Cells["colClassFormat"];
        DocClassFormat docClassFormat = (DocClassFormat)cboCellClass.Value;

        // The combo cell may hold the DocFormat itself or, because ValueMember is the format's
        // value, a string; a string is resolved against the cell's bound list.
        DocFormat cboCellValue = this.Rows[e.RowIndex].Cells["colFormat"].Value as DocFormat;

        if (cboCellValue == null)
        {
          string sFormat = this.Rows[e.RowIndex].Cells["colFormat"].Value as string;

          if (!string.IsNullOrEmpty(sFormat))
          {
            DataGridViewComboBoxCell cboCell = this.Rows[e.RowIndex].Cells["colFormat"] as DataGridViewComboBoxCell;
            cboCellValue = ((List<DocFormat>)cboCell.DataSource).FirstOrDefault(f => f.Value == sFormat);
          }
        }

        // Writing colClassFormat raises this handler for that column, which rebinds the format
        // list; the comparison avoids that when both cells already agree.
        bool updateClassFormat = false;

        if (cboCellValue == null && docClassFormat.DocFormat != null)
        { // Value is null, but classformat should not be null
          updateClassFormat = true;
        }
        else if (cboCellValue != null && !cboCellValue.Equals(docClassFormat.DocFormat))
        { // Value is not null, but classformat is null or either of these differs
          updateClassFormat = true;
        }

        if (updateClassFormat)
        {
          cboCellClass.Value = new DocClassFormat(docClassFormat.DocClass, cboCellValue);
        }
      }
    }

    protected override void OnCurrentCellDirtyStateChanged(EventArgs e)
    {
      base.OnCurrentCellDirtyStateChanged(e);
      // Commits checkbox clicks at once, so CellValueChanged and the header sync run on each click
      // rather than when the cell loses focus.
      if (this.Columns[this.CurrentCellAddress.X].Name == "colSelect")
      {
        this.CommitEdit(DataGridViewDataErrorContexts.Commit);
      }
    }

    /// <summary>
    /// Copies the header's CheckAll state to every row; EndEdit first so a pending cell edit cannot
    /// overwrite the new values. Each assignment raises CellValueChanged, so the header sync runs
    /// for each row.
    /// </summary>
    protected override void OnColumnHeaderMouseClick(DataGridViewCellMouseEventArgs e)
    {
      if (this.Columns[e.ColumnIndex].Name == "colSelect")
      {
        this.EndEdit();
        bool headerValue = ((DataGridViewCheckBoxHeader)this.Columns[e.ColumnIndex].HeaderCell).CheckAll;
        for (int iCounter = 0; iCounter < Rows.Count; iCounter++)
        {
          Rows[iCounter].Cells["colSelect"].Value = headerValue;
        }
      }
    }

    /// <summary>
    /// Copies both lists, so later changes to the caller's lists do not reach rows built
    /// afterwards. Must run before CreateItemRow, which casts column 0's header to
    /// DataGridViewCheckBoxHeader.
    /// </summary>
    public void SetData(List<DocClass> listClasses, List<DocFormat> listFormats)
    {
      this._classes = new List<DocClass>(listClasses);
      this._formats = new List<DocFormat>(listFormats);

      var colSelect = this.Columns["colSelect"];
      if (colSelect != null)
      {
        colSelect.HeaderCell = new DataGridViewCheckBoxHeader();
      }
    }

    // only difference compared to SetData is that no cboClass/Format is shown, but regular textboxes
    public void SetDataForNewRev()
    {
      // Leaves the stored class and format lists unchanged.
      var colSelect = this.Columns["colSelect"];
      if (colSelect != null)
      {
        colSelect.HeaderCell = new DataGridViewCheckBoxHeader();
      }
    }

    public bool HorizontalScrollBarVisible => HorizontalScrollBar.Visible;

    /// <summary>
    /// Only a MailItem or an Attachment produces a row; any other object is ignored. With mailprops
    /// set the item is already checked in: the title comes from it and is read-only, and the
    /// counts, number and check-in text are filled in.
    /// </summary>
    public void CreateItemRow(object item, MailItemProperties mailprops)
    {
      Image itemImage;
      string itemType;
      string itemTitle;
      if (item is MailItem mail)
      {
        itemImage = Properties.Resources.img_icon_mailitem;
        itemType = Properties.Resources.typeAttachmentEMail;
        itemTitle = mail.Subject;
      }
      else if (item is Attachment att)
      {
        itemImage = ImgConverter.GetImageByExtension(Path.GetExtension(att.FileName));
        itemType = Properties.Resources.typeAttachment;
        itemTitle = Path.GetFileNameWithoutExtension(att.DisplayName);
      }
      else
      {
        return;
      }

      // The row's Tag keeps the Outlook item so handlers can reach it from the row.
      DataGridViewRow row = new DataGridViewRow
      {
        Tag = item
      };

      // New rows start with the header's current state, so ticking the header before items arrive
      // ticks them too.
      bool headerValue = ((DataGridViewCheckBoxHeader)this.Columns[0].HeaderCell).CheckAll;
      var checkboxCell = new DataGridViewCheckBoxCell
      {
        Value = headerValue
      };
      // Cells are added in column order: select, image, type, title, class/format, format,
      // connections, quick connections, number, checked-in; UpdateItemRow relies on indexes 3 to
      // 9.
      row.Cells.Add(checkboxCell);

      var cellImage = new DataGridViewImageCell
      {
        Value = itemImage,
        ImageLayout = DataGridViewImageCellLayout.Zoom
      };

      row.Cells.Add(cellImage);
      var cellType = new DataGridViewTextBoxCell
      {
        Value = itemType
      };
      row.Cells.Add(cellType);

      DataGridViewTextBoxCell cellTitle = new DataGridViewTextBoxCell
      {
        Value = mailprops != null ? mailprops.Title : itemTitle,
        ReadOnly = mailprops != null
      };
      row.Cells.Add(cellTitle);

      DataGridViewComboTreeCell cboCell = new DataGridViewComboTreeCell();
      cboCell.SetData(this._classes, this._formats);
      row.Cells.Add(cboCell);

      // No data source is set yet, so the list stays empty until a class is chosen and
      // OnCellValueChanged binds it.
      DataGridViewComboBoxCell cboFormat = new DataGridViewComboBoxCell
      {
        ValueMember = DocFormat.TitleValue,
        DisplayMember = DocFormat.TitleDescription,
      };
      row.Cells.Add(cboFormat);

      DataGridViewTextBoxButtonCell cellConnectionButton = new DataGridViewTextBoxButtonCell
      {
        Value = string.Format(Properties.Resources.txtConnectionsNumber, mailprops != null ? mailprops.ConnectionsNumber : 0)
      };
      row.Cells.Add(cellConnectionButton);

      DataGridViewTextBoxButtonCell cellQuickConnectionButton = new DataGridViewTextBoxButtonCell
      {
        Value = string.Format(Properties.Resources.txtConnectionsNumber, (0))
      };
      row.Cells.Add(cellQuickConnectionButton);

      // The Tag carries the mail properties; DataGridViewTextBoxButtonCell.OnClick reads it to
      // leave checked-in rows unchanged.
      DataGridViewLinkCell cellNumber = new DataGridViewLinkCell
      {
        Value = mailprops != null ? mailprops.DocNumber : string.Empty,
        Tag = mailprops
      };
      row.Cells.Add(cellNumber);

      // Left empty until check-in succeeds or fails.
      DataGridViewTextBoxCell cellCheckedIn = new DataGridViewTextBoxCell();
      if (mailprops != null)
      {
        cellCheckedIn.Value = string.Format(Properties.Resources.lblCheckedInBy,
        mailprops.UserCheckedIn, mailprops.DateTimeCheckedIn);
      }
      row.Cells.Add(cellCheckedIn);

      // Rows need to be added by invoking into same thread to avoid ccross thread exceptions
      InvokeControlAction(this, obj =>
      {
        obj.Rows.Add(row);
      });

      // Set Doc Class and Format after the row has been created!
      if (mailprops != null)
      {
        cboCell.SetSelected(new DocClassFormat(new DocClass(mailprops.DocClass, ""),
          new DocFormat(mailprops.DocFormat, "", mailprops.DocClass)));
      }
    }

    /// <summary>
    /// Does nothing when the row is null, is not in this grid, or there are no properties;
    /// otherwise rewrites the cells CreateItemRow fills from mailprops and locks the title.
    /// </summary>
    public void UpdateItemRow(DataGridViewRow row, MailItemProperties mailprops)
    {
      if (row == null || mailprops == null || !this.Rows.Contains(row))
      {
        return;
      }
      // Name Row[3]
      row.Cells[3].Value = mailprops.Title;
      row.Cells[3].ReadOnly = true;

      // ClassFormat Row[4]
      ((DataGridViewComboTreeCell)row.Cells[4]).SetSelected(new DocClassFormat(new DocClass(mailprops.DocClass, ""),
          new DocFormat(mailprops.DocFormat, "", mailprops.DocClass)));

      // Format Row[5]
      // same as above

      // Connections Row[6]
      row.Cells[6].Value = string.Format(Properties.Resources.txtConnectionsNumber, mailprops.ConnectionsNumber);

      // QuickConnections Row[7]
      row.Cells[7].Value = string.Format(Properties.Resources.txtConnectionsNumber, 0);

      // Number Row[8]
      row.Cells[8].Value = mailprops.DocNumber;
      row.Cells[8].Tag = mailprops;

      // CheckedIn Row[9]
      row.Cells[9].Value = string.Format(Properties.Resources.lblCheckedInBy,
        mailprops.UserCheckedIn, mailprops.DateTimeCheckedIn);
    }

    /// <summary>
    /// Shows the failure text in red in the check-in column, index 9 in the layout CreateItemRow
    /// builds.
    /// </summary>
    internal void UpdateItemRowFailed(DataGridViewRow row, string errorMsg)
    {
      row.Cells[9].Value = string.Format(Properties.Resources.msgFailedCheckInMailItem, errorMsg);
      row.Cells[9].Style.ForeColor = Color.Red;
    }
  }

  // Enables the all check/uncheck for the selected colum header
  internal class DataGridViewCheckBoxHeader : DataGridViewColumnHeaderCell
  {
    /// <summary>
    /// Last painted checkbox bounds; clicks are not tested against it, so any click on the header
    /// cell toggles CheckAll.
    /// </summary>
    Rectangle _rectCheckBox;
    public bool CheckAll { get; set; }

    public DataGridViewCheckBoxHeader() : base()
    {
      this.CheckAll = false;
      this.Value = string.Empty;
    }

    protected override void Paint(Graphics graphics, Rectangle clipBounds, Rectangle cellBounds, int rowIndex, DataGridViewElementStates dataGridViewElementState, object value, object formattedValue, string errorText, DataGridViewCellStyle cellStyle, DataGridViewAdvancedBorderStyle advancedBorderStyle, DataGridViewPaintParts paintParts)
    {
      base.Paint(graphics, clipBounds, cellBounds, rowIndex, dataGridViewElementState, value, formattedValue, errorText, cellStyle, advancedBorderStyle, paintParts);

      // Centers a 16-pixel box: for a 100×30 cell at (0,0) it lands at (42,7).
      _rectCheckBox = new Rectangle(cellBounds.Location.X + cellBounds.Size.Width / 2 - 8, cellBounds.Location.Y + cellBounds.Size.Height / 2 - 8, 16, 16);

      ControlPaint.DrawCheckBox(graphics, _rectCheckBox, this.CheckAll ? ButtonState.Checked : ButtonState.Normal);
    }

    protected override void OnMouseClick(DataGridViewCellMouseEventArgs e)
    {
      base.OnMouseClick(e);
      // Only flips the flag; the owning grid's OnColumnHeaderMouseClick copies it to the rows.
      this.CheckAll = !this.CheckAll;
    }
  }

  public partial class DataGridViewTextBoxButtonCell : DataGridViewTextBoxCell
  {
    public DataGridViewTextBoxButtonCell() : base()
    {
      this.dataAccess = new DataAccess();
    }

    /// <summary>
    /// Set when the row's class, format or connections change; nothing here clears it.
    /// </summary>
    public bool IsRowUpdated { get; set; }
    /// <summary>
    /// Connection objects chosen through the dialogs; their count is shown as the cell text.
    /// </summary>
    public List<Welralin.Fnd.Base.WelralinConnectionObject> ObjectsList;

    protected override void Paint(Graphics graphics, Rectangle clipBounds, Rectangle cellBounds, int rowIndex, DataGridViewElementStates cellState, object value, object formattedValue, string errorText, DataGridViewCellStyle cellStyle, DataGridViewAdvancedBorderStyle advancedBorderStyle, DataGridViewPaintParts paintParts)
    {
      base.Paint(graphics, clipBounds, cellBounds, rowIndex, cellState, value, formattedValue, errorText, cellStyle, advancedBorderStyle, paintParts);
      // Draws the zoom icon as a square as high as the cell at its right edge: a cell at X=200
      // that is 120 wide and 22 high gets it at X=297, 22×22.
      graphics.DrawImage(Properties.Resources.zoom_2, cellBounds.X + cellBounds.Width - cellBounds.Height - 1, cellBounds.Y, cellBounds.Height, cellBounds.Height);
    }

    protected override void OnMouseEnter(int rowIndex)
    {
      // Repaints on hover enter and leave.
      this.DataGridView.InvalidateCell(this);
    }

    protected override void OnMouseLeave(int rowIndex)
    {
      this.DataGridView.InvalidateCell(this);
    }

    protected override void OnClick(DataGridViewCellEventArgs e)
    {
      DataGridViewRow row = this.DataGridView.Rows[this.RowIndex];
      MailItemProperties mailprops = null;
      // A MailItemProperties tag on the number cell means the row is already checked in, so its
      // connections are not edited; a failed lookup of colNumber counts as not checked in.
      try
      {
        mailprops = row.Cells["colNumber"].Tag as MailItemProperties;
      }
      catch (System.Exception)
      {
      }

      if (mailprops != null)
      {
        return;
      }

      if (this.OwningColumn.Name == "colConnections")
      {
        // Opens the connection dialog with the current list, owned by the host application's
        // window, and waits until it closes.
        ObjectConnectionWindow connectionWindow = new ObjectConnectionWindow(null, false, false, this.ObjectsList);
        System.Windows.Interop.WindowInteropHelper helper = new WindowInteropHelper(connectionWindow);
        helper.Owner = Globals.Instance.ApplicationApi.GetWindowHandle();
        connectionWindow.ShowDialog();

        this.IsRowUpdated = true;
        // Cancelling the dialog leaves Result null, and the links stay as they were.
        if (connectionWindow.Result != null)
          this.ObjectsList = connectionWindow.Result;
        this.Value = string.Format(Properties.Resources.txtConnectionsNumber, this.ObjectsList != null ? this.ObjectsList.Count : 0);
      }
      else if (this.OwningColumn.Name == "colQuickConnections")
      {
        // Quick connections need a chosen class/format; without one the click does nothing.
        DocClassFormat docClassFormat = row.Cells["colClassFormat"].Value as DocClassFormat;
        if (docClassFormat != null)
        {
          QuickConnectionsViewModel quickConnectionsViewModel = new QuickConnectionsViewModel(docClassFormat);
          QuickConnectionsWindow connectionWindow = new QuickConnectionsWindow(quickConnectionsViewModel);

          // ShowDialog returns a nullable bool; only an explicit true keeps the view model's list.
          if (connectionWindow.ShowDialog().GetValueOrDefault())
          {
            this.ObjectsList = quickConnectionsViewModel.ObjectsList;
            this.Value = string.Format(Properties.Resources.txtConnectionsNumber, this.ObjectsList != null ? this.ObjectsList.Count : 0);
          }
        }
      }
    }
  }

  public class DataGridViewTextBoxButtonColumn : DataGridViewTextBoxColumn
  {
    public DataGridViewTextBoxButtonColumn() : base()
    {
      // Makes every cell this column creates a DataGridViewTextBoxButtonCell.
      this.CellTemplate = new DataGridViewTextBoxButtonCell();
    }
  }
}
