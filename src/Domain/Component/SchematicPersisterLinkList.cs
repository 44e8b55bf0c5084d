/*
 * A keyed store of SchematicPersisterLink objects held in a Hashtable, whose XmlElement attributes
 * on Version and SchematicLinks mark them for XML persistence. The instance is its own enumerator.
 * GetEnumerator saves a fresh Hashtable enumerator and returns this object. MoveNext, Reset and
 * Current then forward to that saved enumerator, and Current unwraps each DictionaryEntry to its
 * link value.
 */
using RalnoTo.Common.Persistence;
using System.Collections;
using RalnoTo.Common.Persistence.Attribute.Xml;

namespace RalnoTo.Questor.Domain.Component
{
	/// <summary>
	/// SchematicPersisterLinkList is a hashtable of all the SchematicPersisterLink ID keyvalued
	/// </summary>
	[XmlDefault(Ignore = true)]
	public class SchematicPersisterLinkList : IPersistable, IEnumerable, IEnumerator
	{
		private const string VERSION = "1.0";
		private string _version;
		[XmlElement("Version")]
		public string Version
		{
			get { return _version; }
			set { _version = value; }
		}

        private Hashtable _schematicLinks = new Hashtable();

        /// <summary>
        /// One enumerator is shared by every loop over this instance. GetEnumerator must run before
        /// MoveNext, Reset or Current, and a second call replaces it for any loop still running.
        /// </summary>
        private IEnumerator _Enumerator;

        public IEnumerator GetEnumerator()
        {
            _Enumerator = _schematicLinks.GetEnumerator();

            return this;
        }

        public void Reset()
        {
            _Enumerator.Reset();
        }

        [XmlIgnore]
        public object Current
        {
            get
            {
                // Yields only the stored link, not its key; the order follows the Hashtable, not
                // insertion.
                return (SchematicPersisterLink)((DictionaryEntry)_Enumerator.Current).Value;
            }
        }

        public bool MoveNext()
        {
            return _Enumerator.MoveNext();
        }

		public SchematicPersisterLinkList()
		{
			_version = VERSION;
		}

		public SchematicPersisterLink Add(string ID,SchematicPersisterLink proxyNode)
		{
			_version = VERSION;
			// Hashtable.Add throws on a duplicate or null ID, and nothing is added then.
			_schematicLinks.Add(ID, proxyNode);
			return proxyNode;
		}

		[XmlIgnore]
		public SchematicPersisterLink this[string ID]
		{
			// A missing ID returns null rather than throwing.
			get { return (SchematicPersisterLink)_schematicLinks[ID];}
		}
		
		public void Clear()
		{
			_schematicLinks.Clear();
		}

		[XmlElement("SchematicLinkList")]
		public Hashtable SchematicLinks
		{
			get { return _schematicLinks;}
			set { _schematicLinks = value;}
		}
	}
}
