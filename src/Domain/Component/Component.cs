// Declarations until issue 4 fills them (the model).
using System;
using System.Collections;
using System.Collections.Generic;
using RalnoTo.Questor.Core;
using RalnoTo.Questor.Domain.Project;

namespace RalnoTo.Questor.Domain.Component
{
    public enum ComponentType { Invalid, Pipeline, Subsea, REGASIFICATION, LNG_TANK }

    public enum SpecificType { Invalid, None }

    public enum SummaryCostType { TOTAL }

    public class CostSummaryInfo
    {
        public double Cost { get { throw new System.NotImplementedException("Filled by issue 4 (the model)."); } }
        public string Name { get { throw new System.NotImplementedException("Filled by issue 4 (the model)."); } }
    }

    public class CostSummary { }


    public class QFieldDevComponent
    {
        public string Name { get { throw new System.NotImplementedException("Filled by issue 4 (the model)."); } }
        public string ID { get { throw new System.NotImplementedException("Filled by issue 4 (the model)."); } set { } }
        public string Alias { get { throw new System.NotImplementedException("Filled by issue 4 (the model)."); } set { } }
        public ComponentType ComponentType { get { throw new System.NotImplementedException("Filled by issue 4 (the model)."); } set { } }
        public SpecificType SpecificType { get { throw new System.NotImplementedException("Filled by issue 4 (the model)."); } set { } }
        public QFieldDevSubProject SubProject { get { throw new System.NotImplementedException("Filled by issue 4 (the model)."); } set { } }
        public QFieldDevSubProject DecommSubProject { get { throw new System.NotImplementedException("Filled by issue 4 (the model)."); } set { } }
        public List<QFieldDevComponent> InboundLinks { get { throw new System.NotImplementedException("Filled by issue 4 (the model)."); } }
        public List<QFieldDevComponent> OutboundLinks { get { throw new System.NotImplementedException("Filled by issue 4 (the model)."); } }
        public List<string> InboundLinkReferences { get { throw new System.NotImplementedException("Filled by issue 4 (the model)."); } set { } }
        public List<string> OutboundLinkReferences { get { throw new System.NotImplementedException("Filled by issue 4 (the model)."); } set { } }
        public List<QCostValueProxy> DeferredCostValues { get { throw new System.NotImplementedException("Filled by issue 4 (the model)."); } }
        public List<QCostValueProxy> DeferredDecommCostValues { get { throw new System.NotImplementedException("Filled by issue 4 (the model)."); } }
        public List<QCostValueProxy> DeferredDecommDefaultCostValues { get { throw new System.NotImplementedException("Filled by issue 4 (the model)."); } }
        public bool GhostedCapex { get { throw new System.NotImplementedException("Filled by issue 4 (the model)."); } }
        public bool UseDetailedDecommissioning { get { throw new System.NotImplementedException("Filled by issue 4 (the model)."); } }
        public bool Loading { set { } }
        public int LoadingX { set { } }
        public int LoadingY { set { } }
        public void ForceCoster() { throw new System.NotImplementedException("Filled by issue 4 (the model)."); }
        public bool IsCapexGhostingProperty(string propertyName) { throw new System.NotImplementedException("Filled by issue 4 (the model)."); }
        public bool IsDecommGhostingProperty(string propertyName) { throw new System.NotImplementedException("Filled by issue 4 (the model)."); }
        public bool IsOpexGhostingProperty(string propertyName) { throw new System.NotImplementedException("Filled by issue 4 (the model)."); }
        public void ApplyDeferredCostValues() { throw new System.NotImplementedException("Filled by issue 4 (the model)."); }
        public void CalculateMeOnly() { throw new System.NotImplementedException("Filled by issue 4 (the model)."); }
    }

    public class QFieldDevSubComponent : QFieldDevComponent
    {
        public int SubComponentSubType { get { throw new System.NotImplementedException("Filled by issue 4 (the model)."); } set { } }
    }

    public interface IQTechnicalEngine
    {
        QProperties Properties { get; }
    }

    public interface IQDecommTechnicalEngine
    {
        QProperties Properties { get; }
    }

    public interface IQCostEngine
    {
        QCostValue RootCostValue { get; }
        CostSummary CapexCostSummary { get; }
    }

    public interface IQDecommCostEngine
    {
        QCostValue RootCostValue { get; }
        CostSummary DecomCostSummary { get; }
    }

    public interface IQDecommDefaultCostEngine
    {
        QCostValue RootCostValue { get; }
        CostSummary DecomCostSummary { get; }
    }

    public interface IContainerComponent
    {
        QFieldDevSubComponent CreateSubComponent(int subComponentType, string name);
        void RemoveInvalidSubComponentProxies();
    }

    public interface IQDecommContainerComponent
    {
        QFieldDevSubComponent CreateSubComponent(int subComponentType, string name);
        void RemoveInvalidSubComponentProxies();
    }

    public class QfdcPersisterProxy
    {
        public string Name { get { throw new System.NotImplementedException("Filled by issue 4 (the model)."); } }
        public string ID { get { throw new System.NotImplementedException("Filled by issue 4 (the model)."); } }
        public string ComponentType { get { throw new System.NotImplementedException("Filled by issue 4 (the model)."); } }
        public string SpecificType { get { throw new System.NotImplementedException("Filled by issue 4 (the model)."); } }
        public int SubComponentType { get { throw new System.NotImplementedException("Filled by issue 4 (the model)."); } }
        public List<string> InboundLinkReferences { get { throw new System.NotImplementedException("Filled by issue 4 (the model)."); } }
        public List<string> OutboundLinkReferences { get { throw new System.NotImplementedException("Filled by issue 4 (the model)."); } }
        public bool Loading { get { throw new System.NotImplementedException("Filled by issue 4 (the model)."); } }
        public int LoadingX { get { throw new System.NotImplementedException("Filled by issue 4 (the model)."); } }
        public int LoadingY { get { throw new System.NotImplementedException("Filled by issue 4 (the model)."); } }
        public QFieldDevSubProject SubProject { get { throw new System.NotImplementedException("Filled by issue 4 (the model)."); } }
        public QFieldDevSubProject DecommSubProject { get { throw new System.NotImplementedException("Filled by issue 4 (the model)."); } }
        public ArrayList PersistableCostValues { get { throw new System.NotImplementedException("Filled by issue 4 (the model)."); } }
        public ArrayList PersistableDecommCostValues { get { throw new System.NotImplementedException("Filled by issue 4 (the model)."); } }
        public void UpdateTechnicalProperties(IQTechnicalEngine engine) { throw new System.NotImplementedException("Filled by issue 4 (the model)."); }
        public void UpdateDecommTechnicalProperties(IQDecommTechnicalEngine engine) { throw new System.NotImplementedException("Filled by issue 4 (the model)."); }
    }

    public static class CapexSummarySection
    {
        public static IDictionary<SummaryCostType, CostSummaryInfo> PrepareForSummaryTree(CostSummary costSummary) { throw new System.NotImplementedException("Filled by issue 4 (the model)."); }
    }
}

