// Declarations until issue 5 fills them (scheduling).
using System;
using System.Collections.Generic;
using RalnoTo.Questor.Core;
using RalnoTo.Questor.Domain.Project;

namespace RalnoTo.Questor.Domain.Scheduling
{
    public enum ActivityType { }
    public enum DistributionType { }

    public class Activity
    {
        public QProperties Properties { get { throw new System.NotImplementedException("Filled by issue 5 (scheduling)."); } }
        public ActivityType ActivityType { get { throw new System.NotImplementedException("Filled by issue 5 (scheduling)."); } }
        public string ActivityName { get { throw new System.NotImplementedException("Filled by issue 5 (scheduling)."); } }
        public QValue Start { get { throw new System.NotImplementedException("Filled by issue 5 (scheduling)."); } }
        public QValue Duration { get { throw new System.NotImplementedException("Filled by issue 5 (scheduling)."); } }
        public double Cost { get { throw new System.NotImplementedException("Filled by issue 5 (scheduling)."); } }
        public DistributionType Distribution { get { throw new System.NotImplementedException("Filled by issue 5 (scheduling)."); } }
    }

    public class ProjectCostsItemSchedule : Activity
    {
        public bool IsEnabled { get { throw new System.NotImplementedException("Filled by issue 5 (scheduling)."); } }
        public string Id { get { throw new System.NotImplementedException("Filled by issue 5 (scheduling)."); } }
    }

    public class ProjectCostsSchedule
    {
        public Activity[] Activities { get { throw new System.NotImplementedException("Filled by issue 5 (scheduling)."); } }
    }

    public class Component
    {
        public string ID { get { throw new System.NotImplementedException("Filled by issue 5 (scheduling)."); } }
        public string Name { get { throw new System.NotImplementedException("Filled by issue 5 (scheduling)."); } }
        public double Start { get { throw new System.NotImplementedException("Filled by issue 5 (scheduling)."); } }
        public double Duration { get { throw new System.NotImplementedException("Filled by issue 5 (scheduling)."); } }
        public double Cost { get { throw new System.NotImplementedException("Filled by issue 5 (scheduling)."); } }
        public QProperties Properties { get { throw new System.NotImplementedException("Filled by issue 5 (scheduling)."); } }
        public Activity[] Activities { get { throw new System.NotImplementedException("Filled by issue 5 (scheduling)."); } }
    }

    public class Schedule
    {
        public Schedule(QFieldDevProject project) { }
        public QProperties Properties { get { throw new System.NotImplementedException("Filled by issue 5 (scheduling)."); } }
        public ProjectCostsSchedule PreSanctionCosts { get { throw new System.NotImplementedException("Filled by issue 5 (scheduling)."); } }
        public ProjectCostsSchedule PostSanctionCosts { get { throw new System.NotImplementedException("Filled by issue 5 (scheduling)."); } }
        public Component[] AllComponents() { throw new System.NotImplementedException("Filled by issue 5 (scheduling)."); }
        public void Calculate() { throw new System.NotImplementedException("Filled by issue 5 (scheduling)."); }
    }
}
