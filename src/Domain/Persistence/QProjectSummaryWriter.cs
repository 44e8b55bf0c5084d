/*
 * Builds an XML summary of a field development project and writes it to the caller's stream in one
 * pass. The static entry point creates a one-use instance, and every helper shares its XmlWriter,
 * project and production profile. WriteProjectSummary then writes its sections in a fixed order:
 * header properties, profile-property links, component costs, opex, scheduling, procurement
 * strategy and, when it has sections, the investment profile summary. One opex model is shared by
 * two of those sections: the investment profile is created from it before the header, and the opex
 * section builds it out later. Disposing the writer at the end also closes the stream.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;
using RalnoTo.Questor.Core;
using RalnoTo.Questor.Core.Application;
using RalnoTo.Questor.Domain.Component;
using RalnoTo.Questor.Domain.Economics;
using RalnoTo.Questor.Domain.Opex;
using RalnoTo.Questor.Domain.Project;
using RalnoTo.Questor.Domain.Scheduling;
using RalnoTo.Questor.DataAccess;

namespace RalnoTo.Questor.Domain.Persistence
{
    internal class QProjectSummaryWriter
    {
        /// <summary>
        /// Invariant culture keeps every double written with a dot decimal separator, so the output
        /// does not depend on the machine locale.
        /// </summary>
        private static readonly CultureInfo _culture = CultureInfo.InvariantCulture;
        /// <summary>
        /// Created in the constructor and disposed at the end of WriteProjectSummary, so each
        /// instance can write only one summary.
        /// </summary>
        private XmlWriter _writer;
        private QFieldDevProject _project;
        private ProductionProfile _profile;

        private QProjectSummaryWriter(QFieldDevProject project, Stream outputStream)
        {
            _project = project;
            // Cached field development profile; the procurement section reads its properties and
            // the Boe fallback uses it.
            _profile = _project.FieldDevProfile;

            XmlWriterSettings xmlSettings = new XmlWriterSettings();
            // With CloseOutput set, disposing the XmlWriter also closes outputStream, so the
            // caller gets the stream back closed.
            xmlSettings.CloseOutput = true;
            xmlSettings.Encoding = System.Text.Encoding.UTF8;

            _writer = XmlWriter.Create(outputStream, xmlSettings);
        }

        /// <summary>
        /// Only way to create an instance, since the constructor is private, so each writer is used
        /// for exactly one summary before it is disposed.
        /// </summary>
        public static void WriteProjectSummary(QFieldDevProject project, Stream outputStream)
        {
            QProjectSummaryWriter projectSummaryWriter = new QProjectSummaryWriter(project, outputStream);

            projectSummaryWriter.WriteProjectSummary();
        }

        private void WriteProjectSummary()
        {
            // The using block disposes _writer even when a section throws, and through CloseOutput
            // that also closes the stream.
            using (_writer)
            {
                _writer.WriteStartElement("ProjectSummary");

                // The same Opex instance feeds the investment profile here and WriteOpex later, so
                // both sections work from one opex model.
                Opex.Opex opex = new Opex.Opex(_project);
                InvestmentProfile ipp = new InvestmentProfile(_project, opex);
                // The profile must be created before WriteProjectProperties, because its section
                // count decides which Boe source the header uses and whether the investment
                // summary is appended at the end.
                ipp.Create();

                WriteProjectProperties(ipp);

                WriteProfileDetails();

                WriteComponents();

                WriteOpex(opex);

                WriteScheduling();

                WriteProcurementStrategyDetails();

                // An investment profile with no sections adds no element, so the root then ends
                // right after the procurement section.
                if (ipp.SectionCount > 0)
                {
                    InvestmentProfile.GetSummaryXml(ipp).WriteTo(_writer);
                }

                _writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Writes a text-only element; WriteString escapes markup characters in value.
        /// </summary>
        private void WriteElement(string elementName, string value)
        {
            _writer.WriteStartElement(elementName);
            _writer.WriteString(value);
            _writer.WriteEndElement();
        }

        private void WriteProjectProperties(InvestmentProfile ipp)
        {
            // Boolean flags are mapped to fixed codes: MainProduct true gives "Oil" and false
            // "Gas"; OffOn true gives type 1 and false type 2.
            string product = (_project.FieldDevProfile.Properties["MainProduct"].ToBoolean()) ? "Oil" : "Gas";
            int type = (_project.FieldDevProfile.Properties["OffOn"].ToBoolean()) ? 1 : 2;
            string country = _project.FieldDevProfile.Properties["Country"].ToString();
            string region = _project.FieldDevProfile.Properties["Region"].ToString();
            string basin = _project.FieldDevProfile.Properties["Basin"].ToString();

            WriteElement("Name", _project.Name);
            WriteElement("Version", _project.Version);
            WriteElement("QuestorVersion", ApplicationInfo.VersionText);
            WriteElement("Type", type.ToString());
            WriteElement("MainProduct", product);
            WriteElement("Region", region);
            WriteElement("Country", country);
            WriteElement("Basin", basin);
            double boe = 0;
            // Prefers the investment profile's Boe when it has sections and otherwise falls back
            // to the production profile's own figure; the null check also sends a call without a
            // profile to the fallback.
            if (ipp != null && ipp.SectionCount > 0)
            {
                boe = InvestmentProfile.GetBoe(ipp);
            }
            else
            {
                boe = _profile.GetBoe();
            }
            string boeString = boe.ToString(_culture);
            WriteElement("Boe", boeString);
        }

        /// <summary>
        /// Each entry names a field-level property; all but DevelopmentConcept link to a property
        /// of the same name.
        /// </summary>
        private void WriteProfileDetails()
        {
            _writer.WriteStartElement("ProfileDetails");

            WriteProfileProperty("DevelopmentConcept", "ConceptName");
            WriteProfileProperty("GasPeakWellFlow");
            WriteProfileProperty("GasReserves");
            WriteProfileProperty("GasWellProd");
            WriteProfileProperty("GOR");
            WriteProfileProperty("LGR");
            WriteProfileProperty("OilDensity");
            WriteProfileProperty("OilPeakWellFlow");
            WriteProfileProperty("OilReserves");
            WriteProfileProperty("OilWellProd");
            WriteProfileProperty("ResDepthTop");
            WriteProfileProperty("ResLength");
            WriteProfileProperty("ResPressure");
            WriteProfileProperty("ResWidth");
            WriteProfileProperty("WaterDepth");
            WriteProfileProperty("H2SContent");
            WriteProfileProperty("CO2Content");
            WriteProfileProperty("MaximumDrillingStepout");
            WriteProfileProperty("MaximumWellDeviation");
            WriteProfileProperty("WaxyCrude");
            WriteProfileProperty("Terrain");
            WriteProfileProperty("OnstreamDays");
            WriteProfileProperty("YearsToPlateau");
            WriteProfileProperty("FieldLife");
            WriteProfileProperty("PlateauDuration");
            WriteProfileProperty("OilPlateauRate");
            WriteProfileProperty("GasPlateauRate");
            WriteProfileProperty("OilProductionDesignRate");
            WriteProfileProperty("GasProductionDesignRate");
            WriteProfileProperty("GasInjectionRate");
            WriteProfileProperty("WaterInjectionRate");
            WriteProfileProperty("NumberProducingWells");
            WriteProfileProperty("NumberGasInjectors");
            WriteProfileProperty("NumberWaterInjectors");
            WriteProfileProperty("DesignWellheadPressure");
            WriteProfileProperty("FlowingWellheadPressure");
            WriteProfileProperty("FlowingWellheadTemperature");
            WriteProfileProperty("GasLiftPressure");
            WriteProfileProperty("WaterInjectionPressure");
            WriteProfileProperty("GasInjectionPressure");
            WriteProfileProperty("AssociatedGasDesignRate");
            WriteProfileProperty("AssociatedLiquidDesignRate");
            WriteProfileProperty("DistanceToInfrastructure");

            _writer.WriteEndElement();
        }

        private void WriteProfileProperty(string propertyName, string linkName)
        {
            string text = string.Format("/Project/FieldLevel/Properties/QValue[@Name='{0}']", linkName);

            _writer.WriteStartElement("Property");
            _writer.WriteAttributeString("Name", propertyName);
            _writer.WriteString(text);
            _writer.WriteEndElement();
        }

        /// <summary>
        /// Shorthand for properties whose output name and link name are the same.
        /// </summary>
        private void WriteProfileProperty(string propertyName)
        {
            WriteProfileProperty(propertyName, propertyName);
        }

        private void WriteComponents()
        {
            // XmlWriter accepts attributes only before any child content, so ProjectCosts must be
            // written before the components are.
            _writer.WriteStartElement("Components");
            // attributes
            _writer.WriteAttributeString("ProjectCosts", _project.ProjectCost.Costs.ToString(_culture));
            // end attributes

            foreach (QFieldDevComponent component in _project.Components)
            {
                WriteComponent(component);
            }

            _writer.WriteEndElement();
        }

        /// <summary>
        /// Writes one Component element; its cost children depend on the component's ghosting and
        /// decommissioning settings and on which cost-engine interfaces it implements.
        /// </summary>
        private void WriteComponent(QFieldDevComponent component)
        {
            _writer.WriteStartElement("Component");

            // attributes
            _writer.WriteAttributeString("Name", component.Name);
            _writer.WriteAttributeString("Alias", component.Alias);
            _writer.WriteAttributeString("Type", component.ComponentType.ToString());

            // Costs
            if (!component.GhostedCapex)
            {
                IQCostEngine cse = component as IQCostEngine;
                if (cse != null)
                {
                    IDictionary<SummaryCostType, CostSummaryInfo> costSummary_millions = CapexSummarySection.PrepareForSummaryTree(cse.CapexCostSummary);
                    WriteComponentCostSummary("Costs", costSummary_millions);
                }
            }

            // Detailed and default decommissioning come from different engine interfaces but are
            // written under the same DecommissioningCosts name; if the component does not
            // implement the interface selected here, the element is omitted.
            if (component.UseDetailedDecommissioning)
            {
                IQDecommCostEngine idc = component as IQDecommCostEngine;
                if (idc != null)
                {
                    IDictionary<SummaryCostType, CostSummaryInfo> costSummary_millions = CapexSummarySection.PrepareForSummaryTree(idc.DecomCostSummary);
                    WriteComponentCostSummary("DecommissioningCosts", costSummary_millions);
                }
            }
            else
            {
                IQDecommDefaultCostEngine idc = component as IQDecommDefaultCostEngine;
                if (idc != null)
                {
                    IDictionary<SummaryCostType, CostSummaryInfo> costSummary_millions = CapexSummarySection.PrepareForSummaryTree(idc.DecomCostSummary);
                    WriteComponentCostSummary("DecommissioningCosts", costSummary_millions);
                }
            }

            _writer.WriteEndElement();
        }

        /// <summary>
        /// The summary values are in millions and the output is in base units. The indexer requires
        /// a TOTAL entry; for a TOTAL of 2.5 the TotalCost attribute is 2500000.
        /// </summary>
        private void WriteComponentCostSummary(string summaryElement, IDictionary<SummaryCostType, CostSummaryInfo> costSummary_millions)
        {
            _writer.WriteStartElement(summaryElement);

            // attributes
            double cost = costSummary_millions[SummaryCostType.TOTAL].Cost * 1000000d;
            _writer.WriteAttributeString("TotalCost", cost.ToString(_culture));

            WriteComponentCost(costSummary_millions);

            _writer.WriteEndElement();
        }

        private void WriteComponentCost(IDictionary<SummaryCostType, CostSummaryInfo> costSummary_millions)
        {
            // Writes one SubCost per entry except TOTAL, in the dictionary's enumeration order,
            // each scaled from millions like the total.
            foreach (var item in costSummary_millions)
            {
                if (item.Key != SummaryCostType.TOTAL)
                {
                    _writer.WriteStartElement("SubCost");

                    // Attributes
                    _writer.WriteAttributeString("Name", item.Value.Name);
                    double val = item.Value.Cost * 1000000d;
                    _writer.WriteAttributeString("Cost", val.ToString(_culture));

                    _writer.WriteEndElement();
                }
            }
        }

        /// <summary>
        /// Each side is written only when its contracting-strategy property is set and the matching
        /// cost table on JetDBReader is loaded, so the ProcurementStrategy element can end up
        /// empty.
        /// </summary>
        private void WriteProcurementStrategyDetails()
        {
            _writer.WriteStartElement("ProcurementStrategy");

            var offShore = _profile.Properties.Items("OffshoreContractingStrategy");
            var onShore = _profile.Properties.Items("OnshoreContractingStrategy");

            if (!offShore.IsNull && JetDBReader.Cost != null)
            {
                WriteOffshoreStrategyDetails(JetDBReader.Cost.CSInfo);
            }

            if (!onShore.IsNull && JetDBReader.CostOnshore != null)
            {
                WriteOnshoreStrategyDetails(JetDBReader.CostOnshore.CSInfo);
            }

            _writer.WriteEndElement();
        }

        /// <summary>
        /// Writes a header Cost element for the strategy itself, then one Cost per offshore cost
        /// centre. The CostName values are fixed output labels, so DesMan_OFF appears as
        /// DesignAndPM.
        /// </summary>
        private void WriteOffshoreStrategyDetails(ContractingStrategyInfo strategy)
        {
            _writer.WriteStartElement("Offshore");

            // Strategy details
            _writer.WriteStartElement("Cost");
            _writer.WriteAttributeString("CostName", "Offshore");
            _writer.WriteAttributeString("Name", strategy.Name);
            _writer.WriteAttributeString("CurrencyConversion", strategy.CurrencyConversionFactor.ToString(_culture));
            _writer.WriteAttributeString("CurrencyAbbr", strategy.CurrencySymbol);
            _writer.WriteEndElement();

            // Cost centre details
            WriteCostCentreInfo(strategy.Contingency_OFF, "Contingency");
            WriteCostCentreInfo(strategy.Equipment_OFF, "Equipment");
            WriteCostCentreInfo(strategy.Materials_OFF, "Materials");
            WriteCostCentreInfo(strategy.Fabrication_OFF, "Fabrication");
            WriteCostCentreInfo(strategy.Linepipe_OFF, "Linepipe");
            WriteCostCentreInfo(strategy.Installation_OFF, "Installation");
            WriteCostCentreInfo(strategy.DesMan_OFF, "DesignAndPM");
            WriteCostCentreInfo(strategy.Opex_OFF, "Opex");
            WriteCostCentreInfo(strategy.Certification_OFF, "Certification");
            WriteCostCentreInfo(strategy.Freight_OFF, "Freight");

            _writer.WriteEndElement();
        }

        /// <summary>
        /// Uses the same layout as the offshore block, but with the onshore set of cost centres:
        /// Fabrication_ON is labelled Prefabrication, Construction takes the place of Installation,
        /// and there is no Freight entry.
        /// </summary>
        private void WriteOnshoreStrategyDetails(ContractingStrategyInfo strategy)
        {
            _writer.WriteStartElement("Onshore");

            // Strategy details
            _writer.WriteStartElement("Cost");
            _writer.WriteAttributeString("CostName", "Onshore");
            _writer.WriteAttributeString("Name", strategy.Name);
            _writer.WriteAttributeString("CurrencyConversion", strategy.CurrencyConversionFactor.ToString(_culture));
            _writer.WriteAttributeString("CurrencyAbbr", strategy.CurrencySymbol);
            _writer.WriteEndElement();

            // Cost centre details
            WriteCostCentreInfo(strategy.Contingency_ON, "Contingency");
            WriteCostCentreInfo(strategy.Equipment_ON, "Equipment");
            WriteCostCentreInfo(strategy.Materials_ON, "Materials");
            WriteCostCentreInfo(strategy.Fabrication_ON, "Prefabrication");
            WriteCostCentreInfo(strategy.Linepipe_ON, "Linepipe");
            WriteCostCentreInfo(strategy.Construction_ON, "Construction");
            WriteCostCentreInfo(strategy.DesMan_ON, "DesignAndPM");
            WriteCostCentreInfo(strategy.Opex_ON, "Opex");
            WriteCostCentreInfo(strategy.Certification_ON, "Certification");

            _writer.WriteEndElement();
        }

        /// <summary>
        /// All cost-centre entries share one element shape: CostName is the fixed label passed in,
        /// while Name, conversion factor and currency abbreviation come from info.
        /// </summary>
        private void WriteCostCentreInfo(CostCentreInfo info, string name)
        {
            _writer.WriteStartElement("Cost");
            _writer.WriteAttributeString("CostName", name);
            _writer.WriteAttributeString("Name", info.Name);
            _writer.WriteAttributeString("CurrencyConversion", info.CurrencyConversion.ToString(_culture));
            _writer.WriteAttributeString("CurrencyAbbr", info.CurrencyAbbr);
            _writer.WriteEndElement();
        }

        /// <summary>
        /// The OpexSummary element is always written; it stays empty when no opex area applies to
        /// the project.
        /// </summary>
        private void WriteOpex(Opex.Opex opex)
        {
            _writer.WriteStartElement("OpexSummary");

            // Grabbing Opex
            ICollection<IOpexSummary> opexes = GetOpexes(opex);

            // OpexSummaryHelper is built only when there is at least one summary, and each of its
            // getters supplies an array in the total-then-years layout that WriteOpexCost reads.
            if (opexes.Count > 0)
            {
                // Instantiating helper class for opex.
                OpexSummaryHelper osh = new OpexSummaryHelper(opexes);

                WriteOpexCost("Grand total operating cost", osh.GetTotalCosts());
                WriteOpexCost("Operating personnel costs", osh.GetOperatingPersonnelCosts());
                WriteOpexCost("Inspection & maintenance costs", osh.GetInspectionMaintenanceCosts());
                WriteOpexCost("Logistics & consumables costs", osh.GetLogisticsConsumablesCosts());
                WriteOpexCost("Well costs", osh.GetWellCosts());
                WriteOpexCost("Insurance costs", osh.GetInsuranceCosts());
                WriteOpexCost("Direct costs total", osh.GetDirectTotalCosts());
                WriteOpexCost("Field/project costs", osh.GetFieldProjectCosts());
                WriteOpexCost("Tariffs paid", osh.GetTariffsPaid());
                WriteOpexCost("Tariffs received", osh.GetTariffsReceived());
                WriteOpexCost("CO2 emission taxes", osh.GetCO2EmissionsCosts());
                WriteOpexCost("Leases", osh.GetLeases());
            }
            _writer.WriteEndElement();
        }

        /// <summary>
        /// Index 0 of costYears is the total, and each later index is a year numbered by its
        /// position. For { 300, 100, 200 } this writes TotalCost="300" with Year 1 = 100 and Year 2
        /// = 200. An empty array makes the index throw, so each getter must return at least the
        /// total.
        /// </summary>
        private void WriteOpexCost(string costName, double[] costYears)
        {
            _writer.WriteStartElement("Cost");

            // attributes
            _writer.WriteAttributeString("CostName", costName);

            // first element is total
            _writer.WriteAttributeString("TotalCost", costYears[0].ToString(_culture));

            // rest of the elements as sub elements (YEAR)
            for (int i = 1; i < costYears.Length; i++)
            {
                _writer.WriteStartElement("Year");
                _writer.WriteAttributeString("Number", i.ToString());
                _writer.WriteString(costYears[i].ToString(_culture));
                _writer.WriteEndElement();
            }

            _writer.WriteEndElement();
        }

        /// <summary>
        /// Builds the opex model here, after the investment profile has already been created from
        /// the same instance. It calls Create before reading the Includes flags, then collects the
        /// summary of each included area in the order offshore, onshore, LNG regasification, LNG
        /// liquefaction. The initial capacity of 4 matches those four areas.
        /// </summary>
        private ICollection<IOpexSummary> GetOpexes(Opex.Opex opex)
        {
            List<IOpexSummary> summaries = new List<IOpexSummary>(4);

            opex.Create();

            if (opex.IncludesOffshore)
            {
                summaries.Add(opex.Offshore);
            }

            if (opex.IncludesOnshore)
            {
                summaries.Add(opex.Onshore);
            }

            if (opex.IncludesLngRegasification)
            {
                summaries.Add(opex.LngRegasificationOnshore);
            }

            if (opex.IncludesLngLiquefaction)
            {
                summaries.Add(opex.LngLiquefactionOnshore);
            }

            return summaries;
        }

        /// <summary>
        /// Only a Schedule is walked; any other scheduling object, or none, leaves
        /// SchedulingSummary empty.
        /// </summary>
        private void WriteScheduling()
        {
            _writer.WriteStartElement("SchedulingSummary");

            Schedule schedule = _project.Scheduling as Schedule;

            if (schedule != null)
            {
                foreach (Scheduling.Component comp in schedule.AllComponents())
                {
                    WriteScheduleComponent(comp);
                }
            }
            _writer.WriteEndElement();
        }

        private void WriteScheduleComponent(Scheduling.Component component)
        {
            _writer.WriteStartElement("Component");

            // attributes
            _writer.WriteAttributeString("Name", component.Name);

            // Schedule times are converted from days and written as whole months.
            int start = ConvertToMonths(component.Start);
            _writer.WriteAttributeString("Start", start.ToString());

            int duration = ConvertToMonths(component.Duration);
            _writer.WriteAttributeString("Duration", duration.ToString());

            // total cost for component
            _writer.WriteAttributeString("Cost", component.Cost.ToString(_culture));

            // write each activity
            foreach (Scheduling.Activity act in component.Activities)
            {
                WriteScheduleActivity(act);
            }

            _writer.WriteEndElement();
        }

        private void WriteScheduleActivity(Scheduling.Activity activity)
        {
            _writer.WriteStartElement("Activity");

            // attributes
            _writer.WriteAttributeString("Name", activity.ActivityName);

            // Activity start and duration are converted to doubles before going through the same
            // day-to-month conversion as components.
            int start = ConvertToMonths(activity.Start.ToDouble());
            _writer.WriteAttributeString("Start", start.ToString());

            int duration = ConvertToMonths(activity.Duration.ToDouble());
            _writer.WriteAttributeString("Duration", duration.ToString());

            _writer.WriteAttributeString("Cost", activity.Cost.ToString(_culture));

            _writer.WriteAttributeString("Distribution", activity.Distribution.ToString());

            _writer.WriteEndElement();
        }

        /// <summary>
        /// Converts through the core unit database from days to months and rounds to zero decimal
        /// places before the int cast, so the cast does not simply drop the fraction.
        /// </summary>
        private int ConvertToMonths(double days)
        {
            return (int)Maths.Round(CoreUnitDatabase.Convert(CoreUnitCategoryID.Time, QUnitID.Day, QUnitID.Month, days), 0);
        }

    }


}
