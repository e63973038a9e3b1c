/*
 * Fluent helper for UIGroup: each Set call writes to the wrapped group and returns a new setter
 * over that same group, and Build hands the group back.
 */
using Telbera.DynamicDialog.Models;

namespace Telbera.DynamicDialog.Setters
{
    public class UIGroupSetter
    {
        private UIGroup uiGroup;
        public UIGroupSetter(UIGroup uiGroup)
        {
            this.uiGroup = uiGroup;
        }

        private UIGroupSetter updateSetter()
        {
            return new UIGroupSetter(uiGroup);
        }

        /// <summary>
        /// Changing Id after controls were created with NewControl leaves their Group values at the
        /// old id.
        /// </summary>
        public UIGroupSetter SetId(int id)
        {
            this.uiGroup.Id = id;
            return updateSetter();
        }

        public UIGroupSetter SetLabel(string label)
        {
            this.uiGroup.Label = label;
            return updateSetter();
        }

        public UIGroupSetter SetColumn(int column)
        {
            this.uiGroup.Column = column;
            return updateSetter();
        }

        public UIGroupSetter SetBorderless(bool borderless)
        {
            this.uiGroup.Borderless = borderless;
            return updateSetter();
        }

        public UIGroupSetter SetColumnSpan(int columnSpan)
        {
            this.uiGroup.ColumnSpan = columnSpan;
            return updateSetter();
        }

        /// <summary>
        /// Returns the wrapped group itself, not a copy.
        /// </summary>
        public UIGroup Build()
        {
            return uiGroup;
        }
    }
}
