/*
 * Runs the add-in inside an Excel application built for each test and checks its workbook jobs by
 * raising what Excel would raise. The constructor makes a workbook with a fresh Welralin_DocID
 * property and connects the add-in to it. Tests then store attachments, use the ERP copy and paste
 * menu, or bind a table to an ERP query through BindingObject and check what reaches the
 * SaveClasses or surveillance macros and the mirror table. xUnit builds a new instance for each
 * test, so no test shares the application, workbook or Connect with another.
 */
using System;
using System.IO;
using System.Linq;
using Extensibility;
using JaltaRix;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Excel;
using Microsoft.Win32;
using Welralin.Fnd.Library;
using Xunit;
using ZenviVio.ExcelTools;

namespace ZenviVio.Tests
{
    // The add-in's jobs on a workbook, as Excel raises them: the save, the ERP copy and paste context menus, a table bound to the ERP.
    [Collection("ERP")]
    public class WorkbookJobTests
    {
        /// <summary>
        /// The Excel application the add-in is connected to; the workbook and every sheet and table
        /// used below belong to it.
        /// </summary>
        private readonly ApplicationClass _excel = new ApplicationClass();
        private readonly Workbook _book;
        private readonly Connect _connect = new Connect();

        /// <summary>
        /// The workbook must exist and carry its document id before OnConnection runs, so the
        /// add-in connects with a workbook already open.
        /// </summary>
        public WorkbookJobTests()
        {
            // The new workbook becomes the one each test reads through _book and, via ActiveSheet,
            // the sheet it writes to.
            _book = _excel.Workbooks.Add();
            ((DocumentProperties)_book.CustomDocumentProperties).Add("Welralin_DocID", false, MsoDocProperties.msoPropertyTypeString, Guid.NewGuid().ToString());
            // OnConnection takes the custom array by ref, so an empty array is passed in a
            // variable rather than a null.
            Array custom = new object[0];
            _connect.OnConnection(_excel, ext_ConnectMode.ext_cm_AfterStartup, null, ref custom);
        }

        // A table over the sheet's range with its first row as headers, whose save macro SaveClasses does nothing.
        private ListObject AddTable(Worksheet sheet, string address, object values)
        {
            // The values go in before the table is built, so with xlYes the first row of the range
            // is taken as the headers.
            sheet.Range[address].Value2 = values;
            var table = sheet.ListObjects.Add(XlListObjectSourceType.xlSrcRange, sheet.Range[address], null, XlYesNoGuess.xlYes);
            ((WorkbookClass)_book).Macros["SaveClasses"] = new Func<object, object, object>((rows, name) => null);
            return table;
        }

        [Fact]
        public void AttachmentsAreSavedWithTheWorkbookAndReadBack()
        {
            // The factory returns a new AttachmentsTaskPaneControl for whatever progId is asked,
            // and it is handed over before Connect.AttTaskPane is used.
            _connect.CTPFactoryAvailable(new CTPFactoryClass(progId => new AttachmentsTaskPaneControl()));
            // The name holds angle brackets, so the saved XML has to escape them, as the assertion
            // below expects.
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + " <notes>.txt");
            File.WriteAllText(file, "minutes");
            var sheet = (Worksheet)_book.Sheets.Add();
            // The first save has no attachment to write; the second, after Add, is the one whose
            // output the asserts read.
            _book.Save();
            // The size passed is 7, the length of "minutes", and appears as FileSize in the saved
            // XML.
            Connect.AttTaskPane.Add(Path.GetFileName(file), file, ((OLEObjects)sheet.OLEObjects()).Add(Filename: file), 7);
            _book.Save();

            // The document property holds the id of the custom XML part the attachments were
            // written to; the next two lines find that part by its content and compare the ids.
            string id = (string)((DocumentProperties)_book.CustomDocumentProperties)["PowerToolsAttachments"].Value;
            var part = _book.CustomXMLParts.Cast<CustomXMLPart>().Single(p => p.XML.Contains("<Attachments>"));
            Assert.Equal(id, part.Id);
            // Excel names the first embedded object "Object 1", and the ImageKey is the file's
            // extension.
            Assert.Contains($"<ShortName>{Path.GetFileName(file).Replace("<", "&lt;").Replace(">", "&gt;")}</ShortName><OleName>Object 1</OleName><ImageKey>.txt</ImageKey><FileSize>7</FileSize>", part.XML);
            // The sheet holding the OLE object takes the name AttachmentsTaskPane defines before a
            // new control reads the attachments back.
            sheet.Name = AttachmentsTaskPane.AttachmentSheetName;
            var reopened = new AttachmentsTaskPaneControl();
            // A control with its own context id has nothing of the first pane's state, so what it
            // lists is read from the workbook.
            reopened.SetContextId("another pane");
            Assert.Equal(file, reopened.Context.AttachedFiles.Single().FileName);
            Assert.Equal("Object 1", ((OLEObject)reopened.Context.AttachedFiles[0].FileObject).Name);
            File.Delete(file);
        }

        // The context menu's handlers show 021's WPF dialog, so under Mono the test runs what they call (IFSUtilities).
        [Fact]
        public void LogonAddsTheErpMenuAndPastedRowsBecomeATableWhoseSelectedRowIsCopiedBack()
        {
            // Logs on to the ERP first, since the logon event raised below is what adds the
            // context menu.
            Erp.LogOn();
            // The DocMan key with UrlGroup is written under LocalMachine before the logon event
            // and removed in the finally block, whether or not an assert fails.
            using (var key = Registry.LocalMachine.CreateSubKey(WelralinRegistry.Root + @"\DocMan"))
                key.SetValue("UrlGroup", "IFS_EE");
            try
            {
                Events.Instance.InvokeOnLogon(true);
                var menu = (CommandBarPopup)_excel.CommandBars["Cell"].FindControl(MsoControlType.msoControlPopup, null, "PowerTools", null, true);
                // The popup must hold exactly two controls, copy then paste, in that order.
                Assert.Equal(new[] { Properties.Resources.cptCopy, Properties.Resources.cptPaste }, ((CommandBarControlsClass)menu.Controls).Cast<CommandBarControl>().Select(c => c.Caption));
                var sheet = (Worksheet)(object)_book.ActiveSheet;

                // B2 is selected so the pasted table is anchored there, as the range asserted
                // below shows.
                sheet.Range["B2"].Select();
                // The copy string names the LU and view, then holds two records, each with the
                // fields Customer No and Name.
                var records = Utilities.IFSUtilities.ParseIFSString("!IFS.COPYOBJECT\n$LU=CustomerInfo\n$VIEW=CUSTOMER_INFO\n$RECORD=!\n-$1:Customer No=C1\n-$2:Name=Acme\n-\n$RECORD=!\n-$1:Customer No=C2\n-$2:Name=Beta & Co\n-\n");
                // Two fields and two records give a header row plus two data rows: B2:C2 for the
                // headers and B3:C4 for the records, hence $B$2:$C$4.
                Utilities.IFSUtilities.CreateAndFillTableForExcel(Globals.Instance.ApplicationApi, records);
                var table = sheet.ListObjects.Cast<ListObject>().Single();
                // The table's name starts with the LU from the copy string.
                Assert.StartsWith("CustomerInfo!_ID_!", table.Name);
                Assert.Equal("$B$2:$C$4", table.Range.Address);
                // Checks the headers and the second record, so "Beta & Co" keeps its ampersand
                // through the paste.
                Assert.Equal(new object[] { "Customer No", "Name", "C2", "Beta & Co" }, new[] { "B2", "C2", "B4", "C4" }.Select(a => (object)sheet.Range[a].Value));

                // With C4, a cell of the second record's row, as the active cell, the generated
                // string holds that record only.
                sheet.Range["C4"].Select();
                // The paste stored the layout in a document property named after the LU;
                // GenerateStringForIFS needs it to rebuild the header lines.
                string layout = (string)((DocumentProperties)_book.CustomDocumentProperties)["IFS_CustomerInfo"].Value;
                // Carriage returns are removed so the comparison holds with the \n-only expected
                // text.
                Assert.Equal("!IFS.COPYOBJECT\n$LU=CustomerInfo\n$VIEW=CUSTOMER_INFO\n$RECORD=!\n-$1:Customer No=C2\n-$2:Name=Beta & Co\n-\n",
                    Utilities.IFSUtilities.GenerateStringForIFS(_excel.ActiveCell, layout).Replace("\r", ""));

                Array custom = new object[0];
                // Disconnecting as the user closing must take the PowerTools popup off the Cell
                // menu, so FindControl returns null.
                _connect.OnDisconnection(ext_DisconnectMode.ext_dm_UserClosed, ref custom);
                Assert.Null(_excel.CommandBars["Cell"].FindControl(MsoControlType.msoControlPopup, null, "PowerTools", null, true));
            }
            finally
            {
                // Passing false keeps DeleteSubKeyTree from throwing when the key is already gone.
                Registry.LocalMachine.DeleteSubKeyTree(WelralinRegistry.Root + @"\DocMan", false);
            }
        }

        // A table bound to a view of the ERP: an edit on the sheet reaches the workbook's callback as a modified row.
        [Fact]
        public void EditedRowOfABoundTableReachesTheCallbackMacro()
        {
            // The class is inserted into the ERP with a bind variable, so the bound query below
            // has a row to match the sheet's row.
            var data = Erp.LogOn();
            string cls = Erp.Unique("B");
            Erp.Run(data, "begin INSERT INTO &AO.DOC_CLASS (doc_class, doc_name) VALUES (:C, 'Letters'); end;", ("C", cls));
            var sheet = (Worksheet)(object)_book.ActiveSheet;
            sheet.Range["A1:B1"].Value2 = new[] { "DOC_CLASS", "DOC_NAME" };
            sheet.Range["A2:B2"].Value2 = new[] { cls, "Letters" };
            var table = sheet.ListObjects.Add(XlListObjectSourceType.xlSrcRange, sheet.Range["A1:B2"], null, XlYesNoGuess.xlYes);
            // The macro stores the collection it is handed, so the test can read what Update
            // passed to SaveClasses.
            Bindings.BindingObject.UpdatedDataRowCollection saved = null;
            ((WorkbookClass)_book).Macros["SaveClasses"] = new Func<object, object, object>((rows, name) => saved = (Bindings.BindingObject.UpdatedDataRowCollection)rows);

            var binding = new Bindings.BindingObject.BindingObject();
            // InitializeFromLocal binds to the table's present cells; it must return true before
            // any edit is made.
            Assert.True(binding.InitializeFromLocal("select doc_class, doc_name from @APPOWNER.DOC_CLASS where doc_class = '" + cls + "'", table, "SaveClasses"));
            sheet.Range["B2"].Value = "Drawings";
            // Update hands the changed rows to the SaveClasses macro named above, which fills
            // saved.
            binding.Update();

            // Exactly one row, the edited one, must reach the macro.
            var row = (Bindings.BindingObject.UpdatedDataRow)saved.Cast<object>().Single();
            Assert.Equal(Bindings.BindingObject.RowState.MODIFY, row.RowState);
            Assert.Equal("Drawings", row["DOC_NAME"].Value);

            // The session, saved in the workbook, brings the pending change back into another binding.
            binding.SaveSession("classes");
            // A new binding is given no table; ResumeSession takes everything from the session
            // named "classes" saved in the workbook.
            var resumed = new Bindings.BindingObject.BindingObject();
            resumed.ResumeSession("classes");
            Assert.True(resumed.HasPendingChanges());
            Assert.Equal("Drawings", sheet.Range["B2"].Value);
        }

        // A row the user deleted below the edited one holds a slot in the mirror; a value a macro sets reaches the edited row's mirror row.
        [Fact]
        public void ValueSetAboveADeletedRowReachesItsOwnMirrorRow()
        {
            Erp.LogOn();
            var sheet = (Worksheet)(object)_book.ActiveSheet;
            // Three data rows, K1 to K3, in A2:B4 under the headers.
            var table = AddTable(sheet, "A1:B4", new object[,] { { "DOC_CLASS", "DOC_NAME" }, { "K1", "One" }, { "K2", "Two" }, { "K3", "Three" } });
            var binding = new Bindings.BindingObject.BindingObject();
            Assert.True(binding.InitializeFromLocal("select doc_class, doc_name from @APPOWNER.DOC_CLASS where doc_class = '" + Erp.Unique("D") + "'", table, "SaveClasses"));

            // Shrinking the table and then clearing its old last row removes K3; the binding
            // counts it as one deleted row.
            table.Resize(sheet.Range["A1:B3"]);
            sheet.Range["A4:B4"].Value = null;
            Assert.Equal(1, binding.RowCountDeleted);

            // GetRow counts data rows from 1 while the mirror's Rows count from 0, so GetRow(2) is
            // K2 and its mirror row is Rows[1].
            binding.GetRow(2)["DOC_NAME"].SetValue("Second");
            Assert.Equal("Second", binding.CurrentSession.MirrorDataTable.Rows[1]["DOC_NAME"]);
            Assert.Equal(1, binding.RowCountModified);
        }

        // Text pasted into a number column of a table bound online is put back to the mirror's numbers; pasted past the mirror's last row, it is added as a row.
        [Fact]
        public void TextPastedIntoANumberColumnIsPutBackAndPastTheLastRowIsAdded()
        {
            Erp.LogOn();
            var sheet = (Worksheet)(object)_book.ActiveSheet;
            var table = AddTable(sheet, "A1:B1", new[] { "DOC_CLASS", "AMOUNT" });
            var binding = new Bindings.BindingObject.BindingObject();
            // Initialize, not InitializeFromLocal, binds online; AMOUNT is cast to a double, so
            // the column holds numbers.
            Assert.True(binding.Initialize("select doc_class, cast(length(doc_name) as double precision) amount from @APPOWNER.DOC_CLASS where doc_class = '" + Erp.Unique("N") + "'", table, "SaveClasses"));
            // The table is grown first, so the two rows written next land inside it; RowCount
            // becomes 2.
            table.Resize(sheet.Range["A1:B3"]);
            sheet.Range["A2:B3"].Value2 = new object[,] { { "K1", 1.5 }, { "K2", 2.5 } };
            Assert.Equal(2, binding.RowCount);

            // Text written into AMOUNT is replaced by the mirror's numbers, 1.5 and 2.5, as the
            // next assert checks.
            sheet.Range["B2:B3"].Value2 = new object[,] { { "x" }, { "y" } };
            Assert.Equal(new object[] { 1.5, 2.5 }, new[] { "B2", "B3" }.Select(a => (object)sheet.Range[a].Value));

            // Grown to row 5 with only row 5 written, the table leaves row 4 blank; RowCount
            // becomes 3 and K4 is the mirror's third row, Rows[2].
            table.Resize(sheet.Range["A1:B5"]);
            sheet.Range["A5:B5"].Value2 = new object[,] { { "K4", "z" } };
            Assert.Equal(3, binding.RowCount);
            Assert.Equal("K4", binding.CurrentSession.MirrorDataTable.Rows[2]["DOC_CLASS"]);
        }

        // A row the macro marks new ("Add Row Manually") leaves the user's pending deletion of another row to be saved.
        [Fact]
        public void RowMarkedNewKeepsTheDeletionOfAnotherRow()
        {
            Erp.LogOn();
            var sheet = (Worksheet)(object)_book.ActiveSheet;
            var table = AddTable(sheet, "A1:B1", new[] { "DOC_CLASS", "DOC_NAME" });
            var binding = new Bindings.BindingObject.BindingObject();
            // objid and objversion are aliases of doc_class with no column on the sheet, so the
            // sheet shows only DOC_CLASS and DOC_NAME.
            Assert.True(binding.Initialize("select doc_class objid, doc_class objversion, doc_class, doc_name from @APPOWNER.DOC_CLASS where doc_class = '" + Erp.Unique("R") + "'", table, "SaveClasses"));
            table.Resize(sheet.Range["A1:B4"]);
            sheet.Range["A2:B4"].Value2 = new object[,] { { "K1", "One" }, { "K2", "Two" }, { "K3", "Three" } };
            // AcceptChanges takes the three rows written after Initialize as unchanged, so the row
            // removed next counts as a deletion.
            binding.AcceptChanges();
            table.Resize(sheet.Range["A1:B3"]);
            sheet.Range["A4:B4"].Value = null;
            Assert.Equal(1, binding.RowCountDeleted);

            // SetRowNew(2) marks K2 new; the counts show one new row and the deletion of K3 still
            // pending.
            Assert.True(binding.SetRowNew(2));
            Assert.Equal(1, binding.RowCountNew);
            Assert.Equal(1, binding.RowCountDeleted);
        }

        // Marking all rows modified leaves the user's pending deletion of a row to be saved, and marks every row after it.
        [Fact]
        public void AllRowsMarkedModifiedKeepTheDeletionOfARow()
        {
            Erp.LogOn();
            var sheet = (Worksheet)(object)_book.ActiveSheet;
            var table = AddTable(sheet, "A1:B4", new object[,] { { "DOC_CLASS", "DOC_NAME" }, { "K1", "One" }, { "K2", "Two" }, { "K3", "Three" } });
            var binding = new Bindings.BindingObject.BindingObject();
            Assert.True(binding.InitializeFromLocal("select doc_class, doc_name from @APPOWNER.DOC_CLASS where doc_class = '" + Erp.Unique("M") + "'", table, "SaveClasses"));
            // ListRows counts from 1, so ListRows[2] is K2; K3 moves up into row 3.
            table.ListRows[2].Delete();
            // Writing row 3's values back onto itself raises a change on the row that moved up,
            // after which one deletion is counted.
            sheet.Range["A3:B3"].Value = sheet.Range["A3:B3"].Value;
            Assert.Equal(1, binding.RowCountDeleted);

            // Afterwards K1 and K3 are the two modified rows, and the deletion of K2 is still
            // counted.
            binding.SetAllRowsModified();
            Assert.Equal(1, binding.RowCountDeleted);
            Assert.Equal(2, binding.RowCountModified);
        }

        // A cell a macro blanked with a space while events were off is read back with the row when the user edits another of its cells.
        [Fact]
        public void EditReadsBackABlankedCellWhoseMirrorValueIsEmpty()
        {
            Erp.LogOn();
            var sheet = (Worksheet)(object)_book.ActiveSheet;
            var table = AddTable(sheet, "A1:B2", new object[,] { { "DOC_CLASS", "DOC_NAME" }, { "K1", null } });
            var binding = new Bindings.BindingObject.BindingObject();
            Assert.True(binding.InitializeFromLocal("select doc_class, doc_name from @APPOWNER.DOC_CLASS where doc_class = '" + Erp.Unique("W") + "'", table, "SaveClasses"));
            // With events off the binding does not see the space, so the mirror keeps its empty
            // value for DOC_NAME.
            _excel.EnableEvents = false;
            sheet.Range["B2"].Value = " ";
            _excel.EnableEvents = true;

            // Editing DOC_CLASS reads the whole row back; the mirror's DOC_NAME becomes an empty
            // string, not the space.
            sheet.Range["A2"].Value = "K9";
            Assert.Equal(1, binding.RowCountModified);
            Assert.Equal("K9", binding.CurrentSession.MirrorDataTable.Rows[0]["DOC_CLASS"]);
            Assert.Equal(string.Empty, binding.CurrentSession.MirrorDataTable.Rows[0]["DOC_NAME"]);
        }

        // A cell a macro cleared while events were off is read back with the row when the user edits another of its cells.
        [Fact]
        public void EditReadsBackACellClearedWhileTheMirrorHoldsText()
        {
            Erp.LogOn();
            var sheet = (Worksheet)(object)_book.ActiveSheet;
            var table = AddTable(sheet, "A1:B2", new object[,] { { "DOC_CLASS", "DOC_NAME" }, { "K1", "One" } });
            var binding = new Bindings.BindingObject.BindingObject();
            Assert.True(binding.InitializeFromLocal("select doc_class, doc_name from @APPOWNER.DOC_CLASS where doc_class = '" + Erp.Unique("C") + "'", table, "SaveClasses"));
            // Events are off while B2 is cleared, so the mirror still holds "One" until the row is
            // read back.
            _excel.EnableEvents = false;
            sheet.Range["B2"].Value = null;
            _excel.EnableEvents = true;

            sheet.Range["A2"].Value = "K9";
            Assert.Equal(1, binding.RowCountModified);
            Assert.Equal("K9", binding.CurrentSession.MirrorDataTable.Rows[0]["DOC_CLASS"]);
            // A cleared cell reads back as DBNull, where the blanked cell in the test above reads
            // back as an empty string.
            Assert.Equal(DBNull.Value, binding.CurrentSession.MirrorDataTable.Rows[0]["DOC_NAME"]);
        }

        // Text typed into a number cell of the first data row is put back to the mirror's number, as in any other row.
        [Fact]
        public void TextTypedIntoANumberCellOfTheFirstRowIsPutBack()
        {
            Erp.LogOn();
            var sheet = (Worksheet)(object)_book.ActiveSheet;
            var table = AddTable(sheet, "A1:B1", new[] { "DOC_CLASS", "AMOUNT" });
            var binding = new Bindings.BindingObject.BindingObject();
            Assert.True(binding.Initialize("select doc_class, cast(length(doc_name) as double precision) amount from @APPOWNER.DOC_CLASS where doc_class = '" + Erp.Unique("F") + "'", table, "SaveClasses"));
            table.Resize(sheet.Range["A1:B3"]);
            sheet.Range["A2:B3"].Value2 = new object[,] { { "K1", 1.5 }, { "K2", 2.5 } };
            Assert.Equal(2, binding.RowCount);

            // B2 is in the first data row; the check is repeated for B3 to show both rows put
            // their number back.
            sheet.Range["B2"].Value = "x";
            Assert.Equal(1.5, (object)sheet.Range["B2"].Value);
            sheet.Range["B3"].Value = "y";
            Assert.Equal(2.5, (object)sheet.Range["B3"].Value);
        }

        // A watched column edited in a row below a deleted one hands the macro the edited row's data, its hidden OBJID among them.
        [Fact]
        public void WatchedColumnEditedBelowADeletedRowReachesTheMacroWithItsOwnRow()
        {
            Erp.LogOn();
            var sheet = (Worksheet)(object)_book.ActiveSheet;
            var table = AddTable(sheet, "A1:B1", new[] { "DOC_CLASS", "DOC_NAME" });
            Bindings.BindingObject.UpdatedDataRow watched = null;
            ((WorkbookClass)_book).Macros["SurveillanceCellValueChanged"] = new Func<object, object, object, object, object>((column, before, after, row) => watched = (Bindings.BindingObject.UpdatedDataRow)row);
            var binding = new Bindings.BindingObject.BindingObject();
            // objid comes first in the query but has no column on the sheet, so the sheet's
            // columns sit one place left of the query's.
            Assert.True(binding.Initialize("select doc_class objid, doc_class, doc_name from @APPOWNER.DOC_CLASS where doc_class = '" + Erp.Unique("S") + "'", table, "SaveClasses"));
            table.Resize(sheet.Range["A1:B4"]);
            sheet.Range["A2:B4"].Value2 = new object[,] { { "K1", "One" }, { "K2", "Two" }, { "K3", "Three" } };
            // Each row gets its hidden OBJID, I1 to I3, before AcceptChanges takes the rows as
            // unchanged.
            for (int i = 1; i <= 3; i++) binding.GetRow(i)["OBJID"].SetValue("I" + i);
            binding.AcceptChanges();
            // With DOC_NAME watched, an edit in that column calls SurveillanceCellValueChanged
            // with the column, the old and new value and the row.
            binding.Metadata["DOC_NAME"].UnderSurveillance = true;
            // ListRows[1] is K1; writing row 2's values back onto itself then raises the change
            // for K2, which moved up.
            table.ListRows[1].Delete();
            sheet.Range["A2:B2"].Value = sheet.Range["A2:B2"].Value;
            Assert.Equal(1, binding.RowCountDeleted);

            // Row 3 now holds K3, so the macro must get K3's row with OBJID I3, not the row one
            // slot above it.
            sheet.Range["A3:B3"].Value2 = new object[,] { { "K3", "Drei" } };
            Assert.Equal("I3", watched["OBJID"].Value);
            Assert.Equal("Drei", watched["DOC_NAME"].Value);
        }

        // A date pasted as Excel's number past the last row of a table whose hidden OBJID comes first is added as that date.
        [Fact]
        public void DatePastedPastTheLastRowBesideAHiddenColumnIsAddedAsADate()
        {
            Erp.LogOn();
            var sheet = (Worksheet)(object)_book.ActiveSheet;
            var table = AddTable(sheet, "A1:B1", new[] { "DOC_CLASS", "VALID_FROM" });
            var binding = new Bindings.BindingObject.BindingObject();
            // valid_from is a null timestamp, so the column's type is a date while the sheet only
            // sends numbers.
            Assert.True(binding.Initialize("select doc_class objid, doc_class, cast(null as timestamp) valid_from from @APPOWNER.DOC_CLASS where doc_class = '" + Erp.Unique("P") + "'", table, "SaveClasses"));
            table.Resize(sheet.Range["A1:B3"]);
            sheet.Range["A2:B3"].Value2 = new object[,] { { "K1", null }, { "K2", null } };
            Assert.Equal(2, binding.RowCount);

            table.Resize(sheet.Range["A1:B5"]);
            // Excel's date number lands past the last row, in row 5; the mirror must hold
            // DateTime.FromOADate of it, not the double.
            sheet.Range["A5:B5"].Value2 = new object[,] { { "K4", 45000.0 } };
            Assert.Equal(3, binding.RowCount);
            Assert.Equal(DateTime.FromOADate(45000), binding.CurrentSession.MirrorDataTable.Rows[2]["VALID_FROM"]);
        }

        // Text pasted over rows into a text column of a table whose hidden OBJID comes first is checked against that column, not the number column before it.
        [Fact]
        public void TextPastedIntoATextColumnBesideAHiddenColumnIsKept()
        {
            Erp.LogOn();
            var sheet = (Worksheet)(object)_book.ActiveSheet;
            var table = AddTable(sheet, "A1:C1", new[] { "DOC_CLASS", "AMOUNT", "DOC_NAME" });
            var binding = new Bindings.BindingObject.BindingObject();
            // After the hidden objid the query's columns are doc_class, amount and doc_name,
            // matching the sheet's A, B and C.
            Assert.True(binding.Initialize("select doc_class objid, doc_class, cast(length(doc_name) as double precision) amount, doc_name from @APPOWNER.DOC_CLASS where doc_class = '" + Erp.Unique("T") + "'", table, "SaveClasses"));
            table.Resize(sheet.Range["A1:C3"]);
            sheet.Range["A2:C3"].Value2 = new object[,] { { "K1", 1.5, "One" }, { "K2", 2.5, "Two" } };
            Assert.Equal(2, binding.RowCount);

            // DOC_NAME is a text column, so the pasted text is kept on the sheet and reaches the
            // mirror.
            sheet.Range["C2:C3"].Value2 = new object[,] { { "Uno" }, { "Dos" } };
            Assert.Equal(new object[] { "Uno", "Dos" }, new[] { "C2", "C3" }.Select(a => (object)sheet.Range[a].Value));
            Assert.Equal("Uno", binding.CurrentSession.MirrorDataTable.Rows[0]["DOC_NAME"]);

            // AMOUNT is a number column, so the text pasted here is put back to 1.5 and 2.5.
            sheet.Range["B2:B3"].Value2 = new object[,] { { "x" }, { "y" } };
            Assert.Equal(new object[] { 1.5, 2.5 }, new[] { "B2", "B3" }.Select(a => (object)sheet.Range[a].Value));
        }

        // A note the user adds to a cell is copied into its comment column on Update, also below a row whose cell has no note.
        [Fact]
        public void NoteBelowARowWithoutOneIsCopiedIntoItsCommentColumn()
        {
            Erp.LogOn();
            var sheet = (Worksheet)(object)_book.ActiveSheet;
            var table = AddTable(sheet, "A1:C1", new[] { "DOC_CLASS", "DOC_NAME", "NOTE" });
            var binding = new Bindings.BindingObject.BindingObject();
            Assert.True(binding.Initialize("select doc_class, doc_name, doc_name note from @APPOWNER.DOC_CLASS where doc_class = '" + Erp.Unique("O") + "'", table, "SaveClasses"));
            // Notes on DOC_NAME cells are to be copied into the NOTE column.
            binding.Metadata["DOC_NAME"].CommentColumnName = "NOTE";
            table.Resize(sheet.Range["A1:C3"]);
            sheet.Range["A2:C3"].Value2 = new object[,] { { "K1", "One", null }, { "K2", "Two", null } };
            // The two rows written above are taken as unchanged before the note is added.
            binding.AcceptChanges();

            // Only the second row's DOC_NAME cell gets a note; B2 has none.
            sheet.Range["B3"].AddComment("Check the second");
            // On Update the note reaches C3 on the sheet and the NOTE column of the mirror's
            // second row, Rows[1].
            binding.Update();
            Assert.Equal("Check the second", sheet.Range["C3"].Value);
            Assert.Equal("Check the second", binding.CurrentSession.MirrorDataTable.Rows[1]["NOTE"]);
        }
    }
}
