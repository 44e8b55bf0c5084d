/*
 * Holds lock flags next to the values they protect; QCostValue.Apply copies a value only when its
 * flag is set. A null or empty DisplayName or QuantityUnitOfMeasure is not applied, and a Unit of
 * 0 (None) leaves the unit unchanged.
 */
using RalnoTo.Common.Persistence;

namespace RalnoTo.Questor.Core
{
    /// <summary>
    /// The persisted form of a cost line item that has a locked value; QCostValue.UpdateCosts puts it back by name.
    /// </summary>
    public class QCostValueProxy : IPersistable
    {
        /// <summary>
        /// Comments keyed by column; Apply copies each pair into the item's own comments.
        /// </summary>
        private CostValueUserCommentDictionary _userComments = new CostValueUserCommentDictionary();

        public string Name { get; set; }
        public string DisplayName { get; set; }
        public bool LockedQuantity { get; set; }
        public bool LockedProductivityTerrainFactor { get; set; }
        public bool LockedManHoursPerUnit { get; set; }
        public bool LockedManHourCostTerrainFactor { get; set; }
        public bool LockedUnitRatePerManHour { get; set; }
        public bool LockedTotalCost { get; set; }
        public bool LockedUnitRate { get; set; }
        public bool LockedCapexCost { get; set; }
        public bool LockedCapexPc { get; set; }
        public string QuantityUnitOfMeasure { get; set; }
        /// <summary>
        /// Holds a QUnitID as its number; 0 means the item's unit is left as it is.
        /// </summary>
        public int Unit { get; set; }
        public double Quantity { get; set; }
        public double ProductivityTerrainFactor { get; set; }
        public double ManHoursPerUnit { get; set; }
        public double ManHours { get; set; }
        public double ManHourCostTerrainFactor { get; set; }
        public double UnitRatePerManHour { get; set; }
        public double UnitRate { get; set; }
        public double CapexCost { get; set; }
        public double CapexPc { get; set; }
        public double Cost { get; set; }
        /// <summary>
        /// Restored only for percentage items, and only under LockedQuantity, since Percentage has
        /// no lock of its own.
        /// </summary>
        public double Percentage { get; set; }

        public CostValueUserCommentDictionary UserComments
        {
            get { return _userComments; }
        }
    }
}
