// Declarations until issue 4 fills them (the model).
using System;
using System.Collections.Generic;
using RalnoTo.Questor.Core;
using RalnoTo.Questor.Domain.Component;
using RalnoTo.Questor.Domain.Component.ProjectCosts;
using RalnoTo.Questor.Licensing;

namespace RalnoTo.Questor.Domain.Project
{
    public class QProject
    {
        public QFieldDevComponent[] Components { get { throw new System.NotImplementedException("Filled by issue 4 (the model)."); } }
        public QFieldDevComponent FindComponent(string id) { throw new System.NotImplementedException("Filled by issue 4 (the model)."); }
        public void CreateLink(QFieldDevComponent from, QFieldDevComponent to) { throw new System.NotImplementedException("Filled by issue 4 (the model)."); }
        public void ReplaceComponent(QFieldDevComponent oldComponent, QFieldDevComponent newComponent) { throw new System.NotImplementedException("Filled by issue 4 (the model)."); }
        public List<QfdcPersisterProxy> PersisterComponentValueList { get { throw new System.NotImplementedException("Filled by issue 4 (the model)."); } set { } }
    }

    public class QFieldDevSubProject : QProject
    {
        public string Name { get { throw new System.NotImplementedException("Filled by issue 4 (the model)."); } }
        public QFieldDevComponent[] SubComponents { get { throw new System.NotImplementedException("Filled by issue 4 (the model)."); } }
        public void Clear() { throw new System.NotImplementedException("Filled by issue 4 (the model)."); }
        public void AddComponent(QFieldDevSubComponent component) { throw new System.NotImplementedException("Filled by issue 4 (the model)."); }
    }

    public class DecommissioningDefaults
    {
        public LicenceType LicenseType { set { } }
        public void SetDefaults(LicenceType licenceType) { throw new System.NotImplementedException("Filled by issue 4 (the model)."); }
        public void ReadFromFile(string fileName) { throw new System.NotImplementedException("Filled by issue 4 (the model)."); }
        public void SaveToFile(string fileName) { throw new System.NotImplementedException("Filled by issue 4 (the model)."); }
        public void Clear() { throw new System.NotImplementedException("Filled by issue 4 (the model)."); }
    }

    public class QFieldDevProject : QProject
    {
        public QFieldDevProject() { }
        public string Name { get { throw new System.NotImplementedException("Filled by issue 4 (the model)."); } set { } }
        public string Version { get { throw new System.NotImplementedException("Filled by issue 4 (the model)."); } }
        public string TopLeft { get { throw new System.NotImplementedException("Filled by issue 4 (the model)."); } set { } }
        public string FilePath { set { } }
        public int MajorVersion { get { throw new System.NotImplementedException("Filled by issue 4 (the model)."); } }
        public int MinorVersion { get { throw new System.NotImplementedException("Filled by issue 4 (the model)."); } }
        public ProductionProfile FieldDevProfile { get { throw new System.NotImplementedException("Filled by issue 4 (the model)."); } set { } }
        public ProjectCosts ProjectCost { get { throw new System.NotImplementedException("Filled by issue 4 (the model)."); } set { } }
        public Contingency Contingency { get { throw new System.NotImplementedException("Filled by issue 4 (the model)."); } set { } }
        public OwnersCost OwnersCost { get { throw new System.NotImplementedException("Filled by issue 4 (the model)."); } set { } }
        public OpexStore Opex { get { throw new System.NotImplementedException("Filled by issue 4 (the model)."); } set { } }
        public OpexStore InvestmentProfile { get { throw new System.NotImplementedException("Filled by issue 4 (the model)."); } set { } }
        public OpexStore GhgEmissions { get { throw new System.NotImplementedException("Filled by issue 4 (the model)."); } set { } }
        public object Scheduling { get { throw new System.NotImplementedException("Filled by issue 4 (the model)."); } set { } }
        public object Notes { get { throw new System.NotImplementedException("Filled by issue 4 (the model)."); } set { } }
        public DecommissioningDefaults DecommissioningDefaultsOffshore { get { throw new System.NotImplementedException("Filled by issue 4 (the model)."); } }
        public DecommissioningDefaults DecommissioningDefaultsOnshore { get { throw new System.NotImplementedException("Filled by issue 4 (the model)."); } }
        public DecommissioningDefaults DecommissioningDefaultsLngRegas { get { throw new System.NotImplementedException("Filled by issue 4 (the model)."); } }
        public static VersionComparison CompareVersions(string version1, string version2) { throw new System.NotImplementedException("Filled by issue 4 (the model)."); }
        public VersionComparison CompareVersions(string version) { throw new System.NotImplementedException("Filled by issue 4 (the model)."); }
        public static int GetMajorVersion(string version) { throw new System.NotImplementedException("Filled by issue 4 (the model)."); }
        public static int GetMinorVersion(string version) { throw new System.NotImplementedException("Filled by issue 4 (the model)."); }
        public double GetTotalCapexCosts() { throw new System.NotImplementedException("Filled by issue 4 (the model)."); }
        public double GetTotalDecommCosts() { throw new System.NotImplementedException("Filled by issue 4 (the model)."); }
        public void CalculateAll() { throw new System.NotImplementedException("Filled by issue 4 (the model)."); }
        public void ClearPersistenceCollection() { throw new System.NotImplementedException("Filled by issue 4 (the model)."); }
        public void AddComponent(QFieldDevComponent component) { throw new System.NotImplementedException("Filled by issue 4 (the model)."); }
        public string NextComponentID(ComponentType type) { throw new System.NotImplementedException("Filled by issue 4 (the model)."); }
        public QfdcPersisterProxy FindComponentProxyFromID(string id) { throw new System.NotImplementedException("Filled by issue 4 (the model)."); }
        public void Validate() { throw new System.NotImplementedException("Filled by issue 4 (the model)."); }
    }

    public class ProductionProfile
    {
        public ProductionProfile() { }
        public QProperties Properties { get { throw new System.NotImplementedException("Filled by issue 4 (the model)."); } }
        public bool HasOffshore { get { throw new System.NotImplementedException("Filled by issue 4 (the model)."); } }
        public bool HasOnshore { get { throw new System.NotImplementedException("Filled by issue 4 (the model)."); } }
        public void RefreshFieldLevelDefaults() { throw new System.NotImplementedException("Filled by issue 4 (the model)."); }
        public void Recalculate() { throw new System.NotImplementedException("Filled by issue 4 (the model)."); }
        public void RecalculateProductionProfile() { throw new System.NotImplementedException("Filled by issue 4 (the model)."); }
        public void CheckForConsitentLifeTimes() { throw new System.NotImplementedException("Filled by issue 4 (the model)."); }
        public double GetBoe() { throw new System.NotImplementedException("Filled by issue 4 (the model)."); }
    }

    public class Contingency
    {
        public static readonly Contingency Default = null;
        public Contingency() { }
        public Contingency(Contingency source) { }
        public QProperties Properties { get { throw new System.NotImplementedException("Filled by issue 4 (the model)."); } }
        public void SetDefaultsFromProperties() { throw new System.NotImplementedException("Filled by issue 4 (the model)."); }
    }

    public class OpexStore
    {
        public OpexStore() { }
        public ICollection<OpexValue> Values { get { throw new System.NotImplementedException("Filled by issue 4 (the model)."); } }
        public void Add(OpexValue value) { throw new System.NotImplementedException("Filled by issue 4 (the model)."); }
    }

    public class OpexValue : IUserComment
    {
        public OpexValue(QValueType type, bool yearly) { }
        public QProperties Properties { get { throw new System.NotImplementedException("Filled by issue 4 (the model)."); } }
        public UserComment UserComment { get { throw new System.NotImplementedException("Filled by issue 4 (the model)."); } set { } }
    }
}
