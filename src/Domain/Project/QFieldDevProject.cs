/*
 * Holds a field development project on top of the component list and links that QProject keeps.
 * The constructor runs Validate, which fills in the project costs and the opex, investment profile
 * and emissions stores when they are empty. The project costs get the capex and decommissioning
 * totals as delegates, so they follow the components the project holds at the time they are asked
 * for. The version comes from the production profile's QuestorVersionNumber value and is split
 * into major and minor numbers for comparisons. Component IDs are built from a type's name plus
 * the next number after the highest one already used with it.
 */
using System;
using System.Globalization;
using RalnoTo.Common.Persistence.Attribute.Xml;
using RalnoTo.Questor.Domain.Component;
using RalnoTo.Questor.Domain.Component.ProjectCosts;
using RalnoTo.Questor.Licensing;

namespace RalnoTo.Questor.Domain.Project
{
    /// <summary>
    /// A field development project: its production profile, components and links, project costs,
    /// contingency, the opex, investment profile and emissions stores, schedule, notes and the
    /// decommissioning defaults.
    /// </summary>
    public class QFieldDevProject : QProject
    {
        private ProductionProfile _fieldDevProfile;
        /// <summary>
        /// Each licence type gets its own defaults object built with that type, so the offshore one
        /// starts at 10 percent and the onshore and LNG regasification ones at 5.
        /// </summary>
        private DecommissioningDefaults _decommissioningDefaultsOffshore = new DecommissioningDefaults(LicenceType.Offshore);
        private DecommissioningDefaults _decommissioningDefaultsOnshore = new DecommissioningDefaults(LicenceType.Onshore);
        private DecommissioningDefaults _decommissioningDefaultsLngRegas = new DecommissioningDefaults(LicenceType.LngRegasification);

        public QFieldDevProject()
        {
            // A project read from a file can run Validate again; the ?? tests leave any part that
            // is already set as it is.
            Validate();
        }

        #region Properties

        [XmlElement("Name")]
        public string Name { get; set; }
        [XmlElement("TopLeft")]
        public string TopLeft { get; set; }
        public string FilePath { get; set; }
        public ProjectCosts ProjectCost { get; set; }
        public Contingency Contingency { get; set; }
        public OwnersCost OwnersCost { get; set; }
        public OpexStore Opex { get; set; }
        public OpexStore InvestmentProfile { get; set; }
        public OpexStore GhgEmissions { get; set; }
        public object Scheduling { get; set; }
        public object Notes { get; set; }

        [XmlElement("FieldDevProfile")]
        public ProductionProfile FieldDevProfile
        {
            get { return _fieldDevProfile; }
            set
            {
                _fieldDevProfile = value;
                if (value != null)
                {
                    // The profile points back to its project. Setting null leaves the old
                    // profile's Project as it was.
                    value.Project = this;
                }
            }
        }

        /// <summary>
        /// The version of the program the project was saved with.
        /// </summary>
        public string Version
        {
            // With no profile, Version is empty, so MajorVersion and MinorVersion both give 0.
            get { return _fieldDevProfile != null ? _fieldDevProfile.Properties["QuestorVersionNumber"].ToString(true) : String.Empty; }
        }

        public int MajorVersion
        {
            get { return GetMajorVersion(Version); }
        }

        public int MinorVersion
        {
            get { return GetMinorVersion(Version); }
        }

        public DecommissioningDefaults DecommissioningDefaultsOffshore
        {
            get { return _decommissioningDefaultsOffshore; }
        }

        public DecommissioningDefaults DecommissioningDefaultsOnshore
        {
            get { return _decommissioningDefaultsOnshore; }
        }

        public DecommissioningDefaults DecommissioningDefaultsLngRegas
        {
            get { return _decommissioningDefaultsLngRegas; }
        }

        #endregion

        #region Versions

        public static int GetMajorVersion(string version)
        {
            // For "8.2", Split gives ["8", "2"], so the major version is 8. A first part that is
            // not a number makes int.Parse throw a FormatException.
            return String.IsNullOrEmpty(version) ? 0 : int.Parse(version.Split('.')[0], CultureInfo.InvariantCulture);
        }

        public static int GetMinorVersion(string version)
        {
            string[] parts = String.IsNullOrEmpty(version) ? new string[0] : version.Split('.');
            // "8" has no second part and gives 0. "8.2.1" gives 2, and every part after the second
            // is ignored.
            return parts.Length > 1 ? int.Parse(parts[1], CultureInfo.InvariantCulture) : 0;
        }

        /// <summary>
        /// How version2 stands to version1.
        /// </summary>
        public static VersionComparison CompareVersions(string version1, string version2)
        {
            // The parts are compared as numbers, not as text. For version1 "8.2" and version2
            // "8.10", the majors are equal and the minors give 10 - 2 = 8, so the result is
            // MoreRecentVersion. An empty version counts as 0.0.
            int difference = GetMajorVersion(version2) - GetMajorVersion(version1);
            if (difference == 0)
            {
                difference = GetMinorVersion(version2) - GetMinorVersion(version1);
            }
            if (difference < 0)
            {
                return VersionComparison.OlderVersion;
            }
            return difference > 0 ? VersionComparison.MoreRecentVersion : VersionComparison.SameVersion;
        }

        /// <summary>
        /// How the version stands to the project's.
        /// </summary>
        public VersionComparison CompareVersions(string version)
        {
            // The project's own version is version1, so MoreRecentVersion means the argument is
            // newer than the project.
            return CompareVersions(Version, version);
        }

        #endregion

        public void AddComponent(QFieldDevComponent component)
        {
            Add(component);
        }

        /// <summary>
        /// The type's name and the next number not yet used with it.
        /// </summary>
        public string NextComponentID(ComponentType type)
        {
            string prefix = type.ToString();
            int next = 1;
            foreach (QFieldDevComponent component in Components)
            {
                int number;
                // Only IDs that are the prefix followed by an integer count; others are skipped.
                // With "Pipeline1" and "Pipeline3" present and the prefix "Pipeline", next becomes
                // 4, and the gap at 2 is not reused. With no match the result ends in 1.
                if (component.ID != null && component.ID.StartsWith(prefix) && int.TryParse(component.ID.Substring(prefix.Length), out number))
                {
                    next = Math.Max(next, number + 1);
                }
            }
            return prefix + next.ToString(CultureInfo.InvariantCulture);
        }

        public QfdcPersisterProxy FindComponentProxyFromID(string id)
        {
            // Needs PersisterComponentValueList to be set. Gives null when no proxy has the ID.
            return PersisterComponentValueList.Find(proxy => proxy.ID == id);
        }

        public void ClearPersistenceCollection()
        {
            // After this, FindComponentProxyFromID can no longer look up proxies until the list is
            // set again.
            PersisterComponentValueList = null;
        }

        public void CalculateAll()
        {
            foreach (QFieldDevComponent component in Components)
            {
                // Each component recalculates only itself, in the order the components were added.
                component.CalculateMeOnly();
            }
        }

        public double GetTotalCapexCosts()
        {
            double total = 0;
            foreach (QFieldDevComponent component in Components)
            {
                // A ghosted component adds nothing to the capex total, while the decommissioning
                // total below counts every component.
                total += component.GhostedCapex ? 0 : component.CapexCost;
            }
            return total;
        }

        public double GetTotalDecommCosts()
        {
            double total = 0;
            foreach (QFieldDevComponent component in Components)
            {
                total += component.DecommCost;
            }
            return total;
        }

        /// <summary>
        /// Gives the parts that a file did not hold their empty or default form.
        /// </summary>
        public void Validate()
        {
            // The method groups become delegates, so each time the project costs ask for a total
            // it is summed over the current components.
            ProjectCost = ProjectCost ?? new ProjectCosts(GetTotalCapexCosts, GetTotalDecommCosts);
            Opex = Opex ?? new OpexStore();
            InvestmentProfile = InvestmentProfile ?? new OpexStore();
            GhgEmissions = GhgEmissions ?? new OpexStore();
        }
    }
}
