/*
 * Keeps a project's own costs in two lists, before and after sanction, each item either a
 * percentage of the components' total capex or a fixed cost. An item reaches the capex total only
 * through the function handed to ProjectCosts, so each read of its cost recomputes from the
 * current capex. AdjustToDefaults and FromOwnersCosts build items and fill their empty values
 * through CorrectProperties. CorrectProperties draws default percentages from the shared
 * ProjectCostsDefaultsManager, whose tables exist only after Initialize has run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalnoTo.Questor.Core;
using RalnoTo.Questor.Domain.Project;

namespace RalnoTo.Questor.Domain.Component.ProjectCosts
{
    public enum ProjectCostType
    {
        PreSanction,
        PostSanction
    }

    public class SanctionProjectCosts : List<ProjectCostItem>
    {
    }

    /// <summary>
    /// The project's own costs before and after sanction, each a percentage of the components' capex
    /// or a fixed cost.
    /// </summary>
    public class ProjectCosts
    {
        /// <summary>
        /// Called on each read of TotalCapexCosts, so percentage items follow the capex without
        /// being recalculated here.
        /// </summary>
        private Func<double> _getTotalCapexCosts;
        private QProperties _properties = new QProperties();
        private SanctionProjectCosts _preSanctionCosts = new SanctionProjectCosts();
        private SanctionProjectCosts _postSanctionCosts = new SanctionProjectCosts();

        public ProjectCosts(Func<double> getTotalCapexCosts, Func<double> getTotalDecommCosts)
        {
            _getTotalCapexCosts = getTotalCapexCosts;
            // The factor starts at 1.0 and is passed on to CorrectProperties as items are built.
            _properties.Add(new QValue("CurrencyConversionFactor", QValueType.Real)).SetValue(1.0);
        }

        public QProperties Properties
        {
            get { return _properties; }
        }

        public SanctionProjectCosts PreSanctionCosts
        {
            get { return _preSanctionCosts; }
        }

        public SanctionProjectCosts PostSanctionCosts
        {
            get { return _postSanctionCosts; }
        }

        public double CurrencyConversionFactor
        {
            get { return _properties["CurrencyConversionFactor"].ToDouble(); }
        }

        internal double TotalCapexCosts
        {
            get { return _getTotalCapexCosts(); }
        }

        /// <summary>
        /// The sum of the enabled items' costs.
        /// </summary>
        public double Costs
        {
            get
            {
                double costs = 0;
                foreach (ProjectCostItem item in _preSanctionCosts.Concat(_postSanctionCosts))
                {
                    // Disabled items add zero rather than being removed from the lists; for
                    // instance an enabled 5% item and a disabled 1% item at 200e6 capex give 10e6.
                    costs += item.IsEnabled ? item.Cost : 0;
                }
                return costs;
            }
        }

        /// <summary>
        /// Adds the default items the project lacks.
        /// </summary>
        public void AdjustToDefaults()
        {
            // Items stays null until Initialize has run, so this call must come before the loop.
            ProjectCostsDefaultsManager.Instance.Initialize();
            foreach (KeyValuePair<string, ProjectCostType> item in ProjectCostsDefaultsManager.Instance.Items)
            {
                // Each default goes into the list its type names, and only when that list has no
                // item with the same Id, so a second call adds nothing twice and leaves existing
                // items and their values untouched.
                SanctionProjectCosts items = item.Value == ProjectCostType.PreSanction ? _preSanctionCosts : _postSanctionCosts;
                if (!items.Exists(existing => existing.Id == item.Key))
                {
                    ProjectCostItem costItem = new ProjectCostItem(this, item.Value);
                    costItem.Properties["Id"].Parse(item.Key, true);
                    // A fresh Studies item whose values are still null ends up enabled, at 2%,
                    // with a Cost of 0.
                    ProjectCostItem.CorrectProperties(costItem.Properties, item.Value, CurrencyConversionFactor);
                    items.Add(costItem);
                }
            }
        }

        /// <summary>
        /// Turns an owner's cost of an older project into a post-sanction item.
        /// </summary>
        public void FromOwnersCosts(OwnersCost ownersCost)
        {
            // Each call appends a new item with Id OwnersCost; nothing here looks for one already
            // in the list.
            ProjectCostItem item = new ProjectCostItem(this, ProjectCostType.PostSanction);
            item.Properties["Id"].Parse("OwnersCost", true);
            item.Properties["Enabled"].SetValue(ownersCost.IsEnabled);
            // Enabled and Percentage are copied across, so CorrectProperties below fills only Cost
            // and whichever copied value is still null.
            item.Properties["Percentage"].SetValue(ownersCost.Properties["Percentage"].ToDouble());
            ProjectCostItem.CorrectProperties(item.Properties, ProjectCostType.PostSanction, CurrencyConversionFactor);
            _postSanctionCosts.Add(item);
        }
    }

    /// <summary>
    /// A project cost: a percentage of the components' capex, or, when Cost is locked, that cost.
    /// </summary>
    public class ProjectCostItem
    {
        private ProjectCosts _owner;
        private QProperties _properties = new QProperties();

        public ProjectCostItem(ProjectCosts owner, ProjectCostType type)
        {
            _owner = owner;
            _properties.Add(new QValue("Id", QValueType.Text));
            _properties.Add(new QValue("Enabled", QValueType.Boolean));
            _properties.Add(new QValue("Percentage", QValueType.Real));
            _properties.Add(new QValue("Cost", QValueType.Real));
        }

        public QProperties Properties
        {
            get { return _properties; }
        }

        public string Id
        {
            get { return _properties["Id"].ToString(true); }
        }

        public bool IsEnabled
        {
            get { return _properties["Enabled"].ToBoolean(); }
        }

        public double Cost
        {
            get
            {
                QValue cost = _properties["Cost"];
                // A locked Cost is taken as given; otherwise a Percentage of 5 with 200e6 of capex
                // gives 5 / 100 × 200e6 = 10e6.
                return cost.IsLocked ? cost.ToDouble() : _properties["Percentage"].ToDouble() / 100 * _owner.TotalCapexCosts;
            }
        }

        /// <summary>
        /// Gives the values left empty their defaults: enabled, and the default percentage of the item.
        /// </summary>
        public static void CorrectProperties(QProperties properties, ProjectCostType type, double currencyConversionFactor)
        {
            // Only null values are filled, so values read from a file or set earlier win over the
            // defaults.
            if (properties["Enabled"].IsNull)
            {
                properties["Enabled"].SetValue(true);
            }
            if (properties["Percentage"].IsNull)
            {
                // An Id with no default, such as OwnersCost, gets 0.
                properties["Percentage"].SetValue(ProjectCostsDefaultsManager.Instance.DefaultPercentage(properties["Id"].ToString(true)));
            }
            if (properties["Cost"].IsNull)
            {
                properties["Cost"].SetValue(0.0);
            }
        }
    }

    /// <summary>
    /// The project cost items every project has, with their default percentages of capex.
    /// </summary>
    public class ProjectCostsDefaultsManager
    {
        private static readonly ProjectCostsDefaultsManager _instance = new ProjectCostsDefaultsManager();
        private Dictionary<string, ProjectCostType> _items;
        private Dictionary<string, double> _percentages;

        public static ProjectCostsDefaultsManager Instance
        {
            get { return _instance; }
        }

        public IEnumerable<KeyValuePair<string, ProjectCostType>> Items
        {
            get { return _items; }
        }

        public void Initialize()
        {
            if (_items == null)
            {
                // Studies falls before sanction, ProjectManagement and Insurance after; the
                // percentages below are keyed by the same Ids.
                _items = new Dictionary<string, ProjectCostType> { { "Studies", ProjectCostType.PreSanction }, { "ProjectManagement", ProjectCostType.PostSanction }, { "Insurance", ProjectCostType.PostSanction } };
                _percentages = new Dictionary<string, double> { { "Studies", 2 }, { "ProjectManagement", 5 }, { "Insurance", 1 } };
            }
        }

        public double DefaultPercentage(string id)
        {
            // Initializes itself, so it works even before AdjustToDefaults has run.
            Initialize();
            double percentage;
            return _percentages.TryGetValue(id, out percentage) ? percentage : 0;
        }
    }

    /// <summary>
    /// The owner's cost of projects from older versions, a percentage of capex.
    /// </summary>
    public class OwnersCost
    {
        private QProperties _properties = new QProperties();

        public OwnersCost(QFieldDevProject project)
        {
            // Enabled starts false and Percentage 0, so the owner's cost adds nothing until other
            // values are set.
            _properties.Add(new QValue("Enabled", QValueType.Boolean)).SetValue(false);
            _properties.Add(new QValue("Percentage", QValueType.Real)).SetValue(0.0);
        }

        public QProperties Properties
        {
            get { return _properties; }
        }

        public bool IsEnabled
        {
            get { return _properties["Enabled"].ToBoolean(); }
        }

        public void SetDefaultIsOwnersCostEnabled(bool enabled)
        {
            // Only an empty Enabled takes the given default; a value already held is kept.
            if (_properties["Enabled"].IsNull)
            {
                _properties["Enabled"].SetValue(enabled);
            }
        }
    }
}
