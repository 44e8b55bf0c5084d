/*
 * Builds projects from a subsea tie-back concept and checks the domain model. This covers
 * component links and costs, adding components of several types, duplicating a component, writing
 * and reading components and user-defined component files, and how costs respond to property
 * changes, locks and ghosting. TestProjects.Create resets the shared DomainManager's databases and
 * loads only the North Sea offshore cost file, so each project starts from the same costs; a test
 * that needs onshore costs loads them afterwards. The Properties and LineItem helpers reach a
 * component's technical properties and its cost tree through the IQTechnicalEngine and
 * IQCostEngine interfaces.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using RalnoTo.Questor.Core;
using RalnoTo.Questor.Core.Application;
using RalnoTo.Questor.Domain;
using RalnoTo.Questor.Domain.Component;
using RalnoTo.Questor.Domain.Concept;
using RalnoTo.Questor.Domain.Persistence;
using RalnoTo.Questor.Domain.Project;
using Xunit;

namespace RalnoTo.Questor.Tests
{
    internal static class TestProjects
    {
        /// <summary>
        /// The concept lists Subsea and then Pipeline. The project's components come out in that
        /// order, with a link from the subsea component to the pipeline.
        /// </summary>
        public static readonly ConceptDetails SubseaTieBack = new ConceptDetails("Subsea tie-back", ComponentType.Subsea, ComponentType.Pipeline);

        /// <summary>
        /// A project from the subsea tie-back concept, with the offshore cost database loaded.
        /// </summary>
        public static QFieldDevProject Create()
        {
            DomainManager manager = DomainManager.Instance();
            // The reset comes first, so databases loaded by earlier tests on the shared manager
            // cannot change the costs.
            manager.ResetDatabases();
            manager.SetOffshoreCostDatabase(DataAccessTests.DataFile("NorthSea.qfc"));
            return manager.CreateProjectFromConcept(SubseaTieBack, manager.CreateProductionProfile());
        }

        public static QProperties Properties(QFieldDevComponent component)
        {
            return ((IQTechnicalEngine)component).Properties;
        }

        public static QCostValue LineItem(QFieldDevComponent component, string name)
        {
            // The line item is found by name anywhere in the component's cost tree.
            return ((IQCostEngine)component).RootCostValue.Find(name);
        }

        public static string TempFile(string extension)
        {
            return Path.Combine(Path.GetTempPath(), Guid.NewGuid() + extension);
        }
    }

    public class ModelTests
    {
        private readonly DomainManager _manager = DomainManager.Instance();

        [Fact]
        public void NewProjectFromConceptHasItsComponentsLinkedAndCosted()
        {
            QFieldDevProject project = TestProjects.Create();

            QFieldDevComponent subsea = project.Components[0];
            QFieldDevComponent pipeline = project.Components[1];
            Assert.Equal(ComponentType.Subsea, subsea.ComponentType);
            Assert.Same(pipeline, subsea.OutboundLinks.Single());
            Assert.Same(subsea, pipeline.InboundLinks.Single());
            Assert.Equal("Subsea tie-back", project.FieldDevProfile.Properties["ConceptName"].ToString());
            Assert.Equal(ApplicationInfo.VersionText, project.Version);
            // At the default length of 10, the pipeline costs (1,200,000 + 800,000) × 10 with 8%
            // design and project management on top: 21,600,000.
            Assert.Equal((1200000 + 800000) * 10 * 1.08, pipeline.CapexCost, 3);
            // The project cost item is 8% of the total capex, and the contingency defaults to 15%.
            Assert.Equal(0.08 * project.GetTotalCapexCosts(), project.ProjectCost.Costs, 3);
            Assert.Equal(15, project.Contingency.Properties["Percentage"].ToDouble());
            // BOE is oil 100 plus gas 200 divided by 6.
            Assert.Equal(100 + 200 / 6.0, project.FieldDevProfile.GetBoe(), 6);
        }

        [Fact]
        public void ComponentsOfEveryTypeAreAddedAndShown()
        {
            QFieldDevProject project = TestProjects.Create();
            _manager.SetOnshoreCostDatabase(DataAccessTests.DataFile("EuropeOnshore.qnc"));
            foreach (ComponentType type in new[] { ComponentType.Pipeline, ComponentType.Subsea, ComponentType.REGASIFICATION, ComponentType.LNG_TANK })
            {
                // Each new component must be findable through the project by its ID.
                QFieldDevComponent component = _manager.CreateComponent(type, "New " + type, project, null);
                Assert.Equal(type, component.ComponentType);
                Assert.Same(component, project.FindComponent(component.ID));
            }
            // The 2 components from the concept plus the 4 added here give 6 distinct IDs.
            Assert.Equal(6, project.Components.Select(component => component.ID).Distinct().Count());
            // The last component added is the LNG tank: 160000 × (300 + 500) = 128,000,000.
            Assert.Equal(160000 * (300 + 500), project.Components.Last().CapexCost, 3);
            // The decommissioning percentage is a project-level LNG/regas default. Recalculating
            // only the tank applies it, giving 7% of its capex.
            project.DecommissioningDefaultsLngRegas.Properties["DecommPercentage"].SetValue(7.0);
            project.Components.Last().CalculateMeOnly();
            Assert.Equal(0.07 * project.Components.Last().CapexCost, project.Components.Last().DecommCost, 3);

            QFieldDevComponent shown = null;
            QFieldDevComponent linkEnd = null;
            // The handlers are attached only around the two calls and then removed. Otherwise the
            // shared manager would keep calling them in later tests.
            AddGUIItemEvent item = component => shown = component;
            AddGUILinkEvent link = (start, end) => linkEnd = end;
            _manager.AddGUIItem += item;
            _manager.AddGUILink += link;
            _manager.AddItemToGUI(project.Components[2]);
            _manager.AddLinkToGUI(project.Components[2], project.Components[3]);
            _manager.AddGUIItem -= item;
            _manager.AddGUILink -= link;
            Assert.Same(project.Components[2], shown);
            Assert.Same(project.Components[3], linkEnd);
        }

        [Fact]
        public void DuplicateHasNewIdentityAndTheSamePropertiesLockedCostsAndSubComponentsButNoLinks()
        {
            QFieldDevProject project = TestProjects.Create();
            SubseaComponent subsea = (SubseaComponent)project.Components[0];
            subsea.SubProject.AddComponent(subsea.CreateSubComponent(SubseaWell.SubType, "Well 1"));
            // "7" is parsed in the display unit and reads back as 7000 in the base unit.
            TestProjects.Properties(subsea)["UmbilicalLength"].Parse("7", true);
            QCostValue umbilical = TestProjects.LineItem(subsea, "Umbilical");
            umbilical.LockUnitRate = true;
            umbilical.UnitRate = 1000;
            // The subsea component is recalculated before duplicating, so its capex reflects the
            // new length and the locked rate.
            subsea.CalculateMeOnly();

            // The duplicate gets a new ID and name and copies the properties, locks and
            // subcomponents, but no links. Recalculated, its capex equals the original's.
            QFieldDevComponent duplicate = _manager.CreateDuplicateComponent(subsea);
            duplicate.CalculateMeOnly();

            Assert.NotEqual(subsea.ID, duplicate.ID);
            Assert.NotEqual(subsea.Name, duplicate.Name);
            Assert.Equal(7000, TestProjects.Properties(duplicate)["UmbilicalLength"].ToDouble(), 9);
            Assert.True(TestProjects.LineItem(duplicate, "Umbilical").LockUnitRate);
            Assert.Equal(1000, TestProjects.LineItem(duplicate, "Umbilical").UnitRate);
            Assert.Equal("Well 1", duplicate.SubProject.SubComponents.Single().Name);
            Assert.Equal(subsea.CapexCost, duplicate.CapexCost, 3);
            Assert.Empty(duplicate.InboundLinks);
            Assert.Empty(duplicate.OutboundLinks);
        }

        [Fact]
        public void ComponentWrittenAndReadBackIntoAnotherKeepsItsData()
        {
            QFieldDevProject project = TestProjects.Create();
            QFieldDevComponent pipeline = project.Components[1];
            TestProjects.Properties(pipeline)["Length"].Parse("25", true);
            TestProjects.LineItem(pipeline, "Linepipe").LockQuantity = true;
            // The pipeline is recalculated before writing, so the written component matches a
            // length of 25.
            pipeline.CalculateMeOnly();
            string file = TestProjects.TempFile(".xml");

            DomainManager.WriteComponent(pipeline, file);
            QFieldDevComponent other = _manager.CreateComponent(ComponentType.Pipeline, "Other", project, null);
            // The file is read into a separate, freshly created pipeline.
            DomainManager.ReadComponent(other, file);
            // These three steps run in this order before checking. Afterwards the locked Linepipe
            // quantity and the capex match the original.
            other.ForceCoster();
            other.CalculateMeOnly();
            other.ApplyDeferredCostValues();

            Assert.Equal(25000, TestProjects.Properties(other)["Length"].ToDouble(), 9);
            Assert.True(TestProjects.LineItem(other, "Linepipe").LockQuantity);
            Assert.Equal(pipeline.CapexCost, other.CapexCost, 3);
        }

        [Fact]
        public void UserDefinedComponentFileGivesBackPropertiesSubProjectAndLockedLineItems()
        {
            QFieldDevProject project = TestProjects.Create();
            SubseaComponent subsea = (SubseaComponent)project.Components[0];
            subsea.SubProject.AddComponent(subsea.CreateSubComponent(SubseaManifold.SubType, "Manifold A"));
            TestProjects.Properties(subsea)["UmbilicalLength"].Parse("3", true);
            TestProjects.Properties(subsea)["GhostOpex"].Parse("True", true);
            QCostValue umbilical = TestProjects.LineItem(subsea, "Umbilical");
            umbilical.LockUnitRate = true;
            umbilical.UnitRate = 500;
            subsea.CalculateMeOnly();
            string file = TestProjects.TempFile(".udc");

            // The file is first written with the locked unit rate of 500 and a manifold
            // subcomponent.
            QProjectWriter.WriteUserDefinedComponent(subsea, file, "My subsea");
            XDocument udc = XDocument.Load(file);
            // An unknown "Retired" line item, with an Umbilical of cost 2 nested inside it, is
            // added to the QCE element. The read still gives Umbilical's locked 500 rate and the
            // original capex, so the unknown entry overrides nothing.
            udc.Root.Element("QCE").Add(new XElement("LineItem", new XAttribute("Name", "Retired"), new XElement("Cost", "1"),
                new XElement("LineItem", new XAttribute("Name", "Umbilical"), new XElement("Cost", "2"))));
            udc.Save(file);
            QFieldDevComponent read = _manager.CreateComponent(ComponentType.Subsea, "Read", project, null);
            new QProjectReader().ReadUserDefinedComponent(file, read);
            // Opening the file with FileShare.None succeeds only if the reader has released it.
            File.Open(file, FileMode.Open, FileAccess.ReadWrite, FileShare.None).Dispose();
            read.CalculateMeOnly();

            Assert.Equal(3000, TestProjects.Properties(read)["UmbilicalLength"].ToDouble(), 9);
            Assert.True(TestProjects.Properties(read)["GhostOpex"].ToBoolean());
            Assert.Equal("Manifold A", read.SubProject.SubComponents.Single().Name);
            Assert.True(TestProjects.LineItem(read, "Umbilical").LockUnitRate);
            Assert.Equal(500, TestProjects.LineItem(read, "Umbilical").UnitRate);
            Assert.Equal(subsea.CapexCost, read.CapexCost, 3);
        }

        [Fact]
        public void CostsFollowPropertiesLocksPercentagesAndGhosting()
        {
            QFieldDevProject project = TestProjects.Create();
            QFieldDevComponent pipeline = project.Components[1];
            QProperties properties = TestProjects.Properties(pipeline);
            // At length 20, capex is 2,000,000 × 20 × 1.08 = 43,200,000, and DesignAndPM is 0.08 ×
            // 40,000,000 = 3,200,000.
            properties["Length"].Parse("20", true);
            pipeline.CalculateMeOnly();
            Assert.Equal(2000000 * 20 * 1.08, pipeline.CapexCost, 3);
            Assert.Equal(0.08 * 2000000 * 20, TestProjects.LineItem(pipeline, "DesignAndPM").CostValue, 3);

            QCostValue linepipe = TestProjects.LineItem(pipeline, "Linepipe");
            // With the Linepipe quantity locked at 20, the new length of 5 changes only the other
            // item: (24,000,000 + 4,000,000) × 1.08 = 30,240,000.
            linepipe.LockQuantity = true;
            properties["Length"].Parse("5", true);
            pipeline.CalculateMeOnly();
            Assert.Equal(20, linepipe.Quantity);
            Assert.Equal((1200000 * 20 + 800000 * 5) * 1.08, pipeline.CapexCost, 3);

            double withPipeline = project.GetTotalCapexCosts();
            // Setting GhostCapex takes effect without a recalculation. GhostedCapex turns true,
            // and the pipeline's capex leaves the project total.
            properties["GhostCapex"].Parse("True", true);
            Assert.True(pipeline.GhostedCapex);
            Assert.Equal(withPipeline - pipeline.CapexCost, project.GetTotalCapexCosts(), 3);
            // The subsea component's decommissioning cost defaults to 10% of its capex.
            Assert.Equal(0.10 * project.Components[0].CapexCost, project.Components[0].DecommCost, 3);
        }

        [Fact]
        public void ProductionProfileRefusesLifeTimesThatDoNotFit()
        {
            // The default profile covers 20 years and sums to 100. It rises to a plateau held from
            // index 2 through index 6, then falls after index 7.
            ProductionProfile profile = _manager.CreateProductionProfile();
            double[] oil = (double[])profile.Properties["OilProduction"].ToArray();
            Assert.Equal(20, oil.Length);
            Assert.Equal(100, oil.Sum(), 9);
            Assert.True(oil[0] < oil[2] && oil[2] == oil[6] && oil[7] > oil[19]);

            // 15 years to plateau plus 10 years of plateau is 25, which is longer than the 20-year
            // profile, so recalculation throws ApplicationException.
            profile.Properties["YearsToPlateau"].Parse("15", true);
            profile.Properties["PlateauDuration"].Parse("10", true);
            Assert.Throws<ApplicationException>(() => profile.RecalculateProductionProfile());
        }
    }
}
