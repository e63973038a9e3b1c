/*
 * Pairs a lowercase type name with its CLR type; CLRTypeMapper creates these.
 */
using System;

namespace Telbera.DynamicDialog.Models
{
    public class ControlType
    {
        public ControlType()
        {
        }

        public ControlType(string name, Type type)
        {
            this.Name = name;
            this.Type = type;
        }

        public string Name { get; set; }
        public Type Type { get; set; }
    }
}
