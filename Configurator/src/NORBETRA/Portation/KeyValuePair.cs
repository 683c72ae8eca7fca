/*
 * Holds one string key and its string value; both can be changed after construction.
 */
using System.Collections.Generic;

namespace NORBETRA.Portation
{
    class KeyValuePair
    {
        internal string Key { get; set; }
        internal string Value { get; set; }

        public KeyValuePair(string key, string value)
        {
            Key = key;
            Value = value;
        }
    }
}
