/*
 * Keeps saved info boxes in insertion order in an ArrayList. Add appends and returns the box, and
 * the int indexer and Count read from the list. SchematicInfoBoxes exposes the list itself for
 * persistence, while the indexer and Count are marked to be ignored.
 */
using RalnoTo.Common.Persistence;
using System.Collections;
using RalnoTo.Common.Persistence.Attribute.Xml;

namespace RalnoTo.Questor.Domain.Component
{
	/// <summary>
	/// SchematicPersisterInfoBoxList is a list of all the SchematicPersisterInfoBoxes
	/// </summary>
	[XmlDefault(Ignore = true)]
	public class SchematicPersisterInfoBoxList : IPersistable
	{
		private const string VERSION = "1.0";
		private string _version;
		[XmlElement("Version")]
		public string Version
		{
			get { return _version; }
			set { _version = value; }
		}

        private ArrayList _schematicInfoBoxes = new ArrayList();

		public SchematicPersisterInfoBoxList()
		{
			_version = VERSION;
		}

		public SchematicPersisterInfoBox Add(SchematicPersisterInfoBox proxyNode)
		{
			_version = VERSION;
			_schematicInfoBoxes.Add(proxyNode);
			return proxyNode;
		}

		[XmlIgnore]
		public SchematicPersisterInfoBox this[int index]
		{
			// Throws ArgumentOutOfRangeException for an index below zero or at or past Count. The
			// cast fails if something other than an info box was put into the exposed list.
			get { return (SchematicPersisterInfoBox)_schematicInfoBoxes[index];}
		}
		
		public void Clear()
		{
			_schematicInfoBoxes.Clear();
		}

		[XmlElement("SchematicInfoBoxList")]
		public ArrayList SchematicInfoBoxes
		{
			get { return _schematicInfoBoxes;}
			set { _schematicInfoBoxes = value;}
		}

		[XmlIgnore]
		public int Count
		{
			get { return _schematicInfoBoxes.Count; }
		}
	}
}
