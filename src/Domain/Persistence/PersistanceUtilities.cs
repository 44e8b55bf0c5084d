using System.Globalization;

namespace RalnoTo.Questor.Domain.Persistence
{
    /// <summary>
    /// Invariant text forms of the values a project file holds.
    /// </summary>
    public static class PersistanceUtilities
    {
        public static string DoubleToString(double value)
        {
            return value.ToString("R", CultureInfo.InvariantCulture);
        }

        public static string BoolToString(bool value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }

        public static string IntToString(int value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }
    }
}
