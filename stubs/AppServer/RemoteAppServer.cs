// Stand-in for the remote app server that ComServiceClient calls; it is no application server.
// It hosts the IRemoteAppServer contract over net.tcp, one instance per client session, and
// answers each operation from what it is sent, over one in-memory SQLite database that all the
// sessions of the process share. A provider name is a table name; rows travel as one data packet
// string, a DataTable written as XML with its schema.
using System;
using System.Configuration;
using System.Data;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using ComServiceBridge.ServiceReference;
using Mono.Data.Sqlite;

namespace AppServer
{
    [ServiceBehavior(IncludeExceptionDetailInFaults = true)]
    public class RemoteAppServer : IRemoteAppServer
    {
        static readonly SqliteConnection Database = new SqliteConnection("Data Source=:memory:");
        bool loggedIn;

        static RemoteAppServer()
        {
            Database.Open();
        }

        static void Main(string[] args)
        {
            ServiceHost host = Open(args.Length > 0 ? args[0] : ConfigurationManager.AppSettings["Address"]);
            Console.WriteLine("Serving at " + host.Description.Endpoints[0].Address + "; Enter stops it");
            if (Console.ReadLine() == null) Thread.Sleep(Timeout.Infinite);
            host.Close();
        }

        public static ServiceHost Open(string address)
        {
            ServiceHost host = new ServiceHost(typeof(RemoteAppServer));
            host.AddServiceEndpoint(typeof(IRemoteAppServer), new NetTcpBinding(SecurityMode.None), address);
            host.Open();
            return host;
        }

        static void Log(string operation, params object[] got)
        {
            Console.WriteLine(operation + ": " + string.Join(", ", got.Select(Show)));
        }

        static string Show(object value)
        {
            return value is object[] values ? "[" + string.Join(", ", values.Select(Show)) + "]" : Convert.ToString(value);
        }

        void Serve(string operation, params object[] got)
        {
            Log(operation, got);
            if (!loggedIn) throw new FaultException(operation + ": the session has not logged in");
        }

        static DataTable Run(string sql, object[] values)
        {
            lock (Database)
            using (SqliteCommand command = new SqliteCommand(sql, Database))
            {
                foreach (object value in values) command.Parameters.Add(new SqliteParameter { Value = value });
                using (SqliteDataReader reader = command.ExecuteReader())
                {
                    DataTable table = new DataTable("Rows");
                    table.Load(reader);
                    return table;
                }
            }
        }

        static string Packet(DataTable table)
        {
            StringWriter writer = new StringWriter();
            table.WriteXml(writer, XmlWriteMode.WriteSchema);
            return writer.ToString();
        }

        static string Quote(string name)
        {
            return "\"" + name.Replace("\"", "\"\"") + "\"";
        }

        static string[] ColumnNames(DataTable table)
        {
            return table.Columns.Cast<DataColumn>().Select(column => column.ColumnName).ToArray();
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Log("ProgramLogin", pDataIN.Take(1).ToArray());
            loggedIn = pDataIN.Length > 1 && !string.IsNullOrEmpty(Convert.ToString(pDataIN[0])) && !string.IsNullOrEmpty(Convert.ToString(pDataIN[1]));
            pDataOUT = loggedIn ? new object[] { pDataIN[0] } : new object[0];
            pStError = loggedIn ? "" : "Login refused: the user and the password are required";
            return loggedIn ? 0 : 1;
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Serve("EjecutarSQL", pDataIN);
            pDataOUT = new object[0];
            pStError = "";
            try
            {
                pDataOUT = new object[] { Packet(Run((string)pDataIN[0], pDataIN.Skip(1).ToArray())) };
                return 0;
            }
            catch (SqliteException ex)
            {
                pStError = ex.Message;
                return 1;
            }
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Serve("AS_Execute", ProviderName, CommandText, Params);
            Run(CommandText, Params as object[] ?? new[] { Params });
        }

        public object AS_GetProviderNames()
        {
            Serve("AS_GetProviderNames");
            DataTable names = Run("SELECT name FROM sqlite_master WHERE type = 'table' ORDER BY name", new object[0]);
            return string.Join(",", names.Rows.Cast<DataRow>().Select(row => row[0]));
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Serve("AS_GetParams", ProviderName);
            DataTable columns = Run("SELECT * FROM " + Quote(ProviderName) + " LIMIT 0", new object[0]);
            return string.Join(",", ColumnNames(columns));
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Serve("AS_GetRecords", ProviderName, Count, CommandText, Params);
            DataTable rows = CommandText == ""
                ? Run("SELECT * FROM " + Quote(ProviderName) + " LIMIT ?", new object[] { Count })
                : Run(CommandText, Params);
            RecsOut = rows.Rows.Count;
            return Packet(rows);
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Serve("AS_ApplyUpdates", ProviderName, Delta, MaxErrors);
            DataTable delta = new DataTable();
            delta.ReadXml(new StringReader((string)Delta));
            string[] columns = ColumnNames(delta);
            string sql = "INSERT INTO " + Quote(ProviderName) + " (" + string.Join(",", columns.Select(Quote))
                + ") VALUES (" + string.Join(",", columns.Select(column => "?")) + ")";
            string[] errors = delta.Rows.Cast<DataRow>().Select(row =>
            {
                try { Run(sql, row.ItemArray); return null; }
                catch (SqliteException ex) { return ex.Message; }
            }).Where(error => error != null).ToArray();
            ErrorCount = errors.Length;
            return errors.Length == 0 ? null : string.Join("\n", errors);
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Serve("AS_DataRequest", ProviderName, Data);
            return string.Join(",", Data);
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Serve("AS_RowRequest", ProviderName, Row, RequestType);
            return Row;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Serve("Generic", pDataIN);
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Log("BuscarFechaServidor");
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Serve("ActualizarSalidas", pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Serve("BuscarPathProgramaArreglo", pArrPrograma, pStParams, pStTipUsua, pStCodUsua);
            pDataOUT = pArrPrograma.Select(code => (object)Path.Combine(ConfigurationManager.AppSettings["BaseFolder"], Convert.ToString(code))).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Serve("GenerarRMT", pDataIN);
            return pDataIN.Length > 0 ? 0 : 1;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Serve("AsignaEmpresa", pDataIN);
        }
    }
}
