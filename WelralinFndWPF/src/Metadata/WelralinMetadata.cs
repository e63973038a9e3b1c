/*
 * Pairs a field's restrictions with an optional validation rule, and ViewModelBase.Validate calls
 * IsValid for each XMetadata property. Restrictions only carry the data type, casing and maximum
 * length, and IsValid never looks at them.
 */
using WelralinFndWPF.Metadata.Validation;

namespace WelralinFndWPF.Metadata
{
    /// <summary>
    /// What a field accepts: its restrictions and the rule its value must pass.
    /// </summary>
    public class WelralinMetadata
    {
        public WelralinMetadata(WelralinRestrictions restrictions, WelralinValidationRule validationRule)
        {
            Restrictions = restrictions;
            ValidationRule = validationRule;
        }

        public WelralinRestrictions Restrictions { get; }

        public WelralinValidationRule ValidationRule { get; }

        public bool IsValid(object value)
        {
            // With no rule every value passes, including null; otherwise the rule alone decides.
            return ValidationRule == null || ValidationRule.IsValid(value);
        }
    }

    public class WelralinRestrictions
    {
        public enum DataTypeEnum { STRING }

        public enum CasingEnum { NONE, UPPER }

        public WelralinRestrictions(DataTypeEnum dataType, CasingEnum casing, int maxLength)
        {
            DataType = dataType;
            Casing = casing;
            MaxLength = maxLength;
        }

        public DataTypeEnum DataType { get; }

        public CasingEnum Casing { get; }

        /// <summary>0 means no limit.</summary>
        public int MaxLength { get; }
    }
}
