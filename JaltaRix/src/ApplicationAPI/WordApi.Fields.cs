/*
 * Inserts content at the current selection of the running Word instance: document-property fields,
 * tables of such fields, content controls for editable properties, hyperlinks and pictures.
 * AddField branches on its argument. A list of rows becomes a bordered table with one DOCPROPERTY
 * field per cell. A single property becomes a content control when its name is in
 * EditableProperties, a tagged rich-text control when its value is over length and the user
 * agrees, or otherwise a plain DOCPROPERTY field. AddField and AddMediaItem do nothing when
 * _infoCurrent is read-only, and the GetDocumentInfo overloads set _silent before delegating.
 */
using Welralin.Fnd.Base;
using Welralin.Fnd.Globals;
using WelralinFndWPF;
using WelralinFndWPF.Controls;
using Document = Microsoft.Office.Interop.Word.Document;
using Microsoft.Office.Interop.Word;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;
using MessageBox = System.Windows.MessageBox;
using Welralin.Fnd.Library;
using Welralin.Fnd.Office;
using JaltaRix.Properties;
using JaltaRix.Controls.Dialogs;
using Application = System.Windows.Application;
using Clipboard = System.Windows.Clipboard;

namespace JaltaRix.ApplicationAPI
{
    public partial class WordApi : WelralinBaseApi, IApplicationApi
    {
        /// <summary>
        /// The argument must be either a List&lt;List&lt;WelralinDocProperty&gt;&gt; or a
        /// WelralinDocProperty; any other type fails at the cast that builds fieldCode, which sits
        /// outside every try block.
        /// </summary>
        public void AddField(object field)
        {

            // A null _infoCurrent does not block insertion; only a present, read-only one does.
            if (_infoCurrent != null && _infoCurrent.IsReadOnly) return;

            if (field is List<List<WelralinDocProperty>>)
            {

                var fields = (List<List<WelralinDocProperty>>)field;

                var rowCount = fields.Count;
                // The column count comes from the first row only. With rows of 3 and 2 items, the
                // third cell of row two throws inside the per-cell try and stays empty, while
                // extra items in a longer row are ignored.
                if (rowCount == 0) return;
                var colCount = fields[0].Count;
                var tbl = ((Microsoft.Office.Interop.Word._Document)_appWord.ActiveDocument).Tables.Add(_appWord.Selection.Range, rowCount,
                    colCount);

                tbl.Borders.InsideLineStyle = Microsoft.Office.Interop.Word.WdLineStyle.wdLineStyleSingle;
                tbl.Borders.OutsideLineStyle = Microsoft.Office.Interop.Word.WdLineStyle.wdLineStyleSingle;
                tbl.AllowPageBreaks = true;
                // The table is sized to the window width rather than to its contents.
                tbl.AutoFitBehavior(Microsoft.Office.Interop.Word.WdAutoFitBehavior.wdAutoFitWindow);


                for (int row = 0; row < rowCount; row++)
                {
                    for (int col = 0; col < colCount; col++)
                    {
                        // A failure in one cell is swallowed so the remaining cells are still
                        // filled.
                        try
                        {
                            object cellFieldCode = string.Format("DOCPROPERTY \"{0}\"", fields[row][col].Name);
                            // Word tables are 1-based, so the zero-based loop indexes are shifted
                            // by one.
                            var rng = tbl.Rows[row + 1].Cells[col + 1].Range;
                            // The range is collapsed to its start so the field is inserted into
                            // the cell instead of replacing the cell's range.
                            rng.End = rng.Start;
                            var myField = _appWord.Selection.Fields
                                    .Add(rng, Type.Missing, ref cellFieldCode, Type.Missing);

                            // The new field shows its code or its result to match the window's
                            // current ShowFieldCodes view.
                            myField.ShowCodes =
                                _appWord.ActiveWindow.View.ShowFieldCodes;
                        }
                        catch
                        {
                        }

                    }
                }
                // The table path ends here, so nothing below treats field as a single property.
                return;
            }

            // This code is used by the plain-field paths, including the fallback after a failed
            // content-control insertion.
            object fieldCode = "DOCPROPERTY \"" + ((WelralinDocProperty)field).Name + "\"";

            if (EditableProperties.Contains(((WelralinDocProperty)field).Name))
            {
                // EnableEvents stays false while the control is inserted and filled, and every
                // exit from this branch sets it back to true.
                EnableEvents = false;
                AddFieldOrClear = true;
                var rng = _appWord.Selection.Range;
                object reference = rng;
                ContentControl control;
                try
                {
                    // The letter date gets a date-picker control; every other editable property
                    // gets a rich-text control.
                    if (((WelralinDocProperty)field).Name == DocLetterDate)
                    {
                        control = rng.ContentControls.Add(
                        Microsoft.Office.Interop.Word.WdContentControlType.wdContentControlDate, ref reference);
                    }
                    else
                    {
                        control = rng.ContentControls.Add(
                       Microsoft.Office.Interop.Word.WdContentControlType.wdContentControlRichText, ref reference);
                    }
                }
                catch (Exception ex)
                {

                    // Only this error message offers the plain-field fallback; any other exception
                    // is reported to the user with its message.
                    if (ex.Message.Contains("The method or operation is not implemented"))
                    {
                        // The icon depends on _officeVersion: values below 15 show the 2010 logo,
                        // others the 2013 logo.
                        var dlgResult = new WelralinDialog(Resources.lblDocumentFormatHeader,
                            Resources.lblDocumentFormatExplanation 
                            + "\n\n" 
                            + Resources.lblDocumentFormatOptions)
                        {
                            DialogIcon =
                                new BitmapImage(
                                    new Uri(
                                        @"pack://application:,,,/JaltaRix;component/Resources/" +
                                        (_officeVersion < 15 ? "WordLogo2010.png" : "WordLogo2013.png"),
                                        UriKind.RelativeOrAbsolute))
                        };

                        dlgResult.Buttons = new[] { dlgResult.OkButton, dlgResult.CancelButton };
                        // Only OK inserts the plain DOCPROPERTY field; Cancel leaves the document
                        // unchanged.
                        if (dlgResult.ShowDialog() == true)
                        {
                            try
                            {
                                var myField = _appWord.Selection.Fields
                                    .Add(_appWord.Selection.Range, Type.Missing, ref fieldCode,
                                        Type.Missing);
                                // In this fallback a null property leaves ShowCodes at Word's
                                // default. In the non-editable paths a null property follows the
                                // view instead.
                                if (!((WelralinDocProperty)field).IsNull)
                                {
                                    // Traced through both arms, ShowCodes always ends up equal to
                                    // the view's ShowFieldCodes. An empty value with codes hidden
                                    // gives false, and every other case copies the view.
                                    if (String.IsNullOrEmpty(((WelralinDocProperty)field).Value.ToString())
                                        && !_appWord.ActiveWindow.View
                                            .ShowFieldCodes)
                                    {
                                        myField.ShowCodes = false;
                                    }
                                    else
                                    {
                                        myField.ShowCodes =
                                            _appWord.ActiveWindow.View
                                                .ShowFieldCodes;
                                    }
                                }
                            }
                            catch
                            {
                            }

                            EnableEvents = true;
                        }
                    }
                    else
                    {
                        OfficeDialog.ShowMessage(string.Format(Resources.msgAddContentControlError, ex.Message), null,
                            MessageBoxButton.OK, null, null, WelralinDialog.MessageBoxIcon.Error);
                    }
                    EnableEvents = true;
                    return;
                }

                // The Title carries the property name, which ties the control back to its document
                // property.
                control.Title = ((WelralinDocProperty)field).Name;
                control.SetPlaceholderText(Text: Resources.AddFieldEditablePropertyDefaultText);
                // Every editable property other than the document title shows its own value, or
                // empty text when IsNull.
                if (((WelralinDocProperty)field).Name != DocTitleInfoName)
                {
                    var txt = ((WelralinDocProperty)field).IsNull
                        ? String.Empty
                        : ((WelralinDocProperty)field).Value.ToString();
                    control.Range.Text = txt;
                }
                else
                {
                    // The title comes from _infoCurrent.DocTitleInfo. If that is empty,
                    // GetDocTitleInfo() is used; if _infoCurrent is null, txt is null and the
                    // property value below is used.
                    var txt = _infoCurrent != null && String.IsNullOrEmpty(_infoCurrent.DocTitleInfo)
                        ? _infoCurrent?.GetDocTitleInfo()
                        : _infoCurrent?.DocTitleInfo;
                    if (String.IsNullOrEmpty(txt))
                    {
                        txt = ((WelralinDocProperty)field).IsNull
                            ? String.Empty
                            : ((WelralinDocProperty)field).Value.ToString();
                    }
                    control.Range.Text = txt;
                }
                EnableEvents = true;
                return;
            }

            // Any failure while inserting the non-editable property is swallowed, leaving the
            // selection as it was at the point of failure.
            try
            {
                //if field is not editable, just add an plain field
                if (((WelralinDocProperty)field).MaxLengthExceeded)
                {
                    // Yes inserts the value as literal text in a control tagged EXCEEDLENGTH. No
                    // falls back to a normal DOCPROPERTY field.
                    if (
                        OfficeDialog.ShowMessage(
                            Resources.propertyLengthExceeds_Question,
                            null,
                            MessageBoxButton.YesNo,
                            null,
                            null,
                            WelralinDialog.MessageBoxIcon.Question) == MessageBoxResult.Yes)
                    {
                        var rng = _appWord.Selection.Range;
                        object reference = rng;
                        var control = rng.ContentControls.Add(
                            Microsoft.Office.Interop.Word.WdContentControlType.wdContentControlRichText, ref reference);

                        control.Title = ((WelralinDocProperty)field).Name;
                        // The EXCEEDLENGTH tag marks controls holding a copied value rather than a
                        // live field.
                        control.Tag = "EXCEEDLENGTH";
                        control.Range.Text = ((WelralinDocProperty)field).Value.ToString();

                    }
                    else
                    {
                        var myField = _appWord.Selection.Fields
                            .Add(_appWord.Selection.Range, Type.Missing, ref fieldCode,
                                Type.Missing);

                        if (!((WelralinDocProperty)field).IsNull)
                        {
                            if (String.IsNullOrEmpty(((WelralinDocProperty)field).Value.ToString())
                                && !_appWord.ActiveWindow.View.ShowFieldCodes)
                            {
                                myField.ShowCodes = false;
                            }
                            else
                            {
                                myField.ShowCodes =
                                    _appWord.ActiveWindow.View.ShowFieldCodes;
                            }
                        }
                        else
                        {
                            // A null property simply follows the window's field-code view.
                            myField.ShowCodes =
                                _appWord.ActiveWindow.View.ShowFieldCodes;
                        }
                    }
                }
                else
                {
                    // A value within the length limit always becomes a plain DOCPROPERTY field.
                    var myField = _appWord.Selection.Fields
                        .Add(_appWord.Selection.Range, Type.Missing, ref fieldCode, Type.Missing);


                    if (!((WelralinDocProperty)field).IsNull)
                    {
                        if (String.IsNullOrEmpty(((WelralinDocProperty)field).Value.ToString()) &&
                            !_appWord.ActiveWindow.View.ShowFieldCodes)
                        {
                            myField.ShowCodes = false;
                        }
                        else
                        {
                            myField.ShowCodes =
                                _appWord.ActiveWindow.View.ShowFieldCodes;
                        }
                    }
                    else
                    {
                        myField.ShowCodes =
                            _appWord.ActiveWindow.View.ShowFieldCodes;
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Inserts a hyperlink over the current selection. When isDynamic is true, the SubAddress
        /// carries the marker WELRALIN_SUPPORTED_HYPERLINK; otherwise Type.Missing leaves the
        /// SubAddress unset.
        /// </summary>
        public void AddHyperLink(string text, string url, string toolTip, bool isDynamic)
        {
            Hyperlinks linkColl = _appWord.ActiveWindow.Selection.Hyperlinks;

            linkColl.Add(
                _appWord.Selection.Range, Address: url,
                SubAddress: isDynamic ? "WELRALIN_SUPPORTED_HYPERLINK" : Type.Missing,
                ScreenTip: toolTip, TextToDisplay: text);
        }

        /// <summary>
        /// Inserts the picture file inline at the selection unless the selection lies inside a
        /// SIGNATURE content control. The file is deleted afterwards in both cases, so the caller
        /// hands over a file it no longer needs.
        /// </summary>
        public void AddMediaItem(string picPath, ConnectedObject conObj)
        {
            if (_infoCurrent != null && _infoCurrent.IsReadOnly) return;

            bool isSig = false;

            // The loop scans every content control without stopping early; one matching control is
            // enough to set isSig.
            foreach (
                Microsoft.Office.Interop.Word.ContentControl c in
                    _appWord.Selection.Document.ContentControls.Cast
                        <Microsoft.Office.Interop.Word.ContentControl>())
            {
                // The end test allows one character past the control. For a control spanning 10 to
                // 20, a selection from 15 to 21 still counts as inside it.
                if (c.Range.Start <= _appWord.Selection.Range.Start
                    && _appWord.Selection.Range.End <= (c.Range.End + 1) &&
                    string.Equals(c.Tag, "SIGNATURE"))
                {
                    isSig = true;
                }
            }

            if (!isSig)
            {
                // The shape title is the object's Lu_Name followed by ";ADDOMEDIA", so Lu_Name
                // "Logo" gives "Logo;ADDOMEDIA".
                _appWord.Selection.InlineShapes.AddPicture(picPath, Type.Missing,
                    Type.Missing, Type.Missing).Title = $"{conObj.Lu_Name}{";"}{"ADDOMEDIA"}";
            }

            // Deletion runs even when a signature control blocked the insertion.
            File.Delete(picPath);

        }


        /// <summary>
        /// Clears _silent and reads the active document.
        /// </summary>
        public bool GetDocumentInfo()
        {
            _silent = false;
            return GetDocumentInfo(_appWord.ActiveDocument);
        }

        /// <summary>
        /// Uses the given silent flag on the active document.
        /// </summary>
        public bool GetDocumentInfo(bool silent)
        {
            _silent = silent;
            return GetDocumentInfo(_appWord.ActiveDocument);
        }

        /// <summary>
        /// A null doc falls back to the active document; _silent is set before delegating, so the
        /// delegate sees it.
        /// </summary>
        public bool GetDocumentInfo(Document doc, bool silent)
        {
            _silent = silent;
            return GetDocumentInfo(doc ?? _appWord.ActiveDocument);
        }
    }
}
