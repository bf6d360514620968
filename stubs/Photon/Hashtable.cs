// Stands in for Photon's ExitGames.Client.Photon.Hashtable (the table of custom room and player properties).
using System.Collections;
using System.Collections.Generic;

namespace ExitGames.Client.Photon
{
    /// <summary>Object keys to object values. Reading a missing key gives null; enumeration yields DictionaryEntry.</summary>
    public class Hashtable : Dictionary<object, object>
    {
        public Hashtable() { }
        public Hashtable(int capacity) : base(capacity) { }

        public new object this[object key]
        {
            get => key != null && TryGetValue(key, out object value) ? value : null;
            set => base[key] = value;
        }

        public new IEnumerator<DictionaryEntry> GetEnumerator()
        {
            foreach (KeyValuePair<object, object> pair in (Dictionary<object, object>)this)
                yield return new DictionaryEntry(pair.Key, pair.Value);
        }

        internal Hashtable Clone()
        {
            var copy = new Hashtable(Count);
            foreach (KeyValuePair<object, object> pair in (Dictionary<object, object>)this) copy.Add(pair.Key, pair.Value);
            return copy;
        }

        public override string ToString()
        {
            var parts = new List<string>();
            foreach (KeyValuePair<object, object> pair in (Dictionary<object, object>)this) parts.Add(pair.Key + "=" + pair.Value);
            return "{" + string.Join(", ", parts) + "}";
        }
    }
}
