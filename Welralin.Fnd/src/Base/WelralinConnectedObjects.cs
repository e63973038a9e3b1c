namespace Welralin.Fnd.Base
{
    /// <summary>An object connection of a document: the LU name, its key reference ("KEY=VALUE^") and
    /// whether the host reads the object's information into the document.</summary>
    public class WelralinConnectedObjects
    {
        public string Lu_Name { get; set; }
        public string Key_Ref { get; set; }
        public string LuDescription { get; set; }
        public string InstanceDescription { get; set; }
        public bool IsSupported { get; set; }
    }
}
