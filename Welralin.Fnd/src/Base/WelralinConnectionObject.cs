namespace Welralin.Fnd.Base
{
    /// <summary>An ERP object a document is connected to: its LU name and key reference ("KEY=VALUE^").</summary>
    public class WelralinConnectionObject
    {
        public string ObjectNameValue { get; set; }
        public string ObjectNameDescription { get; set; }
        public string ObjectKeyValue { get; set; }
        public string ObjectKeyDescription { get; set; }
        public string DocumentDescription { get; set; }
        public string ViewName { get; set; }
        /// <summary>The correspondent a chosen row stands for, when the search asks for one.</summary>
        public WelralinHelpers.SenderReceiverProperties SenderReceiver { get; set; }
    }
}

namespace Welralin.Fnd.Base.WelralinHelpers
{
    /// <summary>A correspondent (supplier or customer) as the check-in's sender/receiver: name, identity and party type.</summary>
    public class SenderReceiverProperties
    {
        public string Name { get; set; }
        public string Identity { get; set; }
        public string PartyTypeDB { get; set; }
    }
}
