/*
 * Decides whether one condition holds for a dependent control's value, after turning that value
 * into text. Most operators compare the text with the condition's value. Enabled and Visible read
 * the dependency's control instead, and Dependency and None always pass. Ordering operators
 * compare numbers by value when both sides parse, and fall back to ordinal text otherwise.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using Telbera.DynamicDialog.Models;
using Telbera.DynamicDialog.UI.Windows.Forms.Models;

namespace Telbera.DynamicDialog.UI.Windows.Forms.Validators
{
    /// <summary>
    /// Compares the text form of the dependent control's value with the condition's value. A list
    /// value counts as its items joined by commas, so an empty list is an empty value.
    /// </summary>
    public class BasicStringValidator : IValidator
    {
        public bool Validates(System.Windows.Forms.Control control, DynamicMapping dependency, Condition condition, object inputValue)
        {
            // A string is itself enumerable, hence its exclusion; a list ["a", "b"] becomes "a,b"
            // and null becomes empty.
            string value = inputValue is IEnumerable list && !(inputValue is string)
                ? string.Join(",", list.Cast<object>())
                : Convert.ToString(inputValue) ?? string.Empty;
            string expected = condition.Value ?? string.Empty;

            switch (condition.Operator)
            {
                case OperatorEnum.Dependency:
                case OperatorEnum.None:
                    return true;
                case OperatorEnum.Equals:
                    return value == expected;
                case OperatorEnum.NotEqualTo:
                    return value != expected;
                case OperatorEnum.LessThan:
                    return Compare(value, expected) < 0;
                case OperatorEnum.GreaterThan:
                    return Compare(value, expected) > 0;
                case OperatorEnum.LessThanOrEqualTo:
                    return Compare(value, expected) <= 0;
                case OperatorEnum.GreaterThanOrEqualTo:
                    return Compare(value, expected) >= 0;
                case OperatorEnum.NotNull:
                    return value.Length > 0;
                case OperatorEnum.Not:
                    // Holds for an empty value or "false" in any case; any other text, such as
                    // "0", fails.
                    return value.Length == 0 || value.Equals(bool.FalseString, StringComparison.OrdinalIgnoreCase);
                case OperatorEnum.IsSet:
                    // "true" or "false" in any case decides directly; other text counts as set
                    // when non-empty.
                    return bool.TryParse(value, out bool isSet) ? isSet : value.Length > 0;
                case OperatorEnum.Enabled:
                    return dependency.WindowsFormsControl.Enabled;
                case OperatorEnum.Visible:
                    return dependency.WindowsFormsControl.Control.Visible;
                case OperatorEnum.In:
                    // Matches whole items exactly: "b" is in "a,b", but the items of "a, b" are
                    // "a" and " b", so "b" is not found there, and a list value "a,b" is never in
                    // "a,b".
                    return expected.Split(',').Contains(value);
                case OperatorEnum.NotIn:
                    return !expected.Split(',').Contains(value);
                case OperatorEnum.Contains:
                    // An empty condition value is contained in every value, so this then always
                    // holds.
                    return value.Contains(expected);
                default:
                    // And / Or combine conditions; a single condition has nothing to combine.
                    throw new NotSupportedException(condition.Operator.ToString());
            }
        }

        /// <summary>
        /// Numbers compare by value, anything else by ordinal text.
        /// </summary>
        private static int Compare(string value, string expected)
        {
            // Both sides must parse for a numeric comparison: "10" is greater than "9" as numbers,
            // although "10" sorts before "9" as ordinal text.
            if (decimal.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out decimal a) &&
                decimal.TryParse(expected, NumberStyles.Any, CultureInfo.InvariantCulture, out decimal b))
            {
                return a.CompareTo(b);
            }
            return string.CompareOrdinal(value, expected);
        }
    }
}
