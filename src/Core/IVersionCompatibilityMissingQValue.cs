namespace RalnoTo.Questor.Core
{
    /// <summary>
    /// Gives the value that now holds a property read from an older file under a name that no longer exists.
    /// </summary>
    public interface IVersionCompatibilityMissingQValue
    {
        QValue ProvideMissingQValue(string name);
    }
}
