/*
 * Line items form a tree: each item keeps its parent and an ordered, name-keyed dictionary of its
 * children. Calculate climbs to the root, clears every evaluated flag, and then evaluates from the
 * root, so a percentage item can find its base anywhere in the tree by name. UpdateCosts first
 * unlocks the subtree, then applies persisted locks and values, then recalculates. An item with
 * LockTotal keeps its stored CostValue whatever its inputs give.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using RalnoTo.Questor.Core.Unit;

namespace RalnoTo.Questor.Core
{
    /// <summary>
    /// A cost line item and its children. Basic: quantity x unit rate, or with man-hours quantity x man-hours
    /// per unit x productivity terrain factor x unit rate per man-hour x man-hour cost terrain factor;
    /// Percentage: percentage / 100 x the cost of the item named by PercentageOf; Calculated: capex
    /// percentage / 100 x capex cost; an item with children: their sum. A locked total is kept.
    /// </summary>
    public class QCostValue
    {
        /// <summary>
        /// Manual and Percentage are aliases that share the values 0 and 1 with Basic and
        /// Indicator, so a test against Percentage also matches Indicator. Imported and OpExCalc
        /// have no branch in Evaluate, so they keep their stored cost unless they have children.
        /// </summary>
        public enum QCostValueType
        {
            Basic = 0,
            Manual = Basic,
            Indicator = 1,
            Percentage = Indicator,
            Subtotal = 2,
            Imported = 3,
            Calculated = 4,
            OpExCalc = 5
        }

        private string _name;
        private string _displayName;
        private QCostValueType _type;
        private QCostValue _parent;
        private OrderedDictionary _lineItems = new OrderedDictionary();
        private CostValueUserCommentDictionary _userComments = new CostValueUserCommentDictionary();
        /// <summary>
        /// _evaluated marks an item already computed in the current Calculate pass; _evaluating
        /// marks one on the current recursion path, so an item that reaches itself through
        /// PercentageOf gets its stored CostValue instead of recursing without end.
        /// </summary>
        private bool _evaluated;
        private bool _evaluating;

        public QCostValue(string name, string displayName, QCostValueType type)
        {
            _name = name;
            _displayName = displayName;
            _type = type;
            // The terrain factors default to 1 so that an unset factor does not zero a man-hours
            // cost.
            ProductivityTerrainFactor = 1;
            ManHourCostTerrainFactor = 1;
            QuantityUnitOfMeasure = String.Empty;
            PercentageOf = String.Empty;
        }

        #region Properties

        public string Name
        {
            get { return _name; }
        }

        public string DisplayName
        {
            get { return _displayName; }
            set { _displayName = value; }
        }

        public QCostValueType Type
        {
            get { return _type; }
        }

        /// <summary>
        /// The children by name, in the order they were added.
        /// </summary>
        public IDictionary LineItems
        {
            get { return _lineItems; }
        }

        public CostValueUserCommentDictionary UserComments
        {
            get { return _userComments; }
        }

        public double CostValue { get; set; }
        public double Quantity { get; set; }
        public double UnitRate { get; set; }
        public double Percentage { get; set; }
        public string PercentageOf { get; set; }
        public double ProductivityTerrainFactor { get; set; }
        public double ManHoursPerUnit { get; set; }
        public double ManHourCostTerrainFactor { get; set; }
        public double UnitRatePerManHour { get; set; }
        public double CapexCost { get; set; }
        public double CapexPercentage { get; set; }
        public QUnit QuantityUnit { get; set; }
        public string CostCentre { get; set; }
        public string QuantityUnitOfMeasure { get; set; }

        public bool LockQuantity { get; set; }
        public bool LockUnitRate { get; set; }
        public bool LockProductivityTerrainFactor { get; set; }
        public bool LockManHoursPerUnit { get; set; }
        public bool LockManHourCostTerrainFactor { get; set; }
        public bool LockUnitRatePerManHour { get; set; }
        public bool LockCapexCost { get; set; }
        public bool LockCapexPercentage { get; set; }
        public bool LockTotal { get; set; }

        #endregion

        public QCostValue AddLineItem(QCostValue lineItem)
        {
            // The parent is set before the add, so if the name is already present, Add throws
            // ArgumentException while the item still points to this parent.
            lineItem._parent = this;
            _lineItems.Add(lineItem.Name, lineItem);
            return lineItem;
        }

        /// <summary>
        /// This item or the descendant of that name, or null.
        /// </summary>
        public QCostValue Find(string name)
        {
            // The search is depth-first: this item first, then each child's subtree in insertion
            // order, so when a name repeats across branches the first one found wins.
            if (_name == name)
            {
                return this;
            }
            foreach (QCostValue lineItem in _lineItems.Values)
            {
                QCostValue found = lineItem.Find(name);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        public bool LineItemHasLockedValue()
        {
            return LockQuantity || LockUnitRate || LockProductivityTerrainFactor || LockManHoursPerUnit
                   || LockManHourCostTerrainFactor || LockUnitRatePerManHour || LockCapexCost || LockCapexPercentage
                   || LockTotal;
        }

        #region Calculation

        /// <summary>
        /// Recomputes every cost of the tree this item belongs to.
        /// </summary>
        public void Calculate()
        {
            QCostValue root = this;
            while (root._parent != null)
            {
                root = root._parent;
            }
            // Flags are cleared first; otherwise items computed in an earlier pass would return
            // their old CostValue unchanged.
            root.ClearEvaluated();
            root.Evaluate(root);
        }

        private void ClearEvaluated()
        {
            _evaluated = false;
            foreach (QCostValue lineItem in _lineItems.Values)
            {
                lineItem.ClearEvaluated();
            }
        }

        private double Evaluate(QCostValue root)
        {
            // This covers both an item already evaluated in this pass and a reference cycle;
            // either way the stored CostValue is returned as it stands.
            if (_evaluated || _evaluating)
            {
                return CostValue;
            }
            _evaluating = true;

            // The stored value is the default, so types with no formula below keep their
            // CostValue.
            double cost = CostValue;
            // Any item with children sums them, whatever its own type; a Subtotal with no children
            // gives 0.
            if (_lineItems.Count > 0 || _type == QCostValueType.Subtotal)
            {
                cost = 0;
                foreach (QCostValue lineItem in _lineItems.Values)
                {
                    cost += lineItem.Evaluate(root);
                }
            }
            else if (_type == QCostValueType.Basic)
            {
                // With man-hours: Quantity 10, 5 man-hours per unit, productivity 1.2, 80 per
                // man-hour and cost factor 1 give 10*5*1.2*80*1 = 4800. With ManHoursPerUnit 0,
                // Quantity 10 at UnitRate 300 gives 3000.
                cost = ManHoursPerUnit > 0
                    ? Quantity * ManHoursPerUnit * ProductivityTerrainFactor * UnitRatePerManHour * ManHourCostTerrainFactor
                    : Quantity * UnitRate;
            }
            else if (_type == QCostValueType.Percentage)
            {
                // The lookup starts from the root, so the base may sit in any branch; an unknown
                // name gives 0. For example, 15 percent of an item costing 4800 gives 720.
                QCostValue percentageOf = root.Find(PercentageOf);
                cost = percentageOf != null ? Percentage / 100 * percentageOf.Evaluate(root) : 0;
            }
            else if (_type == QCostValueType.Calculated)
            {
                // For example, CapexPercentage 20 of CapexCost 1,000,000 gives 200,000.
                cost = CapexPercentage / 100 * CapexCost;
            }

            // With LockTotal the computed cost is dropped and the stored total returned, though
            // the children have still been evaluated.
            if (!LockTotal)
            {
                CostValue = cost;
            }
            _evaluating = false;
            _evaluated = true;
            return CostValue;
        }

        #endregion

        /// <summary>
        /// Puts persisted locked values (QCostValueProxy) back by name, unlocking the items not among them,
        /// then recomputes the tree.
        /// </summary>
        public void UpdateCosts(ArrayList persistableCostValues)
        {
            // A null list leaves every lock and cost unchanged and skips the recalculation.
            if (persistableCostValues == null)
            {
                return;
            }
            // Unlocking this item's whole subtree first means that afterwards only the items named
            // in the list hold locks.
            Unlock();
            foreach (QCostValueProxy proxy in persistableCostValues)
            {
                // Proxies whose name matches no item in this subtree are ignored.
                QCostValue lineItem = Find(proxy.Name);
                if (lineItem != null)
                {
                    lineItem.Apply(proxy);
                }
            }
            Calculate();
        }

        private void Unlock()
        {
            LockQuantity = LockUnitRate = LockProductivityTerrainFactor = LockManHoursPerUnit = false;
            LockManHourCostTerrainFactor = LockUnitRatePerManHour = LockCapexCost = LockCapexPercentage = LockTotal = false;
            foreach (QCostValue lineItem in _lineItems.Values)
            {
                lineItem.Unlock();
            }
        }

        private void Apply(QCostValueProxy proxy)
        {
            // An empty display name or unit of measure keeps the current one, and Unit 0 (None)
            // keeps the current unit.
            if (!String.IsNullOrEmpty(proxy.DisplayName))
            {
                DisplayName = proxy.DisplayName;
            }
            if (!String.IsNullOrEmpty(proxy.QuantityUnitOfMeasure))
            {
                QuantityUnitOfMeasure = proxy.QuantityUnitOfMeasure;
            }
            if (proxy.Unit != (int)QUnitID.None)
            {
                QuantityUnit = QUnitDatabase.Unit((QUnitID)proxy.Unit);
            }

            LockQuantity = proxy.LockedQuantity;
            LockUnitRate = proxy.LockedUnitRate;
            LockProductivityTerrainFactor = proxy.LockedProductivityTerrainFactor;
            LockManHoursPerUnit = proxy.LockedManHoursPerUnit;
            LockManHourCostTerrainFactor = proxy.LockedManHourCostTerrainFactor;
            LockUnitRatePerManHour = proxy.LockedUnitRatePerManHour;
            LockCapexCost = proxy.LockedCapexCost;
            LockCapexPercentage = proxy.LockedCapexPc;
            LockTotal = proxy.LockedTotalCost;

            // The quantity lock also guards Percentage for percentage (Indicator) items; each
            // field below is overwritten only when its lock is set, so unlocked fields keep their
            // current values.
            if (LockQuantity)
            {
                if (_type == QCostValueType.Percentage)
                {
                    Percentage = proxy.Percentage;
                }
                else
                {
                    Quantity = proxy.Quantity;
                }
            }
            if (LockUnitRate)
            {
                UnitRate = proxy.UnitRate;
            }
            if (LockProductivityTerrainFactor)
            {
                ProductivityTerrainFactor = proxy.ProductivityTerrainFactor;
            }
            if (LockManHoursPerUnit)
            {
                ManHoursPerUnit = proxy.ManHoursPerUnit;
            }
            if (LockManHourCostTerrainFactor)
            {
                ManHourCostTerrainFactor = proxy.ManHourCostTerrainFactor;
            }
            if (LockUnitRatePerManHour)
            {
                UnitRatePerManHour = proxy.UnitRatePerManHour;
            }
            if (LockCapexCost)
            {
                CapexCost = proxy.CapexCost;
            }
            if (LockCapexPercentage)
            {
                CapexPercentage = proxy.CapexPc;
            }
            // Restoring the locked total here lets Evaluate keep it, because Evaluate does not
            // overwrite CostValue while LockTotal is set.
            if (LockTotal)
            {
                CostValue = proxy.Cost;
            }

            // Comments are merged by column: columns named in the proxy are replaced, and all
            // others keep their existing comment.
            foreach (Tuple<CostValueUserCommentColumn, UserComment> comment in proxy.UserComments)
            {
                _userComments[comment.Item1] = comment.Item2;
            }
        }
    }
}
