using System.Collections.Generic;
using System.Xml;
using RalnoTo.Questor.Core;
using RalnoTo.Questor.Domain.Persistence;
using RalnoTo.Questor.Licensing;

namespace RalnoTo.Questor.Domain.Project
{
    /// <summary>
    /// The project's contingency, a percentage of its costs.
    /// </summary>
    public class Contingency
    {
        public static readonly Contingency Default = new Contingency();

        private QProperties _properties = new QProperties();

        public Contingency()
        {
            _properties.Add(new QValue("Percentage", QValueType.Real)).SetValue(15.0);
        }

        public Contingency(Contingency source) : this()
        {
            foreach (QValue value in source.Properties)
            {
                _properties[value.Name].Parse(value.ToString(true), true);
            }
        }

        public QProperties Properties
        {
            get { return _properties; }
        }

        /// <summary>
        /// Gives the values a file left empty the default contingency's.
        /// </summary>
        public void SetDefaultsFromProperties()
        {
            foreach (QValue value in _properties)
            {
                if (value.IsNull)
                {
                    value.Parse(Default.Properties[value.Name].ToString(true), true);
                }
            }
        }
    }

    /// <summary>
    /// Values entered for the opex, the investment profile or the emissions.
    /// </summary>
    public class OpexStore
    {
        private List<OpexValue> _values = new List<OpexValue>();

        public ICollection<OpexValue> Values
        {
            get { return _values; }
        }

        public void Add(OpexValue value)
        {
            _values.Add(value);
        }
    }

    /// <summary>
    /// A value entered in a row of a sector's sheet: for one year (Year) or for every year.
    /// </summary>
    public class OpexValue : IUserComment
    {
        private QProperties _properties = new QProperties();

        public OpexValue(QValueType type, bool yearly)
        {
            _properties.Add(new QValue("Sector", QValueType.Text));
            _properties.Add(new QValue("Row", QValueType.Text));
            if (yearly)
            {
                _properties.Add(new QValue("Year", QValueType.Integer));
            }
            _properties.Add(new QValue("Value", type));
        }

        public QProperties Properties
        {
            get { return _properties; }
        }

        public UserComment UserComment { get; set; }
    }

    /// <summary>
    /// The decommissioning defaults of one licence type: the percentage of a component's capex that its
    /// default decommissioning costs.
    /// </summary>
    public class DecommissioningDefaults
    {
        private QProperties _properties = new QProperties();

        public DecommissioningDefaults(LicenceType licenceType)
        {
            _properties.Add(new QValue("DecommPercentage", QValueType.Real));
            SetDefaults(licenceType);
        }

        public QProperties Properties
        {
            get { return _properties; }
        }

        public LicenceType LicenseType { get; set; }

        public void SetDefaults(LicenceType licenceType)
        {
            LicenseType = licenceType;
            _properties["DecommPercentage"].SetValue(licenceType == LicenceType.Offshore ? 10.0 : 5.0);
        }

        public void Clear()
        {
            foreach (QValue value in _properties)
            {
                value.ResetToNull();
            }
        }

        public void SaveToFile(string fileName)
        {
            using (XmlWriter writer = XmlWriter.Create(fileName))
            {
                QProjectWriter2.WriteProperties(_properties, "DecommissioningDefaults", writer);
            }
        }

        public void ReadFromFile(string fileName)
        {
            using (XmlReader reader = XmlReader.Create(fileName))
            {
                reader.MoveToContent();
                QProjectReader2.ReadProperties(_properties, null, reader.ReadSubtree());
            }
        }
    }
}
