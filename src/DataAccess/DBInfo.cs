/*
 * Reads the name and version stored in a database's Version table and compares that version with
 * the one this program writes, so callers can tell whether a database is older, the same or newer.
 * TechnicalDb wraps the same read for technical databases.
 */
using System.Data;
using Jet;

namespace RalnoTo.Questor.DataAccess
{
    public enum DatabaseType
    {
        OffshoreTechnical,
        OnshoreTechnical,
        OffshoreCost,
        OnshoreCost
    }

    /// <summary>
    /// How a database's version stands to the version of this program's databases.
    /// </summary>
    public enum DatabaseVersionComparison
    {
        /// <summary>
        /// CompareVersions picks one of these from the sign of the version difference.
        /// </summary>
        OlderVersion,
        SameVersion,
        MoreRecentVersion
    }

    /// <summary>
    /// The name and version a database holds in its Version table.
    /// </summary>
    public class DatabaseInfo
    {
        private string _name;
        private int _major;
        private int _minor;

        public DatabaseInfo(string name, int major, int minor)
        {
            _name = name;
            _major = major;
            _minor = minor;
        }

        public string Name
        {
            get { return _name; }
        }

        public int Major
        {
            get { return _major; }
        }

        public int Minor
        {
            get { return _minor; }
        }
    }

    public static class DBInfo
    {
        /// <summary>
        /// The version of the databases this program ships and writes.
        /// </summary>
        public const int CurrentMajor = 10;
        public const int CurrentMinor = 0;

        public static DatabaseInfo GetInfo(string fileName, DatabaseType type)
        {
            return GetInfo(JetDatabase.Open(fileName));
        }

        internal static DatabaseInfo GetInfo(DataSet database)
        {
            // Only the first Version row is read; Name must be a string and Major and Minor boxed
            // ints, or the casts throw InvalidCastException.
            DataRow version = database.Tables["Version"].Rows[0];
            return new DatabaseInfo((string)version["Name"], (int)version["Major"], (int)version["Minor"]);
        }

        public static DatabaseVersionComparison CompareVersions(DatabaseInfo info)
        {
            // Major decides unless it is equal, and only then minor: 9.5 gives -1 and
            // OlderVersion, 10.0 gives SameVersion, and 11.0 gives MoreRecentVersion from its
            // major alone.
            int difference = info.Major != CurrentMajor ? info.Major - CurrentMajor : info.Minor - CurrentMinor;
            if (difference < 0)
            {
                return DatabaseVersionComparison.OlderVersion;
            }
            return difference > 0 ? DatabaseVersionComparison.MoreRecentVersion : DatabaseVersionComparison.SameVersion;
        }
    }

    /// <summary>
    /// The name and version of a technical database.
    /// </summary>
    public class TechnicalDbInfo : DatabaseInfo
    {
        public TechnicalDbInfo(DatabaseInfo info) : base(info.Name, info.Major, info.Minor)
        {
        }
    }

    public static class TechnicalDb
    {
        public static TechnicalDbInfo GetInfo(string fileName, bool offshore)
        {
            return new TechnicalDbInfo(DBInfo.GetInfo(fileName, offshore ? DatabaseType.OffshoreTechnical : DatabaseType.OnshoreTechnical));
        }
    }
}
