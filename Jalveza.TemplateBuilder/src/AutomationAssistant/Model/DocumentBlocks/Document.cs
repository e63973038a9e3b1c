using System.Collections;

namespace Jalveza.TemplateBuilder.GUI.AutomationAssistant.Model.DocumentBlocks
{
    /// <summary>A document of a building block: its title and the keys (class, no, revision, sheet) it is fetched by.</summary>
    public class Document : DocumentBlockBase
    {
        protected Document()
        {
        }

        public Hashtable DocVariables { get; private set; }

        public static Document Create(string title, Hashtable docVariables)
        {
            return new Document { Title = title, DocVariables = docVariables };
        }
    }
}
