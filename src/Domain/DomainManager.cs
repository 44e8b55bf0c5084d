/*
 * Keeps one shared instance, reached through Instance(), that creates, opens, saves and edits
 * field-development projects and the databases bundled with them. Saving writes every project part
 * into a temp folder, zips them and copies the zip over the target. Opening unzips, resets and
 * reloads databases and units, then reads the model; when q10project.xml is absent it takes an
 * older route that rebuilds components from stored proxies. Each database setter version-checks
 * its file, may upgrade it through a temp copy, and keeps a compressed image in Binaries so the
 * next save can embed it. Clone methods push XML snapshots onto one LIFO stack that the Undo
 * methods pop.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Security;
using System.Text;
using System.Xml;
using System.Windows.Forms;
using RalnoTo.Common.Persistence;
using RalnoTo.Questor.Core;
using RalnoTo.Questor.Core.Application;
using RalnoTo.Questor.Core.CoreUnitDatabase;
using RalnoTo.Questor.Core.Unit;
using RalnoTo.Questor.DataAccess;
using RalnoTo.Questor.Domain.Component;
using RalnoTo.Questor.Domain.Component.Licensing;
using RalnoTo.Questor.Domain.Concept;
using RalnoTo.Questor.Domain.Persistence;
using RalnoTo.Questor.Domain.Factory;
using RalnoTo.Questor.Domain.Project;
using RalnoTo.Questor.Domain.Scheduling;
using System.Xml.Linq;
using RalnoTo.Questor.Licensing;

using log4net;

namespace RalnoTo.Questor.Domain
{
    /// <summary>
    /// DomainManager manipulates and maintains the Domain object of the MVP implementation of Questor.
    /// Arguably this should be the only funnel of data to the Domain, but better application design might
    /// suggest using various Factories and the Repository pattern to achieve this.
    /// </summary>
    public class DomainManager
    {
        #region log4net Logger Definition
        private static readonly ILog log = LogManager.GetLogger(typeof(DomainManager));
        #endregion

        /// <summary>
        /// Entry names inside the project zip archive. SaveProject writes them and both open paths
        /// look them up again, so renaming one stops files saved under the old name from reading
        /// that part. Whether q10project.xml is present decides which open path runs.
        /// </summary>
        private const string projectFileName = "q8project.xml";
        private const string project10FileName = "q10project.xml";
        private const string projectSummaryFileName = "qprojectsummary.xml";
        private const string schematicFileName = "mainschematic.xml";
        private const string schematicLinkFileName = "mainschematiclink.xml";
        private const string schematicInfoBoxFileName = "mainschematicinfobox.xml";
        private const string tempZipFileName = "q8tempzip.zip";
        private const string offCostFileName = "Cost.qfc";
        private const string offTechFileName = "Technical.qft";
        private const string onCostFileName = "Cost.qnc";
        private const string onTechFileName = "Technical.qnt";
        // new decommissioning files:
        private const string DecommOffshoreFileName = "DecommOffshore.xml";
        private const string DecommOnshoreFileName = "DecommOnshore.xml";
        private const string DecommLngRegasFileName = "DecommLngRegas.xml";
        /// <summary>
        /// The liquefaction name is only probed by ReadDecommissioning; SaveDecommissioning never
        /// writes a file under it.
        /// </summary>
        private const string DecommLngLiquefactionFileName = "DecommLngLiquefaction.xml";
        private const string unitFileName = "units.xml";
        private const string schedulingFileName = "scheduling.xml";
        private const string projectNotes = "ProjectNotes.xml";

        // DomainManager should be a singleton - but interface design doesn't make this easy.
        private static DomainManager instance = null;

        // Factories / Interfaces
        RalnoTo.Questor.Domain.Factory.ComponentCreator componentCreator = RalnoTo.Questor.Domain.Factory.ComponentCreator.Instance();

        /// <summary>
        /// Snapshots pushed by CloneProfile, CloneScheduling and CloneComponent all share this one
        /// stack. Each Undo method pops the top entry whatever pushed it, so callers must undo in
        /// reverse order of cloning and with the method matching that snapshot's kind; e.g. after
        /// CloneComponent then CloneProfile, UndoProfileClone has to come first.
        /// </summary>
        Stack<string> _UndoStack = new Stack<string>();

        // used to maintain state
        private string _projectFilename = String.Empty;
        /// <summary>
        /// Current project, set by CreateProjectFromConcept and by both open paths, and read by
        /// CreateDuplicateComponent and the Project property; it stays null until one of those
        /// runs.
        /// </summary>
        private QFieldDevProject _project = null;
        /// <summary>
        /// Passed to the default contracting-strategy lookups; it starts true and changes only
        /// through the write-only OffshoreCase setter.
        /// </summary>
        private bool _offshoreCase = true;
        /// <summary>
        /// Images of the four databases loaded for the current project, filled by the Set*Database
        /// methods and written into the archive by SaveProject.
        /// </summary>
        private Binaries _DatabaseBinaries = new Binaries();

        /// <summary>
        /// Constructor
        /// </summary>
        private DomainManager()
        {
            // Both reference databases are resolved from the executing assembly's folder rather
            // than the current directory, so they are found wherever the process was started.
            string BaseFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            JetDBReader.SetJetProjDefDBReader(Path.Combine(BaseFolder, "QUESTOR8ProjectDefaults.mdb"));
            JetDBReader.SetJetGlobalTechnicalDBReader(Path.Combine(BaseFolder, "TechGlobal.mdb"));
        }

        /// <summary>
        /// Creates a singleton instance of DomainManager.
        /// </summary>
        /// <returns></returns>
        public static DomainManager Instance()
        {
            // Created lazily on the first call; later calls return the same object, so the reader
            // setup in the constructor runs once.
            if (instance == null)
            {
                instance = new DomainManager();
            }
            return instance;
        }

        /// <summary>
        /// Wraps ProductionProfileFactory; the profile is not stored on the manager.
        /// </summary>
        public ProductionProfile CreateProductionProfile()
        {
            ProductionProfileFactory productionProfileFactory = new ProductionProfileFactory();
            ProductionProfile profile = productionProfileFactory.Create();
            return profile;
        }

        /// <summary>
        /// Builds the project through ConceptSelectorManager from the profile and the
        /// project-defaults reader, gives it a fresh default Contingency, makes it the current
        /// project, and stamps the running version into QuestorVersionNumber so later save and open
        /// checks see it.
        /// </summary>
        public QFieldDevProject CreateProjectFromConcept(ConceptDetails concept, ProductionProfile profile)
        {
            QFieldDevProject project = new ConceptSelectorManager(profile, JetDBReader.ProjectDefaults).Get(concept).CreateProject();

            Contingency defaultContingency = new Contingency();

            project.Contingency = defaultContingency;
            
            // Assigned before returning so CreateDuplicateComponent can work on this project
            // straight away.
            _project = project;

            // set values on the field profile
            string sVersion = ApplicationInfo.VersionText; 
            project.FieldDevProfile.Properties.Items("QuestorVersionNumber").Parse(sVersion);

            return project;
        }


        /// <summary>
        /// From the Domain Pov, this create a QFieldDevComponent based on the enumerated Type.
        /// </summary>
        /// <param name="type">Enumerated Type</param>
        /// <param name="name">A name you want to allocate to the created component object.</param>
        /// <param name="Project">A QFieldDevProject object you wish to make a parent of this created component.</param>
        /// <returns>A QFieldDevComponent across which the desired properties are cast.</returns>
        public QFieldDevComponent CreateComponent(ComponentType type, string name, QFieldDevProject Project, object componentSpecific)
        {
            // Delegates to the shared ComponentCreator; componentSpecific is passed through
            // unchanged.
            return componentCreator.Create(type, name, Project, componentSpecific);
        }

        public ListDictionary GetFilteredList(ProjectDefTable pdtable, int nFilter)
        {
            // Convenience overload: offshore tables are chosen and legacy entries are shown.
            return GetFilteredList(pdtable, nFilter, true);
        }

        public ListDictionary GetFilteredList(ProjectDefTable pdtable, int nFilter, bool offshore)
        {
            return GetFilteredList(pdtable, nFilter, offshore, true);
        }

        /// <summary>
        /// Maps each ProjectDefTable value to a table in the project-defaults database and a filter
        /// column, picking the offshore or onshore table for COUNTRY, BASIN and BASINDEFAULTS.
        /// nFilter is matched against that column for the filtered tables, while REGION,
        /// QUESTORREGION and QUESTORONSHOREREGION pass fixed values instead. Only COUNTRY forwards
        /// showLegacyEntries. Any other enum value returns null, so callers must allow for that.
        /// </summary>
        public ListDictionary GetFilteredList(ProjectDefTable pdtable, int nFilter, bool offshore,
                                              bool showLegacyEntries)
        {
            switch (pdtable)
            {
                case ProjectDefTable.REGION:
                    return JetDBReader.ProjectDefaults.GetFilteredList("Region", 1, -1, "");
                case ProjectDefTable.COUNTRY:
                    if (offshore)
                    {
                        return JetDBReader.ProjectDefaults.GetFilteredList("DefaultCostDatabasesOffshore", 2, nFilter,
                                                                           "RegionID", showLegacyEntries);
                    }
                    else
                    {
                        return JetDBReader.ProjectDefaults.GetFilteredList("DefaultCostDatabasesOnshore", 2, nFilter,
                                                                           "RegionID", showLegacyEntries);
                    }
                case ProjectDefTable.BASIN:
                    if (offshore)
                    {
                        return JetDBReader.ProjectDefaults.GetFilteredList("Basin", 2, nFilter, "CountryID");
                    }
                    else
                    {
                        return JetDBReader.ProjectDefaults.GetFilteredList("BasinOnshore", 2, nFilter, "CountryID");
                    }
                case ProjectDefTable.BASINDEFAULTS:
                    if (offshore)
                    {
                        return JetDBReader.ProjectDefaults.GetFilteredList("BasinDefaults", 1, nFilter, "BasinID");
                    }
                    else
                    {
                        return JetDBReader.ProjectDefaults.GetFilteredList("BasinDefaultsOnshore", 1, nFilter, "BasinID");
                    }
                case ProjectDefTable.RADIOBUTTON:
                    return JetDBReader.ProjectDefaults.GetFilteredList("RadioButtons", 3, nFilter, "RadioButtonEnumValue");
                case ProjectDefTable.DROPDOWN:
                    return JetDBReader.ProjectDefaults.GetFilteredList("DropdownLists", 3, nFilter, "DropDownEnumValue");
                case ProjectDefTable.QUESTORREGION:
                    return JetDBReader.ProjectDefaults.GetFilteredList("QuestorRegion", 1, 0, "Obsolete");
                case ProjectDefTable.QUESTORONSHOREREGION:
                    return JetDBReader.ProjectDefaults.GetFilteredList("QuestorOnshoreRegion", 1, 0, "Obsolete");
                default:
                    return null;
            }
        }

        /// <summary>
        /// AddItemToGUI invokes this directly, so at least one handler must be attached before it
        /// is called; otherwise invoking the null delegate throws NullReferenceException.
        /// </summary>
        public event AddGUIItemEvent AddGUIItem;

        public void AddItemToGUI(QFieldDevComponent qfdc)
        {
            AddGUIItem(qfdc);
        }

        /// <summary>
        /// Same rule as AddGUIItem: AddLinkToGUI invokes it directly, so a handler must be attached
        /// first.
        /// </summary>
        public event AddGUILinkEvent AddGUILink;

        public void AddLinkToGUI(QFieldDevComponent qfdcStart, QFieldDevComponent qfdcEnd)
        {
            AddGUILink(qfdcStart, qfdcEnd);
        }

        /// <summary>
        /// Drops every JetDBReader connection and empties all four stored images, so the next
        /// SaveProject writes no database files until new ones are set. ReadDatabases calls this
        /// before loading an opened project's databases.
        /// </summary>
        public void ResetDatabases()
        {
            JetDBReader.ResetDatabases();
            _DatabaseBinaries.Clear();
        }

        /// <summary>
        /// Needs a current project, since the new name comes from its NextComponentID for the same
        /// component type. The copy is created empty under that fresh name, given the original's
        /// SpecificType, then filled by Duplicate.
        /// </summary>
        public QFieldDevComponent CreateDuplicateComponent(QFieldDevComponent originalComponent)
        {
            // To make sure that new IDs are used, we will create the new duplicate component with a new ID,
            // and then duplicate properties afterwards
            string duplicateName = _project.NextComponentID(originalComponent.ComponentType);
            QFieldDevComponent duplicateComponent = CreateComponent(originalComponent.ComponentType, duplicateName, _project, "");
            duplicateComponent.SpecificType = originalComponent.SpecificType;
            Duplicate(originalComponent, duplicateComponent);
            return duplicateComponent;
        }

        /// <summary>
        /// Copies data by serializing the original with QProjectWriter2 into an in-memory XML
        /// fragment and reading it back into the target with QProjectReader2.ReadComponentData, the
        /// same pair used by the undo methods. Fragment conformance lets the writer emit the
        /// component element without a document wrapper.
        /// </summary>
        public void Duplicate(QFieldDevComponent originalComponent, QFieldDevComponent duplicateComponent)
        {
            StringWriter cloneProxyString = new StringWriter();
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.ConformanceLevel = ConformanceLevel.Fragment;
            XmlWriter cloneProxyWriter = XmlWriter.Create(cloneProxyString, settings);
            QProjectWriter2.WriteQFieldDevComponent(originalComponent, cloneProxyWriter);

            // The proxyNavigator can now be used to navigate over the new components xml struture
            cloneProxyWriter.Close();
            // Closing the writer first flushes it, so the StringWriter holds the complete XML
            // before the reader is built over it.
            XmlReader proxyNavigator = XmlReader.Create(new StringReader(cloneProxyString.ToString()));
            
            // Use the NEW method for reading in component data
            QProjectReader2.ReadComponentData(duplicateComponent, proxyNavigator);

            // .NET reflection seems to prefer Alias to have this value.
            duplicateComponent.Alias = duplicateComponent.Name;

            // We don't want to replicate links in a duplicate!
            duplicateComponent.InboundLinks.Clear();
            duplicateComponent.OutboundLinks.Clear();
        }

        #region Private and Utility Methods

        /// <summary>
        /// Updates the specified technical database.  The new database is copied to a temporary database file
        /// which will contain the updated contents.  The filename of this new file will then be stored for 
        /// future use.
        /// </summary>
        /// <param name="techDbFilename"></param>
        private string UpdateTechnicalDatabases(string techDbFilename, bool offshore)
        {
            // Private overload used by the technical Set methods with force off, so only an
            // older-version file triggers an update; the bool here is the offshore flag.
            return UpdateTechnicalDatabases(techDbFilename, false, offshore);
        }

        /// <summary>
        /// Reads the file's version with DBInfo and compares it to the running application. Older,
        /// or force set: copies the installed technical database for the file's stored name to a
        /// new temp file, runs the offshore or onshore updater built from the old file and that
        /// copy, and returns the temp path. Newer: throws UnsupportedDatabaseFormatException. Same
        /// version without force: returns String.Empty, which callers read as use the file as it
        /// is.
        /// </summary>
        public string UpdateTechnicalDatabases(string technicalDbFilename, bool force, bool offshore)
        {
            string newDatabaseFileName = String.Empty;

            var dbType = DatabaseType.OffshoreTechnical;
            if (!offshore)
            {
                dbType = DatabaseType.OnshoreTechnical;
            }

            DatabaseInfo versionInfo = DBInfo.GetInfo(technicalDbFilename, dbType);
            DatabaseVersionComparison versionComparison = DBInfo.CompareVersions(versionInfo);

            // Forcing turns any comparison, including a newer version, into OlderVersion, so the
            // newer-version exception cannot be raised when force is true.
            if (force)
            {
                versionComparison = DatabaseVersionComparison.OlderVersion;
            }

            // Check database version and update if required
            if (versionComparison == DatabaseVersionComparison.OlderVersion)
            {
                // Copy database to temp location
                string DatabaseName=versionInfo.Name;
                // The installed database is found by the name stored inside the file, not by the
                // file's path, so the temp copy starts from this installation's version of that
                // database.
                string CurrentDatabaseFilename = JetDBReader.ProjectDefaults.GetTechDBFilenameFromRegion(DatabaseName, offshore);

                // Path.GetTempFileName creates an empty file, and File.Copy with overwrite true
                // then replaces it.
                newDatabaseFileName = Path.GetTempFileName();
                File.Copy(CurrentDatabaseFilename, newDatabaseFileName, true);

                DatabaseUpdater updater;
                if (offshore)
                {
                    updater = new OffshoreTechnicalDatabaseUpdater(technicalDbFilename, newDatabaseFileName);
                }
                else
                {
                    updater = new OnshoreTechnicalDatabaseUpdater(technicalDbFilename, newDatabaseFileName);
                }

                updater.Update();
            }
            else if (versionComparison == DatabaseVersionComparison.MoreRecentVersion)
            {
                // The exception carries the database name with the file path in brackets, plus the
                // major and minor version read from the file.
                throw new UnsupportedDatabaseFormatException(
                    "Technical database cannot be used because it was created by a more recent version of QUE$TOR.",
                    versionInfo.Name + " (" + technicalDbFilename + ")", versionInfo.Major, versionInfo.Minor);
            }

            return newDatabaseFileName;
        }

        private string UpdateCostDatabases(string costDbFilename, bool offshore)
        {
            // Private overload used by the cost Set methods with force off; the bool here is the
            // offshore flag.
            return UpdateCostDatabases(costDbFilename, false, offshore);
        }

        /// <summary>
        /// Same version rules as UpdateTechnicalDatabases, but the temp file is built by
        /// ContractingStrategy.CreateUsingExisting from the supplied file itself rather than from
        /// an installed database looked up by name.
        /// </summary>
        public string UpdateCostDatabases(string costDbFilename, bool force, bool offshore)
        {
            string newDatabaseFileName = String.Empty;

            var dbType = DatabaseType.OffshoreCost;
            if (!offshore)
            {
                dbType = DatabaseType.OnshoreCost;
            }

            DatabaseInfo versionInfo = DBInfo.GetInfo(costDbFilename, dbType);
            DatabaseVersionComparison versionComparison = DBInfo.CompareVersions(versionInfo);

            if (force)
            {
                versionComparison = DatabaseVersionComparison.OlderVersion;
            }

            // Check database version and update if required
            if (versionComparison == DatabaseVersionComparison.OlderVersion)
            {
                // Copy database to temp location
                newDatabaseFileName = Path.GetTempFileName();
                ContractingStrategy.CreateUsingExisting(newDatabaseFileName, costDbFilename, offshore);

                DatabaseUpdater updater;
                if(offshore)
                {
                    updater = new OffshoreCostDatabaseUpdater(costDbFilename, newDatabaseFileName);
                }
                else
                {
                    updater = new OnshoreCostDatabaseUpdater(costDbFilename, newDatabaseFileName);
                }

                updater.Update();
            }
            else if (versionComparison == DatabaseVersionComparison.MoreRecentVersion)
            {
                throw new UnsupportedDatabaseFormatException(
                    "Procurement strategy cannot be used because it was created by a more recent version of QUE$TOR.",
                    versionInfo.Name + " (" + costDbFilename + ")", versionInfo.Major, versionInfo.Minor);
            }

            return newDatabaseFileName;
        }

        #endregion

        #region DomainManager Simple public Methods (GETS & SETS)

        public string ProjectFilename
        {
            // Also set by SetProjectNameFromFileName and by both open paths.
            get { return _projectFilename; }
            set { _projectFilename = value; }
        }

        public string GetQuestorCostDBFilename(string region, bool offshore)
        {
            // Resolves a region name to the installed cost database path;
            // GetContractingStrategyInfo uses the same lookup for names that are not files.
            return JetDBReader.ProjectDefaults.GetQuestorCostDBFilename(region, offshore);
        }

        public bool OffshoreCase
        {
            set { _offshoreCase = value; }
        }

        /// <summary>
        /// Builds one default strategy name per cost centre, in input order, for the given country;
        /// an empty array in gives an empty array out. The offshore flag passed on is the manager's
        /// _offshoreCase, not a parameter, so OffshoreCase has to be set before calling.
        /// </summary>
        public string[] DefaultContractingStrategyOffshore(string[] costCentreName, string country)
        {
            string[] contractingStrategy = new string[costCentreName.Length];

            for (int i = 0; i < costCentreName.Length; i++)
            {
                contractingStrategy[i] = JetDBReader.ProjectDefaults.GetDefaultContractingStrategyOffshore(costCentreName[i], country, _offshoreCase);
            }

            return contractingStrategy;
        }

        /// <summary>
        /// Onshore counterpart with the same ordering and the same dependence on _offshoreCase.
        /// </summary>
        public string[] DefaultContractingStrategyOnshore(string[] costCentreName, string country)
        {
            string[] contractingStrategy = new string[costCentreName.Length];

            for (int i = 0; i < costCentreName.Length; i++)
            {
                contractingStrategy[i] = JetDBReader.ProjectDefaults.GetDefaultContractingStrategyOnshore(costCentreName[i], country, _offshoreCase);
            }

            return contractingStrategy;
        }

        /// <summary>
        /// The argument may be a path or a strategy name. An existing file is read directly with
        /// the extra true flag; anything else is treated as a name and first mapped to the
        /// installed cost database path through GetQuestorCostDBFilename.
        /// </summary>
        public ContractingStrategyInfo GetContractingStrategyInfo(string contractingStrategyName, bool offshore)
        {
            ContractingStrategyInfo Info;
            if (File.Exists(contractingStrategyName))
            {
                // It is a file in the app data
                Info = ContractingStrategy.GetInfo(contractingStrategyName, offshore, true);
            }
            else
            {
                Info = ContractingStrategy.GetInfo(JetDBReader.ProjectDefaults.GetQuestorCostDBFilename(contractingStrategyName,offshore), offshore);
            }
            return Info;
        }

        /// <summary>
        /// Chooses the offshore or onshore ContractingStrategy factory; every other argument passes
        /// through along with the project-defaults reader.
        /// </summary>
        public void CreateContractingStrategy(string contractingStrategyName, ContractingStrategyData csdata, double currencyConversionFactor, string regionName, string currencyName, string currencySymbol, bool offshore)
        {
            if (offshore)
            {
                ContractingStrategy.CreateOffshore(JetDBReader.ProjectDefaults, contractingStrategyName, csdata, currencyConversionFactor, regionName, currencyName, currencySymbol);
            }
            else
            {
                ContractingStrategy.CreateOnshore(JetDBReader.ProjectDefaults, contractingStrategyName, csdata, currencyConversionFactor, regionName, currencyName, currencySymbol);
            }
        }

        /// <summary>
        /// An empty name unloads: the image is cleared and the offshore cost reader set to null.
        /// Otherwise the file is version checked as an offshore cost database. With no update
        /// needed, the original is stored compressed and opened directly; when an update produced a
        /// temp file, the image is taken from it, the reader is pointed at it, and deletion of the
        /// temp file is then attempted.
        /// </summary>
        public void SetOffshoreCostDatabase(string costDatabaseFileName)
        {
            if (costDatabaseFileName == String.Empty)
            {
                _DatabaseBinaries.OffshoreCost.Clear();
                JetDBReader.Cost = null;
            }
            else
            {
                // Check database version and update if required
                string updateDatabaseFilename = UpdateCostDatabases(costDatabaseFileName, true);

                if (updateDatabaseFilename == String.Empty)
                {
                    // The true argument requests compression, so the image is held as a zip of the
                    // file.
                    _DatabaseBinaries.OffshoreCost.ReadFromFile(costDatabaseFileName, true);
                    JetDBReader.SetJetOffshoreCostDBReader(costDatabaseFileName);
                }
                else
                {
                    ReadUpdatedDatabaseAsBinary(_DatabaseBinaries.OffshoreCost, updateDatabaseFilename);
                    JetDBReader.SetJetOffshoreCostDBReader(updateDatabaseFilename);
                    DeleteUpdatedDatabase(updateDatabaseFilename);
                }
            }
        }

        /// <summary>
        /// Onshore counterpart of SetOffshoreCostDatabase, clearing or filling the OnshoreCost slot
        /// and CostOnshore reader.
        /// </summary>
        public void SetOnshoreCostDatabase(string costDatabaseFileName)
        {
            if (costDatabaseFileName == String.Empty)
            {
                _DatabaseBinaries.OnshoreCost.Clear();
                JetDBReader.CostOnshore = null;
            }
            else
            {
                // Check database version and update if required
                string updateDatabaseFilename = UpdateCostDatabases(costDatabaseFileName, false);

                if (updateDatabaseFilename == String.Empty)
                {
                    _DatabaseBinaries.OnshoreCost.ReadFromFile(costDatabaseFileName, true);
                    JetDBReader.SetJetOnshoreCostDBReader(costDatabaseFileName);
                }
                else
                {
                    ReadUpdatedDatabaseAsBinary(_DatabaseBinaries.OnshoreCost, updateDatabaseFilename);
                    JetDBReader.SetJetOnshoreCostDBReader(updateDatabaseFilename);
                    DeleteUpdatedDatabase(updateDatabaseFilename);
                }
            }
        }

        public string GetQuestorTechDBFilename(string country, bool currentProjectOffshore, bool primaryProjectOffshore)
        {
            // Looks up the installed technical database path for a country, letting the
            // project-defaults reader weigh the current and primary project's offshore flags.
            return JetDBReader.ProjectDefaults.GetQuestorTechDBFilename(country, currentProjectOffshore, primaryProjectOffshore);
        }

        public string GetQuestorTechDBName(string country, bool currentProjectOffshore, bool primaryProjectOffshore)
        {
            return JetDBReader.ProjectDefaults.GetQuestorTechDBName(country, currentProjectOffshore, primaryProjectOffshore);
        }

        public TechnicalDbInfo GetTechnicalDbInfo(string technicalDbFileName, bool offshore)
        {
            // Reads descriptive info for a technical database file through TechnicalDb without
            // loading it.
            return TechnicalDb.GetInfo(technicalDbFileName, offshore);
        }

        /// <summary>
        /// Same flow as SetOffshoreCostDatabase for the offshore technical database: clear on
        /// empty, otherwise version check, store the image, and point the technical reader at
        /// either the original or the updated temp file.
        /// </summary>
        public void SetOffshoreTechnicalDatabase(string technicalDbFileName)
        {
            if (technicalDbFileName == String.Empty)
            {
                _DatabaseBinaries.OffshoreTech.Clear();
                JetDBReader.Technical = null;
            }
            else
            {
                // Check database version and update if required
                string updateDatabaseFilename = UpdateTechnicalDatabases(technicalDbFileName, true);

                if (updateDatabaseFilename == String.Empty)
                {
                    _DatabaseBinaries.OffshoreTech.ReadFromFile(technicalDbFileName, true);
                    JetDBReader.SetJetOffshoreTechnicalDBReader(technicalDbFileName);
                }
                else
                {
                    ReadUpdatedDatabaseAsBinary(_DatabaseBinaries.OffshoreTech, updateDatabaseFilename);
                    JetDBReader.SetJetOffshoreTechnicalDBReader(updateDatabaseFilename);
                    DeleteUpdatedDatabase(updateDatabaseFilename);
                }
            }
        }

        /// <summary>
        /// Onshore technical counterpart, using the OnshoreTech slot and the onshore technical
        /// reader.
        /// </summary>
        public void SetOnshoreTechnicalDatabase(string technicalDbFileName)
        {
            if (technicalDbFileName == String.Empty)
            {
                _DatabaseBinaries.OnshoreTech.Clear();
                JetDBReader.TechnicalOnshore = null;
            }
            else
            {
                // Check database version and update if required
                string updateDatabaseFilename = UpdateTechnicalDatabases(technicalDbFileName, false);

                if (updateDatabaseFilename == String.Empty)
                {
                    _DatabaseBinaries.OnshoreTech.ReadFromFile(technicalDbFileName, true);
                    JetDBReader.SetJetOnshoreTechnicalDBReader(technicalDbFileName);
                }
                else
                {
                    ReadUpdatedDatabaseAsBinary(_DatabaseBinaries.OnshoreTech, updateDatabaseFilename);
                    JetDBReader.SetJetOnshoreTechnicalDBReader(updateDatabaseFilename);
                    DeleteUpdatedDatabase(updateDatabaseFilename);
                }
            }
        }

        /// <summary>
        /// Stores a compressed image of the updated database by way of a second temp copy: the copy
        /// is marked Temporary, read into MemoryContainer, then deleted, leaving the updated file
        /// itself for the caller to open.
        /// </summary>
        private void ReadUpdatedDatabaseAsBinary(Binary MemoryContainer, string UpdatedDatabaseFilename)
        {
            string CopyOfUpdatedDatabase = Path.GetTempFileName();
            File.Copy(UpdatedDatabaseFilename, CopyOfUpdatedDatabase, true);
            File.SetAttributes(CopyOfUpdatedDatabase, FileAttributes.Temporary); // Don't waste space on disk
            MemoryContainer.ReadFromFile(CopyOfUpdatedDatabase, true);
            DeleteUpdatedDatabase(CopyOfUpdatedDatabase);
        }

        /// <summary>
        /// Deletion failures of any kind are swallowed, so callers never fail because a temp file
        /// could not be removed; such a file is left on disk.
        /// </summary>
        private void DeleteUpdatedDatabase(string databaseFileName)
        {
            try
            {
                File.Delete(databaseFileName);
            }
            catch (Exception)
            {
                // Don't worry, temp file might be cleaned up at some point...
            }

        }

        /// <summary>
        /// Writes the whole project as one zip archive. Each part goes to a fresh temp directory
        /// and its path into FilesToAdd; QCompression zips that list into a temp zip, and only then
        /// is it copied over Filename, so the target is replaced only after every part is written.
        /// A failing project summary is recorded in suppressedExceptions and the save continues;
        /// any other failure becomes a DomainSave exception, and the temp directory is removed
        /// either way.
        /// </summary>
        public void SaveProject(QFieldDevProject project, SchematicPersisterElementList elementList,
                                SchematicPersisterLinkList linkList,
                                SchematicPersisterInfoBoxList infoBoxList, string Filename, string topleft, out List<Exception> suppressedExceptions)
        {
            try
            {
                // Assigned first so the out parameter has a value on every normal return.
                suppressedExceptions = new List<Exception>();

                // set values on the field profile
                string sVersion = ApplicationInfo.VersionText;
                // Stamps the running version into the profile; CheckProjectVersion compares
                // against it when the file is opened with the older route.
                project.FieldDevProfile.Properties.Items("QuestorVersionNumber").Parse(sVersion);
                // Also sets ProjectFilename and the project's Name and FilePath from the target;
                // e.g. a target named Field with any extension gives the project name Field.
                SetProjectNameFromFileName(project, Filename);


                // create temporary directory
                string TempDirectory = FileUtility.CreateTempDirectory();

                try
                {
                    // create list of zippable files
                    ArrayList FilesToAdd = new ArrayList();

                    // save units temporary file
                    string FullFileName = Path.Combine(TempDirectory, unitFileName);
                    // Saves the unit set in use; ReadUnitSet loads it again only when units.xml is
                    // present.
                    QUnitDatabase.SaveUserSet(FullFileName);
                    FilesToAdd.Add(FullFileName);

                    // Set before WriteProject so the value is serialized with the project; ReadUI
                    // later hands it back from prj.TopLeft.
                    project.TopLeft = topleft;

                    // save project temporary file
                    FullFileName = Path.Combine(TempDirectory, project10FileName);
                    using (var sw = new FileStream(FullFileName, FileMode.Create, FileAccess.Write))
                    {
                        // Writes q10project.xml, whose presence sends a later open down the newer
                        // read path.
                        QProjectWriter2.WriteProject(project, sw);
                    }

                    FilesToAdd.Add(FullFileName);

                    FullFileName = Path.Combine(TempDirectory, projectSummaryFileName);
                    // The summary is optional: any exception here is wrapped with a note about the
                    // Project Viewer and returned through suppressedExceptions instead of failing
                    // the save, and the file is left out of the archive.
                    try
                    {
                        using (FileStream projectSummaryFile = new FileStream(FullFileName, FileMode.Create, FileAccess.Write))
                        {
                            QProjectSummaryWriter.WriteProjectSummary(project, projectSummaryFile);
                        }
                        FilesToAdd.Add(FullFileName);
                    }
                    catch (Exception ex)
                    {
                        ApplicationException ae =
                            new ApplicationException("Project will not open in the Project Viewer utility.", ex);
                        suppressedExceptions.Add(ae);
                    }

                    // Save Decommissioning
                    SaveDecommissioning(project, TempDirectory, FilesToAdd);

                    // Only a Schedule instance is persisted; any other Scheduling value, or null,
                    // means no scheduling.xml, and ReadScheduling then leaves the opened project's
                    // scheduling untouched.
                    var Schedule = project.Scheduling as Schedule;
                    if (Schedule != null)
                    {
                        // save scheduling temporary file
                        FullFileName = Path.Combine(TempDirectory, schedulingFileName);
                        var pers = new SchedulingPersister(Schedule);
                        PersisterFactory.GetPersister(EPersistenceMechanism.Xml).Write(pers,
                                                                                       LocationFactory.
                                                                                           GetFileLocation(FullFileName));
                        FilesToAdd.Add(FullFileName);
                    }

                    // Save temporary file for elements
                    FullFileName = Path.Combine(TempDirectory, schematicFileName);
                    PersisterFactory.GetPersister(EPersistenceMechanism.Xml).Write(elementList,
                                                                                   LocationFactory.GetFileLocation(
                                                                                       FullFileName));
                    FilesToAdd.Add(FullFileName);

                    // Save temporary file for links
                    FullFileName = Path.Combine(TempDirectory, schematicLinkFileName);
                    PersisterFactory.GetPersister(EPersistenceMechanism.Xml).Write(linkList,
                                                                                   LocationFactory.GetFileLocation(
                                                                                       FullFileName));
                    FilesToAdd.Add(FullFileName);

                    // Save temporary file for notes
                    if (infoBoxList.Count > 0)
                    {
                        // An empty info box list writes no file, and ReadUI then returns null for
                        // that list on open.
                        FullFileName = Path.Combine(TempDirectory, schematicInfoBoxFileName);
                        PersisterFactory.GetPersister(EPersistenceMechanism.Xml).Write(infoBoxList,
                                                                                       LocationFactory.
                                                                                           GetFileLocation(FullFileName));
                        FilesToAdd.Add(FullFileName);
                    }


                    //// Save offshore cost database
                    FullFileName = Path.Combine(TempDirectory, offCostFileName);
                    // SaveDatabase writes a slot only when it holds an image, so a database never
                    // set, or cleared, leaves no entry and ReadDatabases skips it on open.
                    SaveDatabase(_DatabaseBinaries.OffshoreCost, FullFileName, FilesToAdd);

                    //// Save offshore tech database
                    FullFileName = Path.Combine(TempDirectory, offTechFileName);
                    SaveDatabase(_DatabaseBinaries.OffshoreTech, FullFileName, FilesToAdd);

                    //// Save onshore cost database
                    FullFileName = Path.Combine(TempDirectory, onCostFileName);
                    SaveDatabase(_DatabaseBinaries.OnshoreCost, FullFileName, FilesToAdd);

                    //// Save onshore tech database
                    FullFileName = Path.Combine(TempDirectory, onTechFileName);
                    SaveDatabase(_DatabaseBinaries.OnshoreTech, FullFileName, FilesToAdd);

                    FullFileName = Path.Combine(TempDirectory, projectNotes);
                    SaveProjectNotes(project, FullFileName, FilesToAdd);
                    
                    FullFileName = Path.Combine(TempDirectory, projectFileName);
                    // Adds the embedded q8project.xml as a fixed compatibility entry; its content
                    // does not depend on the project being saved.
                    SaveQ8CompatibilityProject(FullFileName, FilesToAdd);

                    string TempZipFile = Path.Combine(TempDirectory, tempZipFileName);
                    // Compression targets a file inside the temp directory, so the real project
                    // file is untouched if zipping fails.
                    QCompression.AddFiles(TempZipFile, FilesToAdd);
                    // Overwrite true replaces an existing project file at the target path.
                    File.Copy(TempZipFile, Filename, true);
                }
                finally
                {
                    // Runs on success and failure alike, removing every temp part and the temp
                    // zip.
                    FileUtility.DeleteTempDirectory(TempDirectory);
                }
            }
            catch (PathTooLongException ex)
            {
                // PathTooLongException derives from IOException, so this catch has to stay ahead
                // of the IOException one or over-long paths would be reported as general IO
                // errors.
                throw new DomainSaveProjectPathTooLongException(ex.Message, ex);
            }
            catch (SecurityException ex)
            {
                // A SecurityException is reported as a permissions problem with its own message
                // unchanged.
                throw new DomainSaveProjectPermissionsException(ex.Message, ex);
            }
            catch (IOException ex)
            {
                throw new DomainSaveProjectIOException(ex.Message, ex);
            }
            catch (UnauthorizedAccessException ex)
            {
                // UnauthorizedAccessException is not an IOException, so access denied on the
                // target lands here, with a note about file rights appended.
                throw new DomainSaveProjectPermissionsException(
                    ex.Message + Environment.NewLine + "You do not have sufficient rights to modify this project file.",
                    ex);
            }
            catch (Exception ex)
            {
                // Anything else, such as a missing embedded resource, becomes
                // DomainSaveProjectException carrying the message followed by the full exception
                // text.
                throw new DomainSaveProjectException(ex.Message + Environment.NewLine + ex, ex);
            }
        }

        /// <summary>
        /// Writes the offshore, onshore and LNG regasification decommissioning defaults
        /// unconditionally, so all three enter the archive even for a project without that side; no
        /// liquefaction file is written.
        /// </summary>
        private void SaveDecommissioning(QFieldDevProject Project, string Folder, ArrayList FilesToAdd)
        {
            string DecommString = Path.Combine(Folder, DecommOffshoreFileName);
            Project.DecommissioningDefaultsOffshore.SaveToFile(DecommString);
            FilesToAdd.Add(DecommString);

            DecommString = Path.Combine(Folder, DecommOnshoreFileName);
            Project.DecommissioningDefaultsOnshore.SaveToFile(DecommString);
            FilesToAdd.Add(DecommString);

            DecommString = Path.Combine(Folder, DecommLngRegasFileName);
            Project.DecommissioningDefaultsLngRegas.SaveToFile(DecommString);
            FilesToAdd.Add(DecommString);
        }
        
        private void SaveDatabase(Binary Database, string Filename, ArrayList FilesToAdd)
        {
            // Writes the image back out, decompressing it first when it was stored compressed.
            if (Database.IsStored)
            {
                Database.WriteToFile(Filename);
                FilesToAdd.Add(Filename);
            }
        }

        /// <summary>
        /// Notes are stored only when they are a FarPoint FpSpread; ReadProjectNotes reopens the
        /// same file into a new FpSpread.
        /// </summary>
        private void SaveProjectNotes(QFieldDevProject Project, string Filename, ArrayList FilesToAdd)
        {
            FarPoint.Win.Spread.FpSpread temp = Project.Notes as FarPoint.Win.Spread.FpSpread;

            if (temp != null)
            {
                temp.Save(Filename, false);
                FilesToAdd.Add(Filename);
            }
        }

        /// <summary>
        /// Copies the embedded resource byte for byte into q8project.xml in the temp folder, with
        /// the buffer sized from the resource stream's length.
        /// </summary>
        private void SaveQ8CompatibilityProject(string Filename, ArrayList FilesToAdd)
        {
            // Insert q8compatibility project
            Stream TheResource = GetEmbeddedResourceStream(System.Reflection.Assembly.GetExecutingAssembly(), "RalnoTo.Questor.Domain.q8project.xml");
            int len = (int)TheResource.Length;
            byte[] buffer = new byte[len];
            TheResource.Read(buffer, 0, len);
            TheResource.Close();

            var file = File.Create(Filename);
            file.Write(buffer, 0, len);
            file.Close();
            
            FilesToAdd.Add(Filename);
        }

        private static Stream GetEmbeddedResourceStream(Assembly assembly, string Identifier)
        {
            // GetManifestResourceStream returns null for an unknown name, and the StreamReader
            // constructor then throws ArgumentNullException; otherwise the returned stream is the
            // resource stream itself, which the reader only wraps.
            var streamReader = new StreamReader(assembly.GetManifestResourceStream(Identifier));
            return streamReader.BaseStream;
        }

        /// <summary>
        /// Picks the reader by archive content: a file without q10project.xml goes to OpenProject8.
        /// Otherwise the archive is extracted, units and databases reloaded, the project read and
        /// its production profile recalculated, then decommissioning read, old owners' costs
        /// converted, the project validated, and schematic lists, scheduling and notes read. A
        /// recalculation ApplicationException is returned in ProfileException instead of thrown,
        /// and licences are requested only when LicenceRequest is true. Both paths end by making
        /// the result current and renaming it from the file name.
        /// </summary>
        public QFieldDevProject OpenProject(string Filename, ref string topleft, out
            SchematicPersisterElementList elementList,
            out SchematicPersisterLinkList linkList, out SchematicPersisterInfoBoxList infoBoxList,
            out ApplicationException ProfileException, bool LicenceRequest)
        {
            // Clear ProfileExceptions
            ProfileException = null;
            QFieldDevProject prj = null;

            // Try and read the file as either a Que$tor 8.2 project or a Questor 9 project
            bool Ver82 = false;
            try
            {
                // Any exception from QCompression.FileExists is reported as an invalid project
                // file; a readable archive without q10project.xml sets Ver82 and takes the older
                // path.
                Ver82 = (!QCompression.FileExists(Filename, project10FileName));
            }
            catch (Exception ex)
            {
                throw new InvalidProjectFileFormatException("File is not a valid QUE$TOR project", ex, Filename);
            }

            if (Ver82)
            {
                prj = OpenProject8(Filename, String.Empty, ref topleft, out elementList, out linkList, out infoBoxList,
                                   out ProfileException, LicenceRequest);
            }
            else
            {
                // Keep track of the filename
                _projectFilename = Filename;

                // create temporary directory
                string TempDirectory = FileUtility.CreateTempDirectory();
                try
                {
                    QCompression.ExtractAllFiles(Filename, TempDirectory);
                }
                catch (Exception ex)
                {
                    throw new InvalidProjectFileFormatException("Unable to read project file.", ex, Filename);
                }

                try
                {
                    // Units and databases load before the model is parsed; ReadDatabases also
                    // drops databases left from a previously opened project.
                    ReadUnitSet(TempDirectory);
                    ReadDatabases(TempDirectory);

                    var sr = new FileStream(Path.Combine(TempDirectory, project10FileName), FileMode.Open,
                                            FileAccess.Read);
                    try
                    {
                        prj = QProjectReader2.ReadProject(sr);
                        // FilePath is set from the opened file here and again by
                        // SetProjectNameFromFileName at the end.
                        prj.FilePath = Path.GetDirectoryName(Filename);
                        ProfileException = null;
                        try
                        {
                            prj.FieldDevProfile.RecalculateProductionProfile();
                        }
                        catch (ApplicationException ex)
                        {
                            ProfileException = ex;
                        }
                    }
                    finally
                    {
                        sr.Close();
                    }
                    // Runs once the project object exists, since the decommissioning sets live on
                    // it and the version comparison uses the loaded project.
                    ReadDecommissioning(TempDirectory, prj);
                    // Owners' costs are folded into project cost before Validate, so validation
                    // sees the converted project.
                    HandleOldProject(prj);
                    prj.Validate();
                    // The out topleft replaces the caller's ref value with the project's stored
                    // TopLeft.
                    ReadUI(TempDirectory, prj, out topleft, out elementList, out linkList, out infoBoxList);
                    ReadScheduling(TempDirectory, prj);
                    ReadProjectNotes(TempDirectory, prj);
                }
                finally
                {
                    // The temp directory is removed even when a read step throws; the licence
                    // request after it runs only when reading succeeded.
                    FileUtility.DeleteTempDirectory(TempDirectory);
                }
                if (LicenceRequest)
                {
                    RequestLicencesForOpenedProject(prj);
                }
            }

            _project = prj;

            // Runs for both paths, so ProjectFilename, Name and FilePath always follow the path
            // that was opened, overriding what the file held.
            SetProjectNameFromFileName(prj, Filename);

            return prj;
        }

        /// <summary>
        /// Name is the file name without extension and FilePath its directory; e.g. a file
        /// Alpha.ext in folder X gives Name Alpha and FilePath X.
        /// </summary>
        public void SetProjectNameFromFileName(QFieldDevProject Project, string FileName)
        {
            string ProjectName = Path.GetFileNameWithoutExtension(FileName);
            SetProjectName(Project, ProjectName);

            string DirectoryName = Path.GetDirectoryName(FileName);
            Project.FilePath = DirectoryName;

            ProjectFilename = FileName;
        }

        /// <summary>
        /// Keeps the profile's ProjectName property and the project's Name in step.
        /// </summary>
        public void SetProjectName(QFieldDevProject Project, string ProjectName)
        {
            Project.FieldDevProfile.Properties["ProjectName"].Parse(ProjectName);
            Project.Name = ProjectName;
        }
        
        public QFieldDevProject OpenProject(string filePath, string startUpPath, ref string topleft,
                                            out SchematicPersisterElementList
                                                elementList,
                                            out SchematicPersisterLinkList linkList,
                                            out SchematicPersisterInfoBoxList infoBoxList,
                                            out ApplicationException
                                                ProfileException)
        {
            // Delegates with licence requests switched on.
            return OpenProject(filePath, ref topleft, out elementList, out linkList, out infoBoxList, out ProfileException, true);
        }

        /// <summary>
        /// Reads the older archive layout, where the model is q8project.xml in the persister's XML
        /// format. After loading it forces the project-level default contingency, checks the saved
        /// version, reads decommissioning, rebuilds live components from stored proxies, refreshes
        /// and recalculates field-level data, calculates the project and reads UI and scheduling.
        /// It then optionally requests licences, converts owners' costs and validates.
        /// </summary>
        private QFieldDevProject OpenProject8(string filePath, string startUpPath, ref string topleft,
                                             out SchematicPersisterElementList
                                                 elementList,
                                             out SchematicPersisterLinkList linkList,
                                             out SchematicPersisterInfoBoxList infoBoxList,
                                             out ApplicationException ProfileException,
                                             bool LicenceRequest)
        {
            // Moves the process's current directory to the application folder so relative paths
            // resolved while reading start there.
            PrepareCurrentDirectoryForPersistence();

            // Keep track of the filename
            _projectFilename = filePath;

            // create temporary directory
            string TempDirectory = FileUtility.CreateTempDirectory();

            // The trailing separator matters for the plain string concatenation that builds the
            // q8project.xml path below; Path.Combine calls accept either form.
            string TempDirectoryWithTrailingSlash = TempDirectory + Path.DirectorySeparatorChar;

            try
            {
                QCompression.ExtractAllFiles(filePath, TempDirectory);
            }
            catch (ApplicationException ex)
            {
                // Only the Not a Zip archive message becomes an invalid-file error; other
                // ApplicationExceptions propagate unchanged, and other exception types are not
                // caught here.
                if (ex.Message.IndexOf("Not a Zip archive") > -1)
                {
                    throw new InvalidProjectFileFormatException("File is not a valid QUE$TOR project", ex, filePath);
                }
                else
                {
                    throw;
                }
            }

            // Databases load before the unit set here, the reverse of the newer path's order.
            ReadDatabases(TempDirectoryWithTrailingSlash);
            ReadUnitSet(TempDirectoryWithTrailingSlash);

            QFieldDevProject project = null;

            try
            {
                var sr = new StreamReader(TempDirectoryWithTrailingSlash + projectFileName);
                string Content = sr.ReadToEnd();
                sr.Close();

                // TEMPORARY HACK TO GET AROUND FORMAL NAME CHANGE FOR TOPSIDES MANIFOLDING SUB PROJECT - HOPEFULLY TEMPORARY
                string content2 =
                    Content.Replace(
                        " persistableType=\"RalnoTo.Questor.Domain.Component.TopsidesManifoldingSubProject@manifolding.dll\"",
                        "");

                // The edited text is re-encoded as UTF-8 for the persister; the replacement
                // removes that exact persistableType attribute string wherever it occurs and
                // nothing else.
                Stream streamContent = new MemoryStream(Encoding.UTF8.GetBytes(content2));

                project =
                    (QFieldDevProject)
                    PersisterFactory.GetPersister(EPersistenceMechanism.Xml).Read(
                        LocationFactory.GetStreamLocation(streamContent), typeof(QFieldDevProject));

                streamContent.Close();

                // The contingency is done at the component level in the prior release and in the Project Level in 
                // the current release
                project.Contingency = new Contingency(Contingency.Default);
                
                project.FilePath = Path.GetDirectoryName(filePath);

                ProfileException = null;
                try
                {
                    project.FieldDevProfile.RecalculateProductionProfile();
                }
                catch (ApplicationException ex)
                {
                    ProfileException = ex;
                }
            }
            catch (Exception ex)
            {
                // Any failure while reading, deserializing or setting up the project, apart from
                // the ApplicationException caught around the profile recalculation, becomes a
                // DomainException.
                throw new DomainException("Error loading object model from file.", ex);
            }

            // Throws UnsupportedProjectFileFormatException before any component is built when the
            // saved version fails the check.
            CheckProjectVersion(project);
            ReadDecommissioning(TempDirectoryWithTrailingSlash, project);

            try
            {
                // Turns the stored proxies into live components; any failure there is wrapped in a
                // DomainException.
                CreateComponentsFromProxies(project);
            }
            catch (Exception ex)
            {
                throw new DomainException("Error recreating components from retrieved object model.", ex);
            }

            project.FieldDevProfile.RefreshFieldLevelDefaults();
            // Any exception from this recalculation is discarded and loading continues to
            // CalculateAll.
            try
            {
                project.FieldDevProfile.Recalculate();
            }
            catch
            {
            }
            project.CalculateAll();
            ReadUI(TempDirectoryWithTrailingSlash, project, out topleft, out elementList, out linkList,
                   out infoBoxList);

            ReadScheduling(TempDirectoryWithTrailingSlash, project);

            // The temp directory is removed only after UI and scheduling have been read from it.
            FileUtility.DeleteTempDirectory(TempDirectory);

            if (LicenceRequest)
            {
                RequestLicencesForOpenedProject(project);
            }

            // Owners' costs are converted after the licence request here, whereas the newer path
            // converts them before reading the UI.
            HandleOldProject(project);
            project.Validate();
            _project = project;
            return project;
        }


        /// <summary>
        /// Fails the open with UnsupportedProjectFileFormatException when CompareVersions reports
        /// OlderVersion for the running version text; the message quotes both version strings.
        /// </summary>
        private void CheckProjectVersion(QFieldDevProject prj)
        {
            string sVersion = ApplicationInfo.VersionText;
            string prjVersion = prj.FieldDevProfile.Properties["QuestorVersionNumber"].ToString();
            if (prjVersion != "")
            {
                Convert.ToDouble(prjVersion, CultureInfo.InvariantCulture);
            }

            // Same check applied to the running application's version text.
            Convert.ToDouble(sVersion, CultureInfo.InvariantCulture);

            if (prj.CompareVersions(sVersion) == VersionComparison.OlderVersion)
            {
                string sProjName = prj.FieldDevProfile.Properties["ProjectName"].ToString();

                string sMessage = "Projects cannot be opened by versions older than that which they were saved in." +
                                  Environment.NewLine;
                sMessage = sMessage + "This project was saved in version " + prjVersion +
                           " so cannot be opened in version " + sVersion + ".";
                throw new UnsupportedProjectFileFormatException(sMessage, sProjName, prj.MajorVersion, prj.MinorVersion);
            }
        }

        /// <summary>
        /// Enabled owners' costs are moved into ProjectCost and the OwnersCost reference dropped,
        /// so a second call on the same project does nothing; disabled owners' costs are left as
        /// they are.
        /// </summary>
        private void HandleOldProject(QFieldDevProject prj)
        {
            if (prj.OwnersCost != null && prj.OwnersCost.IsEnabled)
            {
                prj.ProjectCost.FromOwnersCosts(prj.OwnersCost);
                prj.OwnersCost = null;
            }
        }

        /// <summary>
        /// Loads units.xml only when present; otherwise the unit set already loaded stays in
        /// effect.
        /// </summary>
        private void ReadUnitSet(string ProjectPath)
        {
            string UnitFilename = Path.Combine(ProjectPath, unitFileName);
            if (File.Exists(UnitFilename))
            {
                QUnitDatabase.LoadUnitSet(UnitFilename);
            }
        }

        /// <summary>
        /// Resets first so no database from a previously opened project survives, then loads each
        /// of the four archive entries only if present, through the same Set methods used
        /// elsewhere, so version upgrades apply to embedded databases too.
        /// </summary>
        private void ReadDatabases(string ProjectPath)
        {
            ResetDatabases();
            string FullFileName = Path.Combine(ProjectPath, offTechFileName);
            if (File.Exists(FullFileName))
            {
                SetOffshoreTechnicalDatabase(FullFileName);
            }
            FullFileName = Path.Combine(ProjectPath, offCostFileName);
            if (File.Exists(FullFileName))
            {
                SetOffshoreCostDatabase(FullFileName);
            }
            FullFileName = Path.Combine(ProjectPath, onTechFileName);
            if (File.Exists(FullFileName))
            {
                SetOnshoreTechnicalDatabase(FullFileName);
            }
            FullFileName = Path.Combine(ProjectPath, onCostFileName);
            if (File.Exists(FullFileName))
            {
                SetOnshoreCostDatabase(FullFileName);
            }
        }

        /// <summary>
        /// Each list is null when its file is missing, so callers must handle null element, link
        /// and info box lists; a file that is present but unreadable throws a DomainException
        /// naming the list that failed.
        /// </summary>
        private void ReadUI(string ProjectPath, QFieldDevProject prj, out string TopLeft,
                            out SchematicPersisterElementList elementList,
                            out SchematicPersisterLinkList linkList, out SchematicPersisterInfoBoxList infoBoxList)
        {
            TopLeft = prj.TopLeft;
            elementList = null;
            string FullFileName = Path.Combine(ProjectPath, schematicFileName);
            if (File.Exists(FullFileName))
            {
                try
                {
                    elementList = (SchematicPersisterElementList)
                        PersisterFactory.GetPersister(EPersistenceMechanism.Xml).Read(
                            LocationFactory.GetFileLocation(FullFileName), typeof(SchematicPersisterElementList));
                }
                catch (Exception ex)
                {
                    throw new DomainException("Error loading schematic elements.", ex);
                }
            }

            linkList = null;
            FullFileName = Path.Combine(ProjectPath, schematicLinkFileName);
            if (File.Exists(FullFileName))
            {
                try
                {
                    linkList = (SchematicPersisterLinkList)
                        PersisterFactory.GetPersister(EPersistenceMechanism.Xml).Read(
                            LocationFactory.GetFileLocation(FullFileName), typeof(SchematicPersisterLinkList));
                }
                catch (Exception ex)
                {
                    throw new DomainException("Error loading schematic links.", ex);
                }
            }

            infoBoxList = null;
            FullFileName = Path.Combine(ProjectPath, schematicInfoBoxFileName);
            if (File.Exists(FullFileName))
            {
                try
                {
                    infoBoxList = (SchematicPersisterInfoBoxList)
                        PersisterFactory.GetPersister(EPersistenceMechanism.Xml).Read(
                            LocationFactory.GetFileLocation(FullFileName), typeof(SchematicPersisterInfoBoxList));
                }
                catch (Exception ex)
                {
                    throw new DomainException("Error loading schematic info boxes.", ex);
                }
            }
        }

        private void ReadScheduling(string ProjectPath, QFieldDevProject prj)
        {
            string FullFileName = Path.Combine(ProjectPath, schedulingFileName);
            if (File.Exists(FullFileName))
            {
                object obj = PersisterFactory.GetPersister(EPersistenceMechanism.Xml).Read(
                    LocationFactory.GetFileLocation(FullFileName), typeof(SchedulingPersister));

                // A fresh Schedule bound to the project replaces prj.Scheduling and is calculated
                // first, then the saved persister values are applied over it by Update. Without
                // scheduling.xml the project keeps whatever scheduling it already had.
                var schedule = new Schedule(prj);
                prj.Scheduling = schedule;
                schedule.Calculate();
                (obj as SchedulingPersister).Update(schedule);
            }
        }

        private void ReadProjectNotes(string ProjectPath, QFieldDevProject prj)
        {
            string FullFileName = Path.Combine(ProjectPath, projectNotes);
            if (File.Exists(FullFileName))
            {
                // Notes are opened into a new FpSpread and assigned only when the notes file
                // exists.
                FarPoint.Win.Spread.FpSpread temp = new FarPoint.Win.Spread.FpSpread();
                temp.Open(FullFileName);
                prj.Notes = temp;
            }
        }

        /// <summary>
        /// Fills the three decommissioning sets. For a present file, defaults are applied first
        /// when PreviousVersion holds and the profile has that side, then the licence type is set
        /// and the file read; for a missing file the licence type is set and defaults applied when
        /// the side exists. LNG regasification follows HasOnshore. Any exception shows a message
        /// box, clears all three sets and lets loading carry on.
        /// </summary>
        private void ReadDecommissioning(string ProjectPath, QFieldDevProject prj)
        {
            string DecommString;
            // DecommName names the section in the error message; it changes only when a file is
            // found, so an error in a defaults-only branch reports the last section found before
            // it.
            string DecommName = "";
            // PreviousVersion is true when CompareVersions reports MoreRecentVersion for the
            // running version text.
            bool PreviousVersion = prj.CompareVersions(ApplicationInfo.VersionText) == VersionComparison.MoreRecentVersion;

            try
            {
                DecommString = Path.Combine(ProjectPath, DecommOffshoreFileName);
                if (File.Exists(DecommString))
                {
                    DecommName = "offshore";
                    // Setting defaults before ReadFromFile means the file's contents are applied
                    // over freshly set defaults rather than over whatever the set held.
                    if (PreviousVersion && prj.FieldDevProfile.HasOffshore)
                    {
                        prj.DecommissioningDefaultsOffshore.SetDefaults(LicenceType.Offshore);
                    }
                    prj.DecommissioningDefaultsOffshore.LicenseType = LicenceType.Offshore;
                    prj.DecommissioningDefaultsOffshore.ReadFromFile(DecommString);
                }
                else
                {
                    prj.DecommissioningDefaultsOffshore.LicenseType = LicenceType.Offshore;
                    if (prj.FieldDevProfile.HasOffshore)
                    {
                        prj.DecommissioningDefaultsOffshore.SetDefaults(LicenceType.Offshore);
                    }
                }

                DecommString = Path.Combine(ProjectPath, DecommOnshoreFileName);
                if (File.Exists(DecommString))
                {
                    DecommName = "onshore";
                    if (PreviousVersion && prj.FieldDevProfile.HasOnshore)
                    {
                        prj.DecommissioningDefaultsOnshore.SetDefaults(LicenceType.Onshore);
                    }
                    prj.DecommissioningDefaultsOnshore.LicenseType = LicenceType.Onshore;
                    prj.DecommissioningDefaultsOnshore.ReadFromFile(DecommString);
                }
                else
                {
                    prj.DecommissioningDefaultsOnshore.LicenseType = LicenceType.Onshore;
                    if (prj.FieldDevProfile.HasOnshore)
                    {
                        prj.DecommissioningDefaultsOnshore.SetDefaults(LicenceType.Onshore);
                    }
                }

                DecommString = Path.Combine(ProjectPath, DecommLngRegasFileName);
                if (File.Exists(DecommString))
                {
                    DecommName = "LNG regasification";
                    if (PreviousVersion && prj.FieldDevProfile.HasOnshore)
                    {
                        prj.DecommissioningDefaultsLngRegas.SetDefaults(LicenceType.LngRegasification);
                    }
                    prj.DecommissioningDefaultsLngRegas.LicenseType = LicenceType.LngRegasification;
                    prj.DecommissioningDefaultsLngRegas.ReadFromFile(DecommString);
                }
                else
                {
                    prj.DecommissioningDefaultsLngRegas.LicenseType = LicenceType.LngRegasification;
                    if (prj.FieldDevProfile.HasOnshore)
                    {
                        prj.DecommissioningDefaultsLngRegas.SetDefaults(LicenceType.LngRegasification);
                    }
                }

                // This last one is a "dummy" which will yield no data, because no such decomm data is saved.
                DecommString = Path.Combine(ProjectPath, DecommLngLiquefactionFileName);
                // Only records the name for messages; no liquefaction data is read or kept.
                if (File.Exists(DecommString))
                {
                    DecommName = "LNG liquefaction";
                }
            }
            catch (System.IO.FileLoadException)
            {
                // FileLoadException gets its own wording about data from an earlier version; both
                // handlers clear all three sets, including any read successfully before the
                // failure.
                MessageBox.Show("QUE$TOR could not load the " + DecommName + " decommissioning data that was saved in an earlier version of QUE$TOR." + Environment.NewLine +
                   "The project will continue to load without the decommissioning analysis.",
                   "Unable to read in " + DecommName + " decommissioning data", MessageBoxButtons.OK, MessageBoxIcon.Information);
                prj.DecommissioningDefaultsOffshore.Clear();
                prj.DecommissioningDefaultsOnshore.Clear();
                prj.DecommissioningDefaultsLngRegas.Clear();
            }
            catch (Exception Ex)
            {
                MessageBox.Show("QUE$TOR error on the " + DecommName + " decommissioning data: \"" + Ex.Message + "\"" + Environment.NewLine +
                   "The project will continue to load without the decommissioning analysis.",
                   "Unable to read in " + DecommName + " decommissioning data", MessageBoxButtons.OK, MessageBoxIcon.Information);
                prj.DecommissioningDefaultsOffshore.Clear();
                prj.DecommissioningDefaultsOnshore.Clear();
                prj.DecommissioningDefaultsLngRegas.Clear();
            }
        }

        /// <summary>
        /// Component licences come first, and failing them refuses the open. Offshore is then
        /// needed when OffOn is true or the profile has offshore parts, and onshore when OffOn is
        /// false or it has onshore parts. E.g. OffOn true with an onshore part requests both; OffOn
        /// false with no offshore part requests onshore only. Any refusal throws
        /// DomainOpenProjectException.
        /// </summary>
        private void RequestLicencesForOpenedProject(QFieldDevProject prj)
        {
            // Load Project Licences
            LicenceEngine Engine = LicenceEngine.Engine;

            object[] Components = prj.Components;
            if (Engine.RequestLicencesForComponents(Components, false))
            {
                if ((prj.FieldDevProfile.Properties["OffOn"].ToBoolean()) || (prj.FieldDevProfile.HasOffshore))
                {                    
                    if (!(LicenceEngine.Engine.RequestLicence(LicenceType.Offshore,true)))
                    {
                            throw new DomainOpenProjectException(
                                "Unable to obtain an offshore license required to open the project.");
                    }
                }

                if ((!prj.FieldDevProfile.Properties["OffOn"].ToBoolean()) || (prj.FieldDevProfile.HasOnshore))
                {
                    if (!(LicenceEngine.Engine.RequestLicence(LicenceType.Onshore,true)))
                    {
                        throw new DomainOpenProjectException(
                            "Unable to obtain an onshore license required to open the project.");
                    }
                }
            }
            else
            {
                throw new DomainOpenProjectException("Unable to obtain the licenses required to open the project.");
            }
        }

        /// <summary>
        /// Opens without requesting licences and turns a stored profile recalculation error into a
        /// thrown exception, then checks lifetimes and recalculates everything.
        /// </summary>
        public QFieldDevProject OpenProjectAsTool(string filePath, out string topleft,
                                                  out SchematicPersisterElementList
                                                      elementList,
                                                  out SchematicPersisterLinkList linkList,
                                                  out SchematicPersisterInfoBoxList infoBoxList)
        {
            // Only seeds the ref argument; the open overwrites it with the project's stored value.
            topleft = "";

            ApplicationException exception;

            QFieldDevProject project = OpenProject(filePath, ref topleft, out elementList, out linkList, out infoBoxList, out exception, false);

            if (exception != null)
            {
                throw exception;
            }

            project.FieldDevProfile.CheckForConsitentLifeTimes();
            project.CalculateAll();            

            return project;
        }

        public QFieldDevProject OpenProjectAsTool(string filePath)
        {
            string topleft;
            SchematicPersisterElementList elementList;
            SchematicPersisterLinkList linkList;
            SchematicPersisterInfoBoxList infoBoxList;

            // Discards the schematic outputs and returns just the project.
            return OpenProjectAsTool(filePath, out topleft, out elementList, out linkList, out infoBoxList);
        }

        /// <summary>
        /// Drops proxies whose type strings do not parse, together with every pipeline proxy linked
        /// to them in either direction, and removes their IDs from neighbours' link lists. Removals
        /// are collected first and applied after the loop so the list is not changed during its own
        /// enumeration. E.g. an invalid proxy X linked to pipeline P and platform Q removes X and
        /// P, and Q loses its reference to X.
        /// </summary>
        private void RemoveInvalidComponents(QFieldDevProject project)
        {
            ArrayList toRemove = new ArrayList();

            if (project.PersisterComponentValueList == null)
            {
                return;
            }

            foreach (QfdcPersisterProxy proxy in project.PersisterComponentValueList)
            {
                if (!ValidateComponentProxy(proxy))
                {
                    foreach (QfdcPersisterProxy attachedProxy in RemoveAttachedPipelineProxies(project, proxy))
                    {
                        toRemove.Add(attachedProxy);
                    }
                    toRemove.Add(proxy);
                }
            }

            foreach (QfdcPersisterProxy proxy in toRemove)
            {
                RemoveComponentLinkReferences(project, proxy);
                project.PersisterComponentValueList.Remove(proxy);
            }
        }

        /// <summary>
        /// For each inbound neighbour this proxy's ID is removed from that neighbour's outbound
        /// list, and the reverse for outbound neighbours, so surviving proxies stop pointing at the
        /// removed one.
        /// </summary>
        private void RemoveComponentLinkReferences(QFieldDevProject project, QfdcPersisterProxy proxy)
        {
            // remove inbound reference
            foreach (string id in proxy.InboundLinkReferences)
            {
                QfdcPersisterProxy inProxy = project.FindComponentProxyFromID(id);
                inProxy.OutboundLinkReferences.Remove(proxy.ID);
            }

            // remove outbound references
            foreach (string id in proxy.OutboundLinkReferences)
            {
                QfdcPersisterProxy outProxy = project.FindComponentProxyFromID(id);
                outProxy.InboundLinkReferences.Remove(proxy.ID);
            }
        }

        /// <summary>
        /// Collects linked proxies whose ComponentType string equals ComponentType.Pipeline's name,
        /// on both sides; it only gathers them, and RemoveInvalidComponents does the removal.
        /// </summary>
        private ArrayList RemoveAttachedPipelineProxies(QFieldDevProject project, QfdcPersisterProxy proxy)
        {
            ArrayList pipelines = new ArrayList();

            foreach (string id in proxy.InboundLinkReferences)
            {
                QfdcPersisterProxy inProxy = project.FindComponentProxyFromID(id);
                if (inProxy.ComponentType == ComponentType.Pipeline.ToString())
                {
                    pipelines.Add(inProxy);
                }
            }

            foreach (string id in proxy.OutboundLinkReferences)
            {
                QfdcPersisterProxy outProxy = project.FindComponentProxyFromID(id);
                if (outProxy.ComponentType == ComponentType.Pipeline.ToString())
                {
                    pipelines.Add(outProxy);
                }
            }

            return pipelines;

        }

        /// <summary>
        /// Rebuilds live components in three stages. Every valid proxy, in reversed order, becomes
        /// a component added to the project, with container and decommissioning sub components
        /// built beneath it. SetReferences then links components from their inbound IDs, which
        /// needs all of them to exist. Last, each component is calculated and its saved costs
        /// applied again, recursively, and the proxy collection is cleared.
        /// </summary>
        private void CreateComponentsFromProxies(QFieldDevProject project)
        {
            if (project.PersisterComponentValueList == null)
            {
                return;
            }

            // Reversal happens before invalid proxies are dropped and sets the order in which
            // components are created and added.
            project.PersisterComponentValueList.Reverse();

            RemoveInvalidComponents(project);

            foreach (QfdcPersisterProxy proxy in project.PersisterComponentValueList)
            {
                QFieldDevComponent component = CreateComponentFromProxy(proxy, project);
                if (component != null)
                {
                    project.AddComponent(component);
                    if (component is IContainerComponent)
                    {
                        CreateSubComponents(component);
                    }
                    if (component is IQDecommContainerComponent)
                    {
                        CreateDecommSubComponents(component);
                    }
                }
            }
            SetReferences(project);
            foreach (QfdcPersisterProxy proxy in project.PersisterComponentValueList)
            {
                QFieldDevComponent component = FindComponentFromProxy(proxy, project);
                if (component != null)
                {
                    if (component.ComponentType == ComponentType.Subsea)
                    {
                        CalculateSubsea(component);
                    }
                    else
                    {
                        component.CalculateMeOnly();
                    }
                    // Costs were already applied once in UpdateComponentFromProxy; applying them
                    // again after CalculateMeOnly makes the saved costs the last values written.
                    UpdateCostValuesFromProxyRecursive(component, proxy);
                }
            }
            project.ClearPersistenceCollection();
        }

        /// <summary>
        /// Linear search by ID over all components; null when nothing matches, e.g. for a proxy
        /// whose component was not created.
        /// </summary>
        private QFieldDevComponent FindComponentFromProxy(QfdcPersisterProxy componentProxy,
                                                          QFieldDevProject project)
        {
            foreach (QFieldDevComponent c in project.Components)
            {
                if (componentProxy.ID == c.ID)
                {
                    return c;
                }
            }
            return null;
        }

        /// <summary>
        /// Valid only when both strings parse as enum names. Enum.Parse throws ArgumentException
        /// for unknown names and, through ArgumentNullException, for null; a numeric string such as
        /// "7" parses even when no member has that value.
        /// </summary>
        private bool ValidateComponentProxy(QfdcPersisterProxy proxy)
        {
            bool invalid = false;
            try
            {
                Enum.Parse(typeof(ComponentType), proxy.ComponentType);
                Enum.Parse(typeof(SpecificType), proxy.SpecificType);
            }
            catch (ArgumentException)
            {
                invalid = true;
            }
            return !invalid;
        }

        /// <summary>
        /// Parses the same two strings as ValidateComponentProxy and returns null when either
        /// fails; otherwise creates the component with the proxy's ID and fills it from the proxy.
        /// The -1 SpecificType is only a starting value replaced on successful parsing.
        /// </summary>
        private QFieldDevComponent CreateComponentFromProxy(QfdcPersisterProxy componentProxy,
                                                            QFieldDevProject project)
        {
            log.Debug("Creating: " + componentProxy.Name);
            bool invalidComponent = false;
            ComponentType componentType = ComponentType.Invalid;
            SpecificType specificType = (SpecificType)(-1);
            try
            {
                componentType = (ComponentType)Enum.Parse(typeof(ComponentType), componentProxy.ComponentType);
                specificType = (SpecificType)Enum.Parse(typeof(SpecificType), componentProxy.SpecificType);
            }
            catch (ArgumentException)
            {
                invalidComponent = true;
            }
            if (!invalidComponent)
            {
                QFieldDevComponent component = componentCreator.Create(componentType, componentProxy.Name,
                                                                       componentProxy.ID, project, specificType);
                log.Debug("Updating: " + componentProxy.Name);
                UpdateComponentFromProxy(component, componentProxy);
                return component;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Creates a sub component through the container parent from the proxy's SubComponentType
        /// and name, copies proxy data into it and builds nested sub components; the result is
        /// returned, not added to a sub project, and is null when the parent creates nothing.
        /// </summary>
        private QFieldDevSubComponent CreateSubComponentFromProxy(QfdcPersisterProxy componentProxy,
                                                           QFieldDevComponent parentComponent,
                                                           QFieldDevSubProject project)
        {
            QFieldDevSubComponent newSubComponent =
                (parentComponent as IContainerComponent).CreateSubComponent(componentProxy.SubComponentType,
                                                                            componentProxy.Name);

            if (newSubComponent != null)
            {
                newSubComponent.SubComponentSubType = componentProxy.SubComponentType;

                UpdateComponentFromProxy(newSubComponent, componentProxy);
                if ((newSubComponent is IContainerComponent) && (componentProxy.SubProject != null))
                {
                    CreateSubComponents(newSubComponent);
                }
            }
            return newSubComponent;
        }

        /// <summary>
        /// Decommissioning counterpart, going through IQDecommContainerComponent and recursing on
        /// DecommSubProject instead of SubProject.
        /// </summary>
        private QFieldDevSubComponent CreateDecommSubComponentFromProxy(QfdcPersisterProxy componentProxy,
                                                           QFieldDevComponent parentComponent,
                                                           QFieldDevSubProject project)
        {
            QFieldDevSubComponent newSubComponent =
                (parentComponent as IQDecommContainerComponent).CreateSubComponent(componentProxy.SubComponentType,
                                                                            componentProxy.Name);

            if (newSubComponent != null)
            {
                newSubComponent.SubComponentSubType = componentProxy.SubComponentType;

                UpdateComponentFromProxy(newSubComponent, componentProxy);
                if ((newSubComponent is IQDecommContainerComponent) && (componentProxy.DecommSubProject != null))
                {
                    CreateDecommSubComponents(newSubComponent);
                }
            }
            return newSubComponent;
        }

        /// <summary>
        /// Creates one link per inbound reference, from the referenced component to c, for every
        /// component with a non-null inbound list. Only inbound lists are walked, so each saved
        /// link is visited once from its target side; callers add every component first so each ID
        /// can be found.
        /// </summary>
        private void SetReferences(QProject project)
        {
            foreach (QFieldDevComponent c in project.Components)
            {
                if (c.InboundLinkReferences != null)
                {
                    foreach (string fromId in c.InboundLinkReferences)
                    {

                        QFieldDevComponent fromComponent = project.FindComponent(fromId);

                        project.CreateLink(fromComponent, c);
                    }
                }
            }
        }

        /// <summary>
        /// Properties and costs are applied before ID, link references, loading values and sub
        /// projects are copied. CreateSubComponents and the cost recursion later read SubProject
        /// and DecommSubProject, which is why they are copied here.
        /// </summary>
        private void UpdateComponentFromProxy(QFieldDevComponent component, QfdcPersisterProxy componentProxy)
        {
            UpdatePropertiesFromProxy(component, componentProxy);
            UpdateCostValuesFromProxy(component, componentProxy);
            component.ID = componentProxy.ID;
            component.InboundLinkReferences = componentProxy.InboundLinkReferences;
            component.OutboundLinkReferences = componentProxy.OutboundLinkReferences;
            component.Loading = componentProxy.Loading;
            component.SubProject = componentProxy.SubProject;
            component.DecommSubProject = componentProxy.DecommSubProject;
            component.LoadingX = componentProxy.LoadingX;
            component.LoadingY = componentProxy.LoadingY;
        }

        /// <summary>
        /// A component may implement both engine interfaces; each one found receives its share of
        /// the proxy's properties.
        /// </summary>
        private void UpdatePropertiesFromProxy(QFieldDevComponent component, QfdcPersisterProxy componentProxy)
        {
            IQTechnicalEngine technicalEngine = component as IQTechnicalEngine;
            if (technicalEngine != null)
            {
                componentProxy.UpdateTechnicalProperties(technicalEngine);
            }

            IQDecommTechnicalEngine decommtechnicalEngine = component as IQDecommTechnicalEngine;
            if (decommtechnicalEngine != null)
            {
                componentProxy.UpdateDecommTechnicalProperties(decommtechnicalEngine);
            }
        }

        /// <summary>
        /// Normal and decommissioning cost trees are updated independently, each from its own
        /// persisted list.
        /// </summary>
        private void UpdateCostValuesFromProxy(QFieldDevComponent component, QfdcPersisterProxy componentProxy)
        {
            if (component is IQCostEngine)
            {
                (component as IQCostEngine).RootCostValue.UpdateCosts(componentProxy.PersistableCostValues);
            }

            if (component is IQDecommCostEngine)
            {
                (component as IQDecommCostEngine).RootCostValue.UpdateCosts(componentProxy.PersistableDecommCostValues);
            }
        }

        /// <summary>
        /// Applies costs to the component, then matches each proxy in its sub project to a live sub
        /// component by name and recurses into it. A proxy with no same-named sub component is
        /// skipped, and decommissioning sub projects are not walked here.
        /// </summary>
        private void UpdateCostValuesFromProxyRecursive(QFieldDevComponent component, QfdcPersisterProxy componentProxy)
        {
            UpdateCostValuesFromProxy(component, componentProxy);

            if ((component.SubProject != null) && (component.SubProject.PersisterComponentValueList != null))
            {
                foreach (QfdcPersisterProxy subProxy in component.SubProject.PersisterComponentValueList)
                {
                    QFieldDevComponent subComponent = FindSubComponent(component, subProxy.Name);
                    if (subComponent != null)
                    {
                        UpdateCostValuesFromProxyRecursive(subComponent, subProxy);
                    }
                }
            }
        }

        /// <summary>
        /// The first sub component with an exactly equal name wins; null when there is no sub
        /// project or no match.
        /// </summary>
        private QFieldDevComponent FindSubComponent(QFieldDevComponent parentComponent, string name)
        {
            QFieldDevComponent result = null;
            if (parentComponent.SubProject != null)
            {
                foreach (QFieldDevComponent candidate in parentComponent.SubProject.SubComponents)
                {
                    if (candidate.Name == name)
                    {
                        result = candidate;
                        break;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Subsea components take this separate route, which performs the same CalculateMeOnly call
        /// as the other branch.
        /// </summary>
        private void CalculateSubsea(QFieldDevComponent subsea)
        {
            subsea.CalculateMeOnly();
        }

        /// <summary>
        /// Builds the container's sub components from its sub project's proxies. The container
        /// first prunes invalid proxies, then each proxy yields a sub component by its integer
        /// type, and proxies that produce nothing are skipped. Nested containers are completed
        /// before their parent adds them, and links inside the sub project are set once all
        /// siblings exist.
        /// </summary>
        private void CreateSubComponents(QFieldDevComponent parentComponent)
        {
            if (parentComponent.SubProject != null)
            {
                QFieldDevSubProject subProject = parentComponent.SubProject;
                if (subProject.PersisterComponentValueList == null)
                {
                    return;
                }

                if (parentComponent is IContainerComponent)
                {
                    (parentComponent as IContainerComponent).RemoveInvalidSubComponentProxies();
                }

                foreach (QfdcPersisterProxy componentProxy in subProject.PersisterComponentValueList)
                {
                    int subComponentType = componentProxy.SubComponentType;
                    log.Debug("Creating: " + componentProxy.Name);
                    QFieldDevSubComponent newSubComponent =
                        (parentComponent as IContainerComponent).CreateSubComponent(subComponentType,
                                                                                    componentProxy.Name);

                    if (newSubComponent != null)
                    {
                        newSubComponent.SubComponentSubType = subComponentType;

                        log.Debug("Updating: " + componentProxy.Name);
                        UpdateComponentFromProxy(newSubComponent, componentProxy);
                        if ((newSubComponent is IContainerComponent) && (componentProxy.SubProject != null))
                        {
                            CreateSubComponents(newSubComponent);
                        }
                        subProject.AddComponent(newSubComponent);
                    }
                }
                SetReferences(subProject);
            }
        }

        /// <summary>
        /// Decommissioning counterpart of CreateSubComponents, working from DecommSubProject
        /// through IQDecommContainerComponent with the same prune, create, recurse and link order.
        /// </summary>
        private void CreateDecommSubComponents(QFieldDevComponent parentComponent)
        {
            if (parentComponent.DecommSubProject != null)
            {
                QFieldDevSubProject subProject = parentComponent.DecommSubProject;
                if (subProject.PersisterComponentValueList == null)
                {
                    return;
                }

                if (parentComponent is IQDecommContainerComponent)
                {
                    (parentComponent as IQDecommContainerComponent).RemoveInvalidSubComponentProxies();
                }

                foreach (QfdcPersisterProxy componentProxy in subProject.PersisterComponentValueList)
                {
                    int subComponentType = componentProxy.SubComponentType;
                    log.Debug("Creating: " + componentProxy.Name);
                    QFieldDevSubComponent newSubComponent =
                        (parentComponent as IQDecommContainerComponent).CreateSubComponent(subComponentType, componentProxy.Name);

                    if (newSubComponent != null)
                    {
                        newSubComponent.SubComponentSubType = subComponentType;

                        log.Debug("Updating: " + componentProxy.Name);
                        UpdateComponentFromProxy(newSubComponent, componentProxy);
                        if ((newSubComponent is IQDecommContainerComponent) && (componentProxy.DecommSubProject != null))
                        {
                            CreateDecommSubComponents(newSubComponent);
                        }
                        subProject.AddComponent(newSubComponent);
                    }
                }
                SetReferences(subProject);
            }
        }

        /// <summary>
        /// Given a fileFullPath, save the component to an XML file
        /// </summary>
        /// <param name="component"></param>
        /// <param name="fileFullPath"></param>
        public static void WriteComponent(QFieldDevComponent component, string fileFullPath)
        {
            // The file holds the same component element that Duplicate and CloneComponent build in
            // memory, so ReadComponent can load it back into an existing component.
            var settings = new XmlWriterSettings();
            settings.CloseOutput = true;
            settings.Encoding = Encoding.UTF8;
            settings.Indent = true;
            settings.IndentChars = "\t";

            using (var writer = XmlWriter.Create(fileFullPath, settings))
            {
                WriteComponent(component, writer);
                writer.Close();
            }
        }

        /// <summary>
        /// Write the component to an XML writer
        /// </summary>
        /// <param name="component"></param>
        /// <param name="writer"></param>
        private static void WriteComponent(QFieldDevComponent component, XmlWriter writer)
        {
            QProjectWriter2.WriteQFieldDevComponent(component, writer);
        }

        /// <summary>
        /// Reads an xml file, reloading the data of an existing component.
        /// </summary>
        /// <param name="component"></param>
        /// <param name="fileFullPath"></param>
        public static void ReadComponent(QFieldDevComponent component, string fileFullPath)
        {
            // XElement.Load reads the whole file; data is applied only when the root element is
            // named Component, otherwise the call returns without changing the component.
            XElement el = XElement.Load(fileFullPath);
            if (el != null && el.Name == "Component")
            {
                using (XmlReader reader = el.CreateReader())
                {
                    ReadComponent(component, reader);
                }
            }
        }

        /// <summary>
        /// Update QFieldDevComponent values from a Component element of an xml file
        /// </summary>
        /// <param name="component"></param>
        /// <param name="reader"></param>
        private static void ReadComponent(QFieldDevComponent component, XmlReader reader)
        {
            QProjectReader2.ReadComponentData(component, reader);
        }

        /// <summary>
        /// Project that has most recently been opened(refreshed).
        /// </summary>
        public QFieldDevProject Project
        {
            // Null until a project has been created from a concept or opened.
            get { return _project; }
        }

        /// <summary>
        /// The setter swaps in a whole image set, e.g. a Binaries.Clone() copy; SaveProject writes
        /// whichever set is current at that moment.
        /// </summary>
        public Binaries DatabaseBinaries
        {
            get
            {
                return _DatabaseBinaries;
            }
            set
            {
                _DatabaseBinaries = value;
            }
        }

        #endregion

        #region Clone Support Routines

        /// <summary>
        /// Serializes the profile's field-level data to an XML fragment and pushes it;
        /// UndoProfileClone pops it and reads it back.
        /// </summary>
        public void CloneProfile(ProductionProfile profile)
        {
            StringWriter cloneProxyString = new StringWriter();
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.ConformanceLevel = ConformanceLevel.Fragment;
            XmlWriter cloneProxyWriter = XmlWriter.Create(cloneProxyString, settings);
            QProjectWriter2.WriteFieldLevel(profile, cloneProxyWriter);
            cloneProxyWriter.Close();
            string CloneString = cloneProxyString.ToString();

            _UndoStack.Push(CloneString);
        }

        /// <summary>
        /// Serializes the schedule through SchedulingPersister into a string and pushes it on the
        /// shared stack; UndoScheduleClone reads it back.
        /// </summary>
        public void CloneScheduling(Schedule schedule)
        {
            var ss = new StringWriter();
            var pers = new SchedulingPersister(schedule);
            PersisterFactory.GetPersister(EPersistenceMechanism.Xml).Write(pers,
                                                                           LocationFactory.GetTextLocation(null, ss));
            string schedCloneString = ss.ToString();
            _UndoStack.Push(schedCloneString);
        }

        /// <summary>
        /// Pops the top snapshot and applies it as scheduling data, so it has to be a
        /// CloneScheduling snapshot; an empty stack does nothing. The current directory is moved to
        /// the application folder first, as in OpenProject8.
        /// </summary>
        public void UndoScheduleClone(Schedule schedule)
        {
            if (_UndoStack.Count > 0)
            {

                PrepareCurrentDirectoryForPersistence();
                StringReader schedCloneString = new StringReader(_UndoStack.Pop());
                var pers =
                    (SchedulingPersister)
                    PersisterFactory.GetPersister(EPersistenceMechanism.Xml).Read(
                        LocationFactory.GetTextLocation(schedCloneString, null), typeof(SchedulingPersister));
                pers.Update(schedule);
            }
        }

        /// <summary>
        /// Pops the top snapshot and applies it as field-level data; an empty stack does nothing.
        /// </summary>
        public void UndoProfileClone(ProductionProfile profile)
        {
            if (_UndoStack.Count > 0)
            {
                XmlReader undoProxyReader = XmlReader.Create(new StringReader(_UndoStack.Pop()));
                QProjectReader2.ReadFieldLevel(profile, undoProxyReader);
            }
        }



        /// <summary>
        /// Pushes the component's XML; the Undo methods below restore from it either by replacing
        /// the object or by reloading it in place.
        /// </summary>
        public void CloneComponent(QFieldDevComponent component)
        {
            StringWriter cloneProxyString = new StringWriter();
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.ConformanceLevel = ConformanceLevel.Fragment;
            XmlWriter cloneProxyWriter = XmlWriter.Create(cloneProxyString, settings);

            // write XML data for the component
            QProjectWriter2.WriteQFieldDevComponent(component, cloneProxyWriter);

            cloneProxyWriter.Close();
            string CloneString = cloneProxyString.ToString();

            _UndoStack.Push(CloneString);
        }

        /// <summary>
        /// Builds a new component object from the top snapshot and swaps it in for component in the
        /// project, then calculates it and applies deferred costs. Returns the new object, or null
        /// when the stack is empty, so callers holding the old reference need the returned one.
        /// </summary>
        public QFieldDevComponent UndoChanges(QFieldDevComponent component, QFieldDevProject project)
        {
            // The component we are returning
            QFieldDevComponent returnComponent = null;

            if (_UndoStack.Count > 0)
            {
                XmlReader undoProxyReader = XmlReader.Create(new StringReader(_UndoStack.Pop()));

                // Create the component
                QFieldDevComponent newComponent = QProjectReader2.CreateComponent(project, undoProxyReader);

                // Replace the existing component with the new one.
                project.ReplaceComponent(component, newComponent);

                // Calculate and apply the deferred costs
                newComponent.CalculateMeOnly();
                newComponent.ApplyDeferredCostValues();

                returnComponent = newComponent;
            }

            return returnComponent;
        }

        public QFieldDevComponent UndoChanges(QFieldDevComponent component, QFieldDevSubProject project, QFieldDevComponent parentComponent)
        {
            // Sub project variant of UndoChanges using the ordinary sub component reader.
            return UndoChanges(component, project, parentComponent, false);
        }

        public QFieldDevComponent UndoDecommChanges(QFieldDevComponent component, QFieldDevSubProject project, QFieldDevComponent parentComponent)
        {
            // Sub project variant of UndoChanges using the decommissioning sub component reader.
            return UndoChanges(component, project, parentComponent, true);
        }

        /// <summary>
        /// The flag picks which QProjectReader2 method rebuilds the sub component under
        /// parentComponent; replacement, calculation and deferred cost application then run the
        /// same for both.
        /// </summary>
        private QFieldDevComponent UndoChanges(QFieldDevComponent component, QFieldDevSubProject project, QFieldDevComponent parentComponent, bool decommissioning)
        {
            // The component we are returning
            QFieldDevComponent returnComponent = null;

            if (_UndoStack.Count > 0)
            {
                XmlReader undoProxyReader = XmlReader.Create(new StringReader(_UndoStack.Pop()));

                // Create the component
                QFieldDevComponent newComponent = null;
                if(decommissioning)
                {
                    newComponent = QProjectReader2.CreateDecommSubComponent(parentComponent, undoProxyReader);
                }
                else
                {
                    newComponent = QProjectReader2.CreateSubComponent(parentComponent, undoProxyReader);
                }

                // Replace the existing component with the new one.
                project.ReplaceComponent(component, newComponent);

                // Calculate and apply the deferred costs
                newComponent.CalculateMeOnly();
                newComponent.ApplyDeferredCostValues();

                returnComponent = newComponent;
            }

            return returnComponent;
        }

        /// <summary>
        /// Restores the snapshot into the existing object rather than replacing it, then
        /// recalculates it and applies deferred costs; an empty stack does nothing.
        /// </summary>
        public void UndoChangeWithinComponent(QFieldDevComponent component, QFieldDevProject project)
        {
            if (_UndoStack.Count > 0)
            {
                XmlReader undoProxyReader = XmlReader.Create(new StringReader(_UndoStack.Pop()));

                QProjectReader2.ReadComponentData(component, undoProxyReader);

                // Calculate and apply the deferred costs
                component.CalculateMeOnly();
                component.ApplyDeferredCostValues();
            }
        }

        /// <summary>
        /// Same effect as UndoChangeWithinComponent, which repeats the stack check.
        /// </summary>
        public void UndoChangesToComponentAndSubComponents(QFieldDevComponent component, QFieldDevProject project)
        {
            if (_UndoStack.Count > 0)
            {
                UndoChangeWithinComponent(component, project);
            }
        }

        /// <summary>
        /// Restores data only, with no recalculation or deferred cost application.
        /// </summary>
        public void UndoChangeWithinSubComponent(QFieldDevSubComponent component, QFieldDevSubProject project)
        {
            if (_UndoStack.Count > 0)
            {
                XmlReader undoProxyReader = XmlReader.Create(new StringReader(_UndoStack.Pop()));

                QProjectReader2.ReadComponentData(component, undoProxyReader);
            }
        }

        public void UndoPropertiesFromClone(QFieldDevComponent component, QFieldDevProject project)
        {
            // Delegates to UndoChangeWithinComponent, so this also recalculates and applies
            // deferred costs.
            if (_UndoStack.Count > 0)
            {
                // Read the component
                this.UndoChangeWithinComponent(component, project);
            }
        }

        public void UndoPropertiesFromClone(QFieldDevSubComponent component, QFieldDevComponent parentComponent)
        {
            // Restores data only; unlike the component overload there is no recalculation
            // afterwards.
            if (_UndoStack.Count > 0)
            {
                XmlReader undoProxyReader = XmlReader.Create(new StringReader(_UndoStack.Pop()));

                // Read the component
                QProjectReader2.ReadComponentData(component, undoProxyReader);
            }
        }

        public void UndoPropertiesFromClonedProxy(QFieldDevComponent component)
        {
            // Delegates to UndoChangeWithinComponent with a null project, so it reloads,
            // recalculates and applies deferred costs.
            if (_UndoStack.Count > 0)
            {
                // Read the component
                this.UndoChangeWithinComponent(component, null);
            }
        }

        public void UndoCostValuesFromClone(QFieldDevSubComponent component, QFieldDevComponent parentComponent)
        {
            // Goes through UndoChangeWithinComponent, so it restores all data in the snapshot, not
            // only costs, and also recalculates and applies deferred costs.
            if (_UndoStack.Count > 0)
            {
                // Read the component
                this.UndoChangeWithinComponent(component, null);
            }
        }

        public void ResetLastClone()
        {
            // Discards the top snapshot without applying it. There is no Count check, so on an
            // empty stack Stack.Pop throws InvalidOperationException.
            _UndoStack.Pop();
        }

        private static void PrepareCurrentDirectoryForPersistence()
        {
            // Compares the folders case-insensitively and changes the process-wide current
            // directory only when they differ; any error is ignored and the directory stays as it
            // was.
            try
            {
                string AppFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                string DefaultFolder = Directory.GetCurrentDirectory();
                if (String.Compare(AppFolder, DefaultFolder, true) != 0)
                {
                    Directory.SetCurrentDirectory(AppFolder);
                }
            }
            catch
            {
                // Do nothing
            }
        }

        #endregion

        #region Database Binaries

        /// <summary>
        /// In-memory image of a database file, optionally held compressed.
        /// </summary>
        public class Binary : ICloneable
        {
            /// <summary>
            /// Holds either the raw file bytes or a zip containing the file, depending on
            /// _Compressed; null means nothing is stored.
            /// </summary>
            private byte[] _BinaryImage;
            private bool _Compressed;
            private int _UncompressedLength;

            public void Clear()
            {
                _BinaryImage = null;
            }

            /// <summary>
            /// Recreates the file: a compressed image has the first entry of its stored zip
            /// streamed out in 4 KB blocks, otherwise the bytes are written as they are. There must
            /// be an image, so check IsStored first as SaveDatabase does.
            /// </summary>
            public void WriteToFile(string Filename)
            {
                using FileStream output = new FileStream(Filename, FileMode.Create, FileAccess.Write);
                if (_Compressed)
                {
                    using Stream extracted = QCompression.ExtractFirstFile(new MemoryStream(_BinaryImage));
                    // When the zip yields no entry, the output file created above is left empty.
                    if (extracted != null)
                    {
                        byte[] buffer = new byte[4096];
                        int bytesRead = extracted.Read(buffer, 0, buffer.Length);
                        while (bytesRead > 0)
                        {
                            output.Write(buffer, 0, bytesRead);
                            bytesRead = extracted.Read(buffer, 0, buffer.Length);
                        }
                    }
                }
                else
                {
                    output.Write(_BinaryImage, 0, _BinaryImage.Length);
                }
                output.Close();
            }

            public void ReadFromFile(string Filename)
            {
                // Stores the file uncompressed.
                ReadFromFile(Filename, false);
            }

            public void ReadFromFile(string Filename, bool Compress)
            {
                // For compression the source length is recorded and the file closed before
                // QCompression zips it by path into memory, and the zip bytes become the image.
                // FileShare.Read lets other readers keep the file open meanwhile. Lengths are cast
                // to int, so an image is bounded by what a single byte array can hold.
                _Compressed = Compress;
                FileStream input = File.Open(Filename, FileMode.Open, FileAccess.Read, FileShare.Read);
                if (_Compressed)
                {
                    using (MemoryStream zipped = new MemoryStream())
                    {
                        _UncompressedLength = (int)input.Length;
                        input.Close();

                        QCompression.AddFiles(zipped, new string[] { Filename });

                        int zippedLength = (int)zipped.Length;
                        zipped.Seek(0, SeekOrigin.Begin);
                        _BinaryImage = new byte[zippedLength];
                        zipped.Read(_BinaryImage, 0, zippedLength);
                        zipped.Close();
                    }
                }
                else
                {
                    int length = (int)input.Length;
                    _BinaryImage = new byte[length];
                    input.Read(_BinaryImage, 0, length);
                    input.Close();
                }
            }

            public bool IsCompressed
            {
                get { return _Compressed; }
            }

            public bool IsStored
            {
                // True from any ReadFromFile until Clear.
                get { return _BinaryImage != null; }
            }

            /// <summary>
            /// The copy gets its own byte array, so clearing or reloading one leaves the other
            /// intact; an empty source gives an empty copy.
            /// </summary>
            public object Clone()
            {
                Binary copy = new Binary();
                if (IsStored)
                {
                    copy._BinaryImage = (byte[])_BinaryImage.Clone();
                    copy._Compressed = _Compressed;
                }
                return copy;
            }
        }

        /// <summary>
        /// The set of database images kept with a project.
        /// </summary>
        public class Binaries : ICloneable
        {
            /// <summary>
            /// All four slots always exist, so callers can use OffshoreCost and the rest without
            /// null checks; Clear empties their images but keeps the slot objects.
            /// </summary>
            private Binary _OffshoreCost = new Binary();
            private Binary _OffshoreTech = new Binary();
            private Binary _OnshoreCost = new Binary();
            private Binary _OnshoreTech = new Binary();

            public void Clear()
            {
                _OffshoreCost.Clear();
                _OffshoreTech.Clear();
                _OnshoreCost.Clear();
                _OnshoreTech.Clear();
            }

            public Binary OffshoreCost
            {
                [DebuggerStepThrough]
                get { return _OffshoreCost; }
            }

            public Binary OffshoreTech
            {
                [DebuggerStepThrough]
                get { return _OffshoreTech; }
            }

            public Binary OnshoreCost
            {
                [DebuggerStepThrough]
                get { return _OnshoreCost; }
            }

            public Binary OnshoreTech
            {
                [DebuggerStepThrough]
                get { return _OnshoreTech; }
            }

            /// <summary>
            /// Deep copy: each slot is cloned into a new Binary, so later Set calls that reload
            /// this set's slots leave the copy unchanged.
            /// </summary>
            public object Clone()
            {
                Binaries copy = new Binaries();
                copy._OffshoreCost = (Binary)_OffshoreCost.Clone();
                copy._OffshoreTech = (Binary)_OffshoreTech.Clone();
                copy._OnshoreCost = (Binary)_OnshoreCost.Clone();
                copy._OnshoreTech = (Binary)_OnshoreTech.Clone();
                return copy;
            }
        }

        #endregion
    }
}
