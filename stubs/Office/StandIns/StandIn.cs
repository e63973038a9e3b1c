// Shared part of the Office stand-ins: the log of what the project's code did to them, and the error
// for what they do not model.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Microsoft.Office.Interop
{
    public static class StandIn
    {
        /// <summary>Every call the stand-ins record, in order ("Document.SaveAs c:\x.docx").</summary>
        public static List<string> Log { get; } = new List<string>();

        internal static void Record(string call)
        {
            lock (Log)
                Log.Add(call);
        }

        internal static NotSupportedException NotModelled([CallerMemberName] string member = null) =>
            new NotSupportedException(member + " is not modelled by the Office stand-in.");
    }
}
