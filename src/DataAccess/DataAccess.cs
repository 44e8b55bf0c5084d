// Declarations until issue 3 fills them (data access).
using System;
using System.Collections.Specialized;

namespace RalnoTo.Questor.DataAccess
{
    public enum ProjectDefTable { REGION, COUNTRY, BASIN, BASINDEFAULTS, RADIOBUTTON, DROPDOWN, QUESTORREGION, QUESTORONSHOREREGION }

    public enum DatabaseType { OffshoreTechnical, OnshoreTechnical, OffshoreCost, OnshoreCost }

    public enum DatabaseVersionComparison { OlderVersion, MoreRecentVersion }

    public class DatabaseInfo
    {
        public string Name { get { throw new System.NotImplementedException("Filled by issue 3 (data access)."); } }
        public int Major { get { throw new System.NotImplementedException("Filled by issue 3 (data access)."); } }
        public int Minor { get { throw new System.NotImplementedException("Filled by issue 3 (data access)."); } }
    }

    public static class DBInfo
    {
        public static DatabaseInfo GetInfo(string fileName, DatabaseType type) { throw new System.NotImplementedException("Filled by issue 3 (data access)."); }
        public static DatabaseVersionComparison CompareVersions(DatabaseInfo info) { throw new System.NotImplementedException("Filled by issue 3 (data access)."); }
    }

    public abstract class DatabaseUpdater
    {
        public void Update() { throw new System.NotImplementedException("Filled by issue 3 (data access)."); }
    }
    public class OffshoreTechnicalDatabaseUpdater : DatabaseUpdater { public OffshoreTechnicalDatabaseUpdater(string sourceFileName, string targetFileName) { } }
    public class OnshoreTechnicalDatabaseUpdater : DatabaseUpdater { public OnshoreTechnicalDatabaseUpdater(string sourceFileName, string targetFileName) { } }
    public class OffshoreCostDatabaseUpdater : DatabaseUpdater { public OffshoreCostDatabaseUpdater(string sourceFileName, string targetFileName) { } }
    public class OnshoreCostDatabaseUpdater : DatabaseUpdater { public OnshoreCostDatabaseUpdater(string sourceFileName, string targetFileName) { } }

    public class TechnicalDbInfo { }

    public static class TechnicalDb
    {
        public static TechnicalDbInfo GetInfo(string fileName, bool offshore) { throw new System.NotImplementedException("Filled by issue 3 (data access)."); }
    }

    public class CostCentreInfo
    {
        public string Name { get { throw new System.NotImplementedException("Filled by issue 3 (data access)."); } }
        public double CurrencyConversion { get { throw new System.NotImplementedException("Filled by issue 3 (data access)."); } }
        public string CurrencyAbbr { get { throw new System.NotImplementedException("Filled by issue 3 (data access)."); } }
    }

    public class ContractingStrategyInfo
    {
        public string Name { get { throw new System.NotImplementedException("Filled by issue 3 (data access)."); } }
        public double CurrencyConversionFactor { get { throw new System.NotImplementedException("Filled by issue 3 (data access)."); } }
        public string CurrencySymbol { get { throw new System.NotImplementedException("Filled by issue 3 (data access)."); } }
        public CostCentreInfo Contingency_OFF { get { throw new System.NotImplementedException("Filled by issue 3 (data access)."); } }
        public CostCentreInfo Equipment_OFF { get { throw new System.NotImplementedException("Filled by issue 3 (data access)."); } }
        public CostCentreInfo Materials_OFF { get { throw new System.NotImplementedException("Filled by issue 3 (data access)."); } }
        public CostCentreInfo Fabrication_OFF { get { throw new System.NotImplementedException("Filled by issue 3 (data access)."); } }
        public CostCentreInfo Linepipe_OFF { get { throw new System.NotImplementedException("Filled by issue 3 (data access)."); } }
        public CostCentreInfo Installation_OFF { get { throw new System.NotImplementedException("Filled by issue 3 (data access)."); } }
        public CostCentreInfo DesMan_OFF { get { throw new System.NotImplementedException("Filled by issue 3 (data access)."); } }
        public CostCentreInfo Opex_OFF { get { throw new System.NotImplementedException("Filled by issue 3 (data access)."); } }
        public CostCentreInfo Certification_OFF { get { throw new System.NotImplementedException("Filled by issue 3 (data access)."); } }
        public CostCentreInfo Freight_OFF { get { throw new System.NotImplementedException("Filled by issue 3 (data access)."); } }
        public CostCentreInfo Contingency_ON { get { throw new System.NotImplementedException("Filled by issue 3 (data access)."); } }
        public CostCentreInfo Equipment_ON { get { throw new System.NotImplementedException("Filled by issue 3 (data access)."); } }
        public CostCentreInfo Materials_ON { get { throw new System.NotImplementedException("Filled by issue 3 (data access)."); } }
        public CostCentreInfo Fabrication_ON { get { throw new System.NotImplementedException("Filled by issue 3 (data access)."); } }
        public CostCentreInfo Linepipe_ON { get { throw new System.NotImplementedException("Filled by issue 3 (data access)."); } }
        public CostCentreInfo Construction_ON { get { throw new System.NotImplementedException("Filled by issue 3 (data access)."); } }
        public CostCentreInfo DesMan_ON { get { throw new System.NotImplementedException("Filled by issue 3 (data access)."); } }
        public CostCentreInfo Opex_ON { get { throw new System.NotImplementedException("Filled by issue 3 (data access)."); } }
        public CostCentreInfo Certification_ON { get { throw new System.NotImplementedException("Filled by issue 3 (data access)."); } }
    }

    public class ContractingStrategyData { }

    public static class ContractingStrategy
    {
        public static void CreateOffshore(JetProjDefDBReader projectDefaults, string contractingStrategyName, ContractingStrategyData data, double currencyConversionFactor, string regionName, string currencyName, string currencySymbol) { throw new System.NotImplementedException("Filled by issue 3 (data access)."); }
        public static void CreateOnshore(JetProjDefDBReader projectDefaults, string contractingStrategyName, ContractingStrategyData data, double currencyConversionFactor, string regionName, string currencyName, string currencySymbol) { throw new System.NotImplementedException("Filled by issue 3 (data access)."); }
        public static void CreateUsingExisting(string newDatabaseFileName, string existingDatabaseFileName, bool offshore) { throw new System.NotImplementedException("Filled by issue 3 (data access)."); }
        public static ContractingStrategyInfo GetInfo(string fileName, bool offshore) { throw new System.NotImplementedException("Filled by issue 3 (data access)."); }
        public static ContractingStrategyInfo GetInfo(string fileName, bool offshore, bool isAppDataFile) { throw new System.NotImplementedException("Filled by issue 3 (data access)."); }
    }

    public class JetProjDefDBReader
    {
        public ListDictionary GetFilteredList(string tableName, int column, int filter, string filterColumn) { throw new System.NotImplementedException("Filled by issue 3 (data access)."); }
        public ListDictionary GetFilteredList(string tableName, int column, int filter, string filterColumn, bool showLegacyEntries) { throw new System.NotImplementedException("Filled by issue 3 (data access)."); }
        public string GetTechDBFilenameFromRegion(string databaseName, bool offshore) { throw new System.NotImplementedException("Filled by issue 3 (data access)."); }
        public string GetQuestorTechDBFilename(string country, bool currentProjectOffshore, bool primaryProjectOffshore) { throw new System.NotImplementedException("Filled by issue 3 (data access)."); }
        public string GetQuestorTechDBName(string country, bool currentProjectOffshore, bool primaryProjectOffshore) { throw new System.NotImplementedException("Filled by issue 3 (data access)."); }
        public string GetQuestorCostDBFilename(string region, bool offshore) { throw new System.NotImplementedException("Filled by issue 3 (data access)."); }
        public string GetDefaultContractingStrategyOffshore(string costCentreName, string country, bool offshoreCase) { throw new System.NotImplementedException("Filled by issue 3 (data access)."); }
        public string GetDefaultContractingStrategyOnshore(string costCentreName, string country, bool offshoreCase) { throw new System.NotImplementedException("Filled by issue 3 (data access)."); }
    }

    public class JetCostDBReader
    {
        public ContractingStrategyInfo CSInfo { get { throw new System.NotImplementedException("Filled by issue 3 (data access)."); } }
    }

    public class JetTechnicalDBReader { }

    public static class JetDBReader
    {
        public static JetProjDefDBReader ProjectDefaults { get { throw new System.NotImplementedException("Filled by issue 3 (data access)."); } }
        public static JetCostDBReader Cost { get { throw new System.NotImplementedException("Filled by issue 3 (data access)."); } set { } }
        public static JetCostDBReader CostOnshore { get { throw new System.NotImplementedException("Filled by issue 3 (data access)."); } set { } }
        public static JetTechnicalDBReader Technical { set { } }
        public static JetTechnicalDBReader TechnicalOnshore { set { } }
        private static string _projectDefaultsFileName;
        private static string _globalTechnicalFileName;
        public static void SetJetProjDefDBReader(string fileName) { _projectDefaultsFileName = fileName; }
        public static void SetJetGlobalTechnicalDBReader(string fileName) { _globalTechnicalFileName = fileName; }
        public static void ResetDatabases() { throw new System.NotImplementedException("Filled by issue 3 (data access)."); }
        public static void SetJetOffshoreCostDBReader(string fileName) { throw new System.NotImplementedException("Filled by issue 3 (data access)."); }
        public static void SetJetOnshoreCostDBReader(string fileName) { throw new System.NotImplementedException("Filled by issue 3 (data access)."); }
        public static void SetJetOffshoreTechnicalDBReader(string fileName) { throw new System.NotImplementedException("Filled by issue 3 (data access)."); }
        public static void SetJetOnshoreTechnicalDBReader(string fileName) { throw new System.NotImplementedException("Filled by issue 3 (data access)."); }
    }
}
