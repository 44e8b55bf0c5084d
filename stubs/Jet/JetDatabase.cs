// Stand-in for the Microsoft Jet database engine, which these machines lack. A database file
// (.mdb, .qfc, .qft, .qnc, .qnt) holds its tables as DataSet XML with its schema; the stand-in opens
// one as a System.Data.DataSet and saves one back. The queries on the tables are the caller's own.
using System.Data;

namespace Jet
{
    public static class JetDatabase
    {
        public static DataSet Open(string fileName)
        {
            DataSet database = new DataSet();
            database.ReadXml(fileName, XmlReadMode.ReadSchema);
            return database;
        }

        public static void Save(DataSet database, string fileName)
        {
            database.WriteXml(fileName, XmlWriteMode.WriteSchema);
        }
    }
}
