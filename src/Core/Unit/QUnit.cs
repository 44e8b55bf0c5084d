using System.Collections.Generic;

namespace RalnoTo.Questor.Core
{
    /// <summary>
    /// Identifies a unit; the values are persisted as numbers.
    /// </summary>
    public enum QUnitID
    {
        None = 0,
        Day = 1,
        Month = 2,
        Year = 3,
        Metre = 4,
        Kilometre = 5,
        Foot = 6
    }

    public enum CoreUnitCategoryID
    {
        Time = 1,
        Length = 2
    }

    /// <summary>
    /// A unit of a category: Factor is the number of base units in one of this unit.
    /// </summary>
    public class QUnit
    {
        private QUnitID _id;
        private double _factor;

        public QUnit(QUnitID id, double factor)
        {
            _id = id;
            _factor = factor;
        }

        public QUnitID ID
        {
            get { return _id; }
        }

        public double ToBase(double value)
        {
            return value * _factor;
        }

        public double FromBase(double value)
        {
            return value / _factor;
        }
    }

    /// <summary>
    /// A category of units; the first unit is the base unit in which values are held, CurrentUnit the one
    /// the user has chosen for it.
    /// </summary>
    public class QUnitCategory
    {
        private CoreUnitCategoryID _id;
        private List<QUnit> _units;
        private QUnit _currentUnit;

        public QUnitCategory(CoreUnitCategoryID id, params QUnit[] units)
        {
            _id = id;
            _units = new List<QUnit>(units);
            _currentUnit = units[0];
        }

        public CoreUnitCategoryID ID
        {
            get { return _id; }
        }

        public IEnumerable<QUnit> AllowedUnits
        {
            get { return _units; }
        }

        public QUnit CurrentUnit
        {
            get { return _currentUnit; }
            set { _currentUnit = value; }
        }

        public QUnit Unit(QUnitID id)
        {
            return _units.Find(unit => unit.ID == id);
        }
    }
}
