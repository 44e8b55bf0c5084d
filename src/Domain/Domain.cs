using RalnoTo.Questor.Domain.Component;

namespace RalnoTo.Questor.Domain
{
    /// <summary>
    /// Raised for the GUI to show a component.
    /// </summary>
    public delegate void AddGUIItemEvent(QFieldDevComponent component);

    /// <summary>
    /// Raised for the GUI to show a link between two components.
    /// </summary>
    public delegate void AddGUILinkEvent(QFieldDevComponent start, QFieldDevComponent end);

    /// <summary>
    /// How a version stands to another.
    /// </summary>
    public enum VersionComparison
    {
        OlderVersion,
        SameVersion,
        MoreRecentVersion
    }
}
