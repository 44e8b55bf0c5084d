/*
 * Turns a live scheduling Schedule into a tree of persister objects that can be stored, and later
 * writes the stored values back into a live schedule. SchedulingPersister is the root. Its
 * Schedule constructor builds one SchedulingComponentPersister per component, each holding one
 * SchedulingActivityPersister per activity. It also builds two SchedulingProjectCostsPersister
 * objects, each holding item persisters for the enabled cost items. Properties are snapshotted as
 * name-keyed Hashtables of QValueProxy wrappers. Update walks the same tree from the top and hands
 * each table to UpdateProperties on the matching live object; stored entries with no matching live
 * object are skipped.
 */
using System;
using System.Collections;
using System.Collections.Specialized;

using RalnoTo.Common.Persistence;
using RalnoTo.Common.Persistence.Attribute.Xml;
using RalnoTo.Questor.Core;
using RalnoTo.Questor.Core.XmlPersistence;
using RalnoTo.Questor.Domain;
using RalnoTo.Questor.Domain.Scheduling;

namespace RalnoTo.Questor.Domain
{
    #region SchedulingActivityPersister
    /// <summary>
    /// Holds one activity's properties keyed by property name. The parameterless constructor gives
    /// the empty state that the XmlElement-marked setters fill in, while the internal constructor
    /// snapshots a live Activity.
    /// </summary>
    public class SchedulingActivityPersister : IPersistable
    {
        private const string VERSION = "1.0";

        public SchedulingActivityPersister()
        {
            version = VERSION;
            _properties = new Hashtable();
        }

        internal SchedulingActivityPersister(Activity activity) : this()
        {
            // Hashtable.Add throws ArgumentException when two properties share a Name, so property
            // names within one activity must be unique.
            foreach(QValue prop in activity.Properties)
            {
                _properties.Add(prop.Name, new RalnoTo.Questor.Core.QValueProxy(prop));
            }
        }

        [XmlElement("Properties")]
        public Hashtable Properties
        {
            set { _properties = value; }
            get { return _properties; }
        }

        [XmlElement("Version")]
        public string Version
        {
            set { version = value; }
            get { return version; }
        }

        /// <summary>
        /// Pushes the stored table back into the live activity; how entries are matched and applied
        /// is left to UpdateProperties.
        /// </summary>
        internal void Update(Activity activity)
        {
            activity.Properties.UpdateProperties(_properties);
        }

        private Hashtable _properties;
        private string version;
    }
    #endregion

    #region SchedulingComponentPersister
    public class SchedulingComponentPersister : IPersistable
    {
        private const string VERSION = "1.0";

        public SchedulingComponentPersister()
        {
            version = VERSION;
            _activities = new Hashtable();
            _properties = new Hashtable();
        }

        internal SchedulingComponentPersister(Scheduling.Component component) : this()
        {
            foreach (Activity activity in component.Activities)
            {
                SchedulingActivityPersister activityPersister = new SchedulingActivityPersister(activity);
                // Activities are keyed by the text of their ActivityType, so a component can hold
                // at most one activity of each type: a second one makes Add throw. Update finds
                // the activity again by the same key.
                _activities.Add(activity.ActivityType.ToString(), activityPersister);
            }

            foreach (QValue prop in component.Properties)
            {
                _properties.Add(prop.Name, new QValueProxy(prop));
            }
        }

        [XmlElement("Activities")]
        public Hashtable Activities
        {
            set { _activities = value; }
            get { return _activities; }
        }

        [XmlElement("Properties")]
        public Hashtable Properties
        {
            set { _properties = value; }
            get { return _properties; }
        }

        [XmlElement("Version")]
        public string Version
        {
            set { version = value; }
            get { return version; }
        }

        /// <summary>
        /// Only live activities whose type has a stored entry are updated; stored entries for types
        /// the component no longer has are ignored.
        /// </summary>
        internal void Update(Scheduling.Component component)
        {
            foreach (Activity activity in component.Activities)
            {
                if (_activities.Contains(activity.ActivityType.ToString()))
                {
                    SchedulingActivityPersister activityPersister = (SchedulingActivityPersister)_activities[activity.ActivityType.ToString()];
                    activityPersister.Update( activity );
                }
            }

            component.Properties.UpdateProperties(_properties);
        }

        private Hashtable _activities;
        private Hashtable _properties;
        private string version;
    }
    #endregion

    #region SchedulingProjectCostsItemPersister
    public class SchedulingProjectCostsItemPersister : IPersistable
    {
        private const string VERSION = "1.0";

        public SchedulingProjectCostsItemPersister()
        {
            Version = VERSION;
            _properties = new Hashtable();
        }

        internal SchedulingProjectCostsItemPersister(ProjectCostsItemSchedule projectCostSchedule) : this()
        {
            // The activity name is kept because SchedulingProjectCostsPersister.Update matches
            // items by name, not by the Id used as the dictionary key.
            this.Name = projectCostSchedule.ActivityName;

            foreach (QValue prop in projectCostSchedule.Properties)
            {
                _properties.Add(prop.Name, new QValueProxy(prop));
            }
        }

        [XmlElement("Properties")]
        public Hashtable Properties
        {
            set { _properties = value; }
            get { return _properties; }
        }

        [XmlElement("Name")]
        public string Name { get; set; }

        [XmlElement("Version")]
        public string Version { get; set; }

        internal void Update(ProjectCostsItemSchedule projectCostSchedule)
        {
            projectCostSchedule.Properties.UpdateProperties(_properties);
        }

        private Hashtable _properties;
    }
    #endregion

    #region SchedulingProjectCostsPersister
    public class SchedulingProjectCostsPersister : IPersistable
    {
        private const string VERSION = "1.0";

        public SchedulingProjectCostsPersister()
        {
            Version = VERSION;
            // An OrderedDictionary keeps insertion order, which Update relies on when it reads
            // items by position.
            ProjectCostsItems = new OrderedDictionary();
        }

        [XmlElement("Version")]
        public string Version { get; set; }

        [XmlElement("ProjectCostsItems")]
        public OrderedDictionary ProjectCostsItems { get; set; }

        public string Name { get; set; }

        internal SchedulingProjectCostsPersister(ProjectCostsSchedule projectCostSchedule) : this()
        {
            for (int i = 0; i < projectCostSchedule.Activities.Length; i++)
            {
                ProjectCostsItemSchedule projectCostItemSchedule = (ProjectCostsItemSchedule)projectCostSchedule.Activities[i];
                // Disabled items are skipped, so the stored list can be shorter than Activities
                // and positions need not line up; Update makes up for this by searching by name. A
                // duplicate Id makes Add throw.
                if (projectCostItemSchedule.IsEnabled)
                {
                    ProjectCostsItems.Add( projectCostItemSchedule.Id, new SchedulingProjectCostsItemPersister( projectCostItemSchedule ));
                }
            }
        }

        /// <summary>
        /// Matches stored items to live activities in order. For each stored item, taken by
        /// position, it scans Activities forward from startIndex for an equal ActivityName, updates
        /// that activity, and starts the next scan just past it. For example, with activities [A,
        /// B, C] and stored items [A, C], A matches index 0, so the next scan starts at 1; C is
        /// then found at index 2 after B is passed. A stored item whose name is not found updates
        /// nothing, and the next scan starts no lower than that item's own position.
        /// </summary>
        internal void Update(ProjectCostsSchedule projectCostSchedule)
        {
            var startIndex = 0;
            for (var index1 = 0; index1 < ProjectCostsItems.Count; index1++)
            {
                for (var index2 = startIndex; index2 < projectCostSchedule.Activities.Length; index2++)
                {
                    // Raising startIndex here only moves where the next item's scan starts,
                    // because index2's starting point for the current loop is already fixed.
                    startIndex = Math.Max(startIndex, index1);
                    var projectCostItemPersister = (SchedulingProjectCostsItemPersister)ProjectCostsItems[index1];
                    if (projectCostSchedule.Activities[index2].ActivityName == projectCostItemPersister.Name)
                    {
                        startIndex = index2 + 1;
                        projectCostSchedule.Activities[index2].Properties.UpdateProperties(projectCostItemPersister.Properties);
                        break;
                    }
                }
            }
        }
    }
    #endregion

    #region SchedulingOwnersCostPersister
    /// <summary>
    /// Has no constructor from a domain object and no Update method; SchedulingPersister.Update
    /// only reads its property count.
    /// </summary>
    public class SchedulingOwnersCostPersister : IPersistable
    {
        private const string VERSION = "1.0";

        public SchedulingOwnersCostPersister()
        {
            version = VERSION;
            _properties = new Hashtable();
        }

        [XmlElement("Properties")]
        public Hashtable Properties
        {
            set { _properties = value; }
            get { return _properties; }
        }

        [XmlElement("Version")]
        public string Version
        {
            set { version = value; }
            get { return version; }
        }

        private Hashtable _properties;
        private string version;
    }
    #endregion

    #region SchedulingPersister
    [XmlRoot("Scheduling")]
    public class SchedulingPersister : IPersistable
    {
        private const string VERSION = "1.0";
        private SchedulingOwnersCostPersister _ownersCostPersister;
        private SchedulingProjectCostsPersister _preSanctionCostsPersister;
        private SchedulingProjectCostsPersister _postSanctionCostsPersister;

        /// <summary>
        /// Starts with empty tables and empty sub-persisters, so Update can read Count on them even
        /// when nothing has been loaded into those members.
        /// </summary>
        public SchedulingPersister()
        {
            version = VERSION;
            _components = new Hashtable();
            _properties = new Hashtable();
            _ownersCostPersister = new SchedulingOwnersCostPersister();
            _preSanctionCostsPersister = new SchedulingProjectCostsPersister();
            _postSanctionCostsPersister = new SchedulingProjectCostsPersister();
        }

        public SchedulingPersister(Schedule schedule) : this()
        {
            foreach (Scheduling.Component component in schedule.AllComponents())
            {
                SchedulingComponentPersister compPersister = new SchedulingComponentPersister(component);
                // Components are keyed by ID, and a duplicate ID makes Add throw.
                _components.Add(component.ID, compPersister);
            }

            foreach (QValue prop in schedule.Properties)
            {
                _properties.Add(prop.Name, new QValueProxy(prop));
            }

            //Add ProjectCostsSchedule to the Schedule Persister
            _preSanctionCostsPersister = new SchedulingProjectCostsPersister(schedule.PreSanctionCosts);
            _postSanctionCostsPersister = new SchedulingProjectCostsPersister(schedule.PostSanctionCosts);
        }

        [XmlElement("Components")]
        public Hashtable Components
        {
            set { _components = value; }
            get { return _components; }
        }

        [XmlElement("Properties")]
        public Hashtable Properties
        {
            set { _properties = value; }
            get { return _properties; }
        }

        [XmlElement("Version")]
        public string Version
        {
            set { version = value; }
            get { return version; }
        }

        [XmlElement("PreSanctionCostSchedule")]
        public SchedulingProjectCostsPersister PreSanctionCostSchedule
        {
            set { _preSanctionCostsPersister = value; }
            get { return _preSanctionCostsPersister; }
        }

        [XmlElement("PostSanctionCostSchedule")]
        public SchedulingProjectCostsPersister PostSanctionCostSchedule
        {
            set { _postSanctionCostsPersister = value; }
            get { return _postSanctionCostsPersister; }
        }

        [XmlElement("OwnersCostSchedule")]
        public SchedulingOwnersCostPersister OwnersCostSchedule
        {
            set { _ownersCostPersister = value; }
            get { return _ownersCostPersister; }
        }

        /// <summary>
        /// Applies stored values in three stages. Components are matched by ID, and IDs not in the
        /// table are skipped. Then the schedule-level properties are applied, and then the cost
        /// schedules.
        /// </summary>
        public void Update(Schedule schedule)
        {
            foreach (Scheduling.Component component in schedule.AllComponents())
            {
                if (_components.Contains(component.ID))
                {
                    SchedulingComponentPersister compPersister = (SchedulingComponentPersister)_components[component.ID];
                    compPersister.Update(component);
                }
            }

            schedule.Properties.UpdateProperties(_properties);

            // This branch is taken when owner's cost properties were loaded, the live
            // post-sanction schedule has exactly one activity, and no post-sanction items were
            // stored. In that case the post-sanction persister is rebuilt from the live schedule,
            // neither cost schedule receives stored values, and the persister now mirrors the live
            // values.
            if (this._ownersCostPersister.Properties.Count > 0 && schedule.PostSanctionCosts.Activities.Length == 1 &&
                this._postSanctionCostsPersister.ProjectCostsItems.Count == 0)
            {
                _postSanctionCostsPersister = new SchedulingProjectCostsPersister(schedule.PostSanctionCosts);
            } 
            else 
            {
                _preSanctionCostsPersister.Update(schedule.PreSanctionCosts);
                _postSanctionCostsPersister.Update(schedule.PostSanctionCosts);
            }
        }

        private Hashtable _components;
        private Hashtable _properties;
        private string version;
    }
    #endregion

}
