/*
 * Snapshots an object as a merge record: its merge schema, each simple property as an
 * invariant-culture string, and each table property as a list of nested records. Conversion is
 * eager and recursive through ToMergeRecord, so the object graph is read once at construction and
 * later changes to the raw object are not reflected.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using JaltaRix.Welvoro.Annotations;
using JaltaRix.Welvoro.Api;
using JaltaRix.Helpers.Assertions;
using JaltaRix.Helpers.Reflection;
using JaltaRix.Helpers.Strings;
using JaltaRix.Helpers.Functional;
using JaltaRix.Helpers.Office;
using Microsoft.Office.Interop.Word;

namespace JaltaRix.Welvoro.Impl
{
    public class MergeRecord : IMergeRecord
    {
        public object Raw { get; private set; }
        public ReadOnlyCollection<PropertyInfo> Schema { get; private set; }
        public Dictionary<PropertyInfo, string> Fields { get; private set; }

        public Dictionary<PropertyInfo, List<IMergeRecord>> Tables { get; private set; }

        public MergeRecord(object raw)
        {
            Raw = raw.AssertNotNull();
            Schema = raw.GetType().MergeSchema();
            Fields = Schema.SimpleMergeProperties().ToDictionary(p => p, p => p.GetValue(raw, null).ToInvariantString());
            // Each table property value must cast to IEnumerable; every element becomes its own
            // MergeRecord, with a schema taken from that element's own type.
            Tables = Schema.TableMergeProperties().ToDictionary(p => p, p => p.GetValue(raw, null).AssertCast<System.Collections.IEnumerable>().Cast<object>().Select(el => el.ToMergeRecord()).ToList());
        }
    }

    public static class MergeRecordHelper {
        public static IMergeRecord ToMergeRecord(this object obj) {
            return new MergeRecord(obj);
        }
    }
}
