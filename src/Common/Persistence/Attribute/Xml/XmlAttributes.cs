namespace RalnoTo.Common.Persistence.Attribute.Xml
{
    /// <summary>
    /// On a class: with Ignore set, only the properties marked XmlElement are persisted.
    /// </summary>
    [System.AttributeUsage(System.AttributeTargets.Class)]
    public class XmlDefaultAttribute : System.Attribute
    {
        public bool Ignore { get; set; }
    }

    /// <summary>
    /// Persists a property under the given element name.
    /// </summary>
    [System.AttributeUsage(System.AttributeTargets.Property)]
    public class XmlElementAttribute : System.Attribute
    {
        private string _elementName;

        public XmlElementAttribute(string elementName)
        {
            _elementName = elementName;
        }

        public string ElementName
        {
            get { return _elementName; }
        }
    }

    /// <summary>
    /// A property that is never persisted.
    /// </summary>
    [System.AttributeUsage(System.AttributeTargets.Property)]
    public class XmlIgnoreAttribute : System.Attribute
    {
    }

    /// <summary>
    /// Names the root element of a persisted class.
    /// </summary>
    [System.AttributeUsage(System.AttributeTargets.Class)]
    public class XmlRootAttribute : System.Attribute
    {
        private string _elementName;

        public XmlRootAttribute(string elementName)
        {
            _elementName = elementName;
        }

        public string ElementName
        {
            get { return _elementName; }
        }
    }
}
