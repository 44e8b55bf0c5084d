/*
 * Checks DomainManager's data access against database files shipped beside the test assembly. It
 * covers lookup lists and database-name lookups, and loading and clearing the four project
 * databases held in JetDBReader's static slots. It also checks that older files are upgraded and
 * newer ones refused, and that contracting strategies can be read and created. CopyWithVersion
 * makes the older and newer files by copying a shipped file, changing the Version table's Major
 * and one other cell. Every test works on the single DomainManager.Instance(), so loads and resets
 * earlier in a test decide what later assertions see.
 */
using System;
using System.Collections.Specialized;
using System.Data;
using System.IO;
using Jet;
using RalnoTo.Questor.DataAccess;
using RalnoTo.Questor.Domain;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RalnoTo.Questor.Tests
{
    public class DataAccessTests
    {
        private readonly DomainManager _manager = DomainManager.Instance();

        internal static string DataFile(string name)
        {
            // Files are looked up next to DomainManager's assembly, so the data files must be
            // copied into that output directory.
            return Path.Combine(Path.GetDirectoryName(typeof(DomainManager).Assembly.Location), name);
        }

        /// <summary>
        /// A copy of a shipped database with another major version and one value changed.
        /// </summary>
        private static string CopyWithVersion(string name, int major, string table, string column, object value)
        {
            // JetDatabase.Open reads the file as DataSet XML with its schema. Only the first row
            // of Version and of the named table is changed.
            DataSet database = JetDatabase.Open(DataFile(name));
            database.Tables["Version"].Rows[0]["Major"] = major;
            database.Tables[table].Rows[0][column] = value;
            // Each copy gets a unique temporary name that keeps the original extension.
            string copy = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + Path.GetExtension(name));
            JetDatabase.Save(database, copy);
            return copy;
        }

        [Fact]
        public void LookUpsGiveTheShippedDefaults()
        {
            // With -1 as the filter, both regions come back.
            Assert.Equal(2, _manager.GetFilteredList(ProjectDefTable.REGION, -1).Count);
            // Under filter 1 there are two countries; the two extra flags narrow the result to
            // Norway alone.
            ListDictionary countries = _manager.GetFilteredList(ProjectDefTable.COUNTRY, 1, true, false);
            Assert.Equal(new object[] { "Norway" }, Values(countries));
            Assert.Equal(2, _manager.GetFilteredList(ProjectDefTable.COUNTRY, 1).Count);
            // A ListDictionary is indexed by key, so [3] is the entry keyed 3, not the fourth
            // item.
            Assert.Equal("United States", _manager.GetFilteredList(ProjectDefTable.COUNTRY, 2, false)[3]);
            Assert.Equal(2, _manager.GetFilteredList(ProjectDefTable.BASIN, 1).Count);
            Assert.Equal("Permian", _manager.GetFilteredList(ProjectDefTable.BASIN, 3, false)[2]);
            // The basin defaults hold doubles, so the expected values are written as 300.0 and
            // 2500.0 for the boxed comparison to succeed.
            Assert.Equal(300.0, _manager.GetFilteredList(ProjectDefTable.BASINDEFAULTS, 2)[2]);
            Assert.Equal(2500.0, _manager.GetFilteredList(ProjectDefTable.BASINDEFAULTS, 1, false)[1]);
            Assert.Equal("Gas", _manager.GetFilteredList(ProjectDefTable.RADIOBUTTON, 1)[2]);
            Assert.Equal(2, _manager.GetFilteredList(ProjectDefTable.DROPDOWN, 1).Count);
            Assert.Equal(new object[] { "North Sea" }, Values(_manager.GetFilteredList(ProjectDefTable.QUESTORREGION, 0)));
            Assert.Equal(new object[] { "Europe Onshore" }, Values(_manager.GetFilteredList(ProjectDefTable.QUESTORONSHOREREGION, 0)));

            // Database names resolve to full paths in the data directory.
            Assert.Equal(DataFile("NorthSea.qfc"), _manager.GetQuestorCostDBFilename("North Sea", true));
            Assert.Equal(DataFile("OffshoreEurope.qft"), _manager.GetQuestorTechDBFilename("Norway", true, true));
            Assert.Equal("Onshore Europe", _manager.GetQuestorTechDBName("Norway", false, true));
            // An unknown name such as "Atlantis" gives null rather than an exception.
            Assert.Null(_manager.GetQuestorTechDBFilename("Atlantis", true, true));
            Assert.Null(_manager.GetQuestorCostDBFilename("Atlantis", true));
            // One strategy name is returned per sector, in the order asked. Construction has no
            // offshore default for Norway, so its slot is null.
            Assert.Equal(new[] { "North Sea", null }, _manager.DefaultContractingStrategyOffshore(new[] { "Installation", "Construction" }, "Norway"));
            Assert.Equal(new[] { "Europe Onshore" }, _manager.DefaultContractingStrategyOnshore(new[] { "Equipment" }, "Norway"));
        }

        [Fact]
        public void ProjectDatabasesAreLoadedUpdatedRefusedAndCleared()
        {
            _manager.SetOffshoreCostDatabase(DataFile("NorthSea.qfc"));
            _manager.SetOnshoreCostDatabase(DataFile("EuropeOnshore.qnc"));
            _manager.SetOffshoreTechnicalDatabase(DataFile("OffshoreEurope.qft"));
            _manager.SetOnshoreTechnicalDatabase(DataFile("OnshoreEurope.qnt"));
            Assert.Equal("North Sea", JetDBReader.Cost.CSInfo.Name);
            Assert.Equal("EUR", JetDBReader.CostOnshore.CSInfo.CurrencySymbol);
            Assert.NotNull(JetDBReader.Technical);
            Assert.True(_manager.DatabaseBinaries.OnshoreTech.IsStored);

            // An empty path unloads the onshore cost database and drops its stored binary.
            _manager.SetOnshoreCostDatabase("");
            Assert.Null(JetDBReader.CostOnshore);
            Assert.False(_manager.DatabaseBinaries.OnshoreCost.IsStored);

            // A copy with major 9 is accepted and upgraded. The changed rate of 1.5 survives,
            // Major becomes DBInfo.CurrentMajor, and the stored binary written back out compares
            // as SameVersion.
            string oldCost = CopyWithVersion("NorthSea.qfc", 9, "UnitRates", "UnitRate", 1.5);
            _manager.SetOffshoreCostDatabase(oldCost);
            Assert.Equal(1.5, JetDBReader.Cost.Table("UnitRates").Rows[0]["UnitRate"]);
            Assert.Equal(DBInfo.CurrentMajor, JetDBReader.Cost.Table("Version").Rows[0]["Major"]);
            string saved = Path.GetTempFileName();
            _manager.DatabaseBinaries.OffshoreCost.WriteToFile(saved);
            Assert.Equal(DatabaseVersionComparison.SameVersion, DBInfo.CompareVersions(DBInfo.GetInfo(saved, DatabaseType.OffshoreCost)));

            // The same upgrade applies to an onshore technical file: the changed constant of 2.5
            // is kept.
            string oldTechnical = CopyWithVersion("OnshoreEurope.qnt", 9, "Constants", "Value", 2.5);
            _manager.SetOnshoreTechnicalDatabase(oldTechnical);
            Assert.Equal(2.5, JetDBReader.TechnicalOnshore.Table("Constants").Rows[0]["Value"]);

            // A copy with major 11 is refused with UnsupportedDatabaseFormatException. A major of
            // 10 with minor -1 compares as OlderVersion.
            string newer = CopyWithVersion("OffshoreEurope.qft", 11, "Constants", "Value", 1.0);
            Assert.Throws<UnsupportedDatabaseFormatException>(() => _manager.SetOffshoreTechnicalDatabase(newer));
            Assert.Equal(DatabaseVersionComparison.OlderVersion, DBInfo.CompareVersions(new DatabaseInfo("x", 10, -1)));

            // The forced update returns a file path whose technical info names Offshore Europe.
            string forced = _manager.UpdateTechnicalDatabases(DataFile("OffshoreEurope.qft"), true, true);
            Assert.Equal("Offshore Europe", _manager.GetTechnicalDbInfo(forced, true).Name);

            // ResetDatabases empties every reader slot and stored binary; one of each kind is
            // checked.
            _manager.ResetDatabases();
            Assert.Null(JetDBReader.Cost);
            Assert.Null(JetDBReader.TechnicalOnshore);
            Assert.False(_manager.DatabaseBinaries.OffshoreCost.IsStored);
        }

        [Fact]
        public void ContractingStrategiesAreReadAndCreated()
        {
            // A strategy can be looked up by its name here, or by a file path as in the next
            // lookup.
            ContractingStrategyInfo shipped = _manager.GetContractingStrategyInfo("North Sea", true);
            Assert.Equal("USD", shipped.CurrencySymbol);
            Assert.Equal("North Sea", shipped.Freight_OFF.Name);
            Assert.Equal("Europe Onshore", _manager.GetContractingStrategyInfo(DataFile("EuropeOnshore.qnc"), false).Construction_ON.Name);

            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".qfc");
            ContractingStrategyData data = new ContractingStrategyData();
            data["Linepipe"] = "North Sea";
            // Only the Linepipe sector is given a source. The 2.0 comes back as
            // CurrencyConversionFactor and "GBP" as CurrencySymbol.
            _manager.CreateContractingStrategy(file, data, 2.0, "Europe", "Pound", "GBP", true);

            ContractingStrategyInfo created = _manager.GetContractingStrategyInfo(file, true);
            // The created strategy takes its name from the file name without extension.
            Assert.Equal(Path.GetFileNameWithoutExtension(file), created.Name);
            Assert.Equal("GBP", created.CurrencySymbol);
            Assert.Equal(2.0, created.CurrencyConversionFactor);
            Assert.Equal("North Sea", created.Linepipe_OFF.Name);
            // Sectors that were not assigned, such as Equipment, read back as null.
            Assert.Null(created.Equipment_OFF);
            // Only one UnitRates row is written. Its 2400000 is twice the 1200000 linepipe rate
            // that the model tests cost from NorthSea.qfc, which matches the 2.0 factor.
            DataTable rates = JetDatabase.Open(file).Tables["UnitRates"];
            Assert.Equal(1, rates.Rows.Count);
            Assert.Equal(2400000.0, rates.Rows[0]["UnitRate"]);
        }

        private static object[] Values(ListDictionary list)
        {
            // The values are copied in the list's own order, so they can be compared against an
            // array.
            object[] values = new object[list.Count];
            list.Values.CopyTo(values, 0);
            return values;
        }
    }
}
