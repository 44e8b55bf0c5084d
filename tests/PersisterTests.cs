/*
 * Round-trips the schematic layout lists and a small array-holding object through the XML
 * persister. WriteAndRead writes any IPersistable to a temporary file, reads it back as the
 * requested type, and deletes the file whether or not either step throws. Each check compares a
 * field read back with the value given when the list or object was built.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using RalnoTo.Common.Persistence;
using RalnoTo.Questor.Domain.Component;
using Xunit;

namespace RalnoTo.Questor.Tests
{
    public class PersisterTests
    {
        /// <summary>
        /// This is a minimal IPersistable, used to show that a double[] property survives the round
        /// trip.
        /// </summary>
        public class Readings : IPersistable
        {
            public double[] Values { get; set; }
        }

        private static T WriteAndRead<T>(IPersistable persistable)
        {
            string file = Path.GetTempFileName();
            try
            {
                // The same file location is written and then read. The type passed to Read decides
                // what gets built.
                PersisterFactory.GetPersister(EPersistenceMechanism.Xml).Write(persistable, LocationFactory.GetFileLocation(file));
                return (T)PersisterFactory.GetPersister(EPersistenceMechanism.Xml).Read(LocationFactory.GetFileLocation(file), typeof(T));
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void SchematicListsWrittenAndReadBackKeepTheirEntries()
        {
            SchematicPersisterElementList elements = new SchematicPersisterElementList();
            // PL1 is given an info-box offset of Size(3, 4). SS1 uses the constructor without an
            // offset.
            elements.Add("PL1", new SchematicPersisterElement(new Rectangle(10, 20, 5, 5), new Size(3, 4), "PL1"));
            elements.Add("SS1", new SchematicPersisterElement(new Rectangle(30, 40, 5, 5), "SS1"));
            elements.HideLabels = true;
            SchematicPersisterLinkList links = new SchematicPersisterLinkList();
            links.Add("SS1-PL1", new SchematicPersisterLink());
            SchematicPersisterInfoBoxList infoBoxes = new SchematicPersisterInfoBoxList();
            infoBoxes.Add(new SchematicPersisterInfoBox(new Size(7, 8), "a note"));

            SchematicPersisterElementList readElements = WriteAndRead<SchematicPersisterElementList>(elements);
            SchematicPersisterLinkList readLinks = WriteAndRead<SchematicPersisterLinkList>(links);
            SchematicPersisterInfoBoxList readInfoBoxes = WriteAndRead<SchematicPersisterInfoBoxList>(infoBoxes);

            Assert.Equal(2, readElements.SchematicElements.Count);
            Assert.True(readElements.HideLabels);
            // TopLeftX and TopLeftY come from the rectangle's location, and InfoBoxOffsetY comes
            // from the offset's height of 4.
            Assert.Equal(10, readElements["PL1"].TopLeftX);
            Assert.Equal(4, readElements["PL1"].InfoBoxOffsetY);
            Assert.Equal("SS1", readElements["SS1"].ComponentID);
            Assert.Equal(40, readElements["SS1"].TopLeftY);
            List<SchematicPersisterLink> linkEntries = new List<SchematicPersisterLink>();
            // The link list is enumerated to count its entries, and then also looked up by key.
            foreach (SchematicPersisterLink link in readLinks)
            {
                linkEntries.Add(link);
            }
            Assert.Single(linkEntries);
            Assert.NotNull(readLinks["SS1-PL1"]);
            Assert.Equal(1, readInfoBoxes.Count);
            Assert.Equal("a note", readInfoBoxes[0].Comment);
            Assert.Equal(7, readInfoBoxes[0].OffsetX);
            Assert.Equal(new double[] { 1.5, 2 }, WriteAndRead<Readings>(new Readings { Values = new double[] { 1.5, 2 } }).Values);
        }
    }
}
