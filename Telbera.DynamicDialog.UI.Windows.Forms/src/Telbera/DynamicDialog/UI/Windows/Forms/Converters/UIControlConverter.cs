/*
 * Maps dialog control metadata to Windows Forms controls and back. ConvertType builds a control
 * from a UIControl. It uses the strong Type when one is set and otherwise switches on the TypeName
 * string. Anything it does not recognise becomes the red placeholder from GetUnsupportedControl.
 * ConvertControlType goes the other way, turning a control's exact runtime type into the name
 * string used for weak typing. GetLabelControl makes the caption that accompanies an input
 * control.
 */
using Telbera.DynamicDialog.Models;
using Telbera.DynamicDialog.UI.Windows.Forms.Controls;
using System;
using System.Windows.Forms;

namespace Telbera.DynamicDialog.UI.Windows.Forms.Converters
{
    public class UIControlConverter : IUIControlConverter<Control>
    {
        /// <summary>
        /// The label's Name is the key plus a suffix, so key "title" gives "title_label". This
        /// keeps it distinct from the input control, which ConvertType names with the bare key.
        /// </summary>
        public Control GetLabelControl(UIControl dynamicControl)
        {
            Control ctrl = new Label()
            {
                Name = string.Format("{0}_label", dynamicControl.Key),
                Text = dynamicControl.Label,
            };

            return ctrl;
        }

        /// <summary>
        /// Matches by exact type equality, so a subclass of a listed control is not recognised and
        /// yields "unknown_control". A plain TextBox maps to typeof(string).Name, which is
        /// "String", and the numeric box maps to "Int32", unlike the lowercase names of the other
        /// entries.
        /// </summary>
        public string ConvertControlType(Type control)
        {
            if (control == typeof(TextBox))
                return typeof(string).Name;
            if (control == typeof(NumericTextBoxControl))
                return typeof(int).Name;
            if (control == typeof(TwoColumnLovControl))
                return "lov";
            if (control == typeof(DocumentClassFormatControl))
                return "doc_class";
            if (control == typeof(DocumentFormatControl))
                return "doc_format";
            if (control == typeof(WorkPackageControl))
                return "work_package";
            if (control == typeof(CheckInButtonsControl))
                return "check_in_buttons";
            if (control == typeof(CheckInButtonsGroupControl))
                return "check_in_buttons_group";
            if (control == typeof(ButtonAndLabelControl))
                return "button_and_label";
            if (control == typeof(PtLov))
                return "pt_lov";
            if (control == typeof(AdvancedLovControl))
                return "advanced_lov";
            if (control == typeof(StateListDummy))
                return "state_list_tester";
            if (control == typeof(EmailList))
                return "email_list";
            if (control == typeof(LetterDateSenderReceiverControl))
                return "letter_date";
            if (control == typeof(ObjectConnectionsControl))
                return "object_connections_general";
            if (control == typeof(QuickConnectionsControl))
                return "object_connections_quick";
            if (control == typeof(LabelControl))
                return "label";
            if (control == typeof(Controls.CheckedListBox))
                return "checkboxlist";
            if (control == typeof(ComboBoxControl))
                return "combobox";

            return "unknown_control";
        }

        /// <summary>
        /// Every control built here is named with the metadata Key. GeneratedUI.StateChanged
        /// compares a control's Name with mapping keys, so this naming matters there.
        /// </summary>
        public Control ConvertType(UIControl dynamicControl)
        {
            // type: either is a strong or weak type
            // if a strong type has been defined we do not do any other check
            if (dynamicControl.Type != null)
            {
                // Only string and int are handled as strong types. Any other non-null Type skips
                // the TypeName switch entirely and ends in the unsupported control. Both
                // strong-typed controls get a fixed 496 by 21 size, while controls built in the
                // switch keep their own default size.
                if (dynamicControl.Type.Type == typeof(string))
                    return new TextBoxControl() { Name = dynamicControl.Key, Size = new System.Drawing.Size(496, 21) };
                if (dynamicControl.Type.Type == typeof(int))
                    return new NumericTextBoxControl() { Name = dynamicControl.Key, Size = new System.Drawing.Size(496, 21) };
            }
            else
            {
                // there is no strong mapping so we look for the weak one
                switch (dynamicControl.TypeName)
                {
                    case "lov":
                        return new TwoColumnLovControl() { Name = dynamicControl.Key };
                    case "doc_class":
                        return new DocumentClassFormatControl() { Name = dynamicControl.Key };
                    case "doc_format":
                        return new DocumentFormatControl() { Name = dynamicControl.Key };
                    case "work_package":
                        return new WorkPackageControl() { Name = dynamicControl.Key };
                    case "check_in_buttons":
                        return new CheckInButtonsControl() { Name = dynamicControl.Key };
                    case "check_in_buttons_group":
                        return new CheckInButtonsGroupControl() { Name = dynamicControl.Key };
                    case "button_and_label":
                        return new ButtonAndLabelControl() { Name = dynamicControl.Key };
                    case "pt_lov":
                        return new PtLov() { Name = dynamicControl.Key };
                    case "advanced_lov":
                        return new AdvancedLovControl() { Name = dynamicControl.Key };
                    case "state_list_tester":
                        return new StateListDummy() { Name = dynamicControl.Key };
                    case "email_list":
                        return new EmailList() { Name = dynamicControl.Key };
                    case "letter_date":
                        return new LetterDateSenderReceiverControl() { Name = dynamicControl.Key };
                    case "newcontrol":
                        return new NewControl() { Name = dynamicControl.Key };
                    case "newlistcontrol":
                        return new NewListControl() { Name = dynamicControl.Key };
                    case "object_connections_general":
                        return new ObjectConnectionsControl() { Name = dynamicControl.Key };
                    case "object_connections_quick":
                        return new QuickConnectionsControl() { Name = dynamicControl.Key };
                    case "label":
                        return new LabelControl() { Name = dynamicControl.Key };
                    case "checkboxlist":
                        return new Controls.CheckedListBox() { Name = dynamicControl.Key };
                    case "combobox":
                        return new ComboBoxControl() { Name = dynamicControl.Key };
                }
            }
            // Reached for a TypeName with no matching case and for a strong Type other than string
            // or int.
            return GetUnsupportedControl(dynamicControl);
        }

        /// <summary>
        /// Every unsupported control gets the same Name, so several of them in one dialog cannot be
        /// told apart by name. The red text reports the TypeName through a resource format string.
        /// GeneratedUI's Load handler skips controls of this type, so they never receive OnUIReady
        /// or RefreshData.
        /// </summary>
        public Control GetUnsupportedControl(UIControl dynamicControl)
        {
            Control ctrl = new UnsupportedControl()
            {
                Name = "unsupported_label",
                Text = string.Format(Properties.Resources.UnsupportedControlType, dynamicControl.TypeName),
                ForeColor = System.Drawing.Color.Red,
            };

            return ctrl;
        }
    }
}
