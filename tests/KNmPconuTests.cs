using System;
using System.Linq;
using System.Runtime.InteropServices;
using AppServer;
using KNmPconuBD;
using Xunit;

namespace KNmPconuBD.Tests
{
    /// <summary>
    /// Drives KNmPconu as the legacy client does, against the stand-in server hosted on a free port.
    /// </summary>
    public class KNmPconuTests : IDisposable
    {
        const string Ruta = "KNmPconuWCF";
        /// <summary>
        /// A server per instance keeps tables created in one test out of the others.
        /// </summary>
        readonly StandInServer server = new StandInServer(Ruta);
        readonly int port;
        readonly IKNmPconu cliente = new KNmPconu();
        object datos;
        string error;
        object parametros = DBNull.Value;
        object propietario;

        Midas.IAppServer Proveedor
        {
            get { return (Midas.IAppServer)cliente; }
        }

        public KNmPconuTests()
        {
            // Port 0 takes a free port; it is kept so tests can restart the server on the same
            // address.
            port = server.Start(0);
            cliente.Set_Appserver("127.0.0.1:" + port, Ruta);
        }

        public void Dispose()
        {
            server.Stop();
        }

        int Login(string usuario)
        {
            return cliente.ProgramLogin(new object[] { usuario }, out datos, out error);
        }

        object[] Sql(string sql, params object[] valores)
        {
            Assert.Equal(0, cliente.EjecutarSQL(new object[] { sql }.Concat(valores).ToArray(), out datos, out error));
            return (object[])datos;
        }

        [Fact]
        public void BuscarFechaServidorGivesTheServerClockUntilDisposed()
        {
            Login("ana");
            DateTime antes = DateTime.Now;
            Assert.InRange(cliente.BuscarFechaServidor(), antes, DateTime.Now);
            ((IDisposable)cliente).Dispose();
            // Once disposed, the client raises COMException instead of calling the server.
            Assert.Throws<COMException>(() => cliente.BuscarFechaServidor());
        }

        [Fact]
        public void ProgramLoginReturnsTheUserTheErrorOrTheTransportError()
        {
            Assert.Equal(0, Login("ana"));
            Assert.Equal(new object[] { "ana" }, datos);
            Assert.Equal(1, Login(""));
            Assert.Equal("Falta el usuario", error);
            // After the server stops, pointing the client at it again still makes the login return
            // 0. The asserts below expect datos to be 0 and error to hold the endpoint address.
            server.Stop();
            cliente.Set_Appserver("127.0.0.1:" + port, Ruta);
            Assert.Equal(0, Login("ana"));
            Assert.Equal(0, datos);
            Assert.Contains("net.tcp://127.0.0.1:" + port + "/" + Ruta, error);
        }

        [Fact]
        public void EjecutarSQLRunsStatementsWithValuesAndReportsSqlErrors()
        {
            Login("ana");
            Sql("CREATE TABLE t (id, nombre)");
            Sql("INSERT INTO t VALUES (@p1, @p2), (@p3, @p4)", 1, "uno", 2, null);
            // SQLite hands integers back as long, so 1 comes back as 1L, and a NULL comes back as
            // null.
            Assert.Equal(new object[] { new object[] { 1L, "uno" }, new object[] { 2L, null } }, Sql("SELECT * FROM t"));
            Assert.Equal(1, cliente.EjecutarSQL(new object[] { "SELEC 1" }, out datos, out error));
            Assert.Contains("syntax error", error);
        }

        [Fact]
        public void ProviderReadsGiveNamesRecordsParamsAndRows()
        {
            Login("ana");
            Sql("CREATE TABLE t (id, nombre)");
            Sql("INSERT INTO t VALUES (1, 'a'), (2, 'b'), (3, 'c')");
            Assert.Contains("t", (object[])Proveedor.AS_GetProviderNames());
            int registros;
            // A count of 2 keeps the first two of the three rows, and registros reports that
            // count.
            object[] filas = (object[])Proveedor.AS_GetRecords("t", 2, out registros, 0, null, ref parametros, ref propietario);
            Assert.Equal(new object[] { new object[] { 1L, "a" }, new object[] { 2L, "b" } }, filas);
            Assert.Equal(2, registros);
            // The single value 3 is bound as @p1. The assert below expects parametros to come back
            // as an empty string.
            parametros = 3;
            filas = (object[])Proveedor.AS_GetRecords("t", -1, out registros, 0, "SELECT nombre FROM t WHERE id = @p1", ref parametros, ref propietario);
            Assert.Equal(new object[] { new object[] { "c" } }, filas);
            Assert.Equal("", parametros);
            Assert.Equal(new object[] { "id", "nombre" }, Proveedor.AS_GetParams("t", ref propietario));
            Assert.Equal(new object[] { 2L, "b" }, Proveedor.AS_RowRequest("t", 2, 0, ref propietario));
        }

        [Fact]
        public void ProviderWritesInsertCountRefusedRowsAndExecute()
        {
            Login("ana");
            Sql("CREATE TABLE t (id PRIMARY KEY, nombre)");
            int errores;
            object delta = new object[] { new object[] { 1, "a" }, new object[] { 2, "b" } };
            Assert.Equal(DBNull.Value, Proveedor.AS_ApplyUpdates("t", delta, 0, out errores, ref propietario));
            Assert.Equal(0, errores);
            // Id 1 already exists under the primary key, so this row is refused and counted as one
            // error.
            Proveedor.AS_ApplyUpdates("t", new object[] { new object[] { 1, "x" } }, 0, out errores, ref propietario);
            Assert.Equal(1, errores);
            parametros = new object[] { "z", 2 };
            Proveedor.AS_Execute("t", "UPDATE t SET nombre = @p1 WHERE id = @p2", ref parametros, ref propietario);
            Assert.Equal(new object[] { new object[] { 1L, "a" }, new object[] { 2L, "z" } }, Sql("SELECT * FROM t"));
        }

        [Fact]
        public void DBNullInputIsSentAsOneEmptyString()
        {
            Login("ana");
            Assert.Equal(1, cliente.Generic(DBNull.Value, out datos));
            Assert.Equal(new object[] { "" }, datos);
            Assert.Equal(new object[] { "" }, Proveedor.AS_DataRequest("t", DBNull.Value));
        }

        [Fact]
        public void ActualizarSalidasRecordsUserCompanyAndProgram()
        {
            Login("ana");
            cliente.AsignaEmpresa(new object[] { "ACME" });
            cliente.ActualizarSalidas("NOM01");
            // FECHA is left out of the select because it holds the server's clock at the time of
            // the call.
            Assert.Equal(new object[] { new object[] { "ana", "ACME", "NOM01" } }, Sql("SELECT USUARIO, EMPRESA, PROGRAMA FROM SALIDAS"));
        }

        [Fact]
        public void BuscarPathProgramaArregloAndGenerarRMTAnswerFromTheirInput()
        {
            Login("ana");
            cliente.BuscarPathProgramaArreglo(new object[] { "NOM01", "NOM02" }, "-x", "A", "ana", out datos);
            Assert.Equal(new object[] { "NOM01 -x", "NOM02 -x" }, datos);
            Assert.Equal(3, cliente.GenerarRMT(new object[] { 1, 2, 3 }));
        }

        [Fact]
        public void AfterARestartEjecutarSQLReconnectsAndReplaysTheLogin()
        {
            Login("ana");
            Sql("CREATE TABLE t (id)");
            Sql("INSERT INTO t VALUES (1)");
            server.Stop();
            // Restarting the same server object keeps its database but drops every session.
            server.Start(port);
            parametros = new object[0];
            Assert.Throws<COMException>(() => Proveedor.AS_Execute("t", "DELETE FROM t", ref parametros, ref propietario));
            Assert.Equal(new object[] { new object[] { 1L } }, Sql("SELECT * FROM t"));
        }

        [Fact]
        public void FaultsAndLostConnectionsBecomeCOMExceptions()
        {
            COMException sinLogin = Assert.Throws<COMException>(() => cliente.BuscarFechaServidor());
            Assert.Equal("La sesión no ha iniciado con ProgramLogin", sinLogin.Message);
            Login("ana");
            server.Stop();
            COMException perdida = Assert.Throws<COMException>(() => cliente.Generic(new object[] { 1 }, out datos));
            // For a lost connection, the message starts with the name of a System.ServiceModel
            // exception and ends with the fixed inactivity text.
            Assert.StartsWith("System.ServiceModel.", perdida.Message);
            Assert.EndsWith("El tiempo de inactividad ha sido superado, por favor ingrese nuevamente", perdida.Message);
            ((IDisposable)cliente).Dispose();
        }
    }
}
