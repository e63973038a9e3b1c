/*
 * Holds the source for a list of values, either an Excel range or an SQL text, and carries it
 * through .NET serialization. GetObjectData writes the type, the SQL and the range as an external
 * address string. The protected constructor reads the same three keys back and looks the address
 * up again through the running Excel Application, so a load yields a range only when that address
 * can still be resolved.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using Welralin.Fnd.Base;
using JaltaRix;
using Microsoft.Office.Interop.Excel;
using Application = Microsoft.Office.Interop.Excel.Application;

namespace ZenviVio.Bindings.BindingObject
{
    [Serializable]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("0342EAAA-A0FA-47B2-BCE3-847D7E93AFE6")]
    [ComSourceInterfaces(typeof(ILovTarget))]
    public class LovTarget : ILovTarget, IComInterface, ISerializable
    {
        public LovTarget()
        {
        }

        public LovType Type { get; set; }

        public Range TargetRange { get; set; }

        public string TargetSql { get; set; }

        public bool MultiSelect { get; set; }

        /// <summary>
        /// Only the field that matches Type counts. A Range target with only SQL set is invalid,
        /// and any LovType value other than Range or Sql is never valid.
        /// </summary>
        public bool IsValid => (Type == LovType.Range && TargetRange != null) ||
                               (Type == LovType.Sql && !string.IsNullOrEmpty(TargetSql));

        /// <summary>
        /// The keys read here must match the ones written in GetObjectData. MultiSelect is not
        /// among them, so it comes back false after deserialization.
        /// </summary>
        protected LovTarget(SerializationInfo info, StreamingContext context)
        {
            if (info == null) throw new ArgumentNullException(nameof(info));

            Type = (LovType) info.GetValue("Type", typeof(LovType));
            TargetSql = info.GetString(nameof(TargetSql));
            var rangeAddress = info.GetString(nameof(TargetRange));
            try
            {
                // Globals.ApplicationObject must hold the Excel Application. If the address cannot
                // be resolved, the error is only logged and TargetRange stays null.
                TargetRange = (Range) ((Application) Globals.ApplicationObject).get_Range(rangeAddress);
            }
            catch (Exception ex)
            {
                WelralinDebug.Instance.WriteLine($"Cannot set target range {rangeAddress}, reason:\n" + ex.Message);
            }
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            if (info == null)
                throw new ArgumentNullException(nameof(info));

            info.AddValue("Type", Type);
            info.AddValue("TargetSql", TargetSql);
            // A null range or a failed AddressExternal call leaves this null. The finally block
            // then turns it into an empty string, so the TargetRange key is always written and the
            // constructor can always read it.
            dynamic externalAddressVal = null;
            try
            {
                if (TargetRange != null)
                {
                    externalAddressVal = TargetRange.AddressExternal();
                }
            }
            catch (Exception ex)
            {
                WelralinDebug.Instance.WriteLine(
                    $"Could not get a range's value when saving the session, the range seems to be missing\r\nError:{ex}");
            }
            finally
            {
                if (externalAddressVal == null)
                    externalAddressVal = string.Empty;
                info.AddValue("TargetRange", externalAddressVal);
            }
        }
    }
}
