using System;
using System.Data;
using System.IO;
using System.Runtime.InteropServices;
using System.ServiceModel;
using AppServer;
using ComServiceBridge;
using Xunit;

// Runs ComServiceClient as the example sets it up, against the stand-in server hosted here.
public class ComServiceClientTests
{
    const string Address = "net.tcp://localhost:8732/AppServer";
    /// <summary>
    /// Expected after the exception's type name in the COMException that a call raises once the
    /// server has dropped its session.
    /// </summary>
    const string Inactivity = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
    static ServiceHost host = RemoteAppServer.Open(Address);

    static ComServiceClient Connect(string password = "clave")
    {
        ComServiceClient client = new ComServiceClient();
        client.Set_Appserver("AppServer", Address);
        object dataOut;
        string error;
        client.ProgramLogin(new object[] { "ana", password }, out dataOut, out error);
        return client;
    }

    static object[] Sql(ComServiceClient client, params object[] input)
    {
        object dataOut;
        string error;
        Assert.Equal(0, client.EjecutarSQL(input, out dataOut, out error));
        return (object[])dataOut;
    }

    static DataTable Rows(object packet)
    {
        DataTable table = new DataTable();
        table.ReadXml(new StringReader((string)packet));
        return table;
    }

    static void Restart()
    {
        host.Abort();
        host = RemoteAppServer.Open(Address);
    }

    [Fact]
    public void ConnectAndLogIn()
    {
        using (ComServiceClient client = new ComServiceClient())
        {
            client.Set_Appserver("AppServer", Address);
            object dataOut;
            string error;
            Assert.Equal(0, client.ProgramLogin(new object[] { "ana", "clave" }, out dataOut, out error));
            Assert.Equal("ana", ((object[])dataOut)[0]);
            Assert.Equal(1, client.ProgramLogin(new object[] { "ana", "" }, out dataOut, out error));
            Assert.Contains("password", error);
        }
    }

    [Fact]
    public void ReadThroughProviders()
    {
        using (ComServiceClient client = Connect())
        {
            Sql(client, "CREATE TABLE lectura (id INTEGER, nombre TEXT)");
            Sql(client, "INSERT INTO lectura VALUES (1, 'a'), (2, 'b'), (3, 'c')");
            Assert.Contains("lectura", ((string)client.AS_GetProviderNames()).Split(','));
            object owner = null;
            Assert.Equal("id,nombre", client.AS_GetParams("lectura", ref owner));
            int recs;
            object param = new object[] { 2 };
            // With a command text the count -1 is not used: ids 2 and 3 match the parameter 2, so
            // the second row is 'c'.
            object packet = client.AS_GetRecords("lectura", -1, out recs, 0, "SELECT nombre FROM lectura WHERE id >= ?", ref param, ref owner);
            Assert.Equal(2, recs);
            Assert.Equal("c", Rows(packet).Rows[1]["nombre"]);
            // The test expects the client to hand Params back as an empty string.
            Assert.Equal("", param);
            param = DBNull.Value;
            client.AS_GetRecords("lectura", 2, out recs, 0, null, ref param, ref owner);
            Assert.Equal(2, recs);
        }
    }

    [Fact]
    public void Write()
    {
        using (ComServiceClient client = Connect())
        {
            Sql(client, "CREATE TABLE escritura (id INTEGER PRIMARY KEY, nombre TEXT)");
            DataTable delta = new DataTable("escritura");
            delta.Columns.Add("id", typeof(long));
            delta.Columns.Add("nombre");
            delta.Rows.Add(1, "a");
            delta.Rows.Add(2, "b");
            StringWriter writer = new StringWriter();
            delta.WriteXml(writer, XmlWriteMode.WriteSchema);
            int errors;
            object owner = null;
            Assert.Equal(DBNull.Value, client.AS_ApplyUpdates("escritura", writer.ToString(), -1, out errors, ref owner));
            object param = 1;
            client.AS_Execute("escritura", "DELETE FROM escritura WHERE id = ?", ref param, ref owner);
            // With id 1 deleted, row 1 inserts again and only row 2 breaks the primary key, so
            // there is one error.
            Assert.Contains("UNIQUE", (string)client.AS_ApplyUpdates("escritura", writer.ToString(), -1, out errors, ref owner));
            Assert.Equal(1, errors);
            // Mono reports the dropped session as a timeout: the server may have applied the delta.
            Restart();
            Assert.Equal("System.TimeoutException" + Inactivity, Assert.Throws<COMException>(() => client.AS_ApplyUpdates("escritura", writer.ToString(), -1, out errors, ref owner)).Message);
        }
    }

    [Fact]
    public void ProviderRequests()
    {
        using (ComServiceClient client = Connect())
        {
            Assert.Equal("a,1", client.AS_DataRequest("p", new object[] { "a", 1 }));
            Assert.Equal("", client.AS_DataRequest("p", DBNull.Value));
            object owner = null;
            Assert.Equal("fila", client.AS_RowRequest("p", "fila", 0, ref owner));
        }
    }

    [Fact]
    public void RunSql()
    {
        using (ComServiceClient client = Connect())
        {
            Sql(client, "CREATE TABLE consulta (id INTEGER)");
            Sql(client, "INSERT INTO consulta VALUES (?), (?)", 1, 2);
            Assert.Equal(2, Rows(Sql(client, "SELECT * FROM consulta")[0]).Rows.Count);
            object dataOut;
            string error;
            // A failing statement comes back as result 1 and the SQLite message, not as an
            // exception.
            Assert.Equal(1, client.EjecutarSQL(new object[] { "SELECT * FROM nada" }, out dataOut, out error));
            Assert.Contains("nada", error);
            // Unlike AS_GetRecords, EjecutarSQL is expected to report the dropped session instead
            // of logging in again.
            Restart();
            Assert.Equal("System.TimeoutException  " + Inactivity, Assert.Throws<COMException>(() => client.EjecutarSQL(new object[] { "INSERT INTO consulta VALUES (3)" }, out dataOut, out error)).Message);
        }
    }

    [Fact]
    public void GenericCall()
    {
        using (ComServiceClient client = Connect())
        {
            object dataOut;
            Assert.Equal(2, client.Generic(new object[] { "a", 1 }, out dataOut));
            Assert.Equal(new object[] { "a", 1 }, (object[])dataOut);
            Assert.Equal(1, client.Generic(DBNull.Value, out dataOut));
            Assert.Equal(new object[] { "" }, (object[])dataOut);
        }
    }

    [Fact]
    public void ServerDate()
    {
        using (ComServiceClient client = Connect())
        {
            Assert.InRange(client.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }
    }

    [Fact]
    public void ProgramCalls()
    {
        using (ComServiceClient client = Connect())
        {
            object paths;
            client.BuscarPathProgramaArreglo(new object[] { "NOM01" }, "", "A", "ana", out paths);
            Assert.Equal(new object[] { Path.Combine("/srv/programas", "NOM01") }, (object[])paths);
            client.ActualizarSalidas("NOM01");
            client.AsignaEmpresa(new object[] { "01" });
            Assert.Equal(0, client.GenerarRMT(new object[] { "01" }));
            Assert.Equal(1, client.GenerarRMT(new object[0]));
        }
    }

    [Fact]
    public void Release()
    {
        ComServiceClient client = Connect();
        // After Dispose, the call is expected to raise a COMException whose message contains
        // Disposed.
        client.Dispose();
        Assert.Contains("Disposed", Assert.Throws<COMException>(() => client.BuscarFechaServidor()).Message);
    }

    [Fact]
    public void ReconnectLogsInAgainAndRetries()
    {
        using (ComServiceClient client = Connect())
        {
            // The table is in the process-wide database, so it outlives the restart.
            Sql(client, "CREATE TABLE reconexion (id INTEGER)");
            Restart();
            int recs;
            object param = DBNull.Value, owner = null;
            // The new session has not logged in and would fault, so 0 records show that the client
            // logged in again and retried the call.
            client.AS_GetRecords("reconexion", -1, out recs, 0, null, ref param, ref owner);
            Assert.Equal(0, recs);
        }
    }

    // Mono's net.tcp channel reports the dropped session as a TimeoutException.
    [Fact]
    public void CallsThatDoNotRetryReportTheFailure()
    {
        const string Expected = "System.TimeoutException" + Inactivity;
        using (ComServiceClient client = Connect())
        {
            Restart();
            object dataOut;
            // Generic and AS_Execute are expected to raise the dropped session rather than log in
            // again.
            Assert.Equal(Expected, Assert.Throws<COMException>(() => client.Generic(new object[] { "a" }, out dataOut)).Message);
        }
        using (ComServiceClient client = Connect())
        {
            Restart();
            object param = "", owner = null;
            Assert.Equal(Expected, Assert.Throws<COMException>(() => client.AS_Execute("p", "SELECT 1", ref param, ref owner)).Message);
        }
    }

    [Fact]
    public void ReconnectWhoseLoginFailsRaisesTheServerText()
    {
        using (ComServiceClient client = Connect(""))
        {
            Restart();
            int recs;
            object param = DBNull.Value, owner = null;
            // The client's new login after the restart is refused, and the refusal text, which
            // mentions the password, is expected as the message.
            Assert.Contains("password", Assert.Throws<COMException>(() => client.AS_GetRecords("x", -1, out recs, 0, null, ref param, ref owner)).Message);
        }
    }

    [Fact]
    public void FaultsAndBadArgumentsReachTheCaller()
    {
        using (ComServiceClient client = new ComServiceClient())
        {
            client.Set_Appserver("AppServer", Address);
            Assert.Equal("AS_GetProviderNames: the session has not logged in", Assert.Throws<COMException>(() => client.AS_GetProviderNames()).Message);
            // Passing a string to GenerarRMT is expected to raise a COMException that starts with
            // the InvalidCastException's type name, while the same mistake in AS_DataRequest lets
            // the InvalidCastException through.
            Assert.StartsWith("System.InvalidCastException  ", Assert.Throws<COMException>(() => client.GenerarRMT("01")).Message);
            Assert.Throws<InvalidCastException>(() => client.AS_DataRequest("p", "x"));
        }
    }
}
