using System;
using System.Collections.Generic;
using System.Linq;

namespace JaltaRix
{
    //Keeps the KeyAttribute to lookup query on View, with a list of output columns and title to be shown
    public class ConnectedView
    {
        public static string TitleDescription = "Description";
        public static string TitleValue = "Value";
        public string Value { get; set; }
        public string Description { get; set; }
        public string ViewName { get; set; }
        public string KeyRefTemplate { get; set; }  //The template with parameters to be replaced by user input
        public List<KeyValuePair<string, string>> Columns { get; set; } //list of pairs, where Key=column, Value=title
        public string[] KeyNames { get; private set; }  //List of KeyAttributes to be replaced in the template
        /// <summary>
        /// Only SetColumns assigns KeyNames, so this is false until SetColumns has run at least
        /// once.
        /// </summary>
        public bool Loaded { get { return (KeyNames != null); } } //True if LOV columns was loaded already

        public ConnectedView()
        {
            Value = string.Empty;
            Description = string.Empty;
            ViewName = string.Empty;
            Columns = new List<KeyValuePair<string, string>>();// Note that this cann be found in dbo.LU_COLUMNS, but since the view also must be defined we just add the columns to the view definition  
        }

        public ConnectedView(string val, string desc, string view)
        {
            Value = val;
            Description = desc;
            ViewName = view;
            KeyRefTemplate = string.Empty;
            Columns = new List<KeyValuePair<string, string>>(); //Note that this cann be found in dbo.LU_COLUMNS, but since the view also must be defined we just add the columns to the view definition  
        }

        /// <summary>
        /// keys and names are comma-separated and prompts are caret-separated, with empty entries
        /// dropped. keys, names and prompts must not be null.
        /// </summary>
        public void SetColumns(string keys, string names, string prompts, string keyref)
        {
            KeyRefTemplate = keyref;
            KeyNames = keys.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);  //One or more keys could be defined
            string[] titles = names.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            string[] prompt = prompts.Split(new char[] { '^' }, StringSplitOptions.RemoveEmptyEntries); //If prompt is empty, the name is used instead
            // Extra names or prompts are dropped. Three names and two prompts give two columns.
            int numcols = Math.Min(titles.Length, prompt.Length);
            Columns.Clear();
            for (int i = 0; i < numcols; i++)
            {
                //For CUSTOMER_ID PURCHASE_ORDER_CODINGS CUSTOMER_ID will be in names. Prompt is correct (!?) but will be overriden. Fix for that.
                if (keys == "CUSTOMER_ID" && titles[i] == "CUSTOMER_ID")
                {
                    Columns.Add(new KeyValuePair<string, string>("CUSTOMER_ID", prompt[i]));
                }
                else
                {
                    Columns.Add(new KeyValuePair<string, string>(titles[i], prompt[i]));
                }
            }
            //Check if the columns are DB or displayable value (some attributes/parameters requires _DB reference)
            var da = new DataAccess();
            // A key ending in _TYPE is swapped for its _DB column when the view has one. The
            // template and KeyNames change together, so they stay in step: ORDER_TYPE becomes
            // ORDER_TYPE_DB in both.
            for (int i = 0; i < KeyNames.Length; i++)
            {
                if (KeyNames[i].EndsWith("_TYPE") && da.ColumnAvailable(ViewName, KeyNames[i] + "_DB"))
                {
                    // Replace changes every occurrence of the key text in the template.
                    KeyRefTemplate = KeyRefTemplate.Replace(KeyNames[i], KeyNames[i] + "_DB");
                    KeyNames[i] += "_DB";
                }
            }
        }

        public override string ToString()
        {
            // The separator appears only when both parts are present: "10" and "Ten" give "10 -
            // Ten", and "10" alone gives "10".
            string sep = string.IsNullOrEmpty(Value) || string.IsNullOrEmpty(Description) ? "" : " - ";
            return String.Format("{0}{1}{2}", Value, sep, Description);
        }
    }
}
