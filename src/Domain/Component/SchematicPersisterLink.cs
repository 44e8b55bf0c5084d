using RalnoTo.Common.Persistence;
using RalnoTo.Common.Persistence.Attribute.Xml;

namespace RalnoTo.Questor.Domain.Component
{
	/// <summary>
	/// SchematicPersisterLink is the persisted form of a link drawn on the schematic
	/// </summary>
	[XmlDefault(Ignore = true)]
	public class SchematicPersisterLink : IPersistable
	{
		private const string VERSION = "1.0";
		private string _version;
		[XmlElement("Version")]
		public string Version
		{
			get { return _version; }
			set { _version = value; }
		}

		public SchematicPersisterLink()
		{
			_version = VERSION;
		}
	}
}
