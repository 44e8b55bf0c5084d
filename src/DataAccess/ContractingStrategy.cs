/*
 * Builds a procurement strategy's cost database from the unit rates of a source strategy chosen
 * for each cost centre, and reads a strategy's header and cost centres back.
 * ContractingStrategyData holds the centre-to-source choices. Create resolves each source through
 * the project defaults to its cost database, clones the first source's tables and Version, writes
 * one ContractingStrategy row, then appends a CostCentres row and converted UnitRates rows for
 * each centre before saving. CreateUsingExisting recovers those choices from an existing file and
 * runs Create again, and GetInfo turns a saved file into a ContractingStrategyInfo.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using Jet;

namespace RalnoTo.Questor.DataAccess
{
    /// <summary>
    /// A cost centre of a procurement strategy: the strategy its data comes from, and its currency.
    /// </summary>
    public class CostCentreInfo
    {
        /// <summary>
        /// Filled from the Source column, so this holds the name of the strategy the cost centre's
        /// data came from, not the cost centre's own name.
        /// </summary>
        private string _name;
        private double _currencyConversion;
        private string _currencyAbbr;

        public CostCentreInfo(string name, double currencyConversion, string currencyAbbr)
        {
            _name = name;
            _currencyConversion = currencyConversion;
            _currencyAbbr = currencyAbbr;
        }

        public string Name
        {
            get { return _name; }
        }

        public double CurrencyConversion
        {
            get { return _currencyConversion; }
        }

        public string CurrencyAbbr
        {
            get { return _currencyAbbr; }
        }
    }

    /// <summary>
    /// A procurement (contracting) strategy as its cost database holds it.
    /// </summary>
    public class ContractingStrategyInfo
    {
        private string _name;
        private double _currencyConversionFactor;
        private string _currencySymbol;
        private Dictionary<string, CostCentreInfo> _costCentres = new Dictionary<string, CostCentreInfo>();

        /// <summary>
        /// The Name, ConversionFactor and CurrencySymbol columns must hold string, double and
        /// string, or the casts throw; a CostCentre value that appears twice makes Dictionary.Add
        /// throw ArgumentException.
        /// </summary>
        public ContractingStrategyInfo(DataRow strategy, DataTable costCentres)
        {
            _name = (string)strategy["Name"];
            _currencyConversionFactor = (double)strategy["ConversionFactor"];
            _currencySymbol = (string)strategy["CurrencySymbol"];
            foreach (DataRow row in costCentres.Rows)
            {
                _costCentres.Add((string)row["CostCentre"], new CostCentreInfo((string)row["Source"], (double)row["Conversion"], (string)row["Currency"]));
            }
        }

        public string Name
        {
            get { return _name; }
        }

        public double CurrencyConversionFactor
        {
            get { return _currencyConversionFactor; }
        }

        public string CurrencySymbol
        {
            get { return _currencySymbol; }
        }

        /// <summary>
        /// Gives null for a cost centre the database lacks, whereas ContractingStrategyData's
        /// indexer throws KeyNotFoundException.
        /// </summary>
        public CostCentreInfo this[string costCentre]
        {
            get
            {
                CostCentreInfo info;
                return _costCentres.TryGetValue(costCentre, out info) ? info : null;
            }
        }

        /// <summary>
        /// Each of these looks up the plain cost centre name through the indexer, so
        /// Contingency_OFF and Contingency_ON return the same entry, and a centre missing from the
        /// file gives null.
        /// </summary>
        public CostCentreInfo Contingency_OFF { get { return this["Contingency"]; } }
        public CostCentreInfo Equipment_OFF { get { return this["Equipment"]; } }
        public CostCentreInfo Materials_OFF { get { return this["Materials"]; } }
        public CostCentreInfo Fabrication_OFF { get { return this["Fabrication"]; } }
        public CostCentreInfo Linepipe_OFF { get { return this["Linepipe"]; } }
        public CostCentreInfo Installation_OFF { get { return this["Installation"]; } }
        public CostCentreInfo DesMan_OFF { get { return this["DesMan"]; } }
        public CostCentreInfo Opex_OFF { get { return this["Opex"]; } }
        public CostCentreInfo Certification_OFF { get { return this["Certification"]; } }
        public CostCentreInfo Freight_OFF { get { return this["Freight"]; } }
        public CostCentreInfo Contingency_ON { get { return this["Contingency"]; } }
        public CostCentreInfo Equipment_ON { get { return this["Equipment"]; } }
        public CostCentreInfo Materials_ON { get { return this["Materials"]; } }
        public CostCentreInfo Fabrication_ON { get { return this["Fabrication"]; } }
        public CostCentreInfo Linepipe_ON { get { return this["Linepipe"]; } }
        public CostCentreInfo Construction_ON { get { return this["Construction"]; } }
        public CostCentreInfo DesMan_ON { get { return this["DesMan"]; } }
        public CostCentreInfo Opex_ON { get { return this["Opex"]; } }
        public CostCentreInfo Certification_ON { get { return this["Certification"]; } }
    }

    /// <summary>
    /// For a new procurement strategy: the strategy whose data each cost centre takes.
    /// </summary>
    public class ContractingStrategyData
    {
        /// <summary>
        /// Keyed by cost centre and valued by source strategy name; setting a centre again replaces
        /// its source.
        /// </summary>
        private Dictionary<string, string> _sources = new Dictionary<string, string>();

        public string this[string costCentre]
        {
            get { return _sources[costCentre]; }
            set { _sources[costCentre] = value; }
        }

        public IEnumerable<string> CostCentres
        {
            get { return _sources.Keys; }
        }
    }

    /// <summary>
    /// Builds and reads the cost databases of procurement strategies.
    /// </summary>
    public static class ContractingStrategy
    {
        /// <summary>
        /// The flag passed to Create picks the QuestorRegion table for resolving sources and the
        /// .qfc extension; CreateOnshore passes false for QuestorOnshoreRegion and .qnc.
        /// </summary>
        public static void CreateOffshore(JetProjDefDBReader projectDefaults, string contractingStrategyName, ContractingStrategyData data, double currencyConversionFactor, string regionName, string currencyName, string currencySymbol)
        {
            Create(projectDefaults, contractingStrategyName, data, currencyConversionFactor, regionName, currencyName, currencySymbol, true);
        }

        public static void CreateOnshore(JetProjDefDBReader projectDefaults, string contractingStrategyName, ContractingStrategyData data, double currencyConversionFactor, string regionName, string currencyName, string currencySymbol)
        {
            Create(projectDefaults, contractingStrategyName, data, currencyConversionFactor, regionName, currencyName, currencySymbol, false);
        }

        /// <summary>
        /// Writes a new cost database, in the user's application data unless the name is a path, whose cost
        /// centres take the unit rates of their source strategies converted by the factor given.
        /// </summary>
        private static void Create(JetProjDefDBReader projectDefaults, string name, ContractingStrategyData data, double currencyConversionFactor, string regionName, string currencyName, string currencySymbol, bool offshore)
        {
            // A rooted name is used as given, with no extension added; any other name becomes a
            // file in the QUESTOR folder of the user's application data, so offshore "Alpha" gives
            // ...\QUESTOR\Alpha.qfc.
            string fileName = name;
            if (!Path.IsPathRooted(fileName))
            {
                string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "QUESTOR");
                Directory.CreateDirectory(folder);
                fileName = Path.Combine(folder, name + (offshore ? ".qfc" : ".qnc"));
            }

            // Stays null until the first cost centre supplies a schema; with no cost centres in
            // data the loop never runs and null is what reaches JetDatabase.Save.
            DataSet database = null;
            foreach (string costCentre in data.CostCentres)
            {
                DataSet source = JetDatabase.Open(projectDefaults.GetQuestorCostDBFilename(data[costCentre], offshore));
                if (database == null)
                {
                    // Clone copies tables and columns but no rows, so the new file holds only the
                    // first source's Version row and one ContractingStrategy row. That row's
                    // values are positional and must follow the table's column order, and its name
                    // comes from the file name: C:\Data\Alpha.qfc gives Alpha.
                    database = source.Clone();
                    database.Tables["Version"].ImportRow(source.Tables["Version"].Rows[0]);
                    database.Tables["ContractingStrategy"].Rows.Add(Path.GetFileNameWithoutExtension(fileName), regionName, currencyName, currencySymbol, currencyConversionFactor);
                }
                // Every cost centre row records the new strategy's own factor and symbol, not
                // those of its source.
                database.Tables["CostCentres"].Rows.Add(costCentre, data[costCentre], currencyConversionFactor, currencySymbol);
                // Only the source's rates for this cost centre are copied, each multiplied by the
                // factor: a rate of 200 with a factor of 1.25 is stored as 250.
                foreach (DataRow rate in source.Tables["UnitRates"].Select("CostCentre = '" + costCentre + "'"))
                {
                    database.Tables["UnitRates"].Rows.Add(rate["ComponentType"], rate["LineItem"], costCentre, (double)rate["UnitRate"] * currencyConversionFactor);
                }
            }
            JetDatabase.Save(database, fileName);
        }

        /// <summary>
        /// Rebuilds a strategy's cost database from this program's databases of its cost centres' sources.
        /// </summary>
        public static void CreateUsingExisting(string newDatabaseFileName, string existingDatabaseFileName, bool offshore)
        {
            // The existing file's rates are not reused: they are read again from the sources,
            // which are resolved through JetDBReader.ProjectDefaults, so SetJetProjDefDBReader
            // must have been called first or Create throws NullReferenceException on its first
            // cost centre.
            DataSet existing = JetDatabase.Open(existingDatabaseFileName);
            DataRow strategy = existing.Tables["ContractingStrategy"].Rows[0];
            ContractingStrategyData data = new ContractingStrategyData();
            foreach (DataRow costCentre in existing.Tables["CostCentres"].Rows)
            {
                data[(string)costCentre["CostCentre"]] = (string)costCentre["Source"];
            }
            Create(JetDBReader.ProjectDefaults, newDatabaseFileName, data, (double)strategy["ConversionFactor"], (string)strategy["Region"], (string)strategy["Currency"], (string)strategy["CurrencySymbol"], offshore);
        }

        /// <summary>
        /// Loads the whole file through JetCostDBReader and builds a new ContractingStrategyInfo
        /// from its first ContractingStrategy row and its CostCentres table on each call.
        /// </summary>
        public static ContractingStrategyInfo GetInfo(string fileName, bool offshore)
        {
            return new JetCostDBReader(fileName).CSInfo;
        }

        public static ContractingStrategyInfo GetInfo(string fileName, bool offshore, bool isAppDataFile)
        {
            return GetInfo(fileName, offshore);
        }
    }
}
