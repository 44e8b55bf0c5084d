/*
 * Round-trips a full set of typed properties through the XML project writer and reader, then
 * checks the cost tree's arithmetic for basic, percentage and subtotal line items and for a locked
 * total cost. MakeProperties builds one property set with fixed names, types and unit categories.
 * It is used twice: once for the values that are written, and once as a fresh set that
 * ReadProperties fills. Each assertion compares a value read back with the value set before
 * writing.
 */
using System;
using System.Collections;
using System.IO;
using System.Xml;
using RalnoTo.Questor.Core;
using RalnoTo.Questor.Domain.Persistence;
using Xunit;

namespace RalnoTo.Questor.Tests
{
    public class CoreTests
    {
        /// <summary>
        /// The writer and the reader each get a set built here. This way the read side has the same
        /// names, types and unit categories as the written side.
        /// </summary>
        private static QProperties MakeProperties()
        {
            QProperties properties = new QProperties();
            properties.Add(new QValue("Duration", QValueType.Real, CoreUnitCategoryID.Time));
            properties.Add(new QValue("Wells", QValueType.Integer));
            properties.Add(new QValue("Country", QValueType.Text));
            properties.Add(new QValue("Subsea", QValueType.Boolean));
            properties.Add(new QValue("Product", new QEnumOptions("Oil", "Gas")));
            properties.Add(new QValue("Rates", QValueType.RealArray));
            properties.Add(new QValue("Durations", QValueType.RealArray, CoreUnitCategoryID.Time));
            properties.Add(new QValue("Counts", QValueType.IntegerArray));
            properties.Add(new QValue("Names", QValueType.TextArray));
            properties.Add(new QValue("Flags", QValueType.BooleanArray));
            // Basin gets a non-null default here. Its later ResetToNull then shows that a null
            // value survives the round trip, rather than the default coming back.
            properties.Add(new QValue("Basin", QValueType.Text)).Parse("default");
            return properties;
        }

        [Fact]
        public void PropertiesWrittenAndReadBackKeepValuesUnitsLocksAndComments()
        {
            QProperties properties = MakeProperties();
            QValue duration = properties["Duration"];
            duration.ChangeUnit(QUnitID.Month);
            duration.Parse("1.5", true);
            duration.IsLocked = true;
            DateTime when = new DateTime(2020, 1, 2, 3, 4, 5, DateTimeKind.Utc);
            duration.UserComment = new UserComment("ann", when, "checked");
            properties["Wells"].Parse("12", true);
            properties["Country"].Parse("Norway", true);
            properties["Subsea"].Parse("True", true);
            // The enumeration is parsed by index: "1" picks the second option, so the value reads
            // back as "Gas".
            properties["Product"].Parse("1", true);
            properties["Rates"].Parse(new double[] { 1.5, 2.25 });
            properties["Durations"].ChangeUnit(QUnitID.Month);
            // This text holds two values in months. They read back as 30.4375 and 60.875 days (1
            // and 2 months), while ToString(true) gives back the same text.
            properties["Durations"].Parse("1!%*2", true);
            properties["Counts"].Parse(new int[] { 3, 4 });
            properties["Names"].Parse(new string[] { "a", "b c" });
            properties["Flags"].Parse(new bool[] { true, false });
            // Reset after the default was set, so the written form must record the null itself.
            properties["Basin"].ResetToNull();

            StringWriter text = new StringWriter();
            // Fragment conformance lets the properties element be written without a surrounding
            // document element.
            using (XmlWriter writer = XmlWriter.Create(text, new XmlWriterSettings { ConformanceLevel = ConformanceLevel.Fragment }))
            {
                QProjectWriter2.WriteProperties(properties, "Properties", writer);
            }
            QProperties read = MakeProperties();
            QProjectReader2.ReadProperties(read, null, XmlReader.Create(new StringReader(text.ToString())));

            Assert.Equal(QUnitID.Month, read["Duration"].UnitID);
            Assert.Equal(45.65625, read["Duration"].ToDouble(), 9);
            Assert.True(read["Duration"].IsLocked);
            Assert.Equal("ann", read["Duration"].UserComment.Author);
            Assert.Equal("checked", read["Duration"].UserComment.CommentText);
            // The timestamp is compared in UTC, so the result does not depend on the machine's
            // time zone.
            Assert.Equal(when, read["Duration"].UserComment.LastModified.ToUniversalTime());
            Assert.Equal(12, read["Wells"].ToInt32());
            Assert.Equal("Norway", read["Country"].ToString());
            Assert.True(read["Subsea"].ToBoolean());
            Assert.Equal("Gas", read["Product"].ToString());
            Assert.Equal(new double[] { 1.5, 2.25 }, (double[])read["Rates"].ToArray());
            Assert.Equal(new double[] { 30.4375, 60.875 }, (double[])read["Durations"].ToArray());
            Assert.Equal("1!%*2", read["Durations"].ToString(true));
            Assert.Equal(new int[] { 3, 4 }, (int[])read["Counts"].ToArray());
            Assert.Equal(new string[] { "a", "b c" }, (string[])read["Names"].ToArray());
            Assert.Equal(new bool[] { true, false }, (bool[])read["Flags"].ToArray());
            Assert.True(read["Basin"].IsNull);
            // Wells was never locked or commented, so it must read back unlocked and with no
            // comment.
            Assert.False(read["Wells"].IsLocked);
            Assert.Null(read["Wells"].UserComment);
        }

        [Fact]
        public void CostTreeComputesBasicPercentageAndSubtotalAndKeepsLockedValues()
        {
            // The tree is Total over an Equipment subtotal (holding Pipe and Valve) and a Design
            // percentage item.
            QCostValue total = new QCostValue("Total", "Total", QCostValue.QCostValueType.Subtotal);
            QCostValue equipment = total.AddLineItem(new QCostValue("Equipment", "Equipment", QCostValue.QCostValueType.Subtotal));
            QCostValue pipe = equipment.AddLineItem(new QCostValue("Pipe", "Pipe", QCostValue.QCostValueType.Basic));
            // Pipe is a basic item costed as Quantity × UnitRate: 10 × 100 = 1000.
            pipe.Quantity = 10;
            pipe.UnitRate = 100;
            QCostValue valve = equipment.AddLineItem(new QCostValue("Valve", "Valve", QCostValue.QCostValueType.Basic));
            valve.Quantity = 2;
            // Valve is costed through man-hours: 2 units × 5 hours × 1.2 productivity factor × 50
            // per hour × 1.5 cost factor = 900.
            valve.ManHoursPerUnit = 5;
            valve.ProductivityTerrainFactor = 1.2;
            valve.UnitRatePerManHour = 50;
            valve.ManHourCostTerrainFactor = 1.5;
            QCostValue design = total.AddLineItem(new QCostValue("Design", "Design", QCostValue.QCostValueType.Percentage));
            design.Percentage = 10;
            // PercentageOf names the Equipment subtotal, so Design is 10% of (1000 + 900) = 190,
            // and Total is 1000 + 900 + 190 = 2090.
            design.PercentageOf = "Equipment";

            total.Calculate();
            Assert.Equal(1000, pipe.CostValue, 9);
            Assert.Equal(900, valve.CostValue, 9);
            Assert.Equal(190, design.CostValue, 9);
            Assert.Equal(2090, total.CostValue, 9);
            Assert.False(total.LineItemHasLockedValue());

            // The proxy is matched to the Pipe line item by name, and UpdateCosts pins its total
            // cost at 5000.
            QCostValueProxy lockedPipe = new QCostValueProxy { Name = "Pipe", LockedTotalCost = true, Cost = 5000 };
            total.UpdateCosts(new ArrayList { lockedPipe });
            // With the total cost locked, the new unit rate is ignored. Pipe stays 5000, Equipment
            // becomes 5900, Design 590, and Total 6490.
            pipe.UnitRate = 1;
            total.Calculate();
            Assert.True(pipe.LineItemHasLockedValue());
            Assert.Equal(5000, pipe.CostValue, 9);
            Assert.Equal(590, design.CostValue, 9);
            Assert.Equal(6490, total.CostValue, 9);
        }
    }
}
