namespace Jalveza.TemplateBuilder.GUI
{
    /// <summary>A building block as stored in the document's Welralin_DocBlocksId part: its name and its query.</summary>
    public class DocumentBlock
    {
        public string BlockName { get; set; }
        public string BlockQuery { get; set; }
    }
}
