/*
 * Data-free marker attribute for properties, allowed once per property and inherited by overriding
 * properties.
 */
using System;

namespace JaltaRix.Welvoro.Annotations
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public class MergeIdAttribute : Attribute
    {
        public MergeIdAttribute()
        {
            // empty
        }
    }
}
