/*
 * Provides static helpers for the COM-facing database classes. They cover the licence check that
 * DB runs in its constructor, the text shown when that check fails, and switches that translate
 * the add-in's DataType, Direction, Action, Operation and TextColor enums to and from the WELRALIN
 * library enums and VBA type codes. They also cover COM cleanup, forced garbage collection and
 * extraction of a link from HTML anchor text. The methods keep no state of their own, and the
 * licence check works on the shared Globals.AGlobal.License object. Each conversion falls back to
 * a fixed default for values it does not list and rethrows any failure as a WelralinException.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using Welralin.Fnd.Base;
using Welralin.Fnd.Library;
using JaltaRix;
using ZenviVio.Properties;

namespace ZenviVio.DB
{
    /// <summary>
    /// ComVisible(false) hides this class from COM type export, so its AutoDual class interface and
    /// Guid are not exposed to COM clients.
    /// </summary>
    [ComVisible(false)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("7A066A6B-2A11-41a8-8186-60A666CB8D56")]
    public sealed class DBHelper
    {
        public static bool ValidateLicense()
        {
            try
            {
                // The base licence must validate first; only then is ZenviVio made the active
                // product and its state checked, and an unreachable or not-activated state turns
                // the result into false. Setting ActiveProduct changes the shared licence object
                // even when the final answer is false.
                var officeLicense = Globals.AGlobal.License.ValidateLicense("", false);
                if (officeLicense)
                {

                    Globals.AGlobal.License.ActiveProduct = WELRALINProducts.ZenviVio;

                    var state = Globals.AGlobal.License.CheckLicenseState();

                    if (state == WELRALINLicenseState.Unreachable || state == WELRALINLicenseState.NotActivated)
                    {
                        officeLicense = false;
                    }
                }

                return officeLicense;
            }
            catch (Exception e)
            {
                // Any failure in the licence check reaches the caller as a WelralinException, not
                // as false.
                throw new WelralinException(e.Message);
            }
        }

        public static string NoLicense
        {
            // Resource text that DB puts in Result.Message or shows in a dialog when the licence
            // check has failed.
            get { return Resources.msgNoLicense; }
        }

        /// <summary>
        /// Same mapping as AttrTypeToEnum: the eight listed attribute types map to their namesakes,
        /// and any other value, such as WELRALINAttrType.Null, becomes DataType.Unknown.
        /// </summary>
        public static DataType WelralinDataTypeToEnum(WELRALINAttrType type)
        {
            try
            {
                DataType result;
                switch (type)
                {
                    case WELRALINAttrType.Binary:
                        result = DataType.Binary;
                        break;
                    case WELRALINAttrType.Boolean:
                        result = DataType.Boolean;
                        break;
                    case WELRALINAttrType.Date:
                        result = DataType.Date;
                        break;
                    case WELRALINAttrType.Integer:
                        result = DataType.Integer;
                        break;
                    case WELRALINAttrType.Number:
                        result = DataType.Number;
                        break;
                    case WELRALINAttrType.Text:
                        result = DataType.Text;
                        break;
                    case WELRALINAttrType.Time:
                        result = DataType.Time;
                        break;
                    case WELRALINAttrType.TimeStamp:
                        result = DataType.TimeStamp;
                        break;
                    default:
                        result = DataType.Unknown;
                        break;
                }

                return result;
            }
            catch (Exception e)
            {
                throw new WelralinException(e.Message);
            }
        }

        /// <summary>
        /// Unknown or unmapped DataType values become WELRALINAttrType.Null, so a round trip from
        /// Unknown gives Null and back gives Unknown.
        /// </summary>
        public static WELRALINAttrType EnumToAttrType(DataType type)
        {
            try
            {
                WELRALINAttrType result;
                switch (type)
                {
                    case DataType.Binary:
                        result = WELRALINAttrType.Binary;
                        break;
                    case DataType.Boolean:
                        result = WELRALINAttrType.Boolean;
                        break;
                    case DataType.Date:
                        result = WELRALINAttrType.Date;
                        break;
                    case DataType.Integer:
                        result = WELRALINAttrType.Integer;
                        break;
                    case DataType.Number:
                        result = WELRALINAttrType.Number;
                        break;
                    case DataType.Text:
                        result = WELRALINAttrType.Text;
                        break;
                    case DataType.Time:
                        result = WELRALINAttrType.Time;
                        break;
                    case DataType.TimeStamp:
                        result = WELRALINAttrType.TimeStamp;
                        break;
                    default:
                        result = WELRALINAttrType.Null;
                        break;
                }

                return result;
            }
            catch (Exception e)
            {
                throw new WelralinException(e.Message);
            }
        }

        /// <summary>
        /// Gives the same results as WelralinDataTypeToEnum, so a value converted by EnumToAttrType
        /// comes back unchanged for the eight listed types.
        /// </summary>
        public static DataType AttrTypeToEnum(WELRALINAttrType type)
        {
            try
            {
                DataType result;
                switch (type)
                {
                    case WELRALINAttrType.Binary:
                        result = DataType.Binary;
                        break;
                    case WELRALINAttrType.Boolean:
                        result = DataType.Boolean;
                        break;
                    case WELRALINAttrType.Date:
                        result = DataType.Date;
                        break;
                    case WELRALINAttrType.Integer:
                        result = DataType.Integer;
                        break;
                    case WELRALINAttrType.Number:
                        result = DataType.Number;
                        break;
                    case WELRALINAttrType.Text:
                        result = DataType.Text;
                        break;
                    case WELRALINAttrType.Time:
                        result = DataType.Time;
                        break;
                    case WELRALINAttrType.TimeStamp:
                        result = DataType.TimeStamp;
                        break;
                    default:
                        result = DataType.Unknown;
                        break;
                }

                return result;
            }
            catch (Exception e)
            {
                throw new WelralinException(e.Message);
            }
        }

        /// <summary>
        /// VBA variable type codes for the macro side: Number maps to vbLong rather than a floating
        /// type, Date, Time and TimeStamp all collapse to vbDate, Binary becomes vbObject, and
        /// anything else becomes vbVariant.
        /// </summary>
        public static Welralin AttrTypeToVBAType(WELRALINAttrType type)
        {
            try
            {
                Welralin result;
                switch (type)
                {
                    case WELRALINAttrType.Binary:
                        result = Welralin.vbObject;
                        break;
                    case WELRALINAttrType.Boolean:
                        result = Welralin.vbBoolean;
                        break;
                    case WELRALINAttrType.Date:
                        result = Welralin.vbDate;
                        break;
                    case WELRALINAttrType.Integer:
                        result = Welralin.vbInteger;
                        break;
                    case WELRALINAttrType.Number:
                        result = Welralin.vbLong;
                        break;
                    case WELRALINAttrType.Text:
                        result = Welralin.vbString;
                        break;
                    case WELRALINAttrType.Time:
                        result = Welralin.vbDate;
                        break;
                    case WELRALINAttrType.TimeStamp:
                        result = Welralin.vbDate;
                        break;
                    default:
                        result = Welralin.vbVariant;
                        break;
                }

                return result;
            }
            catch (Exception e)
            {
                throw new WelralinException(e.Message);
            }
        }

        public static WELRALINAttrDirection EnumToAttrDirection(Direction direction)
        {
            try
            {
                // Starting from Input means any Direction value outside In, Out and InOut also
                // maps to Input.
                var result = WELRALINAttrDirection.Input;

                switch (direction)
                {
                    case Direction.In:
                        result = WELRALINAttrDirection.Input;
                        break;
                    case Direction.Out:
                        result = WELRALINAttrDirection.Output;
                        break;
                    case Direction.InOut:
                        result = WELRALINAttrDirection.InputOutput;
                        break;
                }

                return result;
            }
            catch (Exception e)
            {
                throw new WelralinException(e.Message);
            }
        }

        public static Direction WelralinDirectionToEnum(WELRALINAttrDirection direction)
        {
            try
            {
                // Starting from In means an unlisted library direction maps to Direction.In.
                Direction result = Direction.In;

                switch (direction)
                {
                    case WELRALINAttrDirection.Input:
                        result = Direction.In;
                        break;
                    case WELRALINAttrDirection.Output:
                        result = Direction.Out;
                        break;
                    case WELRALINAttrDirection.InputOutput:
                        result = Direction.InOut;
                        break;
                }

                return result;
            }
            catch (Exception e)
            {
                throw new WelralinException(e.Message);
            }
        }

        public static WELRALINAction EnumToAttrAction(Action action)
        {
            try
            {
                // Action.Do maps to DoIt, and any unlisted action falls back to Prepare, the value
                // set before the switch.
                var result = WELRALINAction.Prepare;

                switch (action)
                {
                    case Action.Check:
                        result = WELRALINAction.Check;
                        break;
                    case Action.Do:
                        result = WELRALINAction.DoIt;
                        break;
                    case Action.Prepare:
                        result = WELRALINAction.Prepare;
                        break;
                }

                return result;
            }
            catch (Exception e)
            {
                throw new WelralinException(e.Message);
            }
        }

        public static WELRALINOperationType EnumToAttrOperation(Operation operation)
        {
            try
            {
                // Unlisted operations fall back to New, the value set before the switch.
                var result = WELRALINOperationType.New;

                switch (operation)
                {
                    case Operation.New:
                        result = WELRALINOperationType.New;
                        break;
                    case Operation.Modify:
                        result = WELRALINOperationType.Modify;
                        break;
                    case Operation.Remove:
                        result = WELRALINOperationType.Remove;
                        break;
                }

                return result;
            }
            catch (Exception e)
            {
                throw new WelralinException(e.Message);
            }
        }

        /// <summary>
        /// Returns an OLE colour integer boxed as object for the macro side; unknown colours fall
        /// back to green, and WelralinGreen is DarkSeaGreen.
        /// </summary>
        public static object EnumToAttrTextColor(TextColor color)
        {
            try
            {
                var result = System.Drawing.ColorTranslator.ToOle(System.Drawing.Color.Green);

                switch (color)
                {
                    case TextColor.Green:
                        result = System.Drawing.ColorTranslator.ToOle(System.Drawing.Color.Green);
                        break;
                    case TextColor.WelralinGreen:
                        result = System.Drawing.ColorTranslator.ToOle(System.Drawing.Color.DarkSeaGreen);
                        break;
                    case TextColor.Yellow:
                        result = System.Drawing.ColorTranslator.ToOle(System.Drawing.Color.Yellow);
                        break;
                    case TextColor.Orange:
                        result = System.Drawing.ColorTranslator.ToOle(System.Drawing.Color.Orange);
                        break;
                    case TextColor.Red:
                        result = System.Drawing.ColorTranslator.ToOle(System.Drawing.Color.Red);
                        break;
                }

                return result;
            }
            catch (Exception e)
            {
                throw new WelralinException(e.Message);
            }
        }

        public static void Release(object obj)
        {
            try
            {
                // Null is ignored. FinalReleaseComObject drops the runtime callable wrapper's
                // reference count to zero, and any failure, such as passing an object that is not
                // a COM wrapper, is only written to the debug log.
                if (obj == null) return;
                System.Runtime.InteropServices.Marshal.FinalReleaseComObject(obj);
            }
            catch (Exception e)
            {
                WelralinDebug.Instance.WriteLine(e.ToString());
            }

        }

        public static void CallGb()
        {
            // Two collect-and-wait passes are used: the second collects objects whose finalizers
            // ran during the first, so COM wrappers released by those finalizers can be reclaimed
            // too.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        public static Dictionary<string, string> ExtractLinks(string ahref)
        {
            var links = new Dictionary<string, string>();
            // The pattern captures the quoted href value as url and the anchor text as keywords.
            // For example, <a href="x.htm">=Total</a> gives url as EscapeUrlValue("x.htm") and
            // keywords as '=Total, with the apostrophe added because the text starts with =. Input
            // with no matching anchor returns an empty dictionary, so callers must check for the
            // keys.
            var regex = new Regex("<a.*?href=[\"'](?<url>[^\"]+[.]*?)[\"'].*?>(?<keywords>[^<]+[.]*?)</a>",
                    RegexOptions.IgnoreCase | RegexOptions.Compiled);
            foreach (Match match in regex.Matches(ahref))
            {
                var keywords = match.Groups["keywords"].Value;
                if (!string.IsNullOrEmpty(match.Groups["keywords"].Value) && match.Groups["keywords"].Value.StartsWith("="))
                {
                    keywords = "'" + keywords;
                }
                // The keys are fixed, so a later link in the input overwrites an earlier one; only
                // the last link is kept.
                links["url"] = Globals.EscapeUrlValue(match.Groups["url"].Value);
                links["keywords"] = keywords;
            }
            return links;
        }

        /// <summary>
        /// These overrides are hidden from COM. Equals keeps reference equality, and GetHashCode
        /// hashes the default ToString text, which is the type name, so every instance has the same
        /// hash code, consistent with Equals.
        /// </summary>
        [ComVisible(false)]
        public override string ToString()
        {
            return base.ToString();
        }

        [ComVisible(false)]
        public override bool Equals(object obj)
        {
            return base.Equals(obj);
        }

        [ComVisible(false)]
        public override int GetHashCode()
        {
            return ToString().GetHashCode();
        }
    }
}
