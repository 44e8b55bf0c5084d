/*
 * Saves projects and checks three things: the project summary written into the saved archive, the
 * opex summary helper's totals per year, and that spreadsheet notes survive a save and open.
 * SaveAndReadSummary saves through DomainManager.SaveProject to a temporary .q10 file, fails if
 * any exception was suppressed, and loads the qprojectsummary.xml entry from the zip. AddOpex adds
 * an opex value for a sector and row, either for every year or, when the year is above zero, for
 * that year alone. The summary test saves once, then changes opex, a pipeline length, gas
 * reserves, components and ghosting, recalculates and saves again, so each summary value is shown
 * to follow the project.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;
using FarPoint.Win.Spread;
using RalnoTo.Questor.Core;
using RalnoTo.Questor.Domain;
using RalnoTo.Questor.Domain.Component;
using RalnoTo.Questor.Domain.Economics;
using RalnoTo.Questor.Domain.Persistence;
using RalnoTo.Questor.Domain.Project;
using RalnoTo.Questor.Domain.Scheduling;
using Xunit;

namespace RalnoTo.Questor.Tests
{
    public class SummaryTests
    {
        private readonly DomainManager _manager = DomainManager.Instance();

        private static OpexValue AddOpex(QFieldDevProject project, string sector, string row, double value, int year = 0)
        {
            // The second argument marks a value that applies to one year only; Year is set only in
            // that case.
            OpexValue opexValue = new OpexValue(QValueType.Real, year > 0);
            opexValue.Properties["Sector"].Parse(sector, true);
            opexValue.Properties["Row"].Parse(row, true);
            if (year > 0)
            {
                opexValue.Properties["Year"].SetValue(year);
            }
            opexValue.Properties["Value"].SetValue(value);
            project.Opex.Add(opexValue);
            return opexValue;
        }

        private XElement SaveAndReadSummary(QFieldDevProject project)
        {
            SchematicPersisterElementList elements = new SchematicPersisterElementList();
            string file = TestProjects.TempFile(".q10");
            List<Exception> suppressed;
            _manager.SaveProject(project, elements, new SchematicPersisterLinkList(), new SchematicPersisterInfoBoxList(), file, "", out suppressed);
            Assert.Empty(suppressed);
            using (ZipArchive zip = ZipFile.OpenRead(file))
            {
                return XElement.Load(zip.GetEntry("qprojectsummary.xml").Open());
            }
        }

        private static double Number(XElement element, string attribute)
        {
            // Numbers are parsed with the invariant culture, so the checks do not depend on the
            // machine's culture.
            return double.Parse((string)element.Attribute(attribute), CultureInfo.InvariantCulture);
        }

        [Fact]
        public void SummaryHoldsValuesComputedFromTheProject()
        {
            QFieldDevProject project = TestProjects.Create();
            QFieldDevComponent pipeline = project.Components[1];
            // A recurring 1e6 is combined with 3e6 for year 2. The grand total becomes 1e6 × 19 +
            // 3e6, because year 2 takes 3e6 in place of 1e6.
            OpexValue personnel = AddOpex(project, "Offshore", "OP", 1e6);
            AddOpex(project, "Offshore", "OP", 3e6, 2);
            // The schedule is attached and calculated before saving, so the summary has activities
            // to list.
            Schedule schedule = new Schedule(project);
            project.Scheduling = schedule;
            schedule.Calculate();

            XElement summary = SaveAndReadSummary(project);
            Assert.Equal(project.Name, (string)summary.Element("Name"));
            Assert.Equal(100 + 200 / 6.0, double.Parse((string)summary.Element("Boe"), CultureInfo.InvariantCulture), 6);
            XElement pipelineCosts = summary.Element("Components").Elements("Component").Single(c => (string)c.Attribute("Name") == pipeline.Name).Element("Costs");
            Assert.Equal(pipeline.CapexCost, Number(pipelineCosts, "TotalCost"), 3);
            // The Linepipe sub-cost is 1,200,000 × the default length of 10 = 12e6.
            Assert.Equal(12e6, Number(pipelineCosts.Elements("SubCost").Single(c => (string)c.Attribute("Name") == "Linepipe"), "Cost"), 3);
            XElement grandTotal = summary.Element("OpexSummary").Elements("Cost").First();
            Assert.Equal(1e6 * 19 + 3e6, Number(grandTotal, "TotalCost"), 3);
            // The Year elements start at year 1, so ElementAt(1) is year 2 and holds 3e6.
            Assert.Equal(3e6, double.Parse(grandTotal.Elements("Year").ElementAt(1).Value, CultureInfo.InvariantCulture));
            XElement scheduled = summary.Element("SchedulingSummary").Elements("Component").First();
            Assert.Equal(3, scheduled.Elements("Activity").Count());
            Assert.Equal(12, int.Parse((string)scheduled.Elements("Activity").First().Attribute("Start")));
            Assert.Equal("North Sea", (string)summary.Element("ProcurementStrategy").Element("Offshore").Element("Cost").Attribute("Name"));
            XElement capex = summary.Element("InvestmentProfile").Elements("Section").Single(s => (string)s.Attribute("Name") == "Capex");
            Assert.Equal(project.GetTotalCapexCosts(), Number(capex, "Total"), 3);

            // The clone keeps a copy of the pipeline that UndoChanges later restores.
            _manager.CloneComponent(pipeline);
            personnel.Properties["Value"].SetValue(2e6);
            TestProjects.Properties(pipeline)["Length"].Parse("20", true);
            // Gas reserves of 600 are applied by recalculating the profile, which gives a BOE of
            // 100 + 600/6 = 200.
            project.FieldDevProfile.Properties["GasReserves"].Parse("600", true);
            project.FieldDevProfile.RecalculateProductionProfile();
            _manager.CreateComponent(ComponentType.Pipeline, "Added", project, null);
            TestProjects.Properties(project.Components[0])["GhostCapex"].Parse("True", true);
            project.CalculateAll();
            XElement changed = SaveAndReadSummary(project);
            Assert.Equal(2e6 * 19 + 3e6, Number(changed.Element("OpexSummary").Elements("Cost").First(), "TotalCost"), 3);
            Assert.Equal(pipeline.CapexCost, Number(changed.Element("Components").Elements("Component").Single(c => (string)c.Attribute("Name") == pipeline.Name).Element("Costs"), "TotalCost"), 3);
            Assert.Equal(200, double.Parse((string)changed.Element("Boe"), CultureInfo.InvariantCulture), 6);
            // Adding "Added" brings the number of scheduled components to three.
            Assert.Equal(3, changed.Element("SchedulingSummary").Elements("Component").Count());
            capex = changed.Element("InvestmentProfile").Elements("Section").Single(s => (string)s.Attribute("Name") == "Capex");
            Assert.Equal(project.GetTotalCapexCosts(), Number(capex, "Total"), 3);
            // After the undo, the schedule's second component carries the restored pipeline's
            // cost.
            QFieldDevComponent restored = _manager.UndoChanges(pipeline, project);
            Assert.Equal(restored.CapexCost, schedule.AllComponents()[1].Cost, 3);

            // With gas production nulled, a fresh investment profile counts only oil, so BOE is
            // 100.
            project.FieldDevProfile.Properties["GasProduction"].ResetToNull();
            InvestmentProfile oilOnly = new InvestmentProfile(project, new RalnoTo.Questor.Domain.Opex.Opex(project));
            oilOnly.Create();
            Assert.Equal(100, InvestmentProfile.GetBoe(oilOnly), 6);
        }

        [Fact]
        public void OpexSummaryHelperTotalsTheSectors()
        {
            QFieldDevProject project = TestProjects.Create();
            _manager.CreateComponent(ComponentType.REGASIFICATION, "Terminal", project, null);
            AddOpex(project, "Offshore", "OP", 10);
            AddOpex(project, "Offshore", "CO2", 5);
            AddOpex(project, "Offshore", "TR", 4);
            AddOpex(project, "LngRegasification", "WC", 1, 3);
            RalnoTo.Questor.Domain.Opex.Opex opex = new RalnoTo.Questor.Domain.Opex.Opex(project);
            opex.Create();
            Assert.True(opex.IncludesOffshore && opex.IncludesOnshore && opex.IncludesLngRegasification);

            // Index 0 of each result is the total over all years, and index n is year n.
            OpexSummaryHelper helper = new OpexSummaryHelper(new[] { opex.Offshore, opex.LngRegasificationOnshore });
            // Direct cost excludes the CO2 and TR rows: 20 × 10 + 1 = 201 in total, and 10 + 1 =
            // 11 in year 3, where the regas row falls.
            Assert.Equal(20 * 10 + 1, helper.GetDirectTotalCosts()[0]);
            Assert.Equal(11, helper.GetDirectTotalCosts()[3]);
            // The full total adds CO2 and subtracts TR: 20 × (10 + 5 − 4) + 1 = 221.
            Assert.Equal(20 * (10 + 5 - 4) + 1, helper.GetTotalCosts()[0]);
            Assert.Equal(5, helper.GetCO2EmissionsCosts()[20]);
            // No lease rows were added, so year 1 is 0.
            Assert.Equal(0, helper.GetLeases()[1]);
        }

        [Fact]
        public void ProjectNotesSurviveSaveAndOpen()
        {
            QFieldDevProject project = TestProjects.Create();
            // Notes are held as spreadsheet cells: text at [0,0] and a number at [2,1].
            FpSpread notes = new FpSpread();
            notes.Sheets[0].Cells[0, 0].Value = "Check the umbilical route";
            notes.Sheets[0].Cells[2, 1].Value = 42.5;
            project.Notes = notes;

            string file = SaveOpenTests.Save(project);
            // The saved file is opened again, and its Notes are read back as a spreadsheet.
            FpSpread opened = (FpSpread)_manager.OpenProjectAsTool(file).Notes;

            Assert.Equal("Check the umbilical route", opened.Sheets[0].Cells[0, 0].Value);
            Assert.Equal(42.5, opened.Sheets[0].Cells[2, 1].Value);
            // An untouched cell reads back as null after save and open.
            Assert.Null(opened.Sheets[0].Cells[1, 1].Value);
        }
    }
}
