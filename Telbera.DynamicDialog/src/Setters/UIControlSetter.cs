/*
 * Fluent helper that fills a UIControl one property at a time and returns it with Build. Every Set
 * call writes straight to the shared control and returns a fresh setter over that same control, so
 * any setter in a chain, old or new, changes the same object. No value is checked here; the key
 * and type name checks run when the control is added through DynamicDialog.
 */
using Telbera.DynamicDialog.Models;
using Telbera.DynamicDialog.UI;
using System.Collections.Generic;

namespace Telbera.DynamicDialog.Setters
{
    public class UIControlSetter
    {
        /// <summary>
        /// The control being edited. It is never replaced, so all setters made from one another
        /// share it.
        /// </summary>
        private readonly UIControl uiControl;

        public UIControlSetter(UIControl uiControl)
        {
            this.uiControl = uiControl;
        }

        /// <summary>
        /// Returns a new wrapper instead of this one; because it holds the same control, the result
        /// behaves exactly like the current setter.
        /// </summary>
        private UIControlSetter updateSetter()
        {
            return new UIControlSetter(uiControl);
        }

        public UIControlSetter SetKey(string key)
        {
            this.uiControl.Key = key;
            return updateSetter();
        }

        public UIControlSetter SetLabel(string label)
        {
            this.uiControl.Label = label;
            return updateSetter();
        }

        public UIControlSetter SetSequence(int sequence)
        {
            this.uiControl.Sequence = sequence;
            return updateSetter();
        }

        public UIControlSetter SetColumn(int column)
        {
            this.uiControl.Column = column;
            return updateSetter();
        }

        public UIControlSetter SetGroup(int group)
        {
            this.uiControl.Group = group;
            return updateSetter();
        }

        public UIControlSetter SetMandatory(bool mandatory)
        {
            this.uiControl.Mandatory = mandatory;
            return updateSetter();
        }

        public UIControlSetter SetVisibility(Visibility visibility)
        {
            this.uiControl.Visibility = visibility;
            return updateSetter();
        }

        public UIControlSetter SetLength(int length)
        {
            this.uiControl.Length = length;
            return updateSetter();
        }

        public UIControlSetter SetSQL(string sql)
        {
            this.uiControl.SQL = sql;
            return updateSetter();
        }

        public UIControlSetter SetLOV(List<string> lov)
        {
            this.uiControl.LOV = lov;
            return updateSetter();
        }

        public UIControlSetter SetAttributeName(string attributeName)
        {
            this.uiControl.AttributeName = attributeName;
            return updateSetter();
        }

        public UIControlSetter SetAlignment(Alignment alignment)
        {
            this.uiControl.Alignment = alignment;
            return updateSetter();
        }

        public UIControlSetter SetTypeName(string typeName)
        {
            this.uiControl.TypeName = typeName;
            return updateSetter();
        }

        /// <summary>
        /// Returns the instance that was passed in, not a copy, so it is the same object
        /// UIControl.Setter was read from.
        /// </summary>
        public UIControl Build()
        {
            return uiControl;
        }
    }
}
