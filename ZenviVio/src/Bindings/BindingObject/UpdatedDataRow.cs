/*
 * Holds one bound row as an ArrayList of UpdatedDataField items, together with its Excel row and
 * the DataRow it mirrors. Fields are looked up by column name through the string indexer or Get,
 * and AcceptChanges commits the DataRow. The remaining members override ArrayList only to mark
 * them ComVisible(false). That keeps them out of the AutoDual class interface that COM clients
 * see, and ColumnCount takes the place of the hidden Count there.
 */
using System.Collections;
using System.Data;
using System.Linq;
using System.Runtime.InteropServices;
using JaltaRix;
using ZenviVio.Bindings.Interfaces;
using Microsoft.Office.Interop.Excel;

namespace ZenviVio.Bindings.BindingObject
{
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComSourceInterfaces(typeof(IUpdatedDataRow))]
    [Guid("5BDD7569-BDA5-4FA7-995E-33BB4ACC00A1")]
    public class UpdatedDataRow : ArrayList, IUpdatedDataRow
    {
        public UpdatedDataRow()
        {
        }

        /// <summary>
        /// Copies the items of col in enumeration order.
        /// </summary>
        public UpdatedDataRow(ICollection col) : base(col)
        {
        }

        public Range ExcelRow { get; set; }
        public DataRow ReferenceRow { get; set; }
        public RowState RowState { get; set; }

        public UpdatedDataField this[string columnName]
        {
            get
            {
                using (new ApplicationAPI.WelralinSwitchCulture())
                {
                    // Items that are not UpdatedDataField are ignored. Names match by exact,
                    // case-sensitive comparison, and with duplicate names the first in list order
                    // wins.
                    var entity = this.OfType<UpdatedDataField>().ToArray().Where(col => col.ColumnMetadata.ColumnName == columnName);
                    // A missing column yields a fresh field with no Owner. Reading its Value fails
                    // inside ExcelCell, and both catches fall back to the stored empty string.
                    // Callers therefore get an empty string rather than null.
                    if (entity.Count() == 0)
                        return new UpdatedDataField
                        {
                            Value = string.Empty,
                        };
                    return entity.First();
                }
            }
        }

        /// <summary>
        /// ReferenceRow must be set. DataRow.AcceptChanges marks the row Unchanged, and a row
        /// already marked Deleted is removed from its table.
        /// </summary>
        public void AcceptChanges()
        {
            ReferenceRow.AcceptChanges();
        }

        public UpdatedDataField Get(string columnName)
        {
            return this[columnName];
        }

        [ComVisible(false)]
        public override int GetHashCode()
        {
            // The base ToString gives the type's name, so all rows share one hash code. That stays
            // consistent with the reference equality used by Equals.
            return ToString().GetHashCode();
        }

        [ComVisible(false)]
        public override bool Equals(object obj)
        {
            // ArrayList does not override Equals, so this is reference equality.
            return base.Equals(obj);
        }

        [ComVisible(false)]
        public override string ToString()
        {
            return base.ToString();
        }

        [ComVisible(false)]
        public override object this[int index]
        {
            get => base[index];
            set => base[index] = value;
        }

        [ComVisible(false)]
        public override int Add(object value)
        {
            return base.Add(value);
        }

        [ComVisible(false)]
        public override void AddRange(ICollection c)
        {
            base.AddRange(c);
        }

        /// <summary>
        /// The range must already be sorted with the same comparer. A miss returns the bitwise
        /// complement of the insertion point.
        /// </summary>
        [ComVisible(false)]
        public override int BinarySearch(int index, int count, object value, IComparer comparer)
        {
            return base.BinarySearch(index, count, value, comparer);
        }

        [ComVisible(false)]
        public override int BinarySearch(object value)
        {
            return base.BinarySearch(value);
        }

        [ComVisible(false)]
        public override int BinarySearch(object value, IComparer comparer)
        {
            return base.BinarySearch(value, comparer);
        }

        /// <summary>
        /// Setting a capacity below Count throws ArgumentOutOfRangeException.
        /// </summary>
        [ComVisible(false)]
        public override int Capacity
        {
            get => base.Capacity;
            set => base.Capacity = value;
        }

        [ComVisible(false)]
        public override void Clear()
        {
            base.Clear();
        }

        /// <summary>
        /// This is a shallow copy, so the clone shares the same UpdatedDataField objects.
        /// </summary>
        [ComVisible(false)]
        public override object Clone()
        {
            return base.Clone();
        }

        /// <summary>
        /// Contains, IndexOf, LastIndexOf and Remove all compare items with the items' own Equals.
        /// </summary>
        [ComVisible(false)]
        public override bool Contains(object item)
        {
            return base.Contains(item);
        }

        [ComVisible(false)]
        public override void CopyTo(int index, System.Array array, int arrayIndex, int count)
        {
            base.CopyTo(index, array, arrayIndex, count);
        }

        [ComVisible(false)]
        public override void CopyTo(System.Array array)
        {
            base.CopyTo(array);
        }

        [ComVisible(false)]
        public override void CopyTo(System.Array array, int arrayIndex)
        {
            base.CopyTo(array, arrayIndex);
        }

        [ComVisible(false)]
        public override int Count => base.Count;

        /// <summary>
        /// COM-visible replacement for Count, which is marked ComVisible(false).
        /// </summary>
        public int ColumnCount => base.Count;

        /// <summary>
        /// Returns a view over this list, so changes made through the view show up here.
        /// </summary>
        [ComVisible(false)]
        public override ArrayList GetRange(int index, int count)
        {
            return base.GetRange(index, count);
        }

        [ComVisible(false)]
        public override int IndexOf(object value)
        {
            return base.IndexOf(value);
        }

        [ComVisible(false)]
        public override int IndexOf(object value, int startIndex)
        {
            return base.IndexOf(value, startIndex);
        }

        [ComVisible(false)]
        public override int IndexOf(object value, int startIndex, int count)
        {
            return base.IndexOf(value, startIndex, count);
        }

        /// <summary>
        /// The index may equal Count to append. Anything outside 0 to Count throws.
        /// </summary>
        [ComVisible(false)]
        public override void Insert(int index, object value)
        {
            base.Insert(index, value);
        }

        [ComVisible(false)]
        public override void InsertRange(int index, ICollection c)
        {
            base.InsertRange(index, c);
        }

        [ComVisible(false)]
        public override bool IsFixedSize => base.IsFixedSize;

        [ComVisible(false)]
        public override bool IsReadOnly => base.IsReadOnly;

        [ComVisible(false)]
        public override bool IsSynchronized => base.IsSynchronized;

        [ComVisible(false)]
        public override int LastIndexOf(object value)
        {
            return base.LastIndexOf(value);
        }

        /// <summary>
        /// Searches backward from startIndex toward the start of the list.
        /// </summary>
        [ComVisible(false)]
        public override int LastIndexOf(object value, int startIndex)
        {
            return base.LastIndexOf(value, startIndex);
        }

        [ComVisible(false)]
        public override int LastIndexOf(object value, int startIndex, int count)
        {
            return base.LastIndexOf(value, startIndex, count);
        }

        /// <summary>
        /// Removes only the first matching item. No match does nothing.
        /// </summary>
        [ComVisible(false)]
        public override void Remove(object obj)
        {
            base.Remove(obj);
        }

        [ComVisible(false)]
        public override void RemoveAt(int index)
        {
            base.RemoveAt(index);
        }

        [ComVisible(false)]
        public override void RemoveRange(int index, int count)
        {
            base.RemoveRange(index, count);
        }

        [ComVisible(false)]
        public override void Reverse()
        {
            base.Reverse();
        }

        [ComVisible(false)]
        public override void Reverse(int index, int count)
        {
            base.Reverse(index, count);
        }

        /// <summary>
        /// Overwrites items from index onward with c. The list doesn't grow, so index plus c.Count
        /// must not exceed Count.
        /// </summary>
        [ComVisible(false)]
        public override void SetRange(int index, ICollection c)
        {
            base.SetRange(index, c);
        }

        /// <summary>
        /// Without a comparer, every item must implement IComparable; otherwise the sort throws
        /// InvalidOperationException.
        /// </summary>
        [ComVisible(false)]
        public override void Sort()
        {
            base.Sort();
        }

        [ComVisible(false)]
        public override void Sort(IComparer comparer)
        {
            base.Sort(comparer);
        }

        [ComVisible(false)]
        public override void Sort(int index, int count, IComparer comparer)
        {
            base.Sort(index, count, comparer);
        }

        [ComVisible(false)]
        public override object SyncRoot => base.SyncRoot;

        [ComVisible(false)]
        public override object[] ToArray()
        {
            return base.ToArray();
        }

        [ComVisible(false)]
        public override System.Array ToArray(System.Type type)
        {
            return base.ToArray(type);
        }

        /// <summary>
        /// Shrinks Capacity to Count.
        /// </summary>
        [ComVisible(false)]
        public override void TrimToSize()
        {
            base.TrimToSize();
        }
    }
}
