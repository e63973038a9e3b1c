/*
 * Stores ColumnMetadata entries in an ArrayList and lets COM callers fetch one by column name.
 */
using System;
using System.Collections;
using System.Linq;
using System.Runtime.InteropServices;
using JaltaRix;
using ZenviVio.Bindings.Interfaces;

// ReSharper disable once CheckNamespace
namespace ZenviVio.Bindings.BindingObject
{
    /// <summary>
    /// Internal class Property settings
    /// </summary>
    [Serializable]
    [Guid("84D92AE3-C975-42B4-BA1F-AF8AE2B46005")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComSourceInterfaces(typeof(IListOfColumnMetadata))]
    public class ColumnMetadataCollection : ArrayList, IListOfColumnMetadata
    {
        public string Command { get; set; }

        /// <summary>
        /// Returns the first entry whose ColumnName matches exactly, with case. Items of other
        /// types are skipped, and when nothing matches, First throws InvalidOperationException.
        /// </summary>
        public ColumnMetadata this[string columnName]
        {
            get
            {
                using (new ApplicationAPI.WelralinSwitchCulture())
                {
                    return
                        ((IEnumerable) ToArray()).OfType<ColumnMetadata>().Where(col => col.ColumnName == columnName).First();
                }
            }
        }

        /// <summary>
        /// Use in Excel, where indexers are replaced with this method
        /// </summary>
        public ColumnMetadata Get(string columnName)
        {
            return this[columnName];
        }

        [ComVisible(false)]
        public override string ToString()
        {
            return base.ToString();
        }

        [ComVisible(false)]
        public override int GetHashCode()
        {
            return ToString().GetHashCode();
        }

        [ComVisible(false)]
        public override bool Equals(object obj)
        {
            return base.Equals(obj);
        }
    }

}
