/*
 * Two fixed categories, time and length, are built once; in each, the first unit has factor 1 and
 * is the base. Unit searches all categories for an ID. SaveUserSet writes each category's current
 * unit, and LoadUnitSet reads them back. Categories are written by enum name and units by number.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace RalnoTo.Questor.Core.Unit
{
    /// <summary>
    /// The unit categories, and the user's unit set: the unit chosen for each category.
    /// </summary>
    public static class QUnitDatabase
    {
        /// <summary>
        /// A year of 365.25 days makes a month 365.25 / 12 = 30.4375 days.
        /// </summary>
        private const double DaysPerYear = 365.25;

        /// <summary>
        /// For example, Year.ToBase(2) gives 730.5 days, and Kilometre.FromBase(1500) gives 1.5.
        /// </summary>
        private static readonly Dictionary<CoreUnitCategoryID, QUnitCategory> _categories = new Dictionary<CoreUnitCategoryID, QUnitCategory>
        {
            { CoreUnitCategoryID.Time, new QUnitCategory(CoreUnitCategoryID.Time, new QUnit(QUnitID.Day, 1), new QUnit(QUnitID.Month, DaysPerYear / 12), new QUnit(QUnitID.Year, DaysPerYear)) },
            { CoreUnitCategoryID.Length, new QUnitCategory(CoreUnitCategoryID.Length, new QUnit(QUnitID.Metre, 1), new QUnit(QUnitID.Kilometre, 1000), new QUnit(QUnitID.Foot, 0.3048)) }
        };

        public static QUnitCategory Category(CoreUnitCategoryID id)
        {
            // An ID that has no category throws KeyNotFoundException.
            return _categories[id];
        }

        public static QUnit Unit(QUnitID id)
        {
            // The first category holding the ID wins; an ID in no category, such as None, gives
            // null.
            foreach (QUnitCategory category in _categories.Values)
            {
                QUnit unit = category.Unit(id);
                if (unit != null)
                {
                    return unit;
                }
            }
            return null;
        }

        public static void SaveUserSet(string fileName)
        {
            XElement unitSet = new XElement("UnitSet");
            foreach (QUnitCategory category in _categories.Values)
            {
                // An enum passed to XAttribute is written by its name (e.g. "Time"), and the unit
                // is cast so that it is written as a number.
                unitSet.Add(new XElement("Category", new XAttribute("ID", category.ID), new XAttribute("Unit", (int)category.CurrentUnit.ID)));
            }
            unitSet.Save(fileName);
        }

        public static void LoadUnitSet(string fileName)
        {
            foreach (XElement element in XElement.Load(fileName).Elements("Category"))
            {
                // Enum.Parse accepts a name or a number; an ID with no category then throws
                // KeyNotFoundException at the lookup below.
                CoreUnitCategoryID id = (CoreUnitCategoryID)Enum.Parse(typeof(CoreUnitCategoryID), (string)element.Attribute("ID"));
                // The unit must belong to this category; an unknown unit ID leaves the current
                // unit in place, and a missing Unit attribute throws on the int cast.
                QUnit unit = _categories[id].Unit((QUnitID)(int)element.Attribute("Unit"));
                if (unit != null)
                {
                    _categories[id].CurrentUnit = unit;
                }
            }
        }
    }
}
