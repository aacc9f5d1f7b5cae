// Stand-in for the host application's HostServices library: the project's data on PostgreSQL (Npgsql),
// only the members that the mum module uses.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Npgsql;

namespace HostServices
{
    public enum DataItem { RepositoryDrawing, RepositoryMsrmntWP }

    public enum ObjectUseMode { omForReadOnlyUse }

    public delegate void BeforeSave(Dictionary<int, object> activeTransactions, object txn, int dummy);

    public class DrawingsLoadParams
    {
        public bool SkipTreeEx { get; set; }
        public string FieldsToLoad { get; set; }
        public int[] OperationMode { get; set; }
    }

    public interface IProjectDomain
    {
        int ProjType { get; }
    }

    public class Datastore
    {
        private readonly NpgsqlConnection m_Connection;

        public Datastore(string connectionString)
        {
            m_Connection = new NpgsqlConnection(connectionString);
            m_Connection.Open();
        }

        public DataTable CreateAndLoadDatatable(string name, string sql, object txn = null)
        {
            DataTable dt = new DataTable(name);
            using (var adapter = new NpgsqlDataAdapter(Command(sql, txn)))
                adapter.Fill(dt);
            return dt;
        }

        public int ExecScript(string sql, object txn)
        {
            using (var command = Command(sql, txn))
                return command.ExecuteNonQuery();
        }

        public object BeginTransaction()
        {
            return m_Connection.BeginTransaction();
        }

        internal NpgsqlCommand Command(string sql, object txn)
        {
            return new NpgsqlCommand(sql, m_Connection, (NpgsqlTransaction)txn);
        }
    }

    public class Service
    {
        public Service(Datastore datastore)
        {
            Datastore = datastore;
        }

        public Datastore Datastore { get; }

        public string GuidToStr(Guid g)
        {
            return "'" + g + "'";
        }
    }

    public class ProjectsHostServices : Service
    {
        private readonly Guid m_ProjGID;

        public ProjectsHostServices(Datastore datastore, Guid projGID) : base(datastore)
        {
            m_ProjGID = projGID;
        }

        public DataTable LoadMeasurementInstancesWPs(Guid operationId, object txn, object loadParams)
        {
            return Datastore.CreateAndLoadDatatable("alcPMMeasurementInstancesWPs",
                "Select * From alcPMMeasurementInstancesWPs Where ProjGID = " + GuidToStr(m_ProjGID), txn);
        }
    }

    public class Services
    {
        public Services(Datastore datastore, Guid projGID)
        {
            ProjectsHostServices = new ProjectsHostServices(datastore, projGID);
        }

        public ProjectsHostServices ProjectsHostServices { get; }

        private Datastore Datastore
        {
            get { return ProjectsHostServices.Datastore; }
        }

        // Table 0: the drawings of the project ids[0], with the fields of the DrawingsLoadParams.
        public DataSet LoadData(Guid operationId, object txn, DataItem[] items, string[] ids, object[] loadParams, ObjectUseMode useMode, object owner)
        {
            DataSet data = new DataSet();
            data.Tables.Add(Datastore.CreateAndLoadDatatable("alcPMDrawings", string.Format(
                "Select {0} From alcPMDrawings Where DRNGProjGID = '{1}'", ((DrawingsLoadParams)loadParams[0]).FieldsToLoad, ids[0]), txn));
            return data;
        }

        public object GetTransactionOnDB(DataItem item, Dictionary<int, object> activeTransactions, bool create)
        {
            object txn;
            if (!activeTransactions.TryGetValue((int)item, out txn) && create)
                activeTransactions[(int)item] = txn = Datastore.BeginTransaction();
            return txn;
        }

        // One transaction: before(), then every table of data into the DB table of its name; WBS goes to alcPMWP and alcTMTrees.
        public void SaveData(Guid operationId, DataSet data, object owner, BeforeSave before, object after, bool refresh, bool silent)
        {
            var activeTransactions = new Dictionary<int, object>();
            var txn = (NpgsqlTransaction)GetTransactionOnDB(DataItem.RepositoryMsrmntWP, activeTransactions, true);
            try
            {
                before(activeTransactions, txn, 0);
                foreach (DataTable dt in data.Tables)
                {
                    if (dt.TableName != "WBS")
                    {
                        Insert(dt.TableName, dt, txn, column => column);
                        continue;
                    }
                    Insert("alcPMWP", dt, txn, column => column);
                    Insert("alcTMTrees", dt, txn, column => column == "objgid" ? "WPGID" : column == "objtreerootgid" ? "WPProjGID" : column);
                }
                txn.Commit();
            }
            catch
            {
                txn.Rollback();
                throw;
            }
        }

        // Inserts the rows of dt into the columns of table that dt has, each read from dt's column source(name).
        private void Insert(string table, DataTable dt, object txn, Func<string, string> source)
        {
            var columns = Datastore.CreateAndLoadDatatable(table, "Select * From " + table + " Where false", txn).Columns
                .Cast<DataColumn>().Select(c => c.ColumnName).Where(c => dt.Columns.Contains(source(c))).ToList();
            string sql = string.Format("Insert Into {0} ({1}) Values (@{2})", table, string.Join(", ", columns), string.Join(", @", columns));
            foreach (DataRow row in dt.Rows)
                using (var command = Datastore.Command(sql, txn))
                {
                    foreach (string column in columns)
                        command.Parameters.AddWithValue(column, row[source(column)]);
                    command.ExecuteNonQuery();
                }
        }
    }

    public interface IMsrmnts2dAnalysisNodeV2
    {
        Guid Id { get; }
        Guid NodeId { get; }
        Guid ParentId { get; }
        string Label { get; }
        string MsrmntPath { get; }
        double MsrmnQnt { get; }
        string MsrmntExpression { get; }
        double WbsQnt { get; }
        string WbsExpression { get; }
        bool ChildrenSumDiffers { get; }
    }

    public interface IMsrmnts2dAnalysisV2
    {
        List<IMsrmnts2dAnalysisNodeV2> AnalysisTree { get; }
    }
}
