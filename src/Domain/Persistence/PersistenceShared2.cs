/*
 * Holds the names of XML elements and attributes, plus the two text values used for booleans, as
 * compile-time constants. Because of this, every reader and writer of the project format spells
 * them the same way. The names cover project structure, components and their links, properties and
 * comments, cost values and their fields, lock flags and opex settings. Each value is the name as
 * it appears in stored data, so editing one changes the format, and the new name would no longer
 * match names already written to existing files.
 */
using System;
using System.ComponentModel;
using RalnoTo.Common.Persistence;
using RalnoTo.Common.Persistence.Store;
using RalnoTo.Questor.Core;
using IO = System.IO;
using RalnoTo.Questor.Domain.Components;
using RalnoTo.Questor.Domain.Opex;

namespace RalnoTo.Questor.Domain.Persistence
{
	/// <summary>
	/// Contains all shared constants used by the PersistenceManager
	/// </summary>
	internal class PersistenceShared2
	{
        public const string ElementProject = "Project";
        public const string ElementProjectVersion = "Version";
        public const string ElementTopLeft = "TopLeft";

        public const string ElementFieldLevel = "FieldLevel";
		public const string ElementSubProject = "SubProject";

		public const string ElementDecommSubProject = "DecommSubProject";
        public const string ElementComponents = "Components";
		public const string ElementComponent = "Component";
		public const string ElementInboundLinks = "InboundLinks";
		public const string ElementOutboundLinks = "OutboundLinks";
		public const string ElementComponentID = "ComponentID";

		public const string ElementProperties = "Properties";
		public const string ElementDecommProperties = "DecommProperties";
		public const string ElementUserComment = "UserComment";
		/// <summary>
		/// The stored name repeats the Element prefix, unlike the constants around it, and it must
		/// stay exactly as written to match existing data.
		/// </summary>
		public const string ElementCostValueComment = "ElementCostValueComment";
		public const string ElementQValue = "QValue";

		public const string ElementCostValues = "CostValues";
		public const string ElementDecommCostValues = "DecommCostValues";
		/// <summary>
		/// The constant name and its value put the words in a different order: code refers to
		/// ElementDefaultDecommCostValues, while stored data contains DecommDefaultCostValues.
		/// </summary>
		public const string ElementDefaultDecommCostValues = "DecommDefaultCostValues";

		public const string ElementQCostValue = "QCostValue";
		public const string ElementQuantity = "Quantity";
		public const string ElementProductivityTerrainFactor = "ProductivityTerrainFactor";
		public const string ElementManHoursPerUnit = "ManHoursPerUnit";
		public const string ElementManHours = "ManHours";
		public const string ElementManHourCostTerrainFactor = "ManHourCostTerrainFactor";
		public const string ElementUnitRatePerManHour = "UnitRatePerManHour";
		public const string ElementUnitRate = "UnitRate";
		public const string ElementTotal = "Total";
		public const string ElementPercentage = "Percentage";
		public const string ElementCapexCost = "CapexCost";
		public const string ElementCapexPc = "CapexPc";
		public const string ElementOwnersCost = "OwnersCost";
		public const string ElementProjectCost = "ProjectCost";
		public const string ElementProjectCostItem = "ProjectCostItem";
		public const string ElementPreSanctionCosts = "PreSanctionCosts";
		public const string ElementPostSanctionCosts = "PostSanctionCosts";
		public const string ElementContingency = "Contingency";
		public const string ElementOpex = "Opex";
		public const string ElementOpexValue = "OpexValue";
		public const string ElementIpp = "Ipp";

		public const string ElementGhgEmissions = "GhgEmissions";

		public const string AttributeName = "Name";
		public const string AttributeType = "Type";
		public const string AttributeSpecificType = "SpecificType";
		public const string AttributeSubComponentType = "SubComponentType";
		public const string AttributeID = "ID";
		public const string AttributeUnit = "Unit";
		public const string AttributeLocked = "Locked";
		public const string AttributeNull = "Null";
		public const string AttributeUserCommentAuthor = "Author";
		public const string AttributeUserCommentLastMod = "LastMod";
		/// <summary>
		/// Each Locked attribute name here pairs by name with one of the cost field element names
		/// above.
		/// </summary>
		public const string AttributeLockedQuantity = "LockedQuantity";
		public const string AttributeLockedProductivityTerrainFactor = "LockedProductivityTerrainFactor";
		public const string AttributeLockedManHoursPerUnit = "LockedManHoursPerUnit";
		public const string AttributeLockedManHours = "LockedManHours";
		public const string AttributeLockedManHourCostTerrainFactor = "LockedManHourCostTerrainFactor";
		public const string AttributeLockedUnitRatePerManHour = "LockedUnitRatePerManHour";
		public const string AttributeLockedUnitRate = "LockedUnitRate";
		public const string AttributeLockedTotal = "LockedTotal";
		public const string AttributeLineItemTitle = "LineItemTitle";
		public const string AttributeLockedCapexCost = "LockedCapexCost";
		public const string AttributeLockedCapexPc = "LockedCapexPc";
		public const string AttributeQuantityUnitAbbr = "QuantityUnitAbbr";
        /// <summary>
        /// Has the same value as AttributeType, so both produce an attribute called Type.
        /// </summary>
        public const string AttributeOpexValueType = "Type";
        public const string AttributeOpexValueYearly = "Yearly";

		/// <summary>
		/// Booleans are stored as these one-character strings rather than as true and false.
		/// </summary>
		public const string ValueTrue = "1";
		public const string ValueFalse = "0";
	}
}
