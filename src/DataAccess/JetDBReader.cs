using System;
using System.Collections.Specialized;
using System.Data;
using System.IO;
using Jet;

namespace RalnoTo.Questor.DataAccess
{
    /// <summary>
    /// The tables of the project defaults database that DomainManager lists.
    /// </summary>
    public enum ProjectDefTable
    {
        REGION,
        COUNTRY,
        BASIN,
        BASINDEFAULTS,
        RADIOBUTTON,
        DROPDOWN,
        QUESTORREGION,
        QUESTORONSHOREREGION
    }

    /// <summary>
    /// The databases the program reads: the project defaults, the global technical database, and the
    /// cost and technical databases loaded for the project.
    /// </summary>
    public static class JetDBReader
    {
        private static JetProjDefDBReader _projectDefaults;
        private static JetTechnicalDBReader _globalTechnical;

        public static JetProjDefDBReader ProjectDefaults
        {
            get { return _projectDefaults; }
        }

        public static JetTechnicalDBReader GlobalTechnical
        {
            get { return _globalTechnical; }
        }

        public static JetCostDBReader Cost { get; set; }

        public static JetCostDBReader CostOnshore { get; set; }

        public static JetTechnicalDBReader Technical { get; set; }

        public static JetTechnicalDBReader TechnicalOnshore { get; set; }

        public static void SetJetProjDefDBReader(string fileName)
        {
            _projectDefaults = new JetProjDefDBReader(fileName);
        }

        public static void SetJetGlobalTechnicalDBReader(string fileName)
        {
            _globalTechnical = new JetTechnicalDBReader(fileName);
        }

        public static void SetJetOffshoreCostDBReader(string fileName)
        {
            Cost = new JetCostDBReader(fileName);
        }

        public static void SetJetOnshoreCostDBReader(string fileName)
        {
            CostOnshore = new JetCostDBReader(fileName);
        }

        public static void SetJetOffshoreTechnicalDBReader(string fileName)
        {
            Technical = new JetTechnicalDBReader(fileName);
        }

        public static void SetJetOnshoreTechnicalDBReader(string fileName)
        {
            TechnicalOnshore = new JetTechnicalDBReader(fileName);
        }

        /// <summary>
        /// Unloads the project's cost and technical databases.
        /// </summary>
        public static void ResetDatabases()
        {
            Cost = null;
            CostOnshore = null;
            Technical = null;
            TechnicalOnshore = null;
        }
    }

    /// <summary>
    /// A database read whole into memory when it is opened.
    /// </summary>
    public abstract class JetDatabaseReader
    {
        private DataSet _database;
        private string _fileName;

        protected JetDatabaseReader(string fileName)
        {
            _fileName = fileName;
            _database = JetDatabase.Open(fileName);
        }

        public string FileName
        {
            get { return _fileName; }
        }

        public DataTable Table(string tableName)
        {
            return _database.Tables[tableName];
        }

        /// <summary>
        /// The first row whose column holds the value, or null.
        /// </summary>
        protected DataRow FindRow(string tableName, string column, object value)
        {
            foreach (DataRow row in Table(tableName).Rows)
            {
                if (row[column].Equals(value))
                {
                    return row;
                }
            }
            return null;
        }
    }

    public class JetTechnicalDBReader : JetDatabaseReader
    {
        public JetTechnicalDBReader(string fileName) : base(fileName)
        {
        }
    }

    /// <summary>
    /// The project defaults: look-up lists, and which databases and procurement strategies a region or
    /// country uses. The database files it names lie beside it.
    /// </summary>
    public class JetProjDefDBReader : JetDatabaseReader
    {
        public JetProjDefDBReader(string fileName) : base(fileName)
        {
        }

        public ListDictionary GetFilteredList(string tableName, int column, int filter, string filterColumn)
        {
            return GetFilteredList(tableName, column, filter, filterColumn, true);
        }

        /// <summary>
        /// The rows whose filter column holds the filter (all rows where the filter is -1 or the column is ""),
        /// keyed by their first column, valued by the column numbered; legacy rows only when asked for.
        /// </summary>
        public ListDictionary GetFilteredList(string tableName, int column, int filter, string filterColumn, bool showLegacyEntries)
        {
            ListDictionary list = new ListDictionary();
            DataTable table = Table(tableName);
            foreach (DataRow row in table.Rows)
            {
                bool legacy = table.Columns.Contains("Legacy") && (bool)row["Legacy"];
                bool match = filter == -1 || filterColumn == "" || Convert.ToInt32(row[filterColumn]) == filter;
                if (match && (showLegacyEntries || !legacy))
                {
                    list.Add(row[0], row[column]);
                }
            }
            return list;
        }

        public string GetTechDBFilenameFromRegion(string databaseName, bool offshore)
        {
            foreach (DataRow row in Table("TechnicalDatabases").Rows)
            {
                if ((string)row["Name"] == databaseName && (bool)row["Offshore"] == offshore)
                {
                    return DatabasePath((string)row["FileName"]);
                }
            }
            return null;
        }

        /// <summary>
        /// The technical database of the current project's kind for a country of the primary project.
        /// </summary>
        public string GetQuestorTechDBName(string country, bool currentProjectOffshore, bool primaryProjectOffshore)
        {
            DataRow row = FindRow(primaryProjectOffshore ? "DefaultCostDatabasesOffshore" : "DefaultCostDatabasesOnshore", "Country", country);
            return row == null ? null : (string)row[currentProjectOffshore ? "OffshoreTechnicalDatabase" : "OnshoreTechnicalDatabase"];
        }

        public string GetQuestorTechDBFilename(string country, bool currentProjectOffshore, bool primaryProjectOffshore)
        {
            return GetTechDBFilenameFromRegion(GetQuestorTechDBName(country, currentProjectOffshore, primaryProjectOffshore), currentProjectOffshore);
        }

        /// <summary>
        /// The cost database of a procurement strategy (a Questor region).
        /// </summary>
        public string GetQuestorCostDBFilename(string region, bool offshore)
        {
            DataRow row = FindRow(offshore ? "QuestorRegion" : "QuestorOnshoreRegion", "Name", region);
            return row == null ? null : DatabasePath((string)row["CostDatabase"]);
        }

        public string GetDefaultContractingStrategyOffshore(string costCentreName, string country, bool offshoreCase)
        {
            return GetDefaultContractingStrategy(costCentreName, country, offshoreCase, "OffshoreStrategy");
        }

        public string GetDefaultContractingStrategyOnshore(string costCentreName, string country, bool offshoreCase)
        {
            return GetDefaultContractingStrategy(costCentreName, country, offshoreCase, "OnshoreStrategy");
        }

        private string GetDefaultContractingStrategy(string costCentreName, string country, bool offshoreCase, string column)
        {
            foreach (DataRow row in Table(offshoreCase ? "DefaultContractingStrategiesOffshore" : "DefaultContractingStrategiesOnshore").Rows)
            {
                if ((string)row["Country"] == country && (string)row["CostCentre"] == costCentreName)
                {
                    return (string)row[column];
                }
            }
            return null;
        }

        private string DatabasePath(string fileName)
        {
            return Path.Combine(Path.GetDirectoryName(FileName), fileName);
        }
    }

    /// <summary>
    /// A cost database: its procurement strategy and the unit rates of the line items by cost centre.
    /// </summary>
    public class JetCostDBReader : JetDatabaseReader
    {
        public JetCostDBReader(string fileName) : base(fileName)
        {
        }

        /// <summary>
        /// The unit rate of a component's line item and its cost centre, or null when the database has none.
        /// </summary>
        public DataRow UnitRate(string componentType, string lineItem)
        {
            foreach (DataRow row in Table("UnitRates").Rows)
            {
                if ((string)row["ComponentType"] == componentType && (string)row["LineItem"] == lineItem)
                {
                    return row;
                }
            }
            return null;
        }

        public ContractingStrategyInfo CSInfo
        {
            get { return new ContractingStrategyInfo(Table("ContractingStrategy").Rows[0], Table("CostCentres")); }
        }
    }
}
