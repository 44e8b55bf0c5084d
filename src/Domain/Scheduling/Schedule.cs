using System;
using System.Collections.Generic;
using System.Linq;
using RalnoTo.Questor.Core;
using RalnoTo.Questor.Domain.Component;
using RalnoTo.Questor.Domain.Component.ProjectCosts;
using RalnoTo.Questor.Domain.Project;

namespace RalnoTo.Questor.Domain.Scheduling
{
    public enum ActivityType
    {
        Engineering,
        Fabrication,
        Installation,
        ProjectCost
    }

    /// <summary>
    /// How an activity spreads its cost over its duration.
    /// </summary>
    public enum DistributionType
    {
        Uniform
    }

    /// <summary>
    /// An activity of a component's schedule: its start and duration (days from the project's start) and
    /// its share of the component's capex.
    /// </summary>
    public class Activity
    {
        private QProperties _properties = new QProperties();
        private ActivityType _activityType;
        private string _activityName;
        private Func<double> _cost;

        public Activity(ActivityType activityType, string activityName, double duration, double costShare, Func<double> cost)
        {
            _activityType = activityType;
            _activityName = activityName;
            _cost = cost;
            _properties.Add(new QValue("Start", QValueType.Real, CoreUnitCategoryID.Time)).SetValue(0.0);
            _properties.Add(new QValue("Duration", QValueType.Real, CoreUnitCategoryID.Time)).SetValue(duration);
            _properties.Add(new QValue("CostShare", QValueType.Real)).SetValue(costShare);
        }

        public QProperties Properties
        {
            get { return _properties; }
        }

        public ActivityType ActivityType
        {
            get { return _activityType; }
        }

        public string ActivityName
        {
            get { return _activityName; }
        }

        public QValue Start
        {
            get { return _properties["Start"]; }
        }

        public QValue Duration
        {
            get { return _properties["Duration"]; }
        }

        public double End
        {
            get { return Start.ToDouble() + Duration.ToDouble(); }
        }

        public double Cost
        {
            get { return _properties["CostShare"].ToDouble() / 100 * _cost(); }
        }

        public DistributionType Distribution
        {
            get { return DistributionType.Uniform; }
        }
    }

    /// <summary>
    /// The schedule of a project cost item.
    /// </summary>
    public class ProjectCostsItemSchedule : Activity
    {
        private ProjectCostItem _item;

        public ProjectCostsItemSchedule(ProjectCostItem item) : base(ActivityType.ProjectCost, item.Id, 0, 100, () => item.Cost)
        {
            _item = item;
        }

        public bool IsEnabled
        {
            get { return _item.IsEnabled; }
        }

        public string Id
        {
            get { return _item.Id; }
        }
    }

    /// <summary>
    /// The schedules of the pre- or post-sanction project cost items.
    /// </summary>
    public class ProjectCostsSchedule
    {
        private Activity[] _activities;

        public ProjectCostsSchedule(SanctionProjectCosts items)
        {
            _activities = items.Select(item => (Activity)new ProjectCostsItemSchedule(item)).ToArray();
        }

        public Activity[] Activities
        {
            get { return _activities; }
        }
    }

    /// <summary>
    /// The schedule of a project component: engineering, fabrication and installation one after another.
    /// </summary>
    public class Component
    {
        private const double Month = 365.25 / 12;

        private QFieldDevComponent _component;
        private QProperties _properties = new QProperties();
        private Activity[] _activities;

        public Component(QFieldDevComponent component)
        {
            _component = component;
            _properties.Add(new QValue("Delay", QValueType.Real, CoreUnitCategoryID.Time)).SetValue(0.0);
            _activities = new[]
            {
                new Activity(ActivityType.Engineering, "Engineering", 6 * Month, 10, Capex),
                new Activity(ActivityType.Fabrication, "Fabrication", 12 * Month, 60, Capex),
                new Activity(ActivityType.Installation, "Installation", 6 * Month, 30, Capex)
            };
        }

        /// <summary>
        /// The capex of the component it now follows; none where that is ghosted.
        /// </summary>
        private double Capex()
        {
            return _component.GhostedCapex ? 0 : _component.CapexCost;
        }

        public string ID
        {
            get { return _component.ID; }
        }

        public string Name
        {
            get { return _component.Name; }
        }

        public QProperties Properties
        {
            get { return _properties; }
        }

        public Activity[] Activities
        {
            get { return _activities; }
        }

        public double Start
        {
            get { return _activities.Min(activity => activity.Start.ToDouble()); }
        }

        public double Duration
        {
            get { return _activities.Max(activity => activity.End) - Start; }
        }

        public double Cost
        {
            get { return _activities.Sum(activity => activity.Cost); }
        }

        /// <summary>
        /// Follows the component that now stands under its ID.
        /// </summary>
        internal Component Follow(QFieldDevComponent component)
        {
            _component = component;
            return this;
        }

        /// <summary>
        /// Starts each activity whose start is not locked where the one before it ends (the first at the
        /// sanction, after the component's delay).
        /// </summary>
        internal void Calculate(double sanction)
        {
            double start = sanction + _properties["Delay"].ToDouble();
            foreach (Activity activity in _activities)
            {
                if (!activity.Start.IsLocked)
                {
                    activity.Start.SetValue(start);
                }
                start = activity.End;
            }
        }
    }

    /// <summary>
    /// The project's schedule: one schedule per component, and the pre-sanction project costs before
    /// the sanction, the post-sanction ones from it to the end of the last component.
    /// </summary>
    public class Schedule
    {
        private QProperties _properties = new QProperties();
        private QFieldDevProject _project;
        private List<Component> _components = new List<Component>();
        private ProjectCostsSchedule _preSanctionCosts;
        private ProjectCostsSchedule _postSanctionCosts;

        public Schedule(QFieldDevProject project)
        {
            _properties.Add(new QValue("Sanction", QValueType.Real, CoreUnitCategoryID.Time)).SetValue(365.25);
            _project = project;
            _preSanctionCosts = new ProjectCostsSchedule(project.ProjectCost.PreSanctionCosts);
            _postSanctionCosts = new ProjectCostsSchedule(project.ProjectCost.PostSanctionCosts);
        }

        public QProperties Properties
        {
            get { return _properties; }
        }

        public ProjectCostsSchedule PreSanctionCosts
        {
            get { return _preSanctionCosts; }
        }

        public ProjectCostsSchedule PostSanctionCosts
        {
            get { return _postSanctionCosts; }
        }

        /// <summary>
        /// One schedule per component the project holds now; a component keeps its schedule by its ID.
        /// </summary>
        public Component[] AllComponents()
        {
            _components = _project.Components
                .Select(component => _components.Find(schedule => schedule.ID == component.ID)?.Follow(component) ?? new Component(component))
                .ToList();
            return _components.ToArray();
        }

        public void Calculate()
        {
            double sanction = _properties["Sanction"].ToDouble();
            double end = sanction;
            foreach (Component component in AllComponents())
            {
                component.Calculate(sanction);
                end = Math.Max(end, component.Start + component.Duration);
            }
            foreach (Activity activity in _preSanctionCosts.Activities)
            {
                activity.Start.SetValue(0.0);
                activity.Duration.SetValue(sanction);
            }
            foreach (Activity activity in _postSanctionCosts.Activities)
            {
                activity.Start.SetValue(sanction);
                activity.Duration.SetValue(end - sanction);
            }
        }
    }
}
