/*
 * Holds the saved placement of one schematic component: its top-left corner, an info-box offset,
 * whether an info box is present, and the component's ID string. Every constructor stamps the
 * version constant. The Rectangle-based constructors keep only the rectangle's X and Y and drop
 * its width and height. They also always mark the info box present.
 */
using System.Drawing;
using RalnoTo.Common.Persistence;
using RalnoTo.Common.Persistence.Attribute.Xml;

namespace RalnoTo.Questor.Domain.Component
{
	[XmlDefault(Ignore = true)]
	public class SchematicPersisterElement : IPersistable
	{
		/// <summary>
		/// Every constructor writes this into _version, so a freshly built element reports it; a
		/// loaded value can replace it through the Version setter.
		/// </summary>
		private const string VERSION = "1.0";
		private string _version;
		[XmlElement("Version")]
		public string Version
		{
			get { return _version; }
			set { _version = value; }
		}

		private int _topLeftX;
		[XmlElement("TopLeftX")]
		public int TopLeftX
		{
			get { return _topLeftX;}
			set { _topLeftX = value; }
		}

		private int _topLeftY;
		[XmlElement("TopLeftY")]
		public int TopLeftY
		{
			get { return _topLeftY; }
			set { _topLeftY = value; }
		}

		private bool _infoBoxPresent;
		[XmlElement("InfoBoxPresent")]
		public  bool InfoBoxPresent
		{
			get { return _infoBoxPresent; }
			set { _infoBoxPresent = value; }
		}


		private int _infoBoxOffsetX;
		[XmlElement("InfoBoxOffsetX")]
		public int InfoBoxOffsetX
		{
			get { return _infoBoxOffsetX; }
			set { _infoBoxOffsetX = value; }
		}

		private int _infoBoxOffsetY;
		[XmlElement("InfoBoxOffsetY")]
		public int InfoBoxOffsetY
		{
			get {return _infoBoxOffsetY;}
			set { _infoBoxOffsetY = value;}
		}

		private string _componentID;
		[XmlElement("ComponentID")]
		public string ComponentID
		{
			get { return _componentID; }
			set { _componentID = value; }
		}

		public SchematicPersisterElement()
		{
			_version = VERSION;
		}

		/// <summary>
		/// For example, region (10, 20, 50, 30) with offset (5, -8) gives TopLeftX 10, TopLeftY 20,
		/// InfoBoxOffsetX 5 and InfoBoxOffsetY -8.
		/// </summary>
		public SchematicPersisterElement(Rectangle region, Size offset, string ID)
		{
			_version = VERSION;
			_topLeftX = region.X;
			_topLeftY = region.Y;

			_infoBoxPresent = true;
			_infoBoxOffsetX = offset.Width;
			_infoBoxOffsetY = offset.Height;
			_componentID = ID;
		}

		/// <summary>
		/// Same result as the offset constructor given Size.Empty, so both info-box offsets are
		/// zero.
		/// </summary>
		public SchematicPersisterElement(Rectangle region, string ID )
		{
			_version = VERSION;
			_topLeftX = region.X;
			_topLeftY = region.Y;

			_infoBoxPresent = true;
			_infoBoxOffsetX = 0;
			_infoBoxOffsetY = 0;
			_componentID = ID;
		}
	}
}
