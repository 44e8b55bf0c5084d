/*
 * Collects saved schematic elements in a Hashtable keyed by component ID, alongside a HideLabels
 * flag. Add stores and returns the element, and the indexer looks one up by ID. SchematicElements
 * exposes the whole table for persistence, while the indexer is marked to be ignored.
 */
using RalnoTo.Common.Persistence;
using System.Collections;
using RalnoTo.Common.Persistence.Attribute.Xml;

namespace RalnoTo.Questor.Domain.Component
{
	/// <summary>
	/// SchematicPersisterElementList is a hashtable of all the SchematicPersisterElements ID keyvalued
	/// </summary>
	[XmlDefault(Ignore = true)]
	public class SchematicPersisterElementList : IPersistable
	{
		private const string VERSION = "1.0";
		private string _version;
		[XmlElement("Version")]
		public string Version
		{
			get { return _version; }
			set { _version = value; }
		}

        private Hashtable _schematicElements = new Hashtable();

		public SchematicPersisterElementList()
		{
			_version = VERSION;
		}

		public SchematicPersisterElement Add(string ID,SchematicPersisterElement proxyNode)
		{
			_version = VERSION;
			// Hashtable.Add throws ArgumentException for an ID already present and
			// ArgumentNullException for a null ID.
			_schematicElements.Add(ID, proxyNode);
			return proxyNode;
		}

		[XmlIgnore]
		public SchematicPersisterElement this[string ID]
		{
			// An unknown ID yields null, because Hashtable's indexer does not throw on a missing
			// key.
			get { return (SchematicPersisterElement)_schematicElements[ID];}
		}
		
		public void Clear()
		{
			_schematicElements.Clear();
		}

		[XmlElement("SchematicElementList")]
		public Hashtable SchematicElements
		{
			get { return _schematicElements;}
			set { _schematicElements = value;}
		}

        [XmlElement("HideLabels")]
        public bool HideLabels { get; set; }
	}
}
