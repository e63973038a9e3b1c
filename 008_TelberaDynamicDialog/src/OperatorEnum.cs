using System.Resources;

namespace Telbera.DynamicDialog
{
    /// <summary>
    /// Written to XML by member name in the Operator attribute, so renaming a member breaks saved
    /// files.
    /// </summary>
    public enum OperatorEnum
    {
        Dependency,
        Equals,
        LessThan,
        GreaterThan,
        LessThanOrEqualTo,
        GreaterThanOrEqualTo,
        NotEqualTo,
        Not,
        NotNull,
        Enabled,
        And,
        Or
    }
}
