/*
 * Models a field development component as three cost trees (capital cost, detailed
 * decommissioning, default decommissioning) fed by two property bags. Line items added through
 * AddLineItem carry a quantity function and optionally a unit rate function. CalculateMeOnly
 * refreshes each unlocked quantity and unit rate, falling back to the cost database IsOffshore
 * picks, then sums the trees. The default decommissioning item takes the fresh capex total, so it
 * is calculated last. Locked cost values read from a file wait in the deferred lists until a
 * calculation or ApplyDeferredCostValues puts them back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using RalnoTo.Questor.Core;
using RalnoTo.Questor.DataAccess;
using RalnoTo.Questor.Domain.Project;

namespace RalnoTo.Questor.Domain.Component
{
    /// <summary>
    /// A component of a field development: its technical properties, its capital cost line items, and
    /// its decommissioning, by default a percentage of its capital cost and in detail its own line items.
    /// A Basic line item takes its quantity from a property and its unit rate from the loaded cost database.
    /// </summary>
    public abstract class QFieldDevComponent : IQTechnicalEngine, IQCostEngine, IQDecommTechnicalEngine, IQDecommCostEngine, IQDecommDefaultCostEngine
    {
        private string _name;
        private string _id;
        private ComponentType _componentType;
        private SpecificType _specificType = SpecificType.None;
        private QFieldDevProject _project;
        private QProperties _properties = new QProperties();
        private QProperties _decommProperties = new QProperties();
        private QCostValue _costRoot = new QCostValue("TotalCost", "Total cost", QCostValue.QCostValueType.Subtotal);
        private QCostValue _decommRoot = new QCostValue("TotalDecommCost", "Total decommissioning cost", QCostValue.QCostValueType.Subtotal);
        private QCostValue _decommDefaultRoot = new QCostValue("TotalDecommDefaultCost", "Total decommissioning cost", QCostValue.QCostValueType.Subtotal);
        /// <summary>
        /// The single Calculated item under the default decommissioning root; CalculateMeOnly sets
        /// its capex cost and percentage.
        /// </summary>
        private QCostValue _decommDefault;
        /// <summary>
        /// Every Basic item added through AddLineItem, the Removal item included, with the function
        /// giving its quantity; CalculateMeOnly walks this map.
        /// </summary>
        private Dictionary<QCostValue, Func<double>> _quantities = new Dictionary<QCostValue, Func<double>>();
        /// <summary>
        /// Only items given their own unit rate function are here; the rest are looked up in the
        /// cost database.
        /// </summary>
        private Dictionary<QCostValue, Func<double>> _unitRates = new Dictionary<QCostValue, Func<double>>();
        private List<QFieldDevComponent> _inboundLinks = new List<QFieldDevComponent>();
        private List<QFieldDevComponent> _outboundLinks = new List<QFieldDevComponent>();
        /// <summary>
        /// Cost values read from a file, one list per tree, held until PutBackDeferredCostValues
        /// passes them to the trees and empties the lists.
        /// </summary>
        private List<QCostValueProxy> _deferredCostValues = new List<QCostValueProxy>();
        private List<QCostValueProxy> _deferredDecommCostValues = new List<QCostValueProxy>();
        private List<QCostValueProxy> _deferredDecommDefaultCostValues = new List<QCostValueProxy>();
        /// <summary>
        /// Set when CalculateMeOnly has put the deferred values back, and cleared again by
        /// ApplyDeferredCostValues.
        /// </summary>
        private bool _deferredCostValuesPutBack;

        protected QFieldDevComponent(ComponentType componentType, string name, string id, QFieldDevProject project)
        {
            _componentType = componentType;
            _name = name;
            _id = id;
            _project = project;

            // Every component starts with these five properties; derived classes add theirs
            // through AddProperty.
            AddProperty(new QValue("Alias", QValueType.Text), name);
            AddProperty(new QValue("GhostCapex", QValueType.Boolean), false);
            AddProperty(new QValue("GhostDecomm", QValueType.Boolean), false);
            AddProperty(new QValue("GhostOpex", QValueType.Boolean), false);
            AddProperty(new QValue("UseDetailedDecommissioning", QValueType.Boolean), false);

            // The detailed Removal item draws both quantity and unit rate from the decommissioning
            // properties, 10 vessel days at a day rate of 250000 unless changed, and books to the
            // Installation cost centre.
            _decommProperties.Add(new QValue("VesselDays", QValueType.Real)).SetValue(10.0);
            _decommProperties.Add(new QValue("VesselDayRate", QValueType.Real)).SetValue(250000.0);
            AddLineItem(_decommRoot, "Removal", "Removal", "Installation", () => _decommProperties["VesselDays"].ToDouble(), () => _decommProperties["VesselDayRate"].ToDouble());
            _decommDefault = _decommDefaultRoot.AddLineItem(new QCostValue("DecommDefault", "Decommissioning", QCostValue.QCostValueType.Calculated));
        }

        #region Properties

        public string Name
        {
            get { return _name; }
        }

        public string ID
        {
            get { return _id; }
            set { _id = value; }
        }

        public string Alias
        {
            get { return _properties["Alias"].ToString(); }
            set { _properties["Alias"].Parse(value); }
        }

        public ComponentType ComponentType
        {
            get { return _componentType; }
            set { _componentType = value; }
        }

        public SpecificType SpecificType
        {
            get { return _specificType; }
            set { _specificType = value; }
        }

        public QFieldDevProject Project
        {
            get { return _project; }
        }

        /// <summary>
        /// Whether the cost database it takes its unit rates from is the offshore one.
        /// </summary>
        public virtual bool IsOffshore
        {
            get { return true; }
        }

        public QFieldDevSubProject SubProject { get; set; }
        public QFieldDevSubProject DecommSubProject { get; set; }

        public List<QFieldDevComponent> InboundLinks
        {
            get { return _inboundLinks; }
        }

        public List<QFieldDevComponent> OutboundLinks
        {
            get { return _outboundLinks; }
        }

        public List<string> InboundLinkReferences { get; set; }
        public List<string> OutboundLinkReferences { get; set; }

        public List<QCostValueProxy> DeferredCostValues
        {
            get { return _deferredCostValues; }
        }

        public List<QCostValueProxy> DeferredDecommCostValues
        {
            get { return _deferredDecommCostValues; }
        }

        public List<QCostValueProxy> DeferredDecommDefaultCostValues
        {
            get { return _deferredDecommDefaultCostValues; }
        }

        public bool Loading { get; set; }
        public int LoadingX { get; set; }
        public int LoadingY { get; set; }

        public bool GhostedCapex
        {
            get { return _properties["GhostCapex"].ToBoolean(); }
        }

        public bool UseDetailedDecommissioning
        {
            get { return _properties["UseDetailedDecommissioning"].ToBoolean(); }
        }

        /// <summary>
        /// The capital cost, as last calculated.
        /// </summary>
        public double CapexCost
        {
            get { return _costRoot.CostValue; }
        }

        /// <summary>
        /// The decommissioning cost, detailed or default, as last calculated.
        /// </summary>
        public double DecommCost
        {
            // Both trees are calculated every time; this switch only chooses which total is
            // reported.
            get { return UseDetailedDecommissioning ? _decommRoot.CostValue : _decommDefaultRoot.CostValue; }
        }

        /// <summary>
        /// The technical and decommissioning engines share the member name Properties but return
        /// different bags: the component properties here and the decommissioning properties below.
        /// </summary>
        QProperties IQTechnicalEngine.Properties
        {
            get { return _properties; }
        }

        QProperties IQDecommTechnicalEngine.Properties
        {
            get { return _decommProperties; }
        }

        QCostValue IQCostEngine.RootCostValue
        {
            get { return _costRoot; }
        }

        QCostValue IQDecommCostEngine.RootCostValue
        {
            get { return _decommRoot; }
        }

        QCostValue IQDecommDefaultCostEngine.RootCostValue
        {
            get { return _decommDefaultRoot; }
        }

        /// <summary>
        /// Each read builds a new summary from the tree's current values, so it reflects the last
        /// calculation only.
        /// </summary>
        CostSummary IQCostEngine.CapexCostSummary
        {
            get { return new CostSummary(_costRoot); }
        }

        CostSummary IQDecommCostEngine.DecomCostSummary
        {
            get { return new CostSummary(_decommRoot); }
        }

        CostSummary IQDecommDefaultCostEngine.DecomCostSummary
        {
            get { return new CostSummary(_decommDefaultRoot); }
        }

        #endregion

        #region Definition

        protected QValue AddProperty(QValue value, object defaultValue)
        {
            value.SetValue(defaultValue);
            return _properties.Add(value);
        }

        protected QValue Property(string name)
        {
            return _properties[name];
        }

        protected QCostValue CostRoot
        {
            get { return _costRoot; }
        }

        /// <summary>
        /// Adds a Basic line item whose quantity comes from the function, and whose unit rate from the other
        /// function or else from the loaded cost database.
        /// </summary>
        protected QCostValue AddLineItem(QCostValue parent, string name, string displayName, string costCentre, Func<double> quantity, Func<double> unitRate = null)
        {
            // Created as Basic and put in the quantity map, so every calculation refreshes it
            // unless its quantity is locked.
            QCostValue lineItem = parent.AddLineItem(new QCostValue(name, displayName, QCostValue.QCostValueType.Basic));
            lineItem.CostCentre = costCentre;
            _quantities.Add(lineItem, quantity);
            if (unitRate != null)
            {
                _unitRates.Add(lineItem, unitRate);
            }
            return lineItem;
        }

        /// <summary>
        /// The quantity a property gives, in the unit named (its base unit when none is).
        /// </summary>
        protected Func<double> Quantity(string property, QUnitID unit = QUnitID.None)
        {
            // The property is looked up once, here; the returned function reads its current value
            // on every call, converted from the base unit when a unit is named.
            QValue value = _properties[property];
            return () => unit == QUnitID.None ? value.ToDouble() : value.QUnitCategory.Unit(unit).FromBase(value.ToDouble());
        }

        #endregion

        public bool IsCapexGhostingProperty(string propertyName)
        {
            return propertyName == "GhostCapex";
        }

        public bool IsDecommGhostingProperty(string propertyName)
        {
            return propertyName == "GhostDecomm";
        }

        public bool IsOpexGhostingProperty(string propertyName)
        {
            return propertyName == "GhostOpex";
        }

        /// <summary>
        /// Makes sure the costs exist.
        /// </summary>
        public void ForceCoster()
        {
            // Goes through the virtual CalculateMeOnly, so a derived override runs too.
            CalculateMeOnly();
        }

        /// <summary>
        /// Recomputes this component's quantities, unit rates and costs, after putting back any locked cost
        /// values read from a file; locked values are kept.
        /// </summary>
        public virtual void CalculateMeOnly()
        {
            // The deferred values go back before any quantity or unit rate is written, so their
            // locks are in place and the loop below leaves the locked figures alone.
            if (_deferredCostValues.Count + _deferredDecommCostValues.Count + _deferredDecommDefaultCostValues.Count > 0)
            {
                _deferredCostValuesPutBack = true;
                PutBackDeferredCostValues();
            }

            foreach (KeyValuePair<QCostValue, Func<double>> quantity in _quantities)
            {
                QCostValue lineItem = quantity.Key;
                // Quantity and unit rate lock separately: a locked quantity still gets a fresh
                // unit rate, and the other way round.
                if (!lineItem.LockQuantity)
                {
                    lineItem.Quantity = quantity.Value();
                }
                if (!lineItem.LockUnitRate)
                {
                    lineItem.UnitRate = UnitRate(lineItem);
                }
            }
            // The capex total must be current before the default decommissioning item reads it
            // below.
            _costRoot.Calculate();
            _decommRoot.Calculate();

            // For example, a capex of 100e6 and a DecommPercentage of 10 in the chosen defaults
            // give the item a capex cost of 100e6 and a percentage of 10, unless either is locked.
            if (!_decommDefault.LockCapexCost)
            {
                _decommDefault.CapexCost = _costRoot.CostValue;
            }
            if (!_decommDefault.LockCapexPercentage)
            {
                // LNG tanks and regasification take the LNG/regas defaults whatever IsOffshore
                // says; every other type follows IsOffshore.
                DecommissioningDefaults defaults = _componentType == ComponentType.REGASIFICATION || _componentType == ComponentType.LNG_TANK
                    ? _project.DecommissioningDefaultsLngRegas
                    : IsOffshore ? _project.DecommissioningDefaultsOffshore : _project.DecommissioningDefaultsOnshore;
                _decommDefault.CapexPercentage = defaults.Properties["DecommPercentage"].ToDouble();
            }
            _decommDefaultRoot.Calculate();
        }

        /// <summary>
        /// Leaves the cost items exactly as read: the locked ones put back, all others unlocked.
        /// </summary>
        private void PutBackDeferredCostValues()
        {
            // New ArrayList copies are handed over, so clearing the lists afterwards does not
            // empty them; the clearing keeps a later calculation from putting the same values back
            // again.
            _costRoot.UpdateCosts(new ArrayList(_deferredCostValues));
            _decommRoot.UpdateCosts(new ArrayList(_deferredDecommCostValues));
            _decommDefaultRoot.UpdateCosts(new ArrayList(_deferredDecommDefaultCostValues));
            _deferredCostValues.Clear();
            _deferredDecommCostValues.Clear();
            _deferredDecommDefaultCostValues.Clear();
        }

        private double UnitRate(QCostValue lineItem)
        {
            Func<double> unitRate;
            if (_unitRates.TryGetValue(lineItem, out unitRate))
            {
                return unitRate();
            }
            // With no database loaded, or no row for this component type and line item name, the
            // rate is 0 instead of an error.
            JetCostDBReader costDatabase = IsOffshore ? JetDBReader.Cost : JetDBReader.CostOnshore;
            // The component type goes in by its enum name, so a Pipeline component matches rows
            // whose ComponentType is "Pipeline".
            DataRow row = costDatabase != null ? costDatabase.UnitRate(_componentType.ToString(), lineItem.Name) : null;
            if (row == null)
            {
                return 0;
            }
            // A found row replaces the item's cost centre, which decides where CostSummary groups
            // its cost; the UnitRate column is unboxed straight to double, so it must hold that
            // type.
            lineItem.CostCentre = (string)row["CostCentre"];
            return (double)row["UnitRate"];
        }

        /// <summary>
        /// Puts back the locked cost values read from a file (a container's sub-components' too), then
        /// recalculates. Where no calculation since the last apply put any back, the read held no locked
        /// item, and every item is unlocked.
        /// </summary>
        public void ApplyDeferredCostValues()
        {
            // After a calculation has put the values back, the lists are empty; putting them back
            // again would hand the trees empty lists, which by the rule above leaves every item
            // unlocked.
            if (!_deferredCostValuesPutBack)
            {
                PutBackDeferredCostValues();
            }
            // Cleared for the next load; the calculation below finds the lists empty and does not
            // set it again.
            _deferredCostValuesPutBack = false;
            CalculateMeOnly();
        }
    }

    /// <summary>
    /// A component held in a container's sub-project.
    /// </summary>
    public abstract class QFieldDevSubComponent : QFieldDevComponent
    {
        protected QFieldDevSubComponent(ComponentType componentType, int subComponentSubType, string name, QFieldDevProject project)
            : base(componentType, name, String.Empty, project)
        {
            SubComponentSubType = subComponentSubType;
        }

        public int SubComponentSubType { get; set; }
    }
}
