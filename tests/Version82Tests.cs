/*
 * Checks that a project file in the 8.2 layout still opens. Make82Project builds a small project
 * and writes it with the XML persister. It then renames the concept element and packs the result
 * into a .q8 archive. The tests open that archive through the shared DomainManager singleton and
 * check the components, links, unit-converted properties, sub-components, locked costs and concept
 * name. Changing the stored version number to a newer one must make opening fail, and both
 * OpenProject overloads must throw.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RalnoTo.Common.Persistence;
using RalnoTo.Questor.Core;
using RalnoTo.Questor.Domain;
using RalnoTo.Questor.Domain.Component;
using RalnoTo.Questor.Domain.Project;
using Xunit;

namespace RalnoTo.Questor.Tests
{
    public class Version82Tests
    {
        /// <summary>
        /// One singleton is shared by every test, so its state can carry over between tests; the
        /// first test resets its databases before opening.
        /// </summary>
        private readonly DomainManager _manager = DomainManager.Instance();

        /// <summary>
        /// Builds a minimal persisted component with empty link lists and one technical property
        /// whose unit is stored as the integer value of the QUnitID.
        /// </summary>
        private static QfdcPersisterProxy Proxy(string type, string name, string id, string property, string value, QUnitID unit)
        {
            return new QfdcPersisterProxy
            {
                ComponentType = type, SpecificType = "None", Name = name, ID = id,
                InboundLinkReferences = new List<string>(), OutboundLinkReferences = new List<string>(),
                TechnicalProperties = new Hashtable { { property, new QValueProxy { Value = value, Unit = (int)unit } } }
            };
        }

        /// <summary>
        /// A version 8.2 project file: a subsea with a well, linked to a pipeline with a locked unit rate; its
        /// profile holds the concept under the old name DevelopmentConcept.
        /// </summary>
        private static string Make82Project(string version)
        {
            QfdcPersisterProxy subsea = Proxy("Subsea", "Subsea A", "SS1", "UmbilicalLength", "4", QUnitID.Kilometre);
            subsea.SubProject = new QFieldDevSubProject("Subsea equipment");
            // The well has an empty ID, so the test reaches it through the subsea's sub-project
            // rather than through FindComponent.
            QfdcPersisterProxy well = Proxy("Subsea", "Well A", "", "WellDepth", "2500", QUnitID.Metre);
            well.SubComponentType = SubseaWell.SubType;
            subsea.SubProject.PersisterComponentValueList = new List<QfdcPersisterProxy> { well };
            QfdcPersisterProxy pipeline = Proxy("Pipeline", "Export line", "PL1", "Length", "12", QUnitID.Kilometre);
            pipeline.PersistableCostValues = new ArrayList { new QCostValueProxy { Name = "Linepipe", LockedUnitRate = true, UnitRate = 777 } };
            // The link is recorded by ID on both ends, outbound on the subsea and inbound on the
            // pipeline, matching the two-way assertions in the first test.
            subsea.OutboundLinkReferences.Add("PL1");
            pipeline.InboundLinkReferences.Add("SS1");

            QFieldDevProject project = new QFieldDevProject();
            project.FieldDevProfile = new ProductionProfile();
            // The tests pass "8.2" or "11.0" here, which decides whether opening succeeds or is
            // refused.
            project.FieldDevProfile.Properties["QuestorVersionNumber"].Parse(version, true);
            project.FieldDevProfile.Properties["ConceptName"].Parse("Old concept", true);
            project.PersisterComponentValueList = new List<QfdcPersisterProxy> { subsea, pipeline };

            string folder = FileUtility.CreateTempDirectory();
            string content = Path.Combine(folder, "q8project.xml");
            PersisterFactory.GetPersister(EPersistenceMechanism.Xml).Write(project, LocationFactory.GetFileLocation(content));
            // A plain text replacement on the written XML gives the property its old element name;
            // the first test checks it is read back under ConceptName.
            File.WriteAllText(content, File.ReadAllText(content).Replace(">ConceptName<", ">DevelopmentConcept<"));
            string file = TestProjects.TempFile(".q8");
            QCompression.AddFiles(file, new[] { content });
            return file;
        }

        [Fact]
        public void Version82ProjectOpensWithItsComponentsLinksPropertiesAndLockedCosts()
        {
            _manager.ResetDatabases();
            QFieldDevProject project = _manager.OpenProjectAsTool(Make82Project("8.2"));

            QFieldDevComponent subsea = project.FindComponent("SS1");
            QFieldDevComponent pipeline = project.FindComponent("PL1");
            Assert.Equal(2, project.Components.Length);
            Assert.Same(pipeline, subsea.OutboundLinks.Single());
            Assert.Same(subsea, pipeline.InboundLinks.Single());
            // The umbilical was stored as 4 kilometres, so reading 4000 shows the value was
            // converted to metres; it is compared to 9 decimal places.
            Assert.Equal(4000, TestProjects.Properties(subsea)["UmbilicalLength"].ToDouble(), 9);
            QFieldDevComponent well = subsea.SubProject.SubComponents.Single();
            Assert.Equal("Well A", well.Name);
            Assert.Equal(2500, TestProjects.Properties(well)["WellDepth"].ToDouble());
            QCostValue linepipe = TestProjects.LineItem(pipeline, "Linepipe");
            Assert.True(linepipe.LockUnitRate);
            // The locked unit rate 777 times the 12 km length times 1.08 gives 10069.92, compared
            // to 6 decimal places.
            Assert.Equal(777 * 12 * 1.08, pipeline.CapexCost, 6);
            Assert.Equal("Old concept", project.FieldDevProfile.Properties["ConceptName"].ToString());
        }

        [Fact]
        public void Version82ProjectSavedByANewerVersionIsRefused()
        {
            // The project is identical apart from version "11.0", so only the version number
            // triggers the refusal.
            Assert.Throws<UnsupportedProjectFileFormatException>(() => _manager.OpenProjectAsTool(Make82Project("11.0")));
        }

        [Fact]
        public void EveryLicenceRequestIsRefused()
        {
            string file = SaveOpenTests.Save(TestProjects.Create());
            string topLeft = "";
            SchematicPersisterElementList elements;
            SchematicPersisterLinkList links;
            SchematicPersisterInfoBoxList infoBoxes;
            ApplicationException profileException;
            // The saved file and the 8.2 archive are both rejected with
            // DomainOpenProjectException, one through each overload.
            Assert.Throws<DomainOpenProjectException>(() => _manager.OpenProject(file, ref topLeft, out elements, out links, out infoBoxes, out profileException, true));
            Assert.Throws<DomainOpenProjectException>(() => _manager.OpenProject(Make82Project("8.2"), "", ref topLeft, out elements, out links, out infoBoxes, out profileException));
        }
    }
}
