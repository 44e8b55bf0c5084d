using RalnoTo.Questor.Core;
using RalnoTo.Questor.Core.Unit;

namespace RalnoTo.Questor.DataAccess
{
    public static class CoreUnitDatabase
    {
        /// <summary>
        /// Converts a value of a category from one of its units to another.
        /// </summary>
        public static double Convert(CoreUnitCategoryID category, QUnitID fromUnit, QUnitID toUnit, double value)
        {
            QUnitCategory units = QUnitDatabase.Category(category);
            return units.Unit(toUnit).FromBase(units.Unit(fromUnit).ToBase(value));
        }
    }
}
