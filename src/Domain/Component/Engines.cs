using RalnoTo.Questor.Core;

namespace RalnoTo.Questor.Domain.Component
{
    public enum ComponentType
    {
        Invalid,
        Pipeline,
        Subsea,
        REGASIFICATION,
        LNG_TANK
    }

    public enum SpecificType
    {
        Invalid,
        None
    }

    /// <summary>
    /// A component's technical properties.
    /// </summary>
    public interface IQTechnicalEngine
    {
        QProperties Properties { get; }
    }

    /// <summary>
    /// A component's capital cost line items.
    /// </summary>
    public interface IQCostEngine
    {
        QCostValue RootCostValue { get; }
        CostSummary CapexCostSummary { get; }
    }

    /// <summary>
    /// The properties of a component's detailed decommissioning.
    /// </summary>
    public interface IQDecommTechnicalEngine
    {
        QProperties Properties { get; }
    }

    /// <summary>
    /// The line items of a component's detailed decommissioning.
    /// </summary>
    public interface IQDecommCostEngine
    {
        QCostValue RootCostValue { get; }
        CostSummary DecomCostSummary { get; }
    }

    /// <summary>
    /// A component's default decommissioning: a percentage of its capital cost.
    /// </summary>
    public interface IQDecommDefaultCostEngine
    {
        QCostValue RootCostValue { get; }
        CostSummary DecomCostSummary { get; }
    }

    /// <summary>
    /// A component whose sub-project holds sub-components.
    /// </summary>
    public interface IContainerComponent
    {
        QFieldDevSubComponent CreateSubComponent(int subComponentType, string name);
        void RemoveInvalidSubComponentProxies();
    }

    /// <summary>
    /// A component whose decommissioning sub-project holds sub-components.
    /// </summary>
    public interface IQDecommContainerComponent
    {
        QFieldDevSubComponent CreateSubComponent(int subComponentType, string name);
        void RemoveInvalidSubComponentProxies();
    }
}
