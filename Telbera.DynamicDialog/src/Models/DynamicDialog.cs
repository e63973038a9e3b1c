/*
 * Holds a dialog's layout as an ordered list of top-level controls and groups, plus optional row
 * and column styles, and reads and writes it as XML. A control either joins the top level (group
 * -1) or goes into an existing group, and group 0 is created on demand; each add first checks the
 * key and type name. Loading from XML checks that control keys are unique across the top level and
 * all groups, which the add methods do not check. The style lists start null and are created on
 * the first add.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Telbera.DynamicDialog.Models;
using System.IO;

namespace Telbera.DynamicDialog.Models
{
    [Serializable]
    public class DynamicDialog
    {
        /// <summary>
        /// The parameterless form starts with an empty Controls list, and XmlSerializer uses this
        /// constructor when reading.
        /// </summary>
        public DynamicDialog() : this(new List<UIControlBase>())
        {
        }

        /// <summary>
        /// A null sequence leaves Controls null. Otherwise the items are copied into a new list as
        /// they are, without the checks that AddControl and AddGroup apply.
        /// </summary>
        public DynamicDialog(IEnumerable<UIControlBase> controls)
        {
            if (controls != null)
            {
                Controls = controls.ToList();
            }
        }

        /// <summary>
        /// Controls and groups share one XML array and are told apart by the element names Control
        /// and Group.
        /// </summary>
        [XmlArray("Controls")]
        [XmlArrayItem(typeof(UIControl), ElementName = "Control")]
        [XmlArrayItem(typeof(UIGroup), ElementName = "Group")]
        public List<UIControlBase> Controls { get; set; }

        [XmlArray("ColumnStyles")]
        public List<DialogColumnStyle> ColumnStyles { get; set; }

        [XmlArray("RowStyles")]
        public List<DialogRowStyle> RowStyles { get; set; }

        /// <summary>
        /// Dispatches each item by Kind so it gets the same checks as a single add. An item that
        /// fails stops the loop, and the earlier items stay added; a null sequence is ignored.
        /// </summary>
        public void AddRange(IEnumerable<UIControlBase> controls)
        {
            if (controls == null)
            {
                return;
            }

            foreach (UIControlBase uiControlBase in controls)
            {
                switch (uiControlBase.Kind)
                {
                    case UIControlKind.Control:
                        this.AddControl((UIControl)uiControlBase);
                        break;
                    case UIControlKind.Group:
                        this.AddGroup((UIGroup)uiControlBase);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(controls), uiControlBase.Kind.ToString());
                }
            }
        }

        /// <summary>
        /// Rejects a second group with the same Id, then validates the group and appends it to the
        /// top level.
        /// </summary>
        public void AddGroup(UIGroup group)
        {
            if (Controls == null)
            {
                Controls = new List<UIControlBase>();
            }

            if (Controls.OfType<UIGroup>().Any(a => a.Id == group.Id))
            {
                throw new ArgumentException($"A group with id {group.Id} has already been added to the list of controls");
            }

            ValidateBeforeAdding(group);
            Controls.Add(group);
        }

        /// <summary>
        /// Places the control by its Group value: -1 appends it at the top level, and a matching
        /// group id appends it inside that group. Group 0 with no such group first creates and adds
        /// a new group. Any other missing id throws NotSupportedException after validation, so
        /// nothing is added.
        /// </summary>
        public void AddControl(UIControl control)
        {

            if (Controls == null)
            {
                Controls = new List<UIControlBase>();
            }

            ValidateBeforeAdding(control);

            // if no group then add at the end
            if (control.Group == -1)
            {
                Controls.Add(control);
                return;
            }

            // get the group into which the control is to be added
            UIGroup group = Controls.FirstOrDefault(f => f.Kind == UIControlKind.Group
                                                            && ((UIGroup)f).Id == control.Group) as UIGroup;

            // if group is 0 then create a default group for it
            if (control.Group == 0 && group == null)
            {
                // new UIGroup() has Id 0, so later controls with Group 0 find this same group
                // instead of creating another one.
                group = new UIGroup();
                AddGroup(group);
            }

            if (group == null)
            {
                throw new NotSupportedException($"Group {control.Group} does not exist");
            }

            // A group can arrive without a control list, for example one made with new UIGroup().
            if (group.Controls == null)
            {
                group.Controls = new List<UIControl>();
            }

            // finally add the control to the group
            group.Controls.Add(control);
        }

        /// <summary>
        /// Each call appends a new entry; any earlier entry for the same row is kept.
        /// </summary>
        public void AddRowStyle(int row, float value, SizeType sizeType)
        {
            if (RowStyles == null)
            {
                RowStyles = new List<DialogRowStyle>();
            }

            RowStyles.Add(new DialogRowStyle(row, value, sizeType));
        }

        public void AddColumnStyle(int column, float value, SizeType sizeType)
        {
            if (ColumnStyles == null)
            {
                ColumnStyles = new List<DialogColumnStyle>();
            }

            ColumnStyles.Add(new DialogColumnStyle(column, value, sizeType));
        }

        /// <summary>
        /// Collects every problem before throwing, so one ArgumentException lists them all, one per
        /// line. For a control, an empty Key and an empty TypeName are the only checks, and groups
        /// pass unchecked. Key uniqueness is not tested here.
        /// </summary>
        private void ValidateBeforeAdding(UIControlBase uiControlBase)
        {
            List<string> validationErrorList = new List<string>();

            // perform the validation dynamically based on the type of the control being added
            switch (uiControlBase.Kind)
            {
                case UIControlKind.Control:
                    UIControl control = (UIControl)uiControlBase;
                    if (string.IsNullOrEmpty(control.Key))
                    {
                        validationErrorList.Add("The control must have a unique key");
                    }

                    if (string.IsNullOrEmpty(control.TypeName))
                    {
                        validationErrorList.Add("The control must have a valid typename");
                    }
                    break;

                case UIControlKind.Group:
                    UIGroup group = (UIGroup)uiControlBase;
                    break;

                default:
                    throw new ArgumentOutOfRangeException("Validation not implemented for: " + uiControlBase.Kind.ToString());
            }

            // check if validations found any issues
            if (validationErrorList.Any())
            {
                // add the errors to the validation exception thrown below
                string validationErrors = string.Join("\r\n", validationErrorList.ToArray());
                throw new ArgumentException("Failed to validate the control: \r\n" + validationErrors, "uiControlBase");
            }
        }

        /// <summary>
        /// XmlSerializer calls these and leaves out a style array entirely while it is null.
        /// </summary>
        public bool ShouldSerializeColumnStyles()
        {
            return ColumnStyles != null;
        }

        public bool ShouldSerializeRowStyles()
        {
            return RowStyles != null;
        }

        /// <summary>
        /// Opens the file read-only and closes it once deserialising ends, even when deserialising
        /// throws.
        /// </summary>
        public static DynamicDialog Deserialize(string fileName)
        {
            using (Stream stream = new FileStream(fileName, FileMode.Open, FileAccess.Read))
            {
                return Deserialize(stream);
            }
        }

        /// <summary>
        /// After reading, gathers the controls from the top level and one level into groups, and
        /// throws NotSupportedException if any key appears twice. For example, keys a, b, a fail. A
        /// null result from the serializer skips this check.
        /// </summary>
        public static DynamicDialog Deserialize(Stream stream)
        {
            var serializer = new XmlSerializer(typeof(DynamicDialog));
            DynamicDialog dialog = serializer.Deserialize(stream) as DynamicDialog;

            if (dialog != null)
            {
                List<UIControl> controls = new List<UIControl>();

                foreach (var uiControlBase in dialog.Controls)
                {
                    UIGroup uiGroup = uiControlBase as UIGroup;
                    UIControl uiControl = uiControlBase as UIControl;

                    if (uiGroup != null)
                    {
                        if (uiGroup.Controls != null)
                        {
                            controls.AddRange(uiGroup.Controls);
                        }
                    }
                    else if (uiControl != null)
                    {
                        controls.Add(uiControl);
                    }
                }

                // Any Key that appears in a group with more than one control marks a duplicate.
                var groups = controls.GroupBy(i => i.Key).Where(g => g.Count() > 1).Select(g => g.Key);

                if (groups.Any())
                {
                    throw new NotSupportedException("Control keys must be unique.");
                }
            }

            return dialog;
        }
        /// <summary>
        /// FileMode.Create replaces any existing file of that name.
        /// </summary>
        public void Serialize(string fileName)
        {
            using (Stream stream = new FileStream(fileName, FileMode.Create))
            {
                Serialize(stream);
            }
        }
        public void Serialize(Stream stream)
        {
            // Uses the runtime type, so a subclass instance is written as its own type.
            var serializer = new XmlSerializer(this.GetType());
            serializer.Serialize(stream, this);
        }
    }
}
