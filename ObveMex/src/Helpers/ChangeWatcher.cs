using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace ObveMex.Helpers.Reflection
{
    /// <summary>
    /// Tracks the values of an object's properties marked with a watch attribute: AcceptChanges
    /// takes the baseline, HasChanges compares the current values with it.
    /// </summary>
    public static class ChangeWatcher
    {
        [AttributeUsage(AttributeTargets.Property)]
        public class ChangeWatchAttribute : Attribute { }

        private static readonly ConditionalWeakTable<object, Dictionary<string, object>> Baselines = new ConditionalWeakTable<object, Dictionary<string, object>>();

        private static IEnumerable<PropertyInfo> Watched(object owner, Type attribute) =>
            owner.GetType().GetProperties().Where(p => p.CanRead && p.IsDefined(attribute, true));

        public static void AcceptChanges(this object owner)
        {
            Baselines.Remove(owner);
            Baselines.Add(owner, Watched(owner, typeof(ChangeWatchAttribute)).ToDictionary(p => p.Name, p => p.GetValue(owner)));
        }

        /// <summary>Without a baseline every watched property that holds a value counts as changed.</summary>
        public static bool HasChanges(this object owner, Type attribute)
        {
            Baselines.TryGetValue(owner, out var baseline);
            return Watched(owner, attribute).Any(p =>
            {
                object old = null;
                baseline?.TryGetValue(p.Name, out old);
                return !Equals(old, p.GetValue(owner));
            });
        }

        public static void DisposeChangeWatcher(this object owner) => Baselines.Remove(owner);
    }
}
