/*
 * Wraps an ArrayList of strings behind a small list API whose changing methods return the new
 * count. It converts implicitly to and from string and object arrays. IndexOf, Remove, Replace and
 * AddNoDuplicate match strings by value, and the indexer setter appends when the index is past the
 * end.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;

namespace ZenviVio.Bindings.BindingObject
{
    [ComVisible(false)]
    public class StringList
    {
        private readonly ArrayList _mAlMain;

        public StringList()
        {
            _mAlMain = new ArrayList();
        }

        ~StringList()
        {
            _mAlMain.Clear();
        }

        /// <summary>
        /// Returns the count after adding, so the new item's index is the result minus one.
        /// </summary>
        public int Add(string s)
        {
            _mAlMain.Add(s);
            return _mAlMain.Count;
        }

        public StringList AddRange(StringList sl)
        {
            // Items are copied from sl's inner list in order, so sl must not be null.
            _mAlMain.AddRange(sl._mAlMain);
            return null;
        }

        /// <summary>
        /// Compares by string value, so adding "a" twice leaves one entry. The count is returned
        /// either way.
        /// </summary>
        public int AddNoDuplicate(string s)
        {
            if (_mAlMain.IndexOf(s) == -1)
            {
                _mAlMain.Add(s);
            }
            return _mAlMain.Count;
        }

        public int Insert(int index, string s)
        {
            _mAlMain.Insert(index, s);
            return _mAlMain.Count;
        }

        public int Remove(string s)
        {
            _mAlMain.Remove(s);
            return _mAlMain.Count;
        }

        /// <summary>
        /// Only the first match is replaced, and it keeps its position. For example, [x,y,x] with
        /// Replace(x,z) gives [z,y,x]. No match leaves the list unchanged.
        /// </summary>
        public int Replace(string sFind, string sReplace)
        {
            int index = _mAlMain.IndexOf(sFind);
            if (index > -1)
            {
                _mAlMain.RemoveAt(index);
                _mAlMain.Insert(index, sReplace);
            }
            return _mAlMain.Count;
        }

        public string this[int index]
        {
            get { return (string)_mAlMain[index]; }
            set
            {
                // Any index at or past Count appends instead. Setting index 10 on a 2-item list
                // adds the value at index 2. A negative index throws from the ArrayList.
                if (index >= _mAlMain.Count)
                    _mAlMain.Add(value);
                else
                    _mAlMain[index] = value;
            }
        }

        /// <summary>
        /// Every item, including the last, is followed by a newline. An empty list gives an empty
        /// string.
        /// </summary>
        public override string ToString()
        {
            string temp = "";
            int index = 0;
            while (index < _mAlMain.Count)
                temp = temp + (string)_mAlMain[index++] + "\n";
            return temp;
        }

        /// <summary>
        /// The separator goes only between items, so [a,b,c] with ", " gives "a, b, c".
        /// </summary>
        public string ToString(string sSeperator)
        {
            string temp = "";
            int index = 0;
            while (index < _mAlMain.Count)
            {
                temp += (string)_mAlMain[index++];
                if (index < _mAlMain.Count)
                {
                    temp += sSeperator;
                }
            }
            return temp;
        }

        /// <summary>
        /// ArrayList.Sort uses the default comparer, which orders strings by the current culture.
        /// </summary>
        public void Sort()
        {
            _mAlMain.Sort();
        }

        public void Clear()
        {
            _mAlMain.Clear();
        }

        public int Count
        {
            get { return _mAlMain.Count; }
        }

        public int IndexOf(string sFind)
        {
            return _mAlMain.IndexOf(sFind);
        }

        /// <summary>
        /// Copies into a new array, so later changes to the list don't reach it.
        /// </summary>
        public static implicit operator string[](StringList sl)
        {
            string[] strArray = new string[sl._mAlMain.Count];
            for (int i = 0; i < sl._mAlMain.Count; i++)
            {
                strArray[i] = (string)sl._mAlMain[i];
            }
            return strArray;
        }

        public static implicit operator StringList(string[] sa)
        {
            StringList sl = new StringList();
            foreach (string s in sa)
            {
                sl.Add(s);
            }
            return sl;
        }

        /// <summary>
        /// Each element is turned into text with ToString, so a null element throws.
        /// </summary>
        public static implicit operator StringList(object[] sa)
        {
            StringList sl = new StringList();
            foreach (object s in sa)
            {
                sl.Add(s.ToString());
            }
            return sl;
        }
    }
}
