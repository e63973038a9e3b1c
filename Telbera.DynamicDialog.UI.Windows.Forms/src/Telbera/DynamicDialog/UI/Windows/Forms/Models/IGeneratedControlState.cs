/*
 * Key-value bundle holding one control's saved state. Put adds an entry or overwrites an existing
 * one, and the indexer reads one back. The indexer gives null for a missing key, so a stored null
 * and an absent key look the same.
 */
using System.Collections.Generic;

namespace Telbera.DynamicDialog.UI.Windows.Forms.Models
{
    public class IGeneratedControlState
    {
        public IGeneratedControlState()
        {
            // initialize bundle
            _bundle = new Dictionary<string, object>();
        }

        private Dictionary<string, object> _bundle { get; set; }

        public void Put(string key, object value)
        {
            if (_bundle.ContainsKey(key))
            {
                _bundle[key] = value;
            }
            else
            {
                _bundle.Add(key, value);
            }
        }
        public object this[string value]
        {
            get
            {
                return (_bundle != null && _bundle.ContainsKey(value)) ? _bundle[value] : null;
            }
        }
    }
}
