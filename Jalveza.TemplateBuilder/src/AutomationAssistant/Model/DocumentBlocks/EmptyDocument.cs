/*
 * Placeholder Document titled with the no-data resource text. It is created through Get because
 * the constructor is protected, and Block replaces it on expansion.
 */
using Jalveza.TemplateBuilder.Properties;

namespace Jalveza.TemplateBuilder.GUI.AutomationAssistant.Model.DocumentBlocks
{
    public class EmptyDocument : Document
    {
        protected EmptyDocument()
        {

        }

        public static EmptyDocument Get()
        {
            return new EmptyDocument
            {
                Title = Resources.msgDocumentBlockNoDataFound
            };
        }
    }
}
