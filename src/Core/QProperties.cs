using System;
using System.Collections;
using System.Collections.Generic;

namespace RalnoTo.Questor.Core
{
    /// <summary>
    /// An ordered set of QValues by name.
    /// </summary>
    public class QProperties : IEnumerable
    {
        private List<QValue> _values = new List<QValue>();
        private Dictionary<string, QValue> _byName = new Dictionary<string, QValue>();

        public QValue Add(QValue value)
        {
            _values.Add(value);
            _byName.Add(value.Name, value);
            return value;
        }

        /// <summary>
        /// The value of that name, or null.
        /// </summary>
        public QValue this[string name]
        {
            get
            {
                QValue value;
                return _byName.TryGetValue(name, out value) ? value : null;
            }
        }

        public QValue Items(string name)
        {
            return this[name];
        }

        public bool ItemExists(string name)
        {
            return _byName.ContainsKey(name);
        }

        /// <summary>
        /// Copies value, unit, lock and comment from persisted proxies (a Hashtable of QValueProxy by name),
        /// a name that no longer exists to the value that the compatibility gives for it.
        /// </summary>
        public void UpdateProperties(Hashtable properties, IVersionCompatibilityMissingQValue compatibility = null)
        {
            foreach (DictionaryEntry entry in properties)
            {
                QValue value = this[(string)entry.Key] ?? compatibility?.ProvideMissingQValue((string)entry.Key);
                if (value != null)
                {
                    ((QValueProxy)entry.Value).Update(value);
                }
            }
        }

        /// <summary>
        /// Splits a persisted array value into its items.
        /// </summary>
        public static ArrayList StringToArrayList(string data)
        {
            if (String.IsNullOrEmpty(data))
            {
                return new ArrayList();
            }
            return new ArrayList(data.Split(new string[] { QValue.ArraySeparator }, StringSplitOptions.None));
        }

        public IEnumerator GetEnumerator()
        {
            return _values.GetEnumerator();
        }
    }
}
