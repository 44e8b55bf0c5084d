// Declarations until issue 4 fills them (the model).
using System;
using System.Collections.Generic;
using RalnoTo.Questor.Core;
using RalnoTo.Questor.Domain.Project;

namespace RalnoTo.Questor.Domain.Component.ProjectCosts
{
    public enum ProjectCostType { PreSanction, PostSanction }

    public class ProjectCosts
    {
        public ProjectCosts(Func<double> getTotalCapexCosts, Func<double> getTotalDecommCosts) { }
        public QProperties Properties { get { throw new System.NotImplementedException("Filled by issue 4 (the model)."); } }
        public SanctionProjectCosts PreSanctionCosts { get { throw new System.NotImplementedException("Filled by issue 4 (the model)."); } }
        public SanctionProjectCosts PostSanctionCosts { get { throw new System.NotImplementedException("Filled by issue 4 (the model)."); } }
        public double CurrencyConversionFactor { get { throw new System.NotImplementedException("Filled by issue 4 (the model)."); } }
        public double Costs { get { throw new System.NotImplementedException("Filled by issue 4 (the model)."); } }
        public void AdjustToDefaults() { throw new System.NotImplementedException("Filled by issue 4 (the model)."); }
        public void FromOwnersCosts(OwnersCost ownersCost) { throw new System.NotImplementedException("Filled by issue 4 (the model)."); }
    }

    public class SanctionProjectCosts : List<ProjectCostItem> { }

    public class ProjectCostItem
    {
        public ProjectCostItem(ProjectCosts owner, ProjectCostType type) { }
        public QProperties Properties { get { throw new System.NotImplementedException("Filled by issue 4 (the model)."); } }
        public static void CorrectProperties(QProperties properties, ProjectCostType type, double currencyConversionFactor) { throw new System.NotImplementedException("Filled by issue 4 (the model)."); }
    }

    public class ProjectCostsDefaultsManager
    {
        public static ProjectCostsDefaultsManager Instance { get { throw new System.NotImplementedException("Filled by issue 4 (the model)."); } }
        public void Initialize() { throw new System.NotImplementedException("Filled by issue 4 (the model)."); }
    }

    public class OwnersCost
    {
        public OwnersCost(QFieldDevProject project) { }
        public QProperties Properties { get { throw new System.NotImplementedException("Filled by issue 4 (the model)."); } }
        public bool IsEnabled { get { throw new System.NotImplementedException("Filled by issue 4 (the model)."); } }
        public void SetDefaultIsOwnersCostEnabled(bool enabled) { throw new System.NotImplementedException("Filled by issue 4 (the model)."); }
    }
}
