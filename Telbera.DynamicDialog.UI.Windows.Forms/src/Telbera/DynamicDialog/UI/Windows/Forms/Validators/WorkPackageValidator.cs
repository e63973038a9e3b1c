/*
 * Decides whether a condition holds, either for an input value by its string form or for the
 * enabled state of a dependency's control. Only None, Equals, IsNotNull and Enabled give a result;
 * the other listed operators throw NotSupportedException, and any unlisted value throws
 * ArgumentOutOfRangeException.
 */
using Telbera.DynamicDialog.Models;
using Telbera.DynamicDialog.UI.Windows.Forms.Models;

namespace Telbera.DynamicDialog.UI.Windows.Forms.Validators
{
    public class WorkPackageValidator : IValidator
    {
        public bool Validates(System.Windows.Forms.Control control, DynamicMapping dependency, Condition condition, object inputValue)
        {
            // A null input becomes an empty string, so Equals and IsNotNull work on a string
            // instead of throwing, and IsNotNull treats null and "" alike.
            var stringValue = string.Empty;
            if (inputValue != null)
            {
                stringValue = inputValue.ToString();
            }

            switch (condition.Operator)
            {
                case OperatorEnum.None:
                    {
                        return true;
                    }
                case OperatorEnum.Equals:
                    {
                        // string.Equals(object) is ordinal and case-sensitive and is true only
                        // when condition.Value is a string with the same characters, so "Yes" does
                        // not match "yes".
                        return stringValue.Equals(condition.Value);
                    }
                // These operators throw rather than return false, so callers must pass only the
                // supported ones.
                case OperatorEnum.In:
                    {
                        throw new System.NotSupportedException();
                    }
                case OperatorEnum.NotEquals:
                    {
                        throw new System.NotSupportedException();
                    }
                case OperatorEnum.NotIn:
                    {
                        throw new System.NotSupportedException();
                    }
                case OperatorEnum.Contains:
                    {
                        throw new System.NotSupportedException();
                    }
                case OperatorEnum.LessThan:
                    {
                        throw new System.NotSupportedException();
                    }
                case OperatorEnum.GreaterThan:
                    {
                        throw new System.NotSupportedException();
                    }
                case OperatorEnum.IsNotNull:
                    {
                        // An input whose ToString gives "" counts as not set, the same as null.
                        return !string.IsNullOrEmpty(stringValue);
                    }
                case OperatorEnum.Enabled:
                    {
                        // Ignores inputValue and the control argument and reads the state of the
                        // dependency's control instead.
                        return dependency.WindowsFormsControl.Enabled;
                    }
                case OperatorEnum.Visible:
                    {
                        throw new System.NotSupportedException();
                    }
                case OperatorEnum.IsSet:
                    {
                        throw new System.NotSupportedException();
                    }
                default:
                    {
                        throw new System.ArgumentOutOfRangeException();
                    }
            }
        }
    }
}
