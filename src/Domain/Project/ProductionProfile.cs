/*
 * Keeps a project's field-level inputs in one property set and derives the yearly oil and gas
 * production and the plateau rates from them. The constructor declares each property with its type
 * and unit, then fills the defaults. Recalculate rebuilds the production arrays from the reserves
 * and the three durations, then sets each plateau rate that is not locked. Durations are held in
 * days and turned into years by dividing by 365.25. The offshore and onshore checks also look at
 * the components of the project this profile is attached to.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using RalnoTo.Common.Persistence;
using RalnoTo.Common.Persistence.Attribute.Xml;
using RalnoTo.Questor.Core;
using RalnoTo.Questor.Domain.Component;

namespace RalnoTo.Questor.Domain.Project
{
    /// <summary>
    /// The field-level properties of a project and its yearly oil and gas production: a linear build-up
    /// over the years to plateau, the plateau, and a linear decline to the end of field life, scaled so
    /// that the field produces its reserves (oil in MMbbl, gas in Bscf).
    /// </summary>
    [XmlDefault(Ignore = true)]
    public class ProductionProfile : IVersionCompatibilityMissingQValue, IPersistable
    {
        private const double DaysPerYear = 365.25;

        private static readonly string[] RealProperties =
        {
            "GasPeakWellFlow", "GasWellProd", "GOR", "LGR", "OilDensity", "OilPeakWellFlow", "OilWellProd", "ResPressure",
            "H2SContent", "CO2Content", "MaximumWellDeviation", "OilPlateauRate", "GasPlateauRate", "OilProductionDesignRate",
            "GasProductionDesignRate", "GasInjectionRate", "WaterInjectionRate", "DesignWellheadPressure",
            "FlowingWellheadPressure", "FlowingWellheadTemperature", "GasLiftPressure", "WaterInjectionPressure",
            "GasInjectionPressure", "AssociatedGasDesignRate", "AssociatedLiquidDesignRate"
        };

        private static readonly string[] LengthProperties =
        {
            "WaterDepth", "ResDepthTop", "ResLength", "ResWidth", "DistanceToInfrastructure", "MaximumDrillingStepout"
        };

        /// <summary>
        /// Durations are given in days (20 * 365.25 is twenty years); properties missing here, such
        /// as ProjectName or ResLength, stay null after RefreshFieldLevelDefaults.
        /// </summary>
        private static readonly Dictionary<string, object> Defaults = new Dictionary<string, object>
        {
            { "ConceptName", "" }, { "Country", "Norway" }, { "Region", "Europe" }, { "Basin", "North Sea" },
            { "OffshoreContractingStrategy", "North Sea" }, { "OnshoreContractingStrategy", "Europe Onshore" },
            { "MainProduct", true }, { "OffOn", true }, { "WaxyCrude", false }, { "Terrain", 0 },
            { "NumberProducingWells", 6 }, { "NumberGasInjectors", 0 }, { "NumberWaterInjectors", 2 },
            { "FieldLife", 20 * DaysPerYear }, { "YearsToPlateau", 2 * DaysPerYear }, { "PlateauDuration", 5 * DaysPerYear },
            { "OilReserves", 100.0 }, { "GasReserves", 200.0 }, { "OnstreamDays", 350.0 },
            { "WaterDepth", 120.0 }, { "ResDepthTop", 3000.0 }, { "DistanceToInfrastructure", 25000.0 }
        };

        private QProperties _properties = new QProperties();

        public ProductionProfile()
        {
            foreach (string name in new[] { "ProjectName", "QuestorVersionNumber", "ConceptName", "Country", "Region", "Basin", "OffshoreContractingStrategy", "OnshoreContractingStrategy" })
            {
                _properties.Add(new QValue(name, QValueType.Text));
            }
            foreach (string name in new[] { "MainProduct", "OffOn", "WaxyCrude" })
            {
                _properties.Add(new QValue(name, QValueType.Boolean));
            }
            foreach (string name in new[] { "NumberProducingWells", "NumberGasInjectors", "NumberWaterInjectors" })
            {
                _properties.Add(new QValue(name, QValueType.Integer));
            }
            foreach (string name in new[] { "FieldLife", "YearsToPlateau", "PlateauDuration" })
            {
                // Years() divides these by 365.25, so their values are kept in days, like the
                // defaults.
                _properties.Add(new QValue(name, QValueType.Real, CoreUnitCategoryID.Time)).ChangeUnit(QUnitID.Year);
            }
            foreach (string name in LengthProperties)
            {
                _properties.Add(new QValue(name, QValueType.Real, CoreUnitCategoryID.Length));
            }
            foreach (string name in RealProperties.Concat(new[] { "OilReserves", "GasReserves", "OnstreamDays" }))
            {
                _properties.Add(new QValue(name, QValueType.Real));
            }
            _properties.Add(new QValue("Terrain", new QEnumOptions("Flat", "Hilly", "Mountainous")));
            _properties.Add(new QValue("OilProduction", QValueType.RealArray));
            _properties.Add(new QValue("GasProduction", QValueType.RealArray));
            RefreshFieldLevelDefaults();
        }

        public QProperties Properties
        {
            get { return _properties; }
        }

        /// <summary>
        /// The properties as a version 8.2 file holds them: QValueProxy by name.
        /// </summary>
        [XmlElement("Properties")]
        public Hashtable PersistedProperties
        {
            get
            {
                // A new Hashtable is built on each read, so changes to it do not reach the
                // properties; Hashtable.Add would throw if two properties shared a name.
                Hashtable properties = new Hashtable();
                foreach (QValue value in _properties)
                {
                    properties.Add(value.Name, new QValueProxy(value));
                }
                return properties;
            }
            set { _properties.UpdateProperties(value, this); }
        }

        internal QFieldDevProject Project { get; set; }

        /// <summary>
        /// Whether the project is offshore or has an offshore component.
        /// </summary>
        public bool HasOffshore
        {
            // Both checks can be true together, so an offshore project with an onshore component
            // has both sectors; without a Project, only OffOn decides.
            get { return _properties["OffOn"].ToBoolean() || HasComponent(true); }
        }

        /// <summary>
        /// Whether the project is onshore or has an onshore component.
        /// </summary>
        public bool HasOnshore
        {
            get { return !_properties["OffOn"].ToBoolean() || HasComponent(false); }
        }

        private bool HasComponent(bool offshore)
        {
            return Project != null && Project.Components.Any(component => component.IsOffshore == offshore);
        }

        /// <summary>
        /// The old name DevelopmentConcept is now ConceptName.
        /// </summary>
        public QValue ProvideMissingQValue(string name)
        {
            return name == "DevelopmentConcept" ? _properties["ConceptName"] : null;
        }

        /// <summary>
        /// Gives every property without a value its default.
        /// </summary>
        public void RefreshFieldLevelDefaults()
        {
            foreach (QValue value in _properties)
            {
                object defaultValue;
                // Only null values are filled, so values already set or read from a file keep
                // theirs.
                if (value.IsNull && Defaults.TryGetValue(value.Name, out defaultValue))
                {
                    value.SetValue(defaultValue);
                }
            }
        }

        /// <summary>
        /// Recomputes the production, then the plateau rates that are not locked.
        /// </summary>
        public void Recalculate()
        {
            RecalculateProductionProfile();
            // Build-up occupies years 0 to buildUp - 1, so index buildUp is the first year after
            // it, and capping at field life minus one keeps it inside the array. With the defaults
            // of 2 years to plateau and 20 years of life, the index is 2.
            int plateauYear = (int)Math.Min(Math.Round(Years("YearsToPlateau")), Math.Round(Years("FieldLife")) - 1);
            double onstreamDays = _properties["OnstreamDays"].ToDouble();
            // Annual oil in MMbbl times 1e6 over onstream days gives barrels per onstream day, and
            // gas in Bscf times 1e3 gives MMscf per day. With the defaults, 8 MMbbl over 350 days
            // is about 22857 bbl per day, and 16 Bscf gives about 45.7 MMscf per day. Production
            // is computed first because these rates read its arrays.
            SetUnlocked("OilPlateauRate", ((double[])_properties["OilProduction"].ToArray())[plateauYear] * 1e6 / onstreamDays);
            SetUnlocked("GasPlateauRate", ((double[])_properties["GasProduction"].ToArray())[plateauYear] * 1e3 / onstreamDays);
        }

        private void SetUnlocked(string name, double value)
        {
            // A locked rate is left as it is.
            if (!_properties[name].IsLocked)
            {
                _properties[name].SetValue(value);
            }
        }

        public void RecalculateProductionProfile()
        {
            // The check runs first, so the array holds at least one year and the build-up and
            // plateau fit in it; every share below is then positive and their sum is not zero.
            CheckForConsitentLifeTimes();
            int fieldLife = (int)Math.Round(Years("FieldLife"));
            double buildUp = Math.Round(Years("YearsToPlateau"));
            double plateau = Math.Round(Years("PlateauDuration"));

            double[] shape = new double[fieldLife];
            for (int year = 0; year < fieldLife; year++)
            {
                // Build-up rises as (year + 1)/(buildUp + 1), the plateau is 1, and the decline
                // falls to 1/(decline years + 1) in the last year. With 20 years, 2 to plateau and
                // 5 on plateau, the shares are 1/3, 2/3, five 1s, then 13/14 down to 1/14, summing
                // to 12.5.
                shape[year] = year < buildUp ? (year + 1) / (buildUp + 1)
                    : year < buildUp + plateau ? 1
                    : (fieldLife - year) / (fieldLife - buildUp - plateau + 1);
            }
            double total = shape.Sum();
            double oil = _properties["OilReserves"].ToDouble();
            double gas = _properties["GasReserves"].ToDouble();
            // Each year gets its share of the reserves, so the array sums to the reserves: 100
            // MMbbl over 12.5 gives 8 MMbbl in each plateau year. Zero reserves give a zero array.
            _properties["OilProduction"].Parse(shape.Select(share => oil * share / total).ToArray());
            _properties["GasProduction"].Parse(shape.Select(share => gas * share / total).ToArray());
        }

        /// <summary>
        /// Throws an ApplicationException when the build-up and plateau do not fit in the field life.
        /// </summary>
        public void CheckForConsitentLifeTimes()
        {
            // Rounding matches RecalculateProductionProfile, so the check covers the same whole
            // years the array uses; 10 years to plateau and 12 on plateau in a 20-year life
            // throws.
            double fieldLife = Math.Round(Years("FieldLife"));
            double buildUp = Math.Round(Years("YearsToPlateau"));
            double plateau = Math.Round(Years("PlateauDuration"));
            if (fieldLife < 1 || buildUp < 0 || plateau < 0 || buildUp + plateau > fieldLife)
            {
                throw new ApplicationException("The years to plateau (" + buildUp + ") and the plateau duration (" + plateau
                                               + ") do not fit in the field life (" + fieldLife + " years).");
            }
        }

        private double Years(string name)
        {
            return _properties[name].ToDouble() / DaysPerYear;
        }

        /// <summary>
        /// The production in MMboe: oil plus gas over six.
        /// </summary>
        public double GetBoe()
        {
            QValue oil = _properties["OilProduction"];
            QValue gas = _properties["GasProduction"];
            // A null production array counts as zero; with the default reserves, 100 + 200 / 6
            // gives about 133.3.
            double oilTotal = oil.IsNull ? 0 : ((double[])oil.ToArray()).Sum();
            double gasTotal = gas.IsNull ? 0 : ((double[])gas.ToArray()).Sum();
            return oilTotal + gasTotal / 6;
        }
    }
}
