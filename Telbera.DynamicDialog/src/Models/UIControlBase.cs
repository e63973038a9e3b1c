/*
 * Base for controls and groups; Kind tells callers which one an instance is.
 */
using System;
using System.Xml.Serialization;

namespace Telbera.DynamicDialog.Models
{
    [Serializable]
    public abstract class UIControlBase
    {
        public abstract UIControlKind Kind { get; }
    }
}
