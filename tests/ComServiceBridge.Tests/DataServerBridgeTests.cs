/*
 * Each test builds a fresh bridge and hosts DataServerService on a loopback port of its own.
 * Dispose closes the bridge and then aborts the host. The tests check how each call sends DBNull,
 * single values and arrays. They check that a server fault's text reaches the caller. They also
 * check what the bridge does after RestartHost, which drops the server session it was logged into.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Threading;
using ComServiceBridge;
using DataServer;
using Xunit;

namespace ComServiceBridge.Tests
{
    /// <summary>
    /// Each test hosts the stand-in application server on its own loopback port and reaches it
    /// through a DataServerBridge connected with Set_Appserver, as a calling program does.
    /// </summary>
    public class DataServerBridgeTests : IDisposable
    {
        private const string Endpoint = "NetTcpBinding_IKNmMsejuWCF";
        private const string Expired = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        private const string LoginError = "Usuario o contraseña incorrectos";
        /// <summary>
        /// Shared by all instances; Interlocked.Increment gives each test its own port, the first
        /// being 18701.
        /// </summary>
        private static int port = 18700;

        private readonly string address = "net.tcp://127.0.0.1:" + Interlocked.Increment(ref port) + "/KNmMsejuWCF";
        private readonly DataServerBridge bridge = new DataServerBridge();
        /// <summary>
        /// The AS_ members are reached through this interface view of the same bridge.
        /// </summary>
        private Midas.IAppServer appServer;
        private ServiceHost host;

        public DataServerBridgeTests()
        {
            // The password is static and shared by every session, so each test sets it again; one
            // test changes it.
            DataServerService.Password = "clave";
            appServer = bridge;
            StartHost();
        }

        public void Dispose()
        {
            bridge.Dispose();
            host.Abort();
        }

        private void StartHost()
        {
            host = DataServerService.Open(address);
        }

        /// <summary>
        /// The new host keeps no session from the old one, so the bridge's next call finds nobody
        /// logged in.
        /// </summary>
        private void RestartHost()
        {
            host.Abort();
            StartHost();
        }

        private void Login()
        {
            object dataOut;
            string error;
            // Set_Appserver is called on every login, so Login also reconnects a bridge that was
            // already connected.
            bridge.Set_Appserver(Endpoint, address);
            Assert.Equal(0, bridge.ProgramLogin(new object[] { "ana", "clave" }, out dataOut, out error));
        }

        [Fact]
        public void Set_Appserver_ConnectsToTheGivenAddressThroughTheConfiguredEndpoint()
        {
            // Nothing listens on port 1, so Set_Appserver fails at once; the later Login shows the
            // bridge is still usable.
            Assert.ThrowsAny<Exception>(() => bridge.Set_Appserver(Endpoint, "net.tcp://127.0.0.1:1/KNmMsejuWCF"));
            Login();
        }

        [Fact]
        public void ProgramLogin_ReturnsServerDataOrRefusal_AndRejectsNonArrayInput()
        {
            object dataOut;
            string error;
            bridge.Set_Appserver(Endpoint, address);
            Assert.Equal(1, bridge.ProgramLogin(new object[] { "ana", "otra" }, out dataOut, out error));
            Assert.Equal(LoginError, error);
            // A string where an array is expected is refused with a COMException.
            Assert.Throws<COMException>(() => bridge.ProgramLogin("ana", out dataOut, out error));
            Assert.Equal(0, bridge.ProgramLogin(new object[] { "ana", "clave" }, out dataOut, out error));
            Assert.Equal(new object[] { "ana" }, dataOut);
            Assert.Equal("", error);
        }

        [Fact]
        public void AS_GetRecords_NormalisesCommandTextAndParams_AndHandsParamsBackEmpty()
        {
            Login();
            int recsOut;
            object ownerData = null;
            object parameters = DBNull.Value;
            // The server would fail on a null CommandText, so the bridge sends "" and one empty
            // parameter: "" joined with "" gives ";" and recsOut is 1.
            Assert.Equal(";", appServer.AS_GetRecords("prvEmpleados", -1, out recsOut, 0, null, ref parameters, ref ownerData));
            Assert.Equal(1, recsOut);
            parameters = "01";
            Assert.Equal("SELECT;01", appServer.AS_GetRecords("prvEmpleados", -1, out recsOut, 0, "SELECT", ref parameters, ref ownerData));
            // After the call the bridge hands Params back as an empty string.
            Assert.Equal("", parameters);
            parameters = new object[] { "01", 2 };
            // An array is sent item by item, so two parameters give recsOut 2.
            Assert.Equal("SELECT;01;2", appServer.AS_GetRecords("prvEmpleados", -1, out recsOut, 0, "SELECT", ref parameters, ref ownerData));
            Assert.Equal(2, recsOut);
        }

        [Fact]
        public void AS_ApplyUpdates_ReturnsResultOrDBNull_WithErrorCountAndOwnerData()
        {
            Login();
            int errorCount;
            object ownerData = "dueño";
            Assert.Equal("delta", appServer.AS_ApplyUpdates("prvEmpleados", "delta", 0, out errorCount, ref ownerData));
            Assert.Equal(0, errorCount);
            Assert.Equal("dueño", ownerData);
            // The server hands back the null delta, and the caller receives DBNull.Value.
            Assert.Equal(DBNull.Value, appServer.AS_ApplyUpdates("prvEmpleados", null, 0, out errorCount, ref ownerData));
        }

        [Fact]
        public void AS_DataRequest_SendsDBNullAsEmptyItem_AndLetsABadCastThrough()
        {
            Login();
            Assert.Equal("a;b", appServer.AS_DataRequest("prvEmpleados", new object[] { "a", "b" }));
            // DBNull is sent as one empty item, and joining [""] gives "".
            Assert.Equal("", appServer.AS_DataRequest("prvEmpleados", DBNull.Value));
            // A value that is neither an array nor DBNull fails the cast, and the
            // InvalidCastException is not turned into a COMException.
            Assert.Throws<InvalidCastException>(() => appServer.AS_DataRequest("prvEmpleados", "a"));
        }

        [Fact]
        public void AS_GetProviderNames_ReturnsTheNamesThatTheSessionUsed()
        {
            Login();
            int recsOut;
            object parameters = "", ownerData = null;
            appServer.AS_GetRecords("prvEmpleados", -1, out recsOut, 0, "", ref parameters, ref ownerData);
            appServer.AS_DataRequest("prvCargos", DBNull.Value);
            // Names come back in the order the session first used them.
            Assert.Equal("prvEmpleados,prvCargos", appServer.AS_GetProviderNames());
        }

        [Fact]
        public void AS_GetParams_ReturnsTheServerAnswer()
        {
            Login();
            object ownerData = "dueño";
            Assert.Equal("dueño", appServer.AS_GetParams("prvParams", ref ownerData));
        }

        [Fact]
        public void AS_RowRequest_ReturnsTheServerAnswer()
        {
            Login();
            object ownerData = null;
            Assert.Equal("fila", appServer.AS_RowRequest("prvFilas", "fila", 1, ref ownerData));
        }

        [Fact]
        public void AS_Execute_ReachesTheServer()
        {
            Login();
            object parameters = "p", ownerData = null;
            appServer.AS_Execute("prvComando", "UPDATE", ref parameters, ref ownerData);
            // AS_Execute returns nothing, so the provider name it recorded shows that it reached
            // the server.
            Assert.Equal("prvComando", appServer.AS_GetProviderNames());
        }

        [Fact]
        public void Generic_SendsDBNullAsEmptyItem()
        {
            Login();
            object dataOut;
            Assert.Equal(0, bridge.Generic(DBNull.Value, out dataOut));
            // DBNull becomes a one-item array holding "", which the server echoes.
            Assert.Equal(new object[] { "" }, dataOut);
            Assert.Equal(0, bridge.Generic(new object[] { "x", 1 }, out dataOut));
            Assert.Equal(new object[] { "x", 1 }, dataOut);
        }

        [Fact]
        public void BuscarFechaServidor_ReturnsTheServerDate()
        {
            Login();
            // A one-minute margin each way allows for the time the call takes.
            Assert.InRange(bridge.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void AsignaEmpresa_AndActualizarSalidas_RecordTheExitWithTheCompany()
        {
            Login();
            bridge.AsignaEmpresa(new object[] { "07" });
            bridge.ActualizarSalidas("NOM001");
            // Exits is shared by all sessions, so the test looks for its own entry.
            Assert.Contains("Salida del programa NOM001 de ana, empresa 07", DataServerService.Exits);
        }

        [Fact]
        public void BuscarPathProgramaArreglo_ReturnsOnePathAProgram()
        {
            Login();
            object dataOut;
            bridge.BuscarPathProgramaArreglo(new object[] { "NOM001", "NOM002" }, "?x", "A", "ana", out dataOut);
            // Each path is user type, user and program joined by "/", followed by the parameter
            // string.
            Assert.Equal(new object[] { "A/ana/NOM001?x", "A/ana/NOM002?x" }, dataOut);
        }

        [Fact]
        public void GenerarRMT_ReturnsTheServerResult()
        {
            Login();
            // The server answers with the number of items sent.
            Assert.Equal(3, bridge.GenerarRMT(new object[] { 1, 2, 3 }));
        }

        [Fact]
        public void EjecutarSQL_ReturnsResultDataAndErrorText()
        {
            Login();
            object dataOut;
            string error;
            Assert.Equal(0, bridge.EjecutarSQL(new object[] { "SELECT", "07" }, out dataOut, out error));
            Assert.Equal(new object[] { "SELECT", "07" }, dataOut);
            Assert.Equal("", error);
        }

        [Fact]
        public void ServerFault_ReachesTheCallerWithItsText_WithoutAReconnect()
        {
            bridge.Set_Appserver(Endpoint, address);
            int recsOut;
            object parameters = "", ownerData = null;
            string text = "La sesión no ha iniciado, ingrese con ProgramLogin";
            // The server's fault text becomes the COMException message unchanged.
            Assert.Equal(text, Assert.Throws<COMException>(() => bridge.BuscarFechaServidor()).Message);
            Assert.Equal(text, Assert.Throws<COMException>(() => appServer.AS_GetRecords("prv", -1, out recsOut, 0, "", ref parameters, ref ownerData)).Message);
        }

        [Fact]
        public void LostSession_IsRecoveredByTheRetryingCalls()
        {
            Login();
            int recsOut, errorCount;
            object parameters = "01", ownerData = null, dataOut;
            string error;
            RestartHost();
            // AS_GetRecords logs in again and resends, so it answers as if nothing had happened.
            Assert.Equal("SELECT;01", appServer.AS_GetRecords("prv", -1, out recsOut, 0, "SELECT", ref parameters, ref ownerData));
            // A timed-out statement or delta may already have run: the session is rebuilt, but the
            // call is reported, not resent.
            RestartHost();
            // EjecutarSQL rebuilds the session but throws, with a message ending in the expiry
            // text.
            Assert.EndsWith(Expired, Assert.Throws<COMException>(() => bridge.EjecutarSQL(new object[] { "SELECT" }, out dataOut, out error)).Message);
            // The session rebuilt by the failed call serves this one.
            Assert.Equal(0, bridge.EjecutarSQL(new object[] { "SELECT" }, out dataOut, out error));
            Assert.Equal(new object[] { "SELECT" }, dataOut);
            RestartHost();
            // AS_ApplyUpdates also reports the lost session, and the next call succeeds.
            Assert.EndsWith(Expired, Assert.Throws<COMException>(() => appServer.AS_ApplyUpdates("prv", "delta", 0, out errorCount, ref ownerData)).Message);
            Assert.Equal("delta", appServer.AS_ApplyUpdates("prv", "delta", 0, out errorCount, ref ownerData));
        }

        [Fact]
        public void LostSession_IsReportedByTheOtherCalls_AndByARefusedReplay()
        {
            Login();
            int recsOut;
            object parameters = "", ownerData = null;
            RestartHost();
            // AS_GetParams does not rebuild the session; it only reports the expiry.
            Assert.EndsWith(Expired, Assert.Throws<COMException>(() => appServer.AS_GetParams("prv", ref ownerData)).Message);
            // A fresh login is needed before the next restart.
            Login();
            RestartHost();
            Assert.EndsWith(Expired, Assert.Throws<COMException>(() => appServer.AS_Execute("prv", "UPDATE", ref parameters, ref ownerData)).Message);
            Login();
            DataServerService.Password = "nueva";
            RestartHost();
            // Because the password changed, the rebuild's login is refused, and its login error
            // text reaches the caller instead of the expiry text.
            Assert.Equal(LoginError, Assert.Throws<COMException>(() => appServer.AS_GetRecords("prv", -1, out recsOut, 0, "", ref parameters, ref ownerData)).Message);
        }

        [Fact]
        public void Dispose_DoesNothingBeforeSet_Appserver_AndClosesTheChannelAfter()
        {
            // Disposing a bridge that was never connected does not throw.
            new DataServerBridge().Dispose();
            Login();
            bridge.Dispose();
            // Once the bridge is disposed, its calls fail with a COMException.
            Assert.Throws<COMException>(() => bridge.BuscarFechaServidor());
        }
    }
}
