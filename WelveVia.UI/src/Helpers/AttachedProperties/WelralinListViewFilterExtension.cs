/*
 * Lets a ListView be filtered live by the text of a TextBox through attached properties. Attaching
 * FilterSource to a ListView subscribes to the TextBox's TextChanged event. On each change the
 * handler takes the default collection view of the list's ItemsSource and installs a predicate, or
 * clears it when the box is empty. The predicate comes from one of three sources, in order: an
 * attached FilterFunc delegate, then the item properties named through ColumnsSource, then every
 * public non-indexed property whose current value is a string. ColumnsSource and
 * DisplayMemberMember are read only when FilterSource changes, so they must already be set by
 * then.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace WelveVia.UI.Helpers.AttachedProperties
{
    public class WelralinListViewFilterExtension
    {
        /// <summary>
        /// The change callback OnTextBoxSet does all the wiring; the property itself only records
        /// which TextBox drives the filter.
        /// </summary>
        public static readonly DependencyProperty FilterSourceProperty =
          DependencyProperty.RegisterAttached("FilterSource", typeof(TextBox), typeof(WelralinListViewFilterExtension),
              new FrameworkPropertyMetadata(null, OnTextBoxSet));

        /// <summary>
        /// There is no change callback because the handler reads this value again on every text
        /// change, so a newly assigned delegate takes effect at the next keystroke. The delegate
        /// gets the item and the search text, trimmed and lower-cased, and returns whether the item
        /// stays visible.
        /// </summary>
        public static readonly DependencyProperty FilterFuncProperty =
            DependencyProperty.RegisterAttached("FilterFunc", typeof(Func<object, string, bool>), typeof(WelralinListViewFilterExtension),
                new FrameworkPropertyMetadata(null, null));

        public static TextBox GetFilterSource(DependencyObject d)
        {
            return (TextBox)d.GetValue(FilterSourceProperty);
        }

        public static void SetFilterSource(DependencyObject d, TextBox value)
        {
            d.SetValue(FilterSourceProperty, value);
        }

        public static Func<object, string, bool> GetFilterFunc(DependencyObject d)
        {
            return (Func<object, string, bool>)d.GetValue(FilterFuncProperty);
        }

        
        /// <summary>
        /// Columns source 
        /// </summary>
        public static readonly DependencyProperty ColumnsSourceProperty =
            DependencyProperty.RegisterAttached("ColumnsSource", typeof(object), typeof(WelralinListViewFilterExtension),
            new UIPropertyMetadata(null));

        /// <summary>
        /// Any value may be stored, but only an IEnumerable contributes column names; each element
        /// is read through the property named by DisplayMemberMember.
        /// </summary>
        public static object GetColumnsSource(DependencyObject obj)
        {
            return obj.GetValue(ColumnsSourceProperty);
        }

        public static void SetColumnsSource(DependencyObject obj, object value)
        {
            obj.SetValue(ColumnsSourceProperty, value);
        }

        /// <summary>
        /// Header member text 
        /// </summary>
        public static readonly DependencyProperty HeaderTextMemberProperty =
            DependencyProperty.RegisterAttached("HeaderTextMember", typeof(string), typeof(WelralinListViewFilterExtension),
            new UIPropertyMetadata(null));

        public static string GetHeaderTextMember(DependencyObject obj)
        {
            return (string)obj.GetValue(HeaderTextMemberProperty);
        }

        public static void SetHeaderTextMember(DependencyObject obj, string value)
        {
            obj.SetValue(HeaderTextMemberProperty, value);
        }

        /// <summary>
        /// member to use for filter 
        /// </summary>
        public static readonly DependencyProperty DisplayMemberMemberProperty =
            DependencyProperty.RegisterAttached("DisplayMemberMember", typeof(string), typeof(WelralinListViewFilterExtension),
            new UIPropertyMetadata(null));

        /// <summary>
        /// The name returned here is looked up on each ColumnsSource element, and that element's
        /// value is cast to a string naming a property of the list items.
        /// </summary>
        public static string GetDisplayMemberMember(DependencyObject obj)
        {
            return (string) obj.GetValue(DisplayMemberMemberProperty);
        }

        public static void SetDisplayMemberMember(DependencyObject obj, string value)
        {
           obj.SetValue(DisplayMemberMemberProperty, value);
        }





        public static void SetFilterFunc(DependencyObject d, Func<object, string, bool> value)
        {
            d.SetValue(FilterFuncProperty, value);
        }

        /// <summary>
        /// Acts only when d is a ListView and the new value is a TextBox; any other target or a
        /// null value changes nothing. The column names are gathered once here and captured by the
        /// TextChanged handler, so later edits to ColumnsSource are not seen.
        /// </summary>
        static void OnTextBoxSet(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var lv = d as ListView;
            var tb = e.NewValue as TextBox;

            // Captured by the filter lambdas below; if it stays empty, the fallback that searches
            // all string-valued properties is used.
            List<string> propertyNameList = new List<string>();

            // gather the columns
            if (lv != null && tb != null)
            {
                // get all propery names that are to be filtered
                if (GetColumnsSource(d) != null)
                {
                    var collectionSource = GetColumnsSource(lv);
                    var displayMemberMemberPath = GetDisplayMemberMember(lv);

                    if (collectionSource is IEnumerable)
                    {
                        foreach (var o in collectionSource as IEnumerable)
                        {
                            // Example: with DisplayMemberMember "Field" and a column object whose
                            // Field is "Title", "Title" is added, and list items are later matched
                            // on their Title property.
                            string val = (string)GetPropertyValue(o, displayMemberMemberPath);
                            propertyNameList.Add(val);
                        }
                    }
                }

                // now apply a filter that references the columns
                tb.TextChanged += (sender, tcea) =>
                {
                    // Fetched on every change rather than once, so a replaced ItemsSource is
                    // picked up; the null checks below handle the case where there is no view.
                    var view = CollectionViewSource.GetDefaultView(lv.ItemsSource);

                    if (String.IsNullOrEmpty(((TextBox)sender).Text))
                    {
                        if (view != null) view.Filter = null;
                    }
                    else
                    {
                        if (view != null)
                        {
                            view.Filter = null;
                            
                            // see if a filter function was asigned 
                            if (GetFilterFunc(d) != null)
                            {
                                // Captured at this point, so the predicate keeps this delegate
                                // until the next text change installs a new one.
                                var filter = GetFilterFunc(d);
                                view.Filter = (obj) =>
                                              {
                                                  // The text is read from the box each time the
                                                  // predicate runs, not when it was built. Example: "
                                                  // Smith " reaches the delegate as "smith", so the
                                                  // delegate must lower-case item values itself to
                                                  // match without regard to case.
                                                  string txtBoxTxtToSearch = ((TextBox)sender).Text;
                                                  // Text made only of spaces is not empty, so a
                                                  // predicate is installed, but it keeps every item.
                                                  if (txtBoxTxtToSearch.Trim().Length == 0) // no characters, no filter
                                                  {
                                                      return true;
                                                  }
                                                  else
                                                  {
                                                      return filter(obj, txtBoxTxtToSearch.Trim().ToLower());
                                                  }
                                              };
                            }
                            else
                            {
                                // else use the property list to filter it manually
                                if (propertyNameList.Count > 0)
                                {
                                    view.Filter = (obj) =>
                                        {
                                            string txtBoxTxtToSearch = ((TextBox)sender).Text;
                                            if (txtBoxTxtToSearch.Trim().Length == 0) // no characters, no filter
                                                return true;

                                            bool isMatch = false;
                                            foreach (var propertyName in propertyNameList)
                                            {
                                                var propertyValue = obj.GetType().GetProperty(propertyName).GetValue(obj, null);
                                                var msg = propertyValue != null ? propertyValue.ToString() : string.Empty;
                                                // This is a substring match that ignores case. Once
                                                // isMatch is true, the || skips further Contains
                                                // calls, though each property value is still read.
                                                // Example: search "AB" against values "xaby" and
                                                // null: "xaby" contains "ab", so the item stays, and
                                                // the null was already turned into an empty string
                                                // above.
                                                isMatch = isMatch || (msg.ToLower().Contains(txtBoxTxtToSearch.Trim().ToLower()));
                                            }

                                            return isMatch;
                                        };
                                }
                                else
                                {
                                    // no filter is defined, use all available columns of type string to filter

                                    view.Filter = (obj) =>
                                    {
                                        string txtBoxTxtToSearch = ((TextBox)sender).Text;
                                        if (txtBoxTxtToSearch.Trim().Length == 0) // no characters, no filter
                                            return true;

                                        // Reflects over the runtime type of each item, so items of
                                        // different types in one list are each searched through
                                        // their own properties.
                                        PropertyInfo[] pi = obj.GetType().GetProperties();
                                        var isMatch = false;
                                        for (int i = 0; i < pi.Length; i++)
                                        {
                                            // Indexers need arguments, and GetValue without them
                                            // would throw, so they are skipped.
                                            if (pi[i].GetIndexParameters().Length > 0) continue;
                                            var val = pi[i].GetValue(obj, null);
                                            // Only values that are strings at run time take part;
                                            // numbers, dates and nulls are ignored.
                                            if (val is string)
                                            {
                                                var msg = val as string;
                                                isMatch = isMatch || (msg.ToLower().Contains(txtBoxTxtToSearch.Trim().ToLower()));
                                            }
                                        }

                                        return isMatch;
                                    };
                                }
                            }
                        }
                    }
                };
            }
        }

        /// <summary>
        /// Returns null instead of throwing when obj is null or its type has no public property of
        /// that name.
        /// </summary>
        static object GetPropertyValue(object obj, string propertyName)
        {
            if (obj == null) return null;

            var pInfo = obj.GetType().GetProperty(propertyName);

            if (pInfo != null)
            {
                return pInfo.GetValue(obj, null);

            }
            else
            {
                return null;
            }
        }


    }
}
