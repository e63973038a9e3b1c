/*
 * Holds one row as an ordered list of DataField objects exposed to COM, readable by position or by
 * field name through Field, or copied out whole through Fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace ZenviVio.DB
{
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("D3DAB2A3-8546-4006-AAC8-A79AB1B59458")]
    [ComSourceInterfaces(typeof(IDataRow))]
    public class DataRow : IDataRow, IComInterface
    {
        private readonly List<DataField> _items;

        public DataRow()
        {
            _items = new List<DataField>();
        }

        public DataRow(IEnumerable<DataField> items)
        {
            _items = items.ToList();
        }

        /// <summary>
        /// A non-string that parses as an integer selects by position, a string selects the single
        /// field with that exact name, and anything else returns null. So Field(2) gives the third
        /// field while Field("2") looks for a field named 2, and a bad index or zero or several
        /// name matches throws a WelralinException.
        /// </summary>
        public DataField Field(object indexOrName)
        {

            //check for a number
            int index;
            if (!(indexOrName is string) && int.TryParse(indexOrName.ToString(), out index))
            {
                try
                {
                    return _items[index];
                }
                catch (Exception e)
                {
                    throw new WelralinException(e.Message);
                }
                    
            }
            
            if (indexOrName is string)
            {
                try
                {
                     return _items.Single(r => r.Name == indexOrName.ToString());
                }
                catch (Exception e)
                {
                    throw new WelralinException(e.Message);
                }
               
            }
            return null;
        }

        public DataField[] Fields
        {
            get { return _items.ToArray(); }
        }

        public int Count
        {
            get { return (_items == null) ? 0 : _items.Count; }
        }


    }
}
