/*
 * Event data that carries a field's old and new names, both set by the constructor and writable
 * afterwards.
 */
using System;

namespace JaltaRix.Helpers
{
    public class FieldNameEventArgs : EventArgs
    {
        public string OldName { get; set; }
        public string NewName { get; set; }

        public FieldNameEventArgs(string oldName, string newName)
        {
            OldName = oldName;
            NewName = newName;
        }
    }
}
