/*
 * Turns a checked-out PDF template into a filled document. ProcessTemplate checks the document in
 * as PRELIMINARY, checks it out again and calls PopulateTemplate. PopulateTemplate reads the
 * custom properties, fills AcroForm fields from them, then runs any embedded SQL and fills fields
 * from the first result row. It writes the output to a new local file, which ProcessTemplate moves
 * back over the checked-out path. The PDF helpers share the _pdfStamper field, which is only valid
 * while PopulateTemplate's using block is open.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using Welralin.Fnd.Library;
using Welralin.Fnd.Base;
using WelralinFndWPF.Controls;
using WelralinFndWPF.Notifications;
using JaltaRix;
using JaltaRix.ApplicationAPI;
using JaltaRix.Helpers;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Oas.Helpers;

namespace Oas.Commands
{
    public class CreatePdfCommand : CreateAndCheckoutCommand
    {
        /// <summary>
        /// Null until LockFields is first read, so the LOCK parameter is parsed once per command.
        /// </summary>
        private LockFields? _lockFields;

        public LockFields LockFields
        {
            get
            {
                if (_lockFields == null)
                {
                    // A missing or unrecognized LOCK value leaves result at the enum's default,
                    // and that default is cached like a parsed value.
                    Enum.TryParse(Functions.GetValue(this.Parameters, "LOCK"), true, out LockFields result);
                    _lockFields = result;
                }
                return _lockFields.Value;
            }
        }

        public CreatePdfCommand(Dictionary<string, string> parameters, DataAccess da, string[] args)
            : base("CREATE_PDF", parameters, da, args)
        {
        }

        protected override bool ProcessTemplate(ref WelralinDocumentInfo doc, Notification notification, bool unsafeMode = false)
        {
            bool result = false;
            // Every early failure below shows a dialog and returns false, so the caller only needs
            // the boolean.
            if (this.da.CreateAndCheckInDocument(doc, "PRELIMINARY", string.Empty, out bool _, false, unsafeMode))
            {
                notification.Message = Oas.Properties.Resources.toastDetailsCheckIn;
                // Removes the local copy that was just checked in, so the checkout below gets its
                // own file.
                DeleteFile(doc.FullFileName);
                this.da.SetLanguage(doc, doc.Language);
                // Cleared so CheckOut assigns a fresh local name, which the code below captures as
                // prevFileName.
                doc.LocalFileName = string.Empty;
                if (this.da.CheckOut(ref doc))
                {
                    notification.Message = Oas.Properties.Resources.toastDetailsCheckOut;
                    string prevFileName = doc.LocalFileName;
                    string docName = doc.FullFileName;
                    // PopulateTemplate may point doc at a different local file, so docName keeps
                    // the checked-out path for the comparison after it.
                    if (PopulateTemplate(doc))
                    {
                        notification.Subheading = Oas.Properties.Resources.toastHeaderDocument;
                        notification.Message = Oas.Properties.Resources.toastDetailsTemplatePopulated;
                        result = true;
                    }
                    else
                    {
                        WelralinDialog.ShowMessage(Oas.Properties.Resources.warningTemplatePopulate);
                    }
                    if (doc.FullFileName != docName)
                    {
                        // Only a populated output replaces the checked-out file; a failed or missing one is removed and the original kept.
                        if (result)
                        {
                            DeleteFile(docName);
                            File.Move(doc.FullFileName, docName);
                        }
                        else
                        {
                            DeleteFile(doc.FullFileName);
                        }
                        // Restores the original local name, so doc again points at docName, which
                        // now holds the populated output when result is true.
                        doc.LocalFileName = prevFileName;
                    }
                }
                else
                {
                    WelralinDialog.ShowMessage(Oas.Properties.Resources.warningCheckOutDocument);
                }
            }
            else
            {
                WelralinDialog.ShowMessage($"{Oas.Properties.Resources.warningCheckInDocument}{Environment.NewLine}{this.da.GetLastError()}");
            }
            return result;
        }

        /// <summary>
        /// Does nothing when the file is absent, so callers can delete paths that may never have
        /// been created.
        /// </summary>
        private static void DeleteFile(string filePath)
        {
            if (File.Exists(filePath))
            {
                File.Delete(filePath);
            }
        }

        #region PDF manipulations

        /// <summary>
        /// Set only inside PopulateTemplate's using block; SetFieldValue, LockField and
        /// PutSignatureImage dereference it, so they must only run within that block.
        /// </summary>
        private PdfStamper _pdfStamper;

        /// <summary>
        /// Returns false, with a dialog already shown, when the properties can't be read or any
        /// step throws. On failure the output file may still exist under the new name, and
        /// ProcessTemplate deletes it.
        /// </summary>
        private bool PopulateTemplate(WelralinDocumentInfo doc)
        {
            PdfPropertiesProvider customProperties = GetCustomProperties(doc);
            bool result = customProperties != null;

            if (result)
            {
                PdfReader pdfReader = null;
                try
                {
                    // The reader opens the current path before UpdateLocalFileName changes it, so
                    // the stamped output goes to a separate file rather than over its own source.
                    pdfReader = new PdfReader(doc.FullFileName);
                    UpdateLocalFileName(doc);
                    using (FileStream outputFileStream = new FileStream(doc.FullFileName, FileMode.Create))
                    using (PdfStamper pdfStamper = this._pdfStamper = new PdfStamper(pdfReader, outputFileStream))
                    {
                        // Custom properties go first, so a query column with the same field name
                        // overwrites the property's value.
                        ApplyCustomProperties(customProperties.Properties.CustomProperties);
                        string sqlQuery = PopAttachment(pdfReader, "sql.txt");
                        // Result discarded: popping removes this attachment from the output, the
                        // same way sql.txt is removed.
                        PopAttachment(pdfReader, "properties.xml");
                        if (!string.IsNullOrEmpty(sqlQuery))
                        {
                            sqlQuery = ReplaceQueryByParameters(sqlQuery);
                            ApplyQuery(sqlQuery);
                        }
                        // With All, iTextSharp flattens every field. With Filled, it flattens only
                        // the fields named through PartialFormFlattening in LockField.
                        this._pdfStamper.FormFlattening = LockFields == LockFields.Filled || LockFields == LockFields.All;
                        pdfReader.RemoveUnusedObjects();
                    }
                }
                catch (Exception ex)
                {
                    WelralinDialog.ShowMessage($"{ex}\nPassed args:\n{this.Args.Aggregate(string.Empty, (current, s) => current + " " + s).Trim()}\nExample:\n{Oas.Properties.Resources.exampleCommand}", icon: WelralinDialog.MessageBoxIcon.Information);
                    result = false;
                }
                finally
                {
                    pdfReader?.Close();
                }
            }

            return result;
        }

        /// <summary>
        /// Returns null after showing the exception, which makes PopulateTemplate stop before
        /// touching the file. The finally block closes the PDF in both cases.
        /// </summary>
        private PdfPropertiesProvider GetCustomProperties(WelralinDocumentInfo doc)
        {
            PdfPropertiesProvider pdfPropertiesProvider;

            PdfApplication pdf = new PdfApplication();
            try
            {
                PdfApi pdfApi = (PdfApi)Globals.Instance.CreateApplicationApi(pdf);
                pdf.OpenFile(doc.FullFileName);
                pdfApi.SetDocumentInfoSequentially();
                pdfPropertiesProvider = pdf.CustomProperties;
            }
            catch (Exception ex)
            {
                WelralinDialog.ShowMessage($"{ex}\nPassed args:\n{this.Args.Aggregate(string.Empty, (current, s) => current + " " + s).Trim()}\nExample:\n{Oas.Properties.Resources.exampleCommand}", icon: WelralinDialog.MessageBoxIcon.Information);
                pdfPropertiesProvider = null;
            }
            finally
            {
                pdf.CloseFile();
            }

            return pdfPropertiesProvider;
        }

        /// <summary>
        /// Подбирает имя локального файла по названию документа, при совпадении с существующим файлом добавляя к названию номер
        /// </summary>
        /// <param name="doc">Документ, у которого обновляются название и имя локального файла</param>
        private static void UpdateLocalFileName(WelralinDocumentInfo doc)
        {
            // Keeps the tail of the local name starting at " (" plus the class, so only the title
            // part before it changes.
            int dotPosition = doc.LocalFileName.IndexOf(" (" + doc.Class, StringComparison.Ordinal);
            string attachedString = doc.LocalFileName.Substring(dotPosition);
            string oldTitle = doc.Title;
            int i = 0;
            // Tries "Title", then "Title 1", "Title 2" and so on until no file exists at that
            // path, giving up after 255 tries.
            do
            {
                if (i > 0)
                {
                    doc.Title = $"{oldTitle} {i}";
                }

                doc.LocalFileName = $"{doc.Title}{attachedString}";
                i++;
            }
            while (File.Exists(doc.FullFileName) && i < byte.MaxValue);

            // When the cap is reached, the plain title is used even though that file may exist.
            if (i == byte.MaxValue)
            {
                doc.Title = oldTitle;
                doc.LocalFileName = $"{doc.Title}{attachedString}";
            }
        }

        /// <summary>
        /// Returns the attachment's text, or null when it is absent. A found attachment is removed
        /// from the reader's embedded-file list, so it doesn't appear in the stamped output.
        /// </summary>
        private static string PopAttachment(PdfReader pdfReader, string attachmentName)
        {
            string result = null;

            var root = pdfReader.Catalog;
            var document = root?.GetAsDict(PdfName.Names);
            var embeddedFiles = document?.GetAsDict(PdfName.Embeddedfiles);
            // The Names array alternates name and file specification, so j steps by 2 and the
            // filespec sits at j + 1.
            var filespecs = embeddedFiles?.GetAsArray(PdfName.Names);
            if (filespecs != null)
            {
                for (int j = 0; j < filespecs.Size; j += 2)
                {
                    var filespec = filespecs.GetAsDict(j + 1);
                    var refs = filespec?.GetAsDict(new PdfName("EF"));
                    if (refs != null)
                    {
                        foreach (var name in refs.Keys)
                        {
                            // Compares the filename stored in the filespec under the same key as
                            // the EF entry, such as F or UF, ignoring case.
                            if (filespec.GetAsString(name).ToString().Equals(attachmentName, StringComparison.OrdinalIgnoreCase))
                            {
                                var indRef = refs.GetAsIndirectObject(name);
                                var file = indRef == null ? null : (PrStream)PdfReader.GetPdfObject(indRef);
                                if (file != null)
                                {
                                    result = PdfReader.GetStreamBytes(file).ToText();
                                    // Removing at j twice drops both the name and the filespec of
                                    // the pair.
                                    filespecs.Remove(j);
                                    filespecs.Remove(j);
                                    break;
                                }
                            }
                        }

                        if (!string.IsNullOrEmpty(result))
                        {
                            break;
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// For each PARAM_ parameter, replaces its &amp;name token in the query, ignoring case.
        /// Example: PARAM_ID=42 turns "where id = &amp;ID" into "where id = 42". The trailing \b
        /// leaves "&amp;IDX" untouched.
        /// </summary>
        private string ReplaceQueryByParameters(string query)
        {
            string result = query;
            foreach (KeyValuePair<string, string> item in this.Parameters.Where(i => i.Key.StartsWith("PARAM_")))
            {
                string parameterName = item.Key.Remove(0, "PARAM_".Length);
                string pattern = $@"&\b{parameterName}\b";
                result = Regex.Replace(result, pattern, item.Value, RegexOptions.IgnoreCase);
            }

            return result;
        }

        private void ApplyCustomProperties(IEnumerable<PdfCustomProperty> customProperties)
        {
            foreach (PdfCustomProperty property in customProperties)
            {
                // Errors are swallowed per property, so one bad field doesn't stop the rest from
                // being filled.
                try
                {
                    string fieldName = property.Name;
                    object value = property.Value;
                    SetFieldValue(fieldName, value);
                }
                catch (Exception)
                {
                    // ignored
                }
            }
        }

        /// <summary>
        /// Only the first row is used; each column name is taken as a form field name. An empty
        /// result leaves the fields unchanged, and exceptions reach PopulateTemplate's handler.
        /// </summary>
        private void ApplyQuery(string query)
        {

            DataTable dt = this.da.RunSqlQuery(query);
            if (dt != null)
            {
                if (dt.Rows.Count > 0)
                {
                    DataRow dr = dt.Rows[0];
                    foreach (DataColumn column in dt.Columns)
                    {
                        string fieldName = column.ColumnName;
                        object value = dr[fieldName];

                        SetFieldValue(fieldName, value);
                    }
                }
                dt.Dispose();
            }
        }

        private void SetFieldValue(string fieldName, object value)
        {
            // iTextSharp's AcroFields returns 0 for a name that isn't a field, which matches no
            // case and no lock.
            int fieldType = this._pdfStamper.AcroFields.GetFieldType(fieldName);
            switch (fieldType)
            {
                // List and combo fields: a comma-separated value such as "A,B" selects both
                // options.
                case 5:
                case 6:
                    {
                        string[] values = value.SafeToString().Split(',');
                        this._pdfStamper.AcroFields.SetListSelection(fieldName, values);
                        break;
                    }
                // Signature field: the value is passed as bytes to SignatureManager, and the
                // resulting image is stamped in place of the field.
                case 7:
                    {
                        byte[] imageData = SignatureManager.GetSignatureImageData(value as byte[]);
                        PutSignatureImage(fieldName, imageData);
                        break;
                    }
                // Checkbox, radio and text fields take the value's string form.
                case 2:
                case 3:
                case 4:
                    this._pdfStamper.AcroFields.SetField(fieldName, value.SafeToString());
                    break;
            }

            LockField(fieldType, fieldName);
        }

        /// <summary>
        /// Only the types 2 to 6 are marked for partial flattening, and only in Filled mode;
        /// signature fields are removed instead.
        /// </summary>
        private void LockField(int fieldType, string fieldName)
        {
            if (LockFields == LockFields.Filled && fieldType >= 2 && fieldType <= 6)
            {
                this._pdfStamper.PartialFormFlattening(fieldName);
            }
        }

        /// <summary>
        /// Draws the image at every widget of the field. The field is removed even when no image
        /// data was produced.
        /// </summary>
        private void PutSignatureImage(string fieldName, byte[] imageData)
        {
            if (imageData != null)
            {
                // The LGPL iTextSharp gives each position as five numbers: page, left, bottom, right, top.
                float[] signaturePositions = this._pdfStamper.AcroFields.GetFieldPositions(fieldName) ?? new float[0];
                // The p + 4 bound skips a trailing incomplete group of five numbers.
                for (int p = 0; p + 4 < signaturePositions.Length; p += 5)
                {
                    Rectangle position = new Rectangle(signaturePositions[p + 1], signaturePositions[p + 2], signaturePositions[p + 3], signaturePositions[p + 4]);
                    Image image = Image.GetInstance(imageData);
                    image.ScaleToFit(position.Width, position.Height);
                    // Centres the scaled image inside the widget rectangle. Example: a 100×40 box
                    // at left 0 and bottom 0 with an image scaled to 50×40 is placed at x 25, y 0.
                    image.SetAbsolutePosition((position.Right + position.Left - image.ScaledWidth) / 2, (position.Top + position.Bottom - image.ScaledHeight) / 2);
                    this._pdfStamper.GetOverContent((int)signaturePositions[p]).AddImage(image);
                }
            }
            this._pdfStamper.AcroFields.RemoveField(fieldName);
        }

        #endregion
    }
}
