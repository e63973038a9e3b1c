/*
 * Copies a template into the user's local folder under the requested title. After the inherited
 * create-and-check-out flow, ProcessTemplate renames the checked-out file to DOC_TITLE plus its
 * original extension, asking before it overwrites an existing file. It then writes every CP_
 * parameter into the renamed file as a custom property.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using Welralin.Fnd.Library;
using Welralin.Fnd.Base;
using WelralinFndWPF.Controls;
using WelralinFndWPF.Notifications;
using JaltaRix;
using Oas.Helpers;

namespace Oas.Commands
{
    public class GetTemplateCommand : CreateAndCheckoutCommand
    {
        public GetTemplateCommand(Dictionary<string, string> parameters, DataAccess da, string[] args)
            : base("GET_TEMPLATE", parameters, da, args)
        {
            
        }

        /// <summary>
        /// Checks all four mandatory values and collects every missing one into a single message,
        /// so the user sees them together; returns false if any of them is empty.
        /// </summary>
        protected override bool IsValidCommandParameters()
        {
            string errorMessage = string.Empty;
            if (string.IsNullOrEmpty(this.DocClass))
            {
                errorMessage += $"DOC_CLASS {Oas.Properties.Resources.IsMandatory};\n";
            }
            if (string.IsNullOrEmpty(this.DocFormat))
            {
                errorMessage += $"DOC_FORMAT {Oas.Properties.Resources.IsMandatory};\n";
            }
            if (string.IsNullOrEmpty(this.DocLanguage))
            {
                errorMessage += $"DOC_LANGUAGE {Oas.Properties.Resources.IsMandatory};\n";
            }
            if (string.IsNullOrEmpty(this.DocTitle))
            {
                errorMessage += $"DOC_TITLE {Oas.Properties.Resources.IsMandatory};\n";
            }
            
            if (!string.IsNullOrEmpty(errorMessage))
            {
                WelralinDialog.ShowMessage($"{errorMessage}\nPassed args:\n{this.Args.Aggregate(string.Empty, (current, s) => current + " " + s)}");
            }

            return string.IsNullOrEmpty(errorMessage);            
        }

        protected override bool ProcessTemplate(ref WelralinDocumentInfo doc, Notification notification, bool unsafeMode = false)
        {
            // The new name keeps the extension of the checked-out file, for example ".docx", and
            // is placed in the same local folder.
            string createdFileName = this.DocTitle.MakeValidFileName() + Path.GetExtension(doc.LocalFileName);
            string createdDocFullFileName = Path.Combine(doc.LocalPath, createdFileName);
            
            string dontWarningRegistryValue = WelralinRegistry.ReadCurrentUser("Configuration", "DontShowWarnTemplateFile");
            MessageBoxResult dialogResult = MessageBoxResult.None;
            
            if (File.Exists(createdDocFullFileName))
            {
                // The prompt is skipped only when the stored value is exactly "True". Any answer
                // other than Yes leaves the checked-out file untouched and returns false.
                if (dontWarningRegistryValue != "True")
                {
                    dialogResult = 
                        WelralinDialog.ShowMessage(
                            string.Format(Properties.Resources.questionOverwriteTemplate, createdFileName, doc.LocalPath),
                            null, 
                            MessageBoxButton.YesNo,
                            null, 
                            WelralinDialog.MessageBoxIcon.Question, 
                            "DontShowWarnTemplateFile"
                        );
                    if (dialogResult != MessageBoxResult.Yes)
                    {
                        return false;
                    }
                }
                // An IOException while deleting is reported with the file-is-open warning and
                // aborts; other exceptions are not caught here.
                try
                {
                    File.Delete(createdDocFullFileName);
                }
                catch (IOException)
                {
                    WelralinDialog.ShowMessage(string.Format(Properties.Resources.warningFileIsOpened, createdFileName));
                    return false;
                }
            }
            // LocalFileName is updated after the move so that doc points at the renamed file.
            File.Move(doc.FullFileName, createdDocFullFileName);
            doc.LocalFileName = createdFileName;

            UpdateOrInsertCustomProperties(createdDocFullFileName);

            return true;
        }

        private void UpdateOrInsertCustomProperties(string fileName)
        {
            Dictionary<string, string> customProperties = GetCustomPropertiesDict();
            var customPropertiesService = new CustomPropertiesService();
            customPropertiesService.UpdateOrInsertProperties(fileName, customProperties);
        }

        /// <summary>
        /// The CP_ prefix is matched ignoring case but stripped without changing the rest, so
        /// cp_Author becomes Author. Two keys such as CP_A and cp_A both map to A, and Add then
        /// throws.
        /// </summary>
        private Dictionary<string, string> GetCustomPropertiesDict()
        {
            Dictionary<string, string> result = new Dictionary<string, string>();
            var prefix = "CP_";

            foreach (var item in Parameters)
            {
                if (item.Key.ToUpper().StartsWith(prefix))
                {
                    var key = item.Key.Remove(0, prefix.Length);
                    result.Add(key, item.Value);
                }
            }

            return result;
        }
    }
}
