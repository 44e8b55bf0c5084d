/*
 * Builds a project from a two-component concept, adds a pipeline linked after the concept's last
 * component, and adds one offshore opex line. It then saves the project to the single path
 * argument and opens it again from that path. Each component's capex cost is printed from the
 * reopened copy. Last, the saved file is read directly as a zip to print the boe and the grand
 * total operating cost from its summary entry. The cost and technical databases are set on the
 * manager first, before any project is created.
 */
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;
using RalnoTo.Questor.Core;
using RalnoTo.Questor.Domain;
using RalnoTo.Questor.Domain.Component;
using RalnoTo.Questor.Domain.Concept;
using RalnoTo.Questor.Domain.Project;

namespace RalnoTo.Questor.Example
{
    /// <summary>
    /// Makes a subsea tie-back project, saves it to the file named, opens it again and prints its
    /// components' costs and the boe and total opex of the summary inside the saved file.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            // The one argument is the project file path; any other count prints usage and exits
            // with code 1.
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: mono Example.exe <project file>");
                return 1;
            }

            DomainManager manager = DomainManager.Instance();
            manager.SetOffshoreCostDatabase(manager.GetQuestorCostDBFilename("North Sea", true));
            manager.SetOffshoreTechnicalDatabase(manager.GetQuestorTechDBFilename("Norway", true, true));

            ConceptDetails concept = new ConceptDetails("Subsea tie-back", ComponentType.Subsea, ComponentType.Pipeline);
            QFieldDevProject project = manager.CreateProjectFromConcept(concept, manager.CreateProductionProfile());
            // The concept's last component becomes the upstream end of the new link; Last throws
            // InvalidOperationException if the project has no components.
            QFieldDevComponent flowline = project.Components.Last();
            QFieldDevComponent export = manager.CreateComponent(ComponentType.Pipeline, "Export pipeline", project, null);
            project.CreateLink(flowline, export);

            // The opex line is filled by property name, then added to the project so that the save
            // below includes it.
            OpexValue personnel = new OpexValue(QValueType.Real, false);
            personnel.Properties["Sector"].Parse("Offshore", true);
            personnel.Properties["Row"].Parse("OP", true);
            personnel.Properties["Value"].SetValue(2000000.0);
            project.Opex.Add(personnel);

            // SaveProject fills this list through its out parameter; it is not read afterwards.
            List<Exception> suppressed;
            // The element, link and info-box lists are empty, so no schematic content is saved
            // with the project.
            manager.SaveProject(project, new SchematicPersisterElementList(), new SchematicPersisterLinkList(), new SchematicPersisterInfoBoxList(), args[0], "", out suppressed);
            // Reading back from the same path means the printed figures come from what was
            // persisted, not from the in-memory project.
            QFieldDevProject opened = manager.OpenProjectAsTool(args[0]);

            Console.WriteLine("Project: " + opened.Name);
            foreach (QFieldDevComponent component in opened.Components)
            {
                // Name is left-aligned in 16 characters, type in 10, and capex right-aligned in 15
                // with group separators and no decimals, e.g. 12345678.9 prints as "12,345,679".
                Console.WriteLine("  {0,-16} {1,-10} {2,15:N0}", component.Name, component.ComponentType, component.CapexCost);
            }

            XElement summary;
            // The summary is loaded inside the using block, so its entry stream is read before the
            // archive is disposed; GetEntry returns null for a missing entry, and Open then throws
            // NullReferenceException.
            using (ZipArchive zip = ZipFile.OpenRead(args[0]))
            {
                summary = XElement.Load(zip.GetEntry("qprojectsummary.xml").Open());
            }
            // First throws InvalidOperationException when no Cost element has that CostName; a
            // missing OpexSummary element makes Element return null and throws
            // NullReferenceException.
            XElement opex = summary.Element("OpexSummary").Elements("Cost").First(cost => (string)cost.Attribute("CostName") == "Grand total operating cost");
            Console.WriteLine("Boe (MMboe): " + summary.Element("Boe").Value);
            Console.WriteLine("Total opex: " + (string)opex.Attribute("TotalCost"));
            return 0;
        }
    }
}
