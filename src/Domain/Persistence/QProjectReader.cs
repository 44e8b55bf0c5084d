/*
 * Loads a saved user-defined component from an XML file into an existing QFieldDevComponent. The
 * file is parsed three times: once as a DOM to find the root's QTE and QCE children, and twice
 * with fresh forward-only readers that each stop at the first Properties or SubProject element.
 * The steps run in a fixed order: technical-engine values, then properties, then sub-projects,
 * then the cost tree. Cost line items are matched by name against the component's existing cost
 * tree, and saved items with no match are skipped together with their children.
 */
using System;
using System.Globalization;
using System.IO;
using System.Xml;
using RalnoTo.Questor.Core;
using RalnoTo.Questor.Domain;
using RalnoTo.Questor.Domain.Component;
using RalnoTo.Questor.Domain.Lineup.Base;

namespace RalnoTo.Questor.Domain.Persistence
{
	public class QProjectReader
	{
		#region Public Methods

		public void ReadUserDefinedComponent(string xmlPath, QFieldDevComponent udc)
		{
			var xmlDoc = new XmlDocument();
			// With no resolver, Load fetches no external DTDs or entities referenced by the file.
			xmlDoc.XmlResolver = null;
			xmlDoc.Load(xmlPath);
			// These XPath names match only direct children of the root element.
			XmlNode xmlnodQte = xmlDoc.DocumentElement.SelectSingleNode("QTE");
			XmlNode xmlnodQce = xmlDoc.DocumentElement.SelectSingleNode("QCE");
			if (xmlnodQte != null)
			{
				// When a QTE node is present, udc must implement IQTechnicalEngine, because the
				// callee uses qte without a null check.
				ReadQTechnicalEngine(udc as IQTechnicalEngine, xmlnodQte);
			}

			XmlReaderSettings settings = new XmlReaderSettings
			{
				IgnoreComments = true, 
				IgnoreProcessingInstructions = true, 
				IgnoreWhitespace = true
			};
			// Each scan gets its own reader because a scan stops partway through the file, and a
			// fresh reader starts again at the top. This lets SubProject be found even if it comes
			// before Properties.
			using (XmlReader readerElements = XmlReader.Create(xmlPath, settings))
			{
				ReadTechnicalData(udc, readerElements);
			}
			using (XmlReader readerElements = XmlReader.Create(xmlPath, settings))
			{
				ReadSubProjects(udc, readerElements);
			}
			if (xmlnodQce != null)
			{
				ReadQCostEngine(udc as IQCostEngine, udc as IQTechnicalEngine, xmlnodQce);
			}
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Only children whose element name is an existing property are applied; other names are
		/// ignored. The unit is changed before parsing so the text is read in the saved unit. For
		/// example, &lt;Length Unit="3" Lock="true"&gt;12.5&lt;/Length&gt; calls
		/// ChangeUnit((QUnitID)3), then Parse("12.5"), then sets IsLocked to true. A missing Unit
		/// or a Unit of "0" keeps the current unit. The text "NULL" leaves the value unchanged. A
		/// missing Lock attribute unlocks the property.
		/// </summary>
		private static void ReadQTechnicalEngine(IQTechnicalEngine qte, XmlNode xmlnodQTE)
		{
			foreach (XmlNode node in xmlnodQTE.ChildNodes)
			{
				string strPropertyName = node.Name;
				if (qte.Properties.ItemExists(strPropertyName))
				{
					QValue val = qte.Properties[strPropertyName];
					int iUnit = 0;
					string strUnit = GetAttributeValue((XmlElement) node, "Unit");
					if (strUnit != string.Empty)
					{
						iUnit = Convert.ToInt32(strUnit, CultureInfo.InvariantCulture);
					}

					bool lockProperty = false;
					string StrLock = GetAttributeValue((XmlElement) node, "Lock");
					if (StrLock != string.Empty)
					{
						lockProperty = Convert.ToBoolean(StrLock, CultureInfo.InvariantCulture);
					}

					if (iUnit != 0)
					{
						val.ChangeUnit((QUnitID)iUnit);
					}
					if ((node != null) && (node.InnerText != "NULL"))
					{
						val.Parse(node.InnerText, true);
					}
					val.IsLocked = lockProperty;
				}
			}
		}


		/// <summary>
		/// Does nothing for components that do not implement IQTechnicalEngine. Only the first
		/// Properties element in document order is read, at any depth.
		/// </summary>
		private static void ReadTechnicalData(QFieldDevComponent udcComponent, XmlReader udcComponentXmlReader)
		{
			var tmpQte = udcComponent as IQTechnicalEngine;
			if (tmpQte != null)
			{
				while (udcComponentXmlReader.Read())
				{
					if (udcComponentXmlReader.NodeType == XmlNodeType.Element &&
					    udcComponentXmlReader.Name == "Properties")
					{
						// The subtree reader is limited to this element, and the break ends the
						// outer scan.
						using (XmlReader reader = udcComponentXmlReader.ReadSubtree())
						{
							QProjectReader2.ReadProperties(tmpQte.Properties,
							                               udcComponent as IVersionCompatibilityMissingQValue, reader);
						}
						break;
					}
				}
			}
		}


		/// <summary>
		/// Mirrors ReadTechnicalData, but handles the first SubProject element and only for
		/// IContainerComponent.
		/// </summary>
		private static void ReadSubProjects(QFieldDevComponent udcComponent, XmlReader udcComponentXmlReader)
		{
			if (udcComponent is IContainerComponent)
			{
				while (udcComponentXmlReader.Read())
				{
					if (udcComponentXmlReader.NodeType == XmlNodeType.Element &&
					    udcComponentXmlReader.Name == "SubProject")
					{
						using (XmlReader reader = udcComponentXmlReader.ReadSubtree())
						{
							QProjectReader2.ReadSubProject(udcComponent, reader);
						}
						break;
					}
				}
			}
		}


		private void ReadQCostEngine(IQCostEngine qce, IQTechnicalEngine qte, XmlNode xmlnodQCE)
		{
			// Each top-level LineItem starts matching again from the root cost value.
			foreach (XmlNode genericNode in xmlnodQCE.ChildNodes)
			{
				if (genericNode.Name == "LineItem")
				{
					QCostValue costItem = qce.RootCostValue;
					LineItems(ref costItem, (XmlElement) genericNode);
				}
			}
		}


		/// <summary>
		/// A "TotalCost" item writes onto qcvalMain itself; any other name is looked up among
		/// qcvalMain's line items. For example, &lt;LineItem Name="TotalCost"&gt; containing
		/// &lt;LineItem Name="Labour"&gt; sets the root cost and then updates
		/// root.LineItems["Labour"]. An unmatched name skips that item's whole subtree. Every
		/// matched item needs a Cost child.
		/// </summary>
		private void LineItems(ref QCostValue qcvalMain, XmlElement xmlLineItem)
		{
			string strLineItemName = GetAttributeValue(xmlLineItem, "Name");
			QCostValue qcval = null;
			if (strLineItemName == "TotalCost")
			{
				qcvalMain.CostValue = Convert.ToDouble(xmlLineItem.SelectSingleNode("Cost").InnerText,
				                                       CultureInfo.InvariantCulture);
				qcval = qcvalMain;
			}
			else
			{
				qcval = (QCostValue) qcvalMain.LineItems[strLineItemName];
				if (qcval != null)
				{
					qcval.CostValue = Convert.ToDouble(xmlLineItem.SelectSingleNode("Cost").InnerText,
					                                   CultureInfo.InvariantCulture);

					if (xmlLineItem.SelectSingleNode("DisplayName") != null)
					{
						qcval.DisplayName = xmlLineItem.SelectSingleNode("DisplayName").InnerText;
					}
					// Imported, Calculated and OpExCalc items take only Cost and DisplayName.
					// Manual items must also have Quantity and UnitRate children, and Percentage
					// items must have Percentage and PercentageOf children. Other types get
					// nothing more.
					switch (qcval.Type)
					{
						case QCostValue.QCostValueType.Imported:
						case QCostValue.QCostValueType.Calculated:
						case QCostValue.QCostValueType.OpExCalc:
							break;

						case QCostValue.QCostValueType.Manual:
							qcval.Quantity = Convert.ToDouble(xmlLineItem.SelectSingleNode("Quantity").InnerText,
							                                  CultureInfo.InvariantCulture);
							qcval.LockQuantity = false;

							string strLockQ = GetAttributeValue((XmlElement) xmlLineItem.SelectSingleNode("Quantity"), "Lock");
							if (strLockQ != string.Empty)
							{
								qcval.LockQuantity = Convert.ToBoolean(strLockQ, CultureInfo.InvariantCulture);
							}

							qcval.UnitRate = Convert.ToDouble(xmlLineItem.SelectSingleNode("UnitRate").InnerText,
							                                  CultureInfo.InvariantCulture);
							qcval.LockUnitRate = false;

							string strLockUR = GetAttributeValue((XmlElement) xmlLineItem.SelectSingleNode("UnitRate"), "Lock");
							if (strLockUR != string.Empty)
							{
								qcval.LockUnitRate = Convert.ToBoolean(strLockUR, CultureInfo.InvariantCulture);
							}

							string strUOM = GetAttributeValue((XmlElement) xmlLineItem.SelectSingleNode("Quantity"), "Unit");
							if (strUOM != string.Empty)
							{
								qcval.QuantityUnitOfMeasure = strUOM;
							}

							qcval.UserComments[CostValueUserCommentColumn.Quantity] = null;
							qcval.UserComments[CostValueUserCommentColumn.UnitRate] = null;
							break;

						case QCostValue.QCostValueType.Percentage:
							qcval.Percentage = Convert.ToDouble(xmlLineItem.SelectSingleNode("Percentage").InnerText,
							                                    CultureInfo.InvariantCulture);
							qcval.LockQuantity = false;

							// The Percentage lock is stored in LockQuantity.
							string strLockP = GetAttributeValue((XmlElement) xmlLineItem.SelectSingleNode("Percentage"), "Lock");
							if (strLockP != string.Empty)
							{
								qcval.LockQuantity = Convert.ToBoolean(strLockP, CultureInfo.InvariantCulture);
							}

							qcval.PercentageOf = xmlLineItem.SelectSingleNode("PercentageOf").InnerText;
							qcval.UserComments[CostValueUserCommentColumn.Quantity] = null;
							break;
					}
				}
			}

			if (qcval != null)
			{
				foreach (XmlElement xeChild in xmlLineItem.SelectNodes("LineItem"))
				{
					LineItems(ref qcval, xeChild);
				}
			}
		}


		/// <summary>
		/// Returns "" for a missing attribute, so callers treat an absent attribute and an empty
		/// one the same way.
		/// </summary>
		internal static string GetAttributeValue(XmlElement xmlelt, string sAttributeName)
		{
			XmlNode attNode = xmlelt.Attributes.GetNamedItem(sAttributeName);
			if (attNode == null)
			{
				return "";
			}
			else
			{
				return attNode.Value;
			}
		}

		#endregion
	}
}
