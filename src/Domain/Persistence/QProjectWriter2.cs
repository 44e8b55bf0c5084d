/*
 * Serialises a QFieldDevProject as XML onto a stream. WriteProject opens a UTF-8 XmlWriter, writes
 * the Project root and then each section in a fixed order. Components recurse through
 * WriteQFieldDevComponent and WriteSubProject, so nesting in the file follows sub-project depth.
 * Flags appear as attributes with value "1" only when set and are left out otherwise. Numbers go
 * through the PersistanceUtilities helpers. For cost trees, only line items with a locked field
 * are saved, and only their locked fields.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using RalnoTo.Questor.Core;
using RalnoTo.Questor.Core.Application;
using RalnoTo.Questor.Domain.Component;
using RalnoTo.Questor.Domain.Component.ProjectCosts;
using RalnoTo.Questor.Domain.Project;


namespace RalnoTo.Questor.Domain.Persistence
{
	internal static class QProjectWriter2
	{
        public static void WriteProject(QFieldDevProject Project, System.IO.Stream OutputStream)
        {
            System.Xml.XmlWriterSettings writerSettings = new System.Xml.XmlWriterSettings();
            // With CloseOutput set, closing the writer at the end also closes OutputStream, so the
            // caller cannot use the stream afterwards.
            writerSettings.CloseOutput = true;
            writerSettings.Encoding = System.Text.Encoding.UTF8;
            System.Xml.XmlWriter xmlOut = System.Xml.XmlWriter.Create(OutputStream, writerSettings);

            xmlOut.WriteStartElement("Project");

            // The attribute records the running application's version text.
            xmlOut.WriteAttributeString("Version", ApplicationInfo.VersionText);
            
            xmlOut.WriteStartElement("TopLeft");
            xmlOut.WriteString(Project.TopLeft);
            xmlOut.WriteEndElement();

            // Sections follow TopLeft in this order: FieldLevel, Components, ProjectCost,
            // Contingency, Opex, Ipp, GhgEmissions.
            WriteFieldLevel(Project.FieldDevProfile, xmlOut);
            WriteComponents(Project.Components, xmlOut);

            WriteProjectCosts(Project.ProjectCost, xmlOut);
            WriteContingency(Project.Contingency, xmlOut);
            WriteOpex(Project.Opex, xmlOut);
            WriteIpp(Project.InvestmentProfile, xmlOut);
            WriteGhgEmissions(Project.GhgEmissions, xmlOut);

            xmlOut.WriteEndElement();

            // Flushes buffered XML and, because of CloseOutput, closes the underlying stream.
            xmlOut.Close();
        }

        private static void WriteProjectCosts(ProjectCosts projectCosts, XmlWriter ProjectXml)
        {
            ProjectXml.WriteStartElement("ProjectCost");
            // Properties is always written, while each sanction cost list is written only when it
            // has items.
            WriteProperties(projectCosts.Properties, "Properties", ProjectXml);
            WriteProjectCostItems(projectCosts.PreSanctionCosts, "PreSanctionCosts", ProjectXml);
            WriteProjectCostItems(projectCosts.PostSanctionCosts, "PostSanctionCosts", ProjectXml);
            ProjectXml.WriteEndElement();
        }

        private static void WriteProjectCostItems(SanctionProjectCosts items, string xmlElement, XmlWriter ProjectXml)
        {
            // A null or empty list produces no element at all rather than an empty one.
            if (items != null && items.Count > 0)
            {
                ProjectXml.WriteStartElement(xmlElement);
                items.ForEach(item => WriteProjectCostItem(item, ProjectXml));
                ProjectXml.WriteEndElement();
            }
        }

        private static void WriteProjectCostItem(ProjectCostItem projectCostItem, XmlWriter ProjectXml)
        {
            ProjectXml.WriteStartElement("ProjectCostItem");
            WriteProperties(projectCostItem.Properties, "Properties", ProjectXml);
            ProjectXml.WriteEndElement();
        }

        private static void WriteContingency(Contingency contingency, XmlWriter ProjectXml)
        {
            ProjectXml.WriteStartElement("Contingency");
            WriteProperties(contingency.Properties, "Properties", ProjectXml);
            ProjectXml.WriteEndElement();
        }

        public static void WriteFieldLevel(ProductionProfile Profile, XmlWriter ProjectXml)
        {
            ProjectXml.WriteStartElement("FieldLevel");
            WriteProperties(Profile.Properties, "Properties", ProjectXml);
            ProjectXml.WriteEndElement();
        }

        /// <summary>
        /// Opex, Ipp and GhgEmissions share the OpexStore type and OpexValue element format; only
        /// the wrapper element name differs.
        /// </summary>
        private static void WriteOpex(OpexStore opexStore, XmlWriter ProjectXml)
        {
            ProjectXml.WriteStartElement("Opex");

            foreach (OpexValue oValue in opexStore.Values)
            {
                WriteOpexValue(oValue, ProjectXml);
            }

            ProjectXml.WriteEndElement();
        }

        private static void WriteIpp(OpexStore ippStore, XmlWriter ProjectXml)
        {
            ProjectXml.WriteStartElement("Ipp");

            foreach (OpexValue oValue in ippStore.Values)
            {
                WriteOpexValue(oValue, ProjectXml);
            }

            ProjectXml.WriteEndElement();
        }

        private static void WriteGhgEmissions(OpexStore ghgEmissionsStore, XmlWriter ProjectXml)
        {
            ProjectXml.WriteStartElement("GhgEmissions");

            foreach (OpexValue oValue in ghgEmissionsStore.Values)
            {
                WriteOpexValue(oValue, ProjectXml);
            }

            ProjectXml.WriteEndElement();
        }

        private static void WriteOpexValue(OpexValue oValue, XmlWriter ProjectXml)
        {
            ProjectXml.WriteStartElement("OpexValue");
            // Type is the numeric enum value of the "Value" property's type, so each OpexValue is
            // expected to hold a property named Value.
            ProjectXml.WriteAttributeString("Type", IntToString((int)oValue.Properties["Value"].Type));

            // Marks values that carry a Year property; otherwise the attribute is absent.
            if (oValue.Properties.ItemExists("Year"))
                ProjectXml.WriteAttributeString("Yearly", "1");

            WriteProperties(oValue.Properties, "Properties", ProjectXml);
            // The optional comment follows the Properties element inside OpexValue.
            WriteUserComment(oValue.UserComment, ProjectXml);
            ProjectXml.WriteEndElement();
        }

        /// <summary>
        /// Called from WriteQFieldDevComponent and calls back into it for each child, so
        /// sub-projects nest to any depth.
        /// </summary>
        public static void WriteSubProject(QFieldDevSubProject SubProject, String SubProjectElement, XmlWriter ProjectXml)
        {
            ProjectXml.WriteStartElement(SubProjectElement);
            ProjectXml.WriteAttributeString("Name", SubProject.Name);

            foreach (var component in SubProject.Components)
            {
                WriteQFieldDevComponent(component, ProjectXml);
            }

            ProjectXml.WriteEndElement();
        }

        private static void WriteComponents(QFieldDevComponent[] ComponentList, XmlWriter ProjectXml)
        {
            ProjectXml.WriteStartElement("Components");

            foreach (QFieldDevComponent component in ComponentList)
            {
                WriteQFieldDevComponent(component, ProjectXml);
            }

            ProjectXml.WriteEndElement();
        }

        /// <summary>
        /// XmlWriter requires attributes before any child content, so all attributes are written
        /// first. The links, property sections, cost sections and sub-projects follow as child
        /// elements.
        /// </summary>
        public static void WriteQFieldDevComponent(QFieldDevComponent Component, XmlWriter ProjectXml)
        {
            ProjectXml.WriteStartElement("Component");

            ProjectXml.WriteAttributeString("Name", Component.Name);
            ProjectXml.WriteAttributeString("Type", Component.ComponentType.ToString());

            var specificType = Component.SpecificType;
            // SpecificType is omitted when it is None.
            if (specificType != SpecificType.None)
            {
                ProjectXml.WriteAttributeString("SpecificType", specificType.ToString());
            }

            var subComponent = Component as QFieldDevSubComponent;
            // Only QFieldDevSubComponent instances get a SubComponentType attribute.
            if (subComponent != null)
            {
                ProjectXml.WriteAttributeString("SubComponentType", subComponent.SubComponentSubType.ToString());
            }

            ProjectXml.WriteAttributeString("ID", Component.ID);

            // Links are stored as ComponentID references only, so a linked component is not
            // serialised again here.
            WriteComponentLinks("InboundLinks", Component.InboundLinks, ProjectXml);
            WriteComponentLinks("OutboundLinks", Component.OutboundLinks, ProjectXml);

            // A component may implement several engine interfaces. Each one it implements adds its
            // own section, in this order.
            var technicalComponent = Component as IQTechnicalEngine;
            if (technicalComponent != null)
            {
                WriteProperties(technicalComponent.Properties, "Properties", ProjectXml);
            }

            var qCostComponent = Component as IQCostEngine;
            if (qCostComponent != null)
            {
                WriteCostValues(qCostComponent.RootCostValue, "CostValues", ProjectXml);
            }

            var decommTechnicalComponent = Component as IQDecommTechnicalEngine;
            if (decommTechnicalComponent != null)
            {
                WriteProperties(decommTechnicalComponent.Properties, "DecommProperties", ProjectXml);
            }

            var qDecommCostComponent = Component as IQDecommCostEngine;
            if (qDecommCostComponent != null)
            {
                WriteCostValues(qDecommCostComponent.RootCostValue, "DecommCostValues", ProjectXml);
            }

            var qDecommDefaultCostComponent = Component as IQDecommDefaultCostEngine;
            if (qDecommDefaultCostComponent != null)
            {
                WriteCostValues(qDecommDefaultCostComponent.RootCostValue, "DecommDefaultCostValues", ProjectXml);
            }

            // Both sub-project kinds can appear on one component; each is written only when
            // present.
            if (Component.SubProject != null)
            {
                WriteSubProject(Component.SubProject, "SubProject", ProjectXml);
            }

            if (Component.DecommSubProject != null)
            {
                WriteSubProject(Component.DecommSubProject, "DecommSubProject", ProjectXml);
            }

            ProjectXml.WriteEndElement();
        }

        private static void WriteComponentLinks(String ElementName, List<QFieldDevComponent> Links, XmlWriter ProjectXml)
        {
            // A null or empty link list writes nothing.
            if (Links == null || Links.Count <= 0)
            {
                return;
            }

            ProjectXml.WriteStartElement(ElementName);

            foreach (QFieldDevComponent link in Links)
            {
                ProjectXml.WriteStartElement("ComponentID");
                ProjectXml.WriteString(link.ID);
                ProjectXml.WriteEndElement();
            }

            ProjectXml.WriteEndElement();
        }

        public static void WriteProperties(QProperties Properties, String PropertiesElement, XmlWriter ProjectXml)
        {
            // The wrapper element is written even when there are no values.
            ProjectXml.WriteStartElement(PropertiesElement);

            foreach (QValue val in Properties)
            {
                WriteQValue(val, ProjectXml);
            }

            ProjectXml.WriteEndElement();
        }

        private static void WriteQValue(QValue Value, XmlWriter ProjectXml)
        {
            ProjectXml.WriteStartElement("QValue");
            ProjectXml.WriteAttributeString("Name", Value.Name);

            QUnitID UnitId = Value.UnitID;

            // Unit is the numeric unit ID and is omitted for None.
            if (UnitId != QUnitID.None)
            {
                ProjectXml.WriteAttributeString("Unit", IntToString((int)UnitId));
            }

            if (Value.IsLocked)
            {
                ProjectXml.WriteAttributeString("Locked", "1");
            }

            // A null value gets Null="1" and no text content; otherwise arrays and scalars are
            // written as text.
            if (Value.IsNull)
            {
                ProjectXml.WriteAttributeString("Null", "1");
            }
            else
            {
                if (Value.IsArray)
                {
                    // Array elements are joined with the "!%*" separator by ArrayToString.
                    ProjectXml.WriteString(ArrayToString(Value.ToArray()));
                }
                else
                {
                    ProjectXml.WriteString(Value.ToString(true));
                }
            }

            // The comment element follows the value text inside the same QValue element.
            WriteUserComment(Value.UserComment, ProjectXml);
            
            ProjectXml.WriteEndElement();
        }

        static private void WriteUserComment(UserComment comment, XmlWriter projectXml)
        {
            // A null comment writes nothing.
            if (comment != null)
            {
                projectXml.WriteStartElement("UserComment");

                projectXml.WriteAttributeString("Author", comment.Author);
                // Invariant culture keeps the date text independent of the machine's regional
                // settings.
                projectXml.WriteAttributeString("LastMod", comment.LastModified.ToString(System.Globalization.CultureInfo.InvariantCulture));

                projectXml.WriteString(comment.CommentText);

                projectXml.WriteEndElement();
            }
        }

        /// <summary>
        /// Joins elements with "!%*" only between items, so an empty array gives "". For example,
        /// {1.5, true, 3} becomes DoubleToString(1.5) + "!%*" + BoolToString(true) + "!%*" +
        /// IntToString(3).
        /// </summary>
        private static String ArrayToString(Array arr)
        {
            String buffer = "";

            long lIndex;

            object[] vals = new object[arr.Length];
            // Copying into object[] boxes each element, so the type tests below work whatever the
            // array's element type is.
            Array.Copy(arr, vals, arr.Length);

            for (lIndex = 0; lIndex < vals.Length; lIndex++)
            {
                if (vals[lIndex] is double)
                {
                    buffer += DoubleToString((double)vals[lIndex]);
                }
                else if (vals[lIndex] is bool)
                {
                    buffer += BoolToString((bool)vals[lIndex]);
                }
                else if (vals[lIndex] is int)
                {
                    buffer += IntToString((int)vals[lIndex]);
                }
                else
                {
                    // Other types use their default string conversion when concatenated.
                    buffer += vals[lIndex];
                }

                if (lIndex != vals.Length - 1)
                {
                    buffer += "!%*";
                }
            }

            return buffer;
        }

        /// <summary>
        /// Gathers locked line items from the whole cost tree into one flat list. If none is
        /// locked, no wrapper element is written.
        /// </summary>
        private static void WriteCostValues(QCostValue RootCostValue, String CostValuesElement, XmlWriter ProjectXml)
        {
            List<QCostValue> lockedCostValues = new List<QCostValue>();

            LockedCostValues(RootCostValue, lockedCostValues);

            if (lockedCostValues.Count > 0)
            {
                ProjectXml.WriteStartElement(CostValuesElement);

                foreach (QCostValue costValue in lockedCostValues)
                {
                    WriteQCostValue(costValue, ProjectXml);
                }

                ProjectXml.WriteEndElement();
            }
        }

        /// <summary>
        /// Depth-first pre-order walk: a parent is added before its line items. A null node ends
        /// that branch.
        /// </summary>
        private static void LockedCostValues(QCostValue CostValue, List<QCostValue> LockedCostValueList)
        {
            if (CostValue != null)
            {
                if (CostValue.LineItemHasLockedValue())
                {
                    LockedCostValueList.Add(CostValue);
                }

                foreach (QCostValue subCostValue in CostValue.LineItems.Values)
                {
                    LockedCostValues(subCostValue, LockedCostValueList);
                }
            }
        }

        /// <summary>
        /// Lock flags come first as attributes, then one child element for each locked field.
        /// Unlocked fields are not stored.
        /// </summary>
        private static void WriteQCostValue(QCostValue CostValue, XmlWriter ProjectXml)
        {
            ProjectXml.WriteStartElement("QCostValue");

            ProjectXml.WriteAttributeString("Name", CostValue.Name);
            QUnit QtyUnit = CostValue.QuantityUnit;
                
            if (QtyUnit != null)
            {
                QUnitID UnitId = QtyUnit.ID;

                if (UnitId != QUnitID.None)
                {
                    ProjectXml.WriteAttributeString("Unit", IntToString((int)UnitId));
                }
            }

            if (CostValue.LockQuantity)
            {
                ProjectXml.WriteAttributeString("LockedQuantity", "1");
            }

            if (CostValue.LockProductivityTerrainFactor)
            {
                ProjectXml.WriteAttributeString("LockedProductivityTerrainFactor", "1");
            }

            if (CostValue.LockManHoursPerUnit)
            {
                ProjectXml.WriteAttributeString("LockedManHoursPerUnit", "1");
            }

            if (CostValue.LockManHourCostTerrainFactor)
            {
                ProjectXml.WriteAttributeString("LockedManHourCostTerrainFactor", "1");
            }

            if (CostValue.LockUnitRatePerManHour)
            {
                ProjectXml.WriteAttributeString("LockedUnitRatePerManHour", "1");
            }

            if (CostValue.LockUnitRate)
            {
                ProjectXml.WriteAttributeString("LockedUnitRate", "1");
            }

            if (CostValue.LockCapexCost)
            {
                ProjectXml.WriteAttributeString("LockedCapexCost", "1");
            }

            if (CostValue.LockCapexPercentage)
            {
                ProjectXml.WriteAttributeString("LockedCapexPc", "1");
            }

            if (CostValue.LockTotal)
            {
                ProjectXml.WriteAttributeString("LockedTotal", "1");
            }

            // The title and unit abbreviation are written whether or not any field is locked.
            ProjectXml.WriteAttributeString("LineItemTitle", CostValue.DisplayName);
            ProjectXml.WriteAttributeString("QuantityUnitAbbr", CostValue.QuantityUnitOfMeasure);

            if (CostValue.LockQuantity)
            {
                // percentages don't have quantity and unit rate
                if (CostValue.Type == QCostValue.QCostValueType.Percentage)
                {
                    ProjectXml.WriteStartElement("Percentage");
                    ProjectXml.WriteString(DoubleToString(CostValue.Percentage));
                    ProjectXml.WriteEndElement();
                }
                else
                {
                    // Quantity and UnitRate are written together for non-percentage items with a
                    // locked quantity.
                    WriteQuantityAndUnitRateQCostValueElements(ProjectXml, CostValue);
                }
            }

            if (CostValue.LockProductivityTerrainFactor)
            {
                ProjectXml.WriteStartElement("ProductivityTerrainFactor");
                ProjectXml.WriteString(DoubleToString(CostValue.ProductivityTerrainFactor));
                ProjectXml.WriteEndElement();
            }

            if (CostValue.LockManHoursPerUnit)
            {
                ProjectXml.WriteStartElement("ManHoursPerUnit");
                ProjectXml.WriteString(DoubleToString(CostValue.ManHoursPerUnit));
                ProjectXml.WriteEndElement();
            }

            if (CostValue.LockManHourCostTerrainFactor)
            {
                ProjectXml.WriteStartElement("ManHourCostTerrainFactor");
                ProjectXml.WriteString(DoubleToString(CostValue.ManHourCostTerrainFactor));
                ProjectXml.WriteEndElement();
            }

            if (CostValue.LockUnitRatePerManHour)
            {
                ProjectXml.WriteStartElement("UnitRatePerManHour");
                ProjectXml.WriteString(DoubleToString(CostValue.UnitRatePerManHour));
                ProjectXml.WriteEndElement();
            }

            // Prevents writing Quantity and UnitRate twice. Locked quantity and unit rate on a
            // non-percentage item were already written above, so this is skipped. A Percentage
            // item or an unlocked quantity with a locked unit rate writes them here.
            if (CostValue.LockUnitRate && !(CostValue.LockQuantity && CostValue.Type != QCostValue.QCostValueType.Percentage))
            {
                WriteQuantityAndUnitRateQCostValueElements(ProjectXml, CostValue);
            }

            if (CostValue.LockCapexCost)
            {
                ProjectXml.WriteStartElement("CapexCost");
                ProjectXml.WriteString(DoubleToString(CostValue.CapexCost));
                ProjectXml.WriteEndElement();
            }

            if (CostValue.LockCapexPercentage)
            {
                ProjectXml.WriteStartElement("CapexPc");
                ProjectXml.WriteString(DoubleToString(CostValue.CapexPercentage));
                ProjectXml.WriteEndElement();
            }

            if (CostValue.LockTotal)
            {
                ProjectXml.WriteStartElement("Total");
                // The locked total is taken from the CostValue property.
                ProjectXml.WriteString(DoubleToString(CostValue.CostValue));
                ProjectXml.WriteEndElement();
            }

            // Comments for each column follow all value elements.
            WriteCostValueComments(ProjectXml, CostValue.UserComments);

            ProjectXml.WriteEndElement();
        }

        private static void WriteCostValueComments(XmlWriter ProjectXml, CostValueUserCommentDictionary userComments)
        {
            foreach (var item in userComments)
            {
                // Item1 is the column and Item2 is its comment.
                WriteCostValueComment(ProjectXml, item.Item1, item.Item2);
            }
        }

        private static void WriteCostValueComment(XmlWriter ProjectXml, CostValueUserCommentColumn userCommentType, UserComment userComment)
        {
            ProjectXml.WriteStartElement("ElementCostValueComment");
            // The ID is the column's numeric enum value.
            ProjectXml.WriteAttributeString("ID", ((int) userCommentType).ToString());
            // A null comment leaves an element carrying only its ID.
            WriteUserComment(userComment, ProjectXml);
            ProjectXml.WriteEndElement();
        }

        private static void WriteQuantityAndUnitRateQCostValueElements(XmlWriter ProjectXml, QCostValue CostValue)
        {
            ProjectXml.WriteStartElement("Quantity");
            ProjectXml.WriteString(DoubleToString(CostValue.Quantity));
            ProjectXml.WriteEndElement();

            ProjectXml.WriteStartElement("UnitRate");
            ProjectXml.WriteString(DoubleToString(CostValue.UnitRate));
            ProjectXml.WriteEndElement();
        }

        /// <summary>
        /// These helpers route all numbers through PersistanceUtilities so that each one uses a
        /// single shared text format.
        /// </summary>
        private static String DoubleToString(double Value)
        {
            return PersistanceUtilities.DoubleToString(Value);
        }

        private static String BoolToString(bool Value)
        {
            return PersistanceUtilities.BoolToString(Value);
        }

        private static String IntToString(int Value)
        {
            return PersistanceUtilities.IntToString(Value);
        }
    }
}
