namespace RalnoTo.Questor.Core.Application
{
    /// <summary>
    /// The version of this program, as written into projects and user-defined components.
    /// </summary>
    public static class ApplicationInfo
    {
        private const string Version = "10.0";
        private const int Build = 0;

        /// <summary>
        /// Major.minor; it parses as a number.
        /// </summary>
        public static string VersionText
        {
            get { return Version; }
        }

        public static string VersionTextFull
        {
            get { return Version + "." + Build; }
        }
    }
}
