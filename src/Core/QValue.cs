/*
 * Holds one named, typed value and converts it between text, numbers and arrays. QValue keeps
 * reals in the base unit of its unit category and converts them through its own QUnit only when
 * text is written or read, while QEnumOptions maps enum numbers to display names. ToString and
 * Parse are paired: their invariant forms are what persistence writes and reads, and both convert
 * reals with the unit current at the time, so the unit must be restored with ChangeUnit before
 * persisted text is parsed. Arrays travel as one string whose items are joined by ArraySeparator.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using RalnoTo.Questor.Core.Unit;

namespace RalnoTo.Questor.Core
{
    /// <summary>
    /// The kinds of value a QValue holds; persisted as numbers.
    /// </summary>
    public enum QValueType
    {
        Real = 0,
        Integer = 1,
        Text = 2,
        Boolean = 3,
        Enum = 4,
        /// <summary>
        /// IsArray counts every kind from RealArray upward as an array, so the array kinds must
        /// stay last.
        /// </summary>
        RealArray = 5,
        IntegerArray = 6,
        TextArray = 7,
        BooleanArray = 8
    }

    /// <summary>
    /// The options of an enumerated QValue, by number and display name.
    /// </summary>
    public class QEnumOptions
    {
        private SortedList<int, string> _options = new SortedList<int, string>();

        public QEnumOptions(params string[] names)
        {
            // Options are numbered by position from 0, so reordering the names changes which
            // number stands for which option.
            for (int i = 0; i < names.Length; i++)
            {
                _options.Add(i, names[i]);
            }
        }

        public bool IsValidOption(int value)
        {
            return _options.ContainsKey(value);
        }

        public string Name(int value)
        {
            string name;
            // An unknown number is shown as its digits: for example, 7 gives "7", which Value
            // turns back into 7.
            return _options.TryGetValue(value, out name) ? name : value.ToString(CultureInfo.InvariantCulture);
        }

        public int Value(string name)
        {
            // Names are matched exactly and the first match wins; a text that is no option must be
            // an integer. With options Low and High, High gives 1, "5" gives 5, and Medium throws
            // FormatException.
            int index = _options.IndexOfValue(name);
            return index < 0 ? int.Parse(name, CultureInfo.InvariantCulture) : _options.Keys[index];
        }
    }

    /// <summary>
    /// A named value with its kind, unit, null state, lock and user comment. A real is held in its
    /// category's base unit; text is read and written in the current unit.
    /// </summary>
    public class QValue : IUserComment
    {
        /// <summary>
        /// Joins array items in their text form; StringToArrayList splits on the same separator.
        /// </summary>
        public const string ArraySeparator = "!%*";

        private string _name;
        private QValueType _type;
        private QUnitCategory _category;
        private QUnit _unit;
        private QEnumOptions _enumOptions;
        /// <summary>
        /// Holds null, a double in the base unit, an int (also used for enums), a string, a bool,
        /// or an array of one of these.
        /// </summary>
        private object _value;
        private bool _isLocked;
        private UserComment _userComment;

        public QValue(string name, QValueType type)
        {
            _name = name;
            _type = type;
        }

        public QValue(string name, QValueType type, CoreUnitCategoryID category) : this(name, type)
        {
            // The unit is the category's current unit at construction; a later change to the
            // category's current unit does not alter this value's unit.
            _category = QUnitDatabase.Category(category);
            _unit = _category.CurrentUnit;
        }

        public QValue(string name, QEnumOptions enumOptions) : this(name, QValueType.Enum)
        {
            _enumOptions = enumOptions;
        }

        #region Properties

        public string Name
        {
            get { return _name; }
        }

        public QValueType Type
        {
            get { return _type; }
        }

        public bool IsLocked
        {
            get { return _isLocked; }
            set { _isLocked = value; }
        }

        public bool IsNull
        {
            get { return _value == null; }
        }

        public bool IsReal
        {
            get { return _type == QValueType.Real || _type == QValueType.RealArray; }
        }

        public bool IsInteger
        {
            get { return _type == QValueType.Integer || _type == QValueType.IntegerArray; }
        }

        public bool IsText
        {
            get { return _type == QValueType.Text || _type == QValueType.TextArray; }
        }

        public bool IsBoolean
        {
            get { return _type == QValueType.Boolean || _type == QValueType.BooleanArray; }
        }

        public bool IsEnum
        {
            get { return _type == QValueType.Enum; }
        }

        public bool IsArray
        {
            get { return _type >= QValueType.RealArray; }
        }

        public QUnitCategory QUnitCategory
        {
            get { return _category; }
        }

        public QUnitID UnitID
        {
            // A value without a category reports QUnitID.None.
            get { return _unit != null ? _unit.ID : QUnitID.None; }
        }

        public QEnumOptions EnumOptions
        {
            get { return _enumOptions; }
        }

        public UserComment UserComment
        {
            get { return _userComment; }
            set { _userComment = value; }
        }

        #endregion

        #region Conversions

        public override string ToString()
        {
            return ToString(false);
        }

        /// <summary>
        /// The value as text in the current unit; invariant gives the persisted form (an enum as its number).
        /// </summary>
        public string ToString(bool invariant)
        {
            CultureInfo culture = invariant ? CultureInfo.InvariantCulture : CultureInfo.CurrentCulture;
            if (_value == null)
            {
                // Null gives an empty string, so a null text and an empty text print alike.
                return String.Empty;
            }
            if (IsArray)
            {
                List<string> items = new List<string>();
                foreach (object item in (Array)_value)
                {
                    // Only real arrays are unit-converted: for example, with a unit of factor
                    // 1000, a held 2500 prints as 2.5.
                    items.Add(ItemToString(_type == QValueType.RealArray ? ToDisplayUnit((double)item) : item, culture));
                }
                return String.Join(ArraySeparator, items.ToArray());
            }
            // Display text gives the option name; the invariant form falls through and writes the
            // number.
            if (_type == QValueType.Enum && !invariant && _enumOptions != null)
            {
                return _enumOptions.Name((int)_value);
            }
            if (_type == QValueType.Real)
            {
                // Invariant text is in the current unit too, not the base unit.
                return ItemToString(ToDisplayUnit((double)_value), culture);
            }
            return ItemToString(_value, culture);
        }

        private static string ItemToString(object item, CultureInfo culture)
        {
            if (item is double)
            {
                // R keeps enough digits to parse back to the same double.
                return ((double)item).ToString("R", culture);
            }
            return Convert.ToString(item, culture);
        }

        /// <summary>
        /// The value in the base unit (a number, flag or enum as a number).
        /// </summary>
        public double ToDouble()
        {
            if (_value == null)
            {
                // Null reads as 0, so this result can't tell a null from zero; check IsNull first.
                return 0;
            }
            if (_value is bool)
            {
                return (bool)_value ? 1 : 0;
            }
            // Text is parsed with the invariant culture; an array value cannot be converted and
            // throws.
            return Convert.ToDouble(_value, CultureInfo.InvariantCulture);
        }

        public int ToInt32()
        {
            // Math.Round rounds half to even here, so 2.5 gives 2 and 3.5 gives 4, unlike
            // Maths.Round.
            return (int)Math.Round(ToDouble());
        }

        public bool ToBoolean()
        {
            if (_value is bool)
            {
                return (bool)_value;
            }
            if (_value is string)
            {
                // Text must read True or False; unlike ParseBoolean, 1 and 0 are not accepted.
                return Convert.ToBoolean(_value, CultureInfo.InvariantCulture);
            }
            // Any other value, including null, is true only when non-zero.
            return ToDouble() != 0;
        }

        /// <summary>
        /// A copy of an array value, in the base unit.
        /// </summary>
        public Array ToArray()
        {
            // The copy is shallow, but the items are value types or strings, so the caller cannot
            // change the held array.
            return _value == null ? null : (Array)((Array)_value).Clone();
        }

        private double ToDisplayUnit(double value)
        {
            // Without a unit, the text and the held value are the same number.
            return _unit != null ? _unit.FromBase(value) : value;
        }

        private double FromDisplayUnit(double value)
        {
            return _unit != null ? _unit.ToBase(value) : value;
        }

        #endregion

        #region Setting the value

        public void ChangeUnit(QUnitID unit)
        {
            // An ID outside the category, or a value without a category, leaves the unit
            // unchanged. Only the display changes; the held base value stays, so 2500 shows as
            // 2500 with factor 1 and as 2.5 with factor 1000.
            QUnit newUnit = _category != null ? _category.Unit(unit) : null;
            if (newUnit != null)
            {
                _unit = newUnit;
            }
        }

        public void Parse(string value)
        {
            Parse(value, false);
        }

        /// <summary>
        /// Reads the value from text in the current unit; invariant reads the persisted form.
        /// </summary>
        public void Parse(string value, bool invariant)
        {
            CultureInfo culture = invariant ? CultureInfo.InvariantCulture : CultureInfo.CurrentCulture;
            switch (_type)
            {
                case QValueType.Real:
                    // Text is in the current unit and is stored in the base unit: 2.5 with factor
                    // 1000 stores 2500.
                    _value = FromDisplayUnit(double.Parse(value, culture));
                    break;
                case QValueType.Integer:
                    _value = int.Parse(value, culture);
                    break;
                case QValueType.Text:
                    _value = value;
                    break;
                case QValueType.Boolean:
                    _value = ParseBoolean(value);
                    break;
                case QValueType.Enum:
                    // Invariant text must be the number; display text may be an option name.
                    _value = (_enumOptions != null && !invariant) ? _enumOptions.Value(value) : int.Parse(value, culture);
                    break;
                // Every array kind lands here.
                default:
                    // Empty or null text gives an empty array, so the value becomes non-null.
                    ArrayList items = QProperties.StringToArrayList(value);
                    if (_type == QValueType.TextArray)
                    {
                        _value = (string[])items.ToArray(typeof(string));
                    }
                    else
                    {
                        Array array = Array.CreateInstance(ItemType(), items.Count);
                        for (int i = 0; i < items.Count; i++)
                        {
                            // Booleans go through ParseBoolean first, so 1 and 0 are accepted
                            // before ChangeType.
                            object item = _type == QValueType.BooleanArray ? ParseBoolean((string)items[i]) : items[i];
                            object converted = Convert.ChangeType(item, ItemType(), culture);
                            // Real items are converted from the current unit, just like a single
                            // real.
                            array.SetValue(_type == QValueType.RealArray ? FromDisplayUnit((double)converted) : converted, i);
                        }
                        _value = array;
                    }
                    break;
            }
        }

        private static bool ParseBoolean(string value)
        {
            // 1 is true and 0 is false; anything else goes to bool.Parse, which accepts True or
            // False in any case and throws otherwise.
            return value == "1" || (value != "0" && bool.Parse(value));
        }

        private Type ItemType()
        {
            switch (_type)
            {
                case QValueType.RealArray:
                    return typeof(double);
                case QValueType.IntegerArray:
                    return typeof(int);
                case QValueType.BooleanArray:
                    return typeof(bool);
                default:
                    return typeof(string);
            }
        }

        public void Parse(string[] values)
        {
            // Typed arrays are copied and taken as already in the base unit; neither unit
            // conversion nor a kind check happens.
            _value = values.Clone();
        }

        public void Parse(double[] values)
        {
            _value = values.Clone();
        }

        public void Parse(int[] values)
        {
            _value = values.Clone();
        }

        public void Parse(bool[] values)
        {
            _value = values.Clone();
        }

        /// <summary>
        /// Sets a value already in the base unit (a double, int, string or bool; an enum as its number).
        /// </summary>
        public void SetValue(object value)
        {
            // Arrays are copied so that later changes by the caller don't reach this value.
            if (value is Array)
            {
                _value = ((Array)value).Clone();
            }
            else if (value != null && _type == QValueType.Real)
            {
                // For example, an int 3 becomes 3.0, and the string 2.5 is parsed invariantly.
                _value = Convert.ToDouble(value, CultureInfo.InvariantCulture);
            }
            else if (value != null && (_type == QValueType.Integer || _type == QValueType.Enum))
            {
                // Convert.ToInt32 rounds a double to the nearest even integer, so 2.5 gives 2.
                _value = Convert.ToInt32(value, CultureInfo.InvariantCulture);
            }
            else
            {
                // Text, booleans and null are stored as given; null makes IsNull true.
                _value = value;
            }
        }

        public void ResetToNull()
        {
            _value = null;
        }

        #endregion
    }
}
