/*
 * Copies the data of an older database into a target file that already has the current tables,
 * then writes the target back over itself. Update loads both files whole and, table by table,
 * replaces the target's rows with the source's, filling only the columns the two share. The four
 * subclasses add nothing but constructors.
 */
using System.Data;
using Jet;

namespace RalnoTo.Questor.DataAccess
{
    /// <summary>
    /// Brings the data of an older database into a copy of the current one: table by table, and column
    /// by column where both have it. The target keeps its own Version.
    /// </summary>
    public abstract class DatabaseUpdater
    {
        private string _sourceFileName;
        private string _targetFileName;

        protected DatabaseUpdater(string sourceFileName, string targetFileName)
        {
            _sourceFileName = sourceFileName;
            _targetFileName = targetFileName;
        }

        public void Update()
        {
            DataSet source = JetDatabase.Open(_sourceFileName);
            DataSet target = JetDatabase.Open(_targetFileName);

            foreach (DataTable sourceTable in source.Tables)
            {
                DataTable targetTable = target.Tables[sourceTable.TableName];
                // Source tables the target lacks are dropped, and target tables the source lacks
                // keep their rows unchanged.
                if (targetTable == null || sourceTable.TableName == "Version")
                {
                    continue;
                }

                // Emptied first, so the target's own rows in this table are replaced rather than
                // kept beside the copied ones.
                targetTable.Rows.Clear();
                foreach (DataRow sourceRow in sourceTable.Rows)
                {
                    DataRow targetRow = targetTable.NewRow();
                    foreach (DataColumn column in sourceTable.Columns)
                    {
                        // Columns are matched by name; target columns the source lacks keep the
                        // new row's default values, and a value the target column's type cannot
                        // take makes the setter throw.
                        if (targetTable.Columns.Contains(column.ColumnName))
                        {
                            targetRow[column.ColumnName] = sourceRow[column];
                        }
                    }
                    targetTable.Rows.Add(targetRow);
                }
            }

            JetDatabase.Save(target, _targetFileName);
        }
    }

    public class OffshoreTechnicalDatabaseUpdater : DatabaseUpdater
    {
        public OffshoreTechnicalDatabaseUpdater(string sourceFileName, string targetFileName) : base(sourceFileName, targetFileName)
        {
        }
    }

    public class OnshoreTechnicalDatabaseUpdater : DatabaseUpdater
    {
        public OnshoreTechnicalDatabaseUpdater(string sourceFileName, string targetFileName) : base(sourceFileName, targetFileName)
        {
        }
    }

    public class OffshoreCostDatabaseUpdater : DatabaseUpdater
    {
        public OffshoreCostDatabaseUpdater(string sourceFileName, string targetFileName) : base(sourceFileName, targetFileName)
        {
        }
    }

    public class OnshoreCostDatabaseUpdater : DatabaseUpdater
    {
        public OnshoreCostDatabaseUpdater(string sourceFileName, string targetFileName) : base(sourceFileName, targetFileName)
        {
        }
    }
}
