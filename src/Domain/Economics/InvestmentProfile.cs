/*
 * Builds year-by-year arrays for four sections of a project and then writes them out as XML or
 * sums them. Create fills every section afresh: capex years come first, spread from the schedule's
 * activities by day or given as one year of total capex. Production and opex follow for as many
 * years as the oil profile has, and decommissioning takes one final year. Entries from the
 * project's investment profile store are added last. SectionCount, GetSummaryXml and GetBoe read
 * only what the last Create left, so Create must run before them, and GetBoe's dictionary lookup
 * throws until it has.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using RalnoTo.Questor.Domain.Component;
using RalnoTo.Questor.Domain.Opex;
using RalnoTo.Questor.Domain.Project;
using RalnoTo.Questor.Domain.Scheduling;

namespace RalnoTo.Questor.Domain.Economics
{
    /// <summary>
    /// The project's money and production by year: capex as the schedule spends it (all in the first year
    /// without one), then opex and production over the field life, then decommissioning; the investment
    /// profile store's values are added to their section (Row) in their year, or in every year.
    /// </summary>
    public class InvestmentProfile
    {
        private const double DaysPerYear = 365.25;
        private static readonly string[] SectionNames = { "Capex", "Opex", "Decommissioning", "Production" };

        private QFieldDevProject _project;
        private RalnoTo.Questor.Domain.Opex.Opex _opex;
        private Dictionary<string, double[]> _sections = new Dictionary<string, double[]>();

        public InvestmentProfile(QFieldDevProject project, RalnoTo.Questor.Domain.Opex.Opex opex)
        {
            _project = project;
            _opex = opex;
        }

        /// <summary>
        /// The number of sections that hold a value.
        /// </summary>
        public int SectionCount
        {
            // This is zero until Create has run, and a section holding only zeros is not counted.
            get { return _sections.Values.Count(section => section.Any(value => value != 0)); }
        }

        public void Create()
        {
            ProductionProfile profile = _project.FieldDevProfile;
            double[] oil = (double[])profile.Properties["OilProduction"].ToArray() ?? new double[0];
            double[] gas = (double[])profile.Properties["GasProduction"].ToArray() ?? new double[0];
            Schedule schedule = _project.Scheduling as Schedule;

            List<double> capex = new List<double>();
            if (schedule == null)
            {
                capex.Add(_project.GetTotalCapexCosts());
            }
            else
            {
                foreach (Activity activity in schedule.AllComponents().SelectMany(component => component.Activities))
                {
                    Spread(capex, activity.Start.ToDouble(), activity.Duration.ToDouble(), activity.Cost);
                }
            }

            // There is at least one capex year, so production starts at index 1 even when the
            // schedule spends nothing.
            int firstProductionYear = Math.Max(capex.Count, 1);
            // One extra year after production holds decommissioning. For example, 2 capex years
            // and 10 oil years give 13 years, with decommissioning at index 12.
            int years = firstProductionYear + oil.Length + 1;
            foreach (string name in SectionNames)
            {
                _sections[name] = new double[years];
            }
            capex.CopyTo(_sections["Capex"]);

            _opex.Create();
            double[] opex = OpexTotals();
            for (int year = 0; year < oil.Length; year++)
            {
                // Only gas is divided by six before it is added to oil, and years past the end of
                // the gas array count oil alone.
                _sections["Production"][firstProductionYear + year] = oil[year] + (year < gas.Length ? gas[year] : 0) / 6;
                // The opex index is offset by one because index 0 holds the total, so production
                // year 0 takes opex[1]; a shorter opex array leaves zeros.
                _sections["Opex"][firstProductionYear + year] = year + 1 < opex.Length ? opex[year + 1] : 0;
            }
            _sections["Decommissioning"][years - 1] = _project.GetTotalDecommCosts();

            foreach (OpexValue value in _project.InvestmentProfile.Values)
            {
                double[] section;
                // A value whose Row names no section is skipped.
                if (_sections.TryGetValue(value.Properties["Row"].ToString(true), out section))
                {
                    for (int year = 0; year < years; year++)
                    {
                        // A value whose Year is null is added to every year, including capex and
                        // decommissioning years. Year is 1-based, so Year 1 lands at index 0.
                        if (value.Properties["Year"] == null || value.Properties["Year"].ToInt32() == year + 1)
                        {
                            section[year] += value.Properties["Value"].ToDouble();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Spreads a cost evenly over the days of an activity, into years.
        /// </summary>
        private static void Spread(List<double> years, double start, double duration, double cost)
        {
            // Each pass runs to the next year boundary, so the cost is prorated by days. For
            // example, start 300, duration 200 and cost 100 put 32.625 in year 0 (65.25 days) and
            // 67.375 in year 1 (134.75 days). A zero duration runs no pass and adds nothing.
            for (double day = start; day < start + duration; day = Math.Floor(day / DaysPerYear + 1) * DaysPerYear)
            {
                int year = (int)(day / DaysPerYear);
                // The list grows until the year's index exists, and any skipped years stay at
                // zero.
                while (years.Count <= year)
                {
                    years.Add(0);
                }
                years[year] += cost * (Math.Min((year + 1) * DaysPerYear, start + duration) - day) / duration;
            }
        }

        /// <summary>
        /// The grand total of the sectors the opex includes, by year (index 0 the total).
        /// </summary>
        private double[] OpexTotals()
        {
            List<IOpexSummary> sectors = new List<IOpexSummary>();
            if (_opex.IncludesOffshore)
            {
                sectors.Add(_opex.Offshore);
            }
            if (_opex.IncludesOnshore)
            {
                sectors.Add(_opex.Onshore);
            }
            if (_opex.IncludesLngRegasification)
            {
                sectors.Add(_opex.LngRegasificationOnshore);
            }
            return new RalnoTo.Questor.Domain.Persistence.OpexSummaryHelper(sectors).GetTotalCosts();
        }

        public static XmlNode GetSummaryXml(InvestmentProfile ipp)
        {
            // The root element is made by a new document but never appended to it, so callers get
            // the element alone.
            XmlDocument document = new XmlDocument();
            XmlElement root = document.CreateElement("InvestmentProfile");
            foreach (KeyValuePair<string, double[]> section in ipp._sections)
            {
                XmlElement sectionElement = document.CreateElement("Section");
                sectionElement.SetAttribute("Name", section.Key);
                // The invariant culture writes a decimal point in any locale, and Total is the sum
                // over all years.
                sectionElement.SetAttribute("Total", section.Value.Sum().ToString(CultureInfo.InvariantCulture));
                for (int year = 0; year < section.Value.Length; year++)
                {
                    XmlElement yearElement = document.CreateElement("Year");
                    yearElement.SetAttribute("Number", (year + 1).ToString(CultureInfo.InvariantCulture));
                    yearElement.InnerText = section.Value[year].ToString(CultureInfo.InvariantCulture);
                    sectionElement.AppendChild(yearElement);
                }
                root.AppendChild(sectionElement);
            }
            return root;
        }

        /// <summary>
        /// The production of the profile, in MMboe.
        /// </summary>
        public static double GetBoe(InvestmentProfile ipp)
        {
            return ipp._sections["Production"].Sum();
        }
    }
}
