/*
 * Saves a single user-defined component to its own XML file. WriteUserDefinedComponent opens the
 * file and writes a QFDC root with identity attributes. What follows depends on which engine
 * interfaces the component implements: a legacy property block, the full property set, its
 * sub-project and a recursive tree of cost line items. The legacy block holds only ghosting
 * properties and the alias, with one element per value. QProjectWriter2 writes the full properties
 * and the sub-project, while the cost tree is written here.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Xml;

using RalnoTo.Questor.Core;
using RalnoTo.Questor.Core.Application;
using RalnoTo.Questor.Core.Persistence;
using RalnoTo.Questor.Domain.API.Persistence;
using RalnoTo.Questor.Domain.API.Project;
using RalnoTo.Questor.Domain.API.WorkFlows;
using RalnoTo.Questor.Domain.Component;
using RalnoTo.Questor.Domain.Project;
using RalnoTo.Questor.Domain.Scheduling;

using log4net;

namespace RalnoTo.Questor.Domain.Persistence
{
    public static class QProjectWriter
    {
        public static void WriteUserDefinedComponent(QFieldDevComponent udc, string xmlPath, string name)
        {
            // Regasification and LNG tank components have ForceCoster called before anything is
            // read from them.
            if (udc.ComponentType == ComponentType.REGASIFICATION ||
                udc.ComponentType == ComponentType.LNG_TANK)
                udc.ForceCoster();

            // UnicodeEncoding(false, true, true) gives little-endian UTF-16 with a byte-order
            // mark, throwing on invalid characters.
            XmlWriterSettings udcSettings = new XmlWriterSettings
                                                {
                                                    Indent = true,
                                                    Encoding = new UnicodeEncoding(false, true, true)
                                                };

            using (XmlWriter udcWriter = XmlWriter.Create(xmlPath, udcSettings))
            {
                // Passing true marks the XML declaration standalone="yes".
                udcWriter.WriteStartDocument(true);
                udcWriter.WriteWhitespace(Environment.NewLine);

                udcWriter.WriteStartElement("QFDC"); // UDC container
                udcWriter.WriteAttributeString("ID", udc.ID);
                udcWriter.WriteAttributeString("UdcVersion", ApplicationInfo.VersionTextFull);
                udcWriter.WriteAttributeString("CreatedBy", "Questor");
                udcWriter.WriteAttributeString("Name", name);

                // The legacy QTE block is written before the full Properties element; both appear
                // only for components with a technical engine.
                IQTechnicalEngine IQTE = udc as IQTechnicalEngine;
                if (IQTE != null)
                {
                    WriteOldQProperties(udc, "QTE", udcWriter);
                    QProjectWriter2.WriteProperties(IQTE.Properties, "Properties", udcWriter);
                }

                if (udc.SubProject != null)
                    QProjectWriter2.WriteSubProject(udc.SubProject, "SubProject", udcWriter);

                // Cost data comes last, after the properties and sub-project, under a QCE element
                // carrying the same name as the root.
                IQCostEngine IQCE = udc as IQCostEngine;
                if (IQCE != null)
                    WriteQCEFragment(udcWriter, IQCE, name);
                udcWriter.WriteEndElement();
            }
        }

        /// <summary>
        /// Collects every property value that any of the capex, decommissioning or opex ghosting
        /// checks recognises, plus the Alias value when present, and writes them under
        /// propertiesElement. The element's Name attribute comes from udc.Alias rather than from
        /// the Alias QValue.
        /// </summary>
        private static void WriteOldQProperties(QFieldDevComponent udc, string propertiesElement, XmlWriter ProjectXml)
        {
            IQTechnicalEngine IQTE = udc as IQTechnicalEngine;
            if (IQTE != null)
            {
                List<QValue> writeValues = new List<QValue>();
                QProperties qp = IQTE.Properties;

                /* At the moment we need (for QF backwards compatibility) to write:
                 * all ghosting properties
                 * qValue for Alias
                 */
                foreach (QValue qv in qp)
                {
                    if (udc.IsCapexGhostingProperty(qv.Name))
                    {
                        writeValues.Add(qv);
                    }
                    if (udc.IsDecommGhostingProperty(qv.Name))
                    {
                        writeValues.Add(qv);
                    }
                    if (udc.IsOpexGhostingProperty(qv.Name))
                    {
                        writeValues.Add(qv);
                    }
                }
                // The Alias value is added only when the property set has one; otherwise only the
                // ghosting values are written.
                QValue aliasQV = qp["Alias"];
                string alias = udc.Alias;
                if (aliasQV != null)
                    writeValues.Add(aliasQV);

                ProjectXml.WriteStartElement(propertiesElement);
                ProjectXml.WriteAttributeString("Name", alias);
                ProjectXml.WriteComment("Only used for backwards compatibility. Older versions will read this data.");
                foreach (QValue qv in writeValues)
                {
                    WriteOldQProperty(qv, ProjectXml);
                }
                ProjectXml.WriteEndElement();
            }
        }

        /// <summary>
        /// The element is named after the QValue, so each name must be a valid XML name. Lock is
        /// written only for locked values. NULL is written for a null value, and text and boolean
        /// values then replace it with their text or True/False; any other non-null value is
        /// written as empty content.
        /// </summary>
        private static void WriteOldQProperty(QValue qValue, XmlWriter ProjectXml)
        {
            ProjectXml.WriteStartElement(qValue.Name);
            if (qValue.IsLocked)
            {
                ProjectXml.WriteAttributeString("Lock", "True");
            }
            string valueString = "";
            if (qValue.IsNull)
            {
                valueString = "NULL";
            }
            if (qValue.IsText)
            {
                valueString = qValue.ToString();
            }
            else if (qValue.IsBoolean)
            {
                valueString = (qValue.ToBoolean()) ? "True" : "False";
            }
            ProjectXml.WriteString(valueString);
            ProjectXml.WriteEndElement();
        }

        /// <summary>
        /// Only the children of RootCostValue become LineItem elements; the root itself adds no
        /// element of its own.
        /// </summary>
        private static void WriteQCEFragment(XmlWriter writer, IQCostEngine qce, string name)
        {
            writer.WriteStartElement("QCE");
            writer.WriteAttributeString("Name", name);

            WriteLineItems(writer, qce.RootCostValue);

            writer.WriteEndElement(); // Matches QCE
        }

        /// <summary>
        /// Recursively write &lt;LineItem&gt; elements to an XmlWriter.
        /// </summary>
        /// <param name="writer">The XmlWriter with which to output the data.</param>
        /// <param name="qcvalMain">The parent QCostValue (with child items) from which to retrieve data.</param>
        private static void WriteLineItems(XmlWriter writer, QCostValue qcvalMain)
        {
            // Items are written in key enumeration order, each LineItem taking its key as Name;
            // the recursion goes as deep as the cost tree is nested.
            foreach (string child in qcvalMain.LineItems.Keys)
            {
                QCostValue qc = (QCostValue)qcvalMain.LineItems[child];
                writer.WriteStartElement("LineItem");
                writer.WriteAttributeString("Name", child);

                writer.WriteStartElement("Cost");
                writer.WriteString(qc.CostValue.ToString(CultureInfo.InvariantCulture));
                writer.WriteEndElement(); // Matches Cost

                // Subtotals are written without a DisplayName.
                if (qc.Type != QCostValue.QCostValueType.Subtotal)
                {
                    writer.WriteStartElement("DisplayName");
                    writer.WriteString(qc.DisplayName);
                    writer.WriteEndElement(); // Matches DisplayName
                }

                // A line item with children is written only as a container of nested LineItems;
                // quantity, rate and percentage data are written only for leaves.
                if (qc.LineItems.Count > 0)
                {
                    WriteLineItems(writer, qc);
                }
                else switch (qc.Type)
                    {
                        // Lock is written only when true, so its value is always True.
                        case QCostValue.QCostValueType.Basic:
                            writer.WriteStartElement("Quantity");
                            if (qc.LockQuantity)
                            {
                                writer.WriteAttributeString("Lock", qc.LockQuantity.ToString(CultureInfo.InvariantCulture));
                            }
                            writer.WriteAttributeString("Unit", qc.QuantityUnitOfMeasure.ToString());
                            writer.WriteString(qc.Quantity.ToString(CultureInfo.InvariantCulture));
                            writer.WriteEndElement(); // Matches Quantity

                            writer.WriteStartElement("UnitRate");
                            if (qc.LockUnitRate)
                            {
                                writer.WriteAttributeString("Lock", qc.LockUnitRate.ToString(CultureInfo.InvariantCulture));
                            }
                            writer.WriteString(qc.UnitRate.ToString(CultureInfo.InvariantCulture));
                            writer.WriteEndElement(); // Matches UnitRate
                            break;
                        // Indicator leaves hold a percentage of another item, named by
                        // PercentageOf, instead of a quantity and rate; leaves of other types
                        // write nothing beyond Cost and DisplayName.
                        case QCostValue.QCostValueType.Indicator:
                            writer.WriteStartElement("Percentage");
                            if (qc.LockQuantity)
                            {
                                writer.WriteAttributeString("Lock", qc.LockQuantity.ToString(CultureInfo.InvariantCulture));
                            }
                            writer.WriteString(qc.Percentage.ToString(CultureInfo.InvariantCulture));
                            writer.WriteEndElement(); // Matches Percentage

                            writer.WriteStartElement("PercentageOf");
                            writer.WriteString(qc.PercentageOf);
                            writer.WriteEndElement(); // Matches PercentageOf
                            break;
                    }
                writer.WriteEndElement(); // Matches LineItem
            }
        }
    }
}
