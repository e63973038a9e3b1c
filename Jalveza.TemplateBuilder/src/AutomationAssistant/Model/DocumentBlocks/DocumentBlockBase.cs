/*
 * Abstract base for the document-block tree items, built on the framework tree view item type.
 * Create<T> builds any subtype with a parameterless constructor and sets its title. The selection
 * and expansion hooks do nothing unless overridden.
 */
using WelralinFndWPF.Controls;


namespace Jalveza.TemplateBuilder.GUI.AutomationAssistant.Model.DocumentBlocks
{
    public abstract class DocumentBlockBase : WelralinTreeViewItemBase<DocumentBlockBase>
    {
        protected DocumentBlockBase()
        {

        }

        protected DocumentBlockBase(string title)
        {
            Title = title;
        }

        public static T Create<T>(string title) where T : DocumentBlockBase, new()
        {
            var viewItem = new T { Title = title };
            return viewItem;
        }

        public override void OnSelectedChanged()
        {

        }

        public override void OnExpanedChanged()
        {

        }
    }
}
