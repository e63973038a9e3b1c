/*
 * Turns a user's filter text for one column into an SQL condition string. The text is split on ';'
 * and each segment becomes one comparison, chosen by its content: LIKE for wildcards, a leading
 * comparison operator, a BETWEEN range written with '..', or equality otherwise. The comparisons
 * are joined with OR. Alphanumeric values become quoted literals with their quotes doubled, and
 * both sides are wrapped in UPPER for case-insensitive matching. Other data types go through
 * ProcessNonAlphanumericTargetValue, which turns parsable dates into to_date calls. A segment
 * holding a #name# token is inserted without quotes or escaping.
 */
using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using WelveVia.Library.Entities;

namespace WelveVia.Library.ConnectedObjectsServices.Helpers
{
    public static class FilterManager
    {
        /// <summary>
        /// Example: input "ab%;&gt;=10" on an alphanumeric column NAME with unspecified casing and
        /// match case off gives "UPPER(NAME) LIKE UPPER('ab%') OR UPPER(NAME) &gt;= UPPER('10')".
        /// The result has no outer parentheses, so wrap it before joining it to other conditions
        /// with AND. inputValue must not be null, because Split is called on it directly.
        /// </summary>
        public static string TransfromToSql(string inputValue,
            string columnName,
            bool isMatchCase,
            ConnectedObjectColumnMetadata.MetadataRestrictions.CasingEnum columnCasing,
            ConnectedObjectColumnMetadata.MetadataRestrictions.DataTypeEnum metaDataType)
        {
            string filterExpression = null;
            // Empty segments are kept, so an empty input or a trailing ';' yields a comparison
            // against an empty literal, such as NAME = '' on a case-sensitive column.
            string[] inputValueData = inputValue.Split(';');
            // Only Alphanumeric columns get quoted, UPPER-wrapped values, and every other data
            // type is formatted by ProcessNonAlphanumericTargetValue.
            bool isAlpha = metaDataType ==
                           ConnectedObjectColumnMetadata.MetadataRestrictions.DataTypeEnum.Alphanumeric;

            foreach (string inputValueDatum in inputValueData)
            {
                // True when the segment holds a #name# token, meaning word characters between two
                // '#'. Such segments are emitted without quotes or quote doubling.
                bool containsPattern = Regex.IsMatch(inputValueDatum, @".*#[\w_]+#.*");
                string currentColumnSqlExpression = columnName;
                string currentFilterExpression = inputValueDatum.Trim();
                string operatorExpression = null;
                bool isColumnSqlExpressionAlreadyDefined = false;
                // The checks run in a fixed order and the first match wins, so a segment
                // containing '%' is a LIKE even if it also starts with '<' or contains '..'.
                if (inputValueDatum.Contains("%"))
                {
                    operatorExpression = "LIKE";
                }
                else if (Regex.Replace(inputValueDatum, @"#[\w_]+#", "##").Contains("_"))
                {
                    operatorExpression = "LIKE";
                }
                else if (inputValueDatum.StartsWith("<>"))
                {
                    operatorExpression = "<>";
                    currentFilterExpression = inputValueDatum.Substring(2).TrimStart();
                }
                else if (inputValueDatum.StartsWith("!="))
                {
                    operatorExpression = "<>";
                    currentFilterExpression = inputValueDatum.Substring(2).TrimStart();
                }
                else if (inputValueDatum.StartsWith(">="))
                {
                    operatorExpression = ">=";
                    currentFilterExpression = inputValueDatum.Substring(2).TrimStart();
                }
                else if (inputValueDatum.StartsWith(">"))
                {
                    operatorExpression = ">";
                    currentFilterExpression = inputValueDatum.Substring(1).TrimStart();
                }
                else if (inputValueDatum.StartsWith("<="))
                {
                    operatorExpression = "<=";
                    currentFilterExpression = inputValueDatum.Substring(2).TrimStart();
                }
                else if (inputValueDatum.StartsWith("<"))
                {
                    operatorExpression = "<";
                    currentFilterExpression = inputValueDatum.Substring(1).TrimStart();
                }
                else if (inputValueDatum.Contains(".."))
                {
                    string firstRangeValue = inputValueDatum.Substring(0, inputValueDatum.LastIndexOf(".."));
                    string lastRangeValue = inputValueDatum.Substring(inputValueDatum.LastIndexOf("..") + 2);
                    if (!string.IsNullOrEmpty(firstRangeValue))
                    {
                        // Each bound is checked for its own #name# token, so one bound can be
                        // quoted while the other is emitted raw.
                        bool isFromRangeaContainsPattern = Regex.IsMatch(firstRangeValue, @".*#[\w_]+#.*");
                        bool isToRangeaContainsPattern = Regex.IsMatch(lastRangeValue, @".*#[\w_]+#.*");

                        operatorExpression = "BETWEEN";
                        // Follows the same case rule as single values: both bounds and the column
                        // are wrapped in UPPER only when the column casing is unspecified, match
                        // case is off and the column is alphanumeric.
                        if (columnCasing ==
                            ConnectedObjectColumnMetadata.MetadataRestrictions.CasingEnum.NotSpecified &&
                            !isMatchCase &&
                            isAlpha)
                        {
                            currentFilterExpression = string.Format("UPPER({1}{0}{1}) AND UPPER({3}{2}{3})",
                                EscapeSqlLiteral(firstRangeValue.Trim(), isFromRangeaContainsPattern),
                                isFromRangeaContainsPattern ? ' ' : '\'',
                                EscapeSqlLiteral(lastRangeValue.Trim(), isToRangeaContainsPattern), 
                                isToRangeaContainsPattern ? ' ' : '\'');
                            currentColumnSqlExpression = "UPPER(" + columnName + ")";
                        }
                        else if (!isAlpha)
                        {
                            currentFilterExpression =
                                ProcessNonAlphanumericTargetValue(firstRangeValue.Trim(), metaDataType, isFromRangeaContainsPattern) +
                                " AND " +
                                ProcessNonAlphanumericTargetValue(lastRangeValue.Trim(), metaDataType, isToRangeaContainsPattern);
                        }
                        else
                        {
                            currentFilterExpression = string.Format("{1}{0}{1} AND {3}{2}{3}",
                                EscapeSqlLiteral(firstRangeValue.Trim(), isFromRangeaContainsPattern),
                                isFromRangeaContainsPattern ? ' ' : '\'',
                                EscapeSqlLiteral(lastRangeValue.Trim(), isToRangeaContainsPattern),
                                isToRangeaContainsPattern ? ' ' : '\'');
                        }

                        // The BETWEEN operand is already complete, so the single-value formatting
                        // below is skipped for ranges.
                        isColumnSqlExpressionAlreadyDefined = true;
                    }
                    else
                    {
                        operatorExpression = "=";
                        currentFilterExpression = inputValueDatum;
                    }
                }
                else if (inputValueDatum.Contains(";"))
                {
                    string[] subInputValues =
                        inputValueDatum.Split(new[] {';'}, StringSplitOptions.RemoveEmptyEntries);

                    for (int i = 0;
                         i < subInputValues.Length;
                         i++)
                    {
                        subInputValues[i] = subInputValues[i].Trim();
                    }

                    StringBuilder stringBuilder = new StringBuilder();
                    stringBuilder.Append("(");
                    if (columnCasing == ConnectedObjectColumnMetadata.MetadataRestrictions.CasingEnum.NotSpecified &&
                        !isMatchCase &&
                        isAlpha)
                    {
                        foreach (string subInputValue in subInputValues)
                        {
                            char pattern = Regex.IsMatch(subInputValue, @".*#[\w_]+#.*") ? ' ' : '\'';
                            stringBuilder.AppendFormat("UPPER({0}) = UPPER({2}{1}{2})", columnName,
                                EscapeSqlLiteral(subInputValue, pattern != '\''), pattern);
                            if (!subInputValue.Equals(subInputValues.LastOrDefault()))
                            {
                                stringBuilder.Append(" OR ");
                            }
                        }
                    }
                    else
                    {
                        foreach (string subInputValue in subInputValues)
                        {
                            char pattern = Regex.IsMatch(subInputValue, @".*#[\w_]+#.*") ? ' ' : '\'';
                            stringBuilder.AppendFormat("{0} = {2}{1}{2}", columnName,
                                EscapeSqlLiteral(subInputValue, pattern != '\''), pattern);
                            if (!subInputValue.Equals(subInputValues.LastOrDefault()))
                            {
                                stringBuilder.Append(" OR ");
                            }
                        }
                    }

                    stringBuilder.Append(")");

                    currentFilterExpression = stringBuilder.ToString();

                    isColumnSqlExpressionAlreadyDefined = true;
                    currentColumnSqlExpression = null;
                }
                else
                {
                    // Anything else is an equality test against the segment; for example, "abc"
                    // gives UPPER(NAME) = UPPER('abc') when matching case-insensitively.
                    operatorExpression = "=";
                    currentFilterExpression = inputValueDatum;
                }

                if (!isColumnSqlExpressionAlreadyDefined)
                {
                    // A column with a specified casing is compared as is even when match case is
                    // off. For example, "O'Hara" on a case-sensitive alphanumeric column gives
                    // NAME = 'O''Hara'.
                    if (columnCasing == ConnectedObjectColumnMetadata.MetadataRestrictions.CasingEnum.NotSpecified &&
                        !isMatchCase && isAlpha)
                    {
                        currentColumnSqlExpression = "UPPER(" + columnName + ")";
                        currentFilterExpression = string.Format("UPPER({1}{0}{1})",
                            EscapeSqlLiteral(currentFilterExpression, containsPattern), containsPattern ? ' ' : '\'');
                    }
                    else if (isAlpha)
                    {
                        currentFilterExpression = string.Format("{1}{0}{1}",
                            EscapeSqlLiteral(currentFilterExpression, containsPattern), containsPattern ? ' ' : '\'');
                    }
                    else
                    {
                        currentFilterExpression =
                            ProcessNonAlphanumericTargetValue(currentFilterExpression, metaDataType, containsPattern);
                    }
                }

                if (operatorExpression == null && currentColumnSqlExpression == null)
                {
                    if (filterExpression != null)
                    {
                        filterExpression += " OR " + currentFilterExpression;
                    }
                    else
                    {
                        filterExpression = currentFilterExpression;
                    }
                }
                else
                {
                    // Segments are appended in input order as "column operator value", joined by "
                    // OR ".
                    if (filterExpression != null)
                    {
                        filterExpression += " OR " + currentColumnSqlExpression + " " + operatorExpression + " " +
                                            currentFilterExpression;
                    }
                    else
                    {
                        filterExpression = currentColumnSqlExpression + " " + operatorExpression + " " +
                                           currentFilterExpression;

                    }
                }
            }

            return filterExpression;
        }


        /// <summary>
        /// Conditionally converts targeted filter value according to datatype of underlying filter field
        /// </summary>
        private static string ProcessNonAlphanumericTargetValue(string targetValue,
            ConnectedObjectColumnMetadata.MetadataRestrictions.DataTypeEnum dataType,
            bool containsPattern)
        {
            if ((dataType ==
                 ConnectedObjectColumnMetadata.MetadataRestrictions.DataTypeEnum.DatetimeWithDbSpecifiedFormatMask) |
                (dataType ==
                 ConnectedObjectColumnMetadata.MetadataRestrictions.DataTypeEnum.DatetimeWithLocalFormatMask))
            {
                // DateTime.TryParse uses the current culture, and a date without a time parses as
                // midnight. A value that fails to parse, and every type other than these two
                // datetime kinds, falls through to a quoted literal, so 42 becomes '42'.
                if (DateTime.TryParse(targetValue, out DateTime date))
                {
                    // Writes the date as four-digit year, month, day and 24-hour time with no
                    // separator between day and hour, and passes to_date a mask matching that
                    // layout.
                    return "to_date('" + date.ToString("yyyyMMddHH:mm:ss") +
                           "', 'YYYYMMDDHH24:MI:SS')";
                }
            }

            return string.Format("{1}{0}{1}", EscapeSqlLiteral(targetValue, containsPattern),
                containsPattern ? ' ' : '\'');
        }

        /// <summary>
        /// Doubles single quotes of a value that is placed inside a quoted SQL literal
        /// </summary>
        private static string EscapeSqlLiteral(string value, bool containsPattern)
        {
            // Values with a #name# token are left raw because they are not placed inside quotes,
            // and null or empty values are returned as they are. For example, O'Brien becomes
            // O''Brien.
            if (containsPattern || string.IsNullOrEmpty(value))
            {
                return value;
            }

            return value.Replace("'", "''");
        }
    }
}
