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
        Or,
        // Spellings of 019's validators: new meanings take the next values, the other spellings
        // share the value of the member of the same meaning (the first name is the one written).
        None,
        In,
        NotIn,
        Contains,
        Visible,
        IsSet,
        NotEquals = NotEqualTo,
        IsNotNull = NotNull
    }
}
