/*
 * Holds the saved state of one info box: its offset, comment text, size and visibility. The
 * default constructor sets only the version, leaving the numbers at zero, Visible false and
 * Comment null. The Size constructor fills the offset and comment but leaves Width, Height and
 * Visible at those defaults.
 */
using RalnoTo.Common.Persistence;
using System.Drawing;
using RalnoTo.Common.Persistence.Attribute.Xml;

namespace RalnoTo.Questor.Domain.Component
{
	[XmlDefault(Ignore = true)]
	public class SchematicPersisterInfoBox : IPersistable
	{
		private const string VERSION = "1.0";
		private string _version;
		[XmlElement("Version")]
		public string Version
		{
			get { return _version; }
			set { _version = value; }
		}

		private int _offsetX;
		[XmlElement("OffsetX")]
		public int OffsetX
		{
			get { return _offsetX; }
			set { _offsetX = value; }
		}

		private int _offsetY;
		[XmlElement("OffsetY")]
		public int OffsetY
		{
			get {return _offsetY;}
			set { _offsetY = value;}
		}

		private string _comment;
		[XmlElement("Comment")]
		public string Comment
		{
			get { return _comment; }
			set { _comment = value; }
		}

		private int _width;
		[XmlElement("Width")]
		public int Width
		{
			get {return _width;}
			set {_width = value;}
		}

		private int _height;
		[XmlElement("Height")]
		public int Height
		{
			get {return _height;}
			set {_height = value;}
		}

		private bool _visible;
		[XmlElement("Visible")]
		public bool Visible
		{
			get {return _visible;}
			set {_visible = value; }
		}

		public SchematicPersisterInfoBox()
		{
			_version = VERSION;
		}

		/// <summary>
		/// Offset (12, 4) gives OffsetX 12 and OffsetY 4; Visible stays false, so a caller that
		/// needs a shown box must set it afterward.
		/// </summary>
		public SchematicPersisterInfoBox(Size offset, string comment)
		{
			_version = VERSION;
			_offsetX = offset.Width;
			_offsetY = offset.Height;
			_comment = comment;
		}
	}
}
