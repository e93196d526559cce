/*
 * Opens the KNmRrcesWCF stub host on a loopback port, connects a KNmRrces to it with Set_Appserver
 * and ProgramLogin, and checks each call through either KNmRrces's own methods or its
 * Midas.IAppServer side. xUnit builds a new class instance for each test, so each test gets its
 * own host and KNmRrces, and Dispose closes the host. The stub keeps providers in a static
 * dictionary, so rows outlive a single test, and each test uses its own provider name. The port is
 * static and shared by every test, and the assembly attribute turns off parallel runs so only one
 * host is bound to it at a time.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Proxies;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.ServiceModel.Channels;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace KNmRrcesBD.Tests
{
    // KNmRrces como lo une el programa: Set_Appserver al servidor KNmRrcesWCF de stubs/ en un puerto libre, luego ProgramLogin.
    public class KNmRrcesTests : IDisposable
    {
        /// <summary>
        /// Binding port 0 lets the operating system pick a free port; the listener is stopped
        /// straight away so the stub host can bind the same number.
        /// </summary>
        private static readonly int puerto = PuertoLibre();
        /// <summary>
        /// The field initializer opens a host that accepts only the user "juan" with the password
        /// "secreto".
        /// </summary>
        private ServiceHost host = KNmRrcesWCF.KNmRrcesWCF.Iniciar(puerto, "juan", "secreto");
        private readonly KNmRrces server = new KNmRrces();

        private static int PuertoLibre()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int libre = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return libre;
        }

        private int Login(string clave, out object dataOut, out string error)
        {
            // Together, the address "localhost:port" and the service name "KNmRrcesWCF" are the
            // endpoint that Iniciar opens.
            server.Set_Appserver("localhost:" + puerto, "KNmRrcesWCF");
            return server.ProgramLogin(new object[] { "juan", clave }, out dataOut, out error);
        }

        private Midas.IAppServer Conectado()
        {
            object dataOut;
            string error;
            Assert.Equal(0, Login("secreto", out dataOut, out error));
            // Returns the same server typed as Midas.IAppServer, so the AS_ calls go through
            // KNmRrces's implementation of that interface.
            return server;
        }

        // AS_ApplyUpdates y AS_GetRecords como los llama el programa: OwnerData vacío, Params DBNull.
        private static object Aplicar(Midas.IAppServer app, string proveedor, object delta)
        {
            int errores;
            object owner = null;
            object valor = app.AS_ApplyUpdates(proveedor, delta, 0, out errores, ref owner);
            Assert.Equal(0, errores);
            return valor;
        }

        private static object Leer(Midas.IAppServer app, string proveedor, out int recsOut)
        {
            object owner = null, parametros = DBNull.Value;
            // A Count of -1 makes the stub return every stored row.
            return app.AS_GetRecords(proveedor, -1, out recsOut, 0, null, ref parametros, ref owner);
        }

        private void Reiniciar(string clave)
        {
            // The old session dies with the host, while rows in the static dictionary survive the
            // restart.
            host.Close();
            host = KNmRrcesWCF.KNmRrcesWCF.Iniciar(puerto, "juan", clave);
        }

        // Deja en Faulted el canal de KNmRrces, como lo deja el WCF de Windows cuando cae la conexión (el de Mono no cambia su estado).
        private void FallarCanal()
        {
            BindingFlags privado = BindingFlags.NonPublic | BindingFlags.Instance;
            // Reads KNmRrces's private field com, takes the RealProxy behind it, reads that
            // proxy's private field channel, and calls the non-public CommunicationObject.Fault on
            // it.
            RealProxy proxy = RemotingServices.GetRealProxy(typeof(KNmRrces).GetField("com", privado).GetValue(server));
            object canal = proxy.GetType().GetField("channel", privado).GetValue(proxy);
            typeof(CommunicationObject).GetMethod("Fault", privado).Invoke(canal, null);
        }

        public void Dispose()
        {
            host.Close();
        }

        [Fact]
        public void ProgramLoginConUsuarioYClaveValidos()
        {
            object dataOut;
            string error;
            Assert.Equal(0, Login("secreto", out dataOut, out error));
            // The stub answers a good login with {usuario, DateTime.Now}.
            Assert.Equal("juan", ((object[])dataOut)[0]);
            Assert.IsType<DateTime>(((object[])dataOut)[1]);
        }

        [Fact]
        public void ProgramLoginConClaveErrada()
        {
            object dataOut;
            string error;
            Assert.Equal(1, Login("otra", out dataOut, out error));
            Assert.Equal("Usuario o clave no válidos", error);
        }

        // Delta y el resultado llevan object[] dentro de un object: cruzan por los tipos conocidos.
        [Fact]
        public void AS_GetRecordsDevuelveLoAplicadoConAS_ApplyUpdates()
        {
            Midas.IAppServer app = Conectado();
            int recsOut;
            // The stub stores the whole Delta as one row and returns null for AS_ApplyUpdates,
            // which this test expects back as DBNull.Value.
            Assert.Equal(DBNull.Value, Aplicar(app, "clientes", new object[] { "Ana", 25 }));
            Assert.Equal(new object[] { new object[] { "Ana", 25 } }, Leer(app, "clientes", out recsOut));
            Assert.Equal(1, recsOut);
        }

        [Fact]
        public void OtrasLlamadasAlProveedor()
        {
            Midas.IAppServer app = Conectado();
            object owner = null, parametros = new object[] { 1 };
            Aplicar(app, "pedidos", "P1");
            Assert.Contains("pedidos", ((string)app.AS_GetProviderNames()).Split(','));
            // AS_GetParams returns {name, row count}; AS_RowRequest with index 0 gives the first
            // row, and "DELETE" clears the rows, so the count drops from 1 to 0.
            Assert.Equal(new object[] { "pedidos", 1 }, app.AS_GetParams("pedidos", ref owner));
            Assert.Equal("P1", app.AS_RowRequest("pedidos", 0, 0, ref owner));
            Assert.Equal(new object[] { "a", 2 }, app.AS_DataRequest("pedidos", new object[] { "a", 2 }));
            app.AS_Execute("pedidos", "DELETE", ref parametros, ref owner);
            Assert.Equal(new object[] { "pedidos", 0 }, app.AS_GetParams("pedidos", ref owner));
        }

        [Fact]
        public void Generic()
        {
            Conectado();
            object dataOut;
            // The stub echoes pDataIN and returns its length, 2.
            Assert.Equal(2, server.Generic(new object[] { "a", 1 }, out dataOut));
            Assert.Equal(new object[] { "a", 1 }, dataOut);
        }

        [Fact]
        public void BuscarFechaServidor()
        {
            Conectado();
            // A one-minute margin on each side allows for the two clocks being read at different
            // moments.
            Assert.InRange(server.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidasConLaEmpresaAsignada()
        {
            Conectado();
            // The stub host runs in this process, so its log lines reach the redirected
            // Console.Out; finally restores the console even when a call throws.
            TextWriter consola = Console.Out;
            StringWriter salida = new StringWriter();
            Console.SetOut(salida);
            try
            {
                // With a per-session instance, the empresa set here prefixes the log lines of
                // later calls on the same channel.
                server.AsignaEmpresa(new object[] { "E01" });
                server.ActualizarSalidas("PROG1");
            }
            finally
            {
                Console.SetOut(consola);
            }
            Assert.Contains("[E01] ActualizarSalidas(PROG1)", salida.ToString());
        }

        [Fact]
        public void BuscarPathProgramaArreglo()
        {
            Conectado();
            object dataOut;
            server.BuscarPathProgramaArreglo(new object[] { "NM01", "NM02" }, "p=1", "A", "juan", out dataOut);
            // The stub appends "?" and pStParams to each program name.
            Assert.Equal(new object[] { "NM01?p=1", "NM02?p=1" }, dataOut);
        }

        [Fact]
        public void GenerarRMT()
        {
            Conectado();
            Assert.Equal(3, server.GenerarRMT(new object[] { "a", "b", "c" }));
        }

        [Fact]
        public void EjecutarSQLConSentenciaYVacia()
        {
            Conectado();
            object dataOut;
            string error;
            Assert.Equal(0, server.EjecutarSQL(new object[] { "COMMIT" }, out dataOut, out error));
            Assert.Equal(new object[] { "COMMIT" }, dataOut);
            // An empty first element makes the stub return 1 with "Sentencia vacía".
            Assert.Equal(1, server.EjecutarSQL(new object[] { "" }, out dataOut, out error));
            Assert.Equal("Sentencia vacía", error);
        }

        [Fact]
        public void FaultDelServidorLlegaComoCOMException()
        {
            Midas.IAppServer app = Conectado();
            int recsOut;
            // Nothing was ever applied to "noexiste", so the stub throws a FaultException, which
            // is expected to surface as a COMException with the same message.
            COMException ex = Assert.Throws<COMException>(() => Leer(app, "noexiste", out recsOut));
            Assert.Equal("Proveedor no existe: noexiste", ex.Message);
        }

        [Fact]
        public void AS_GetRecordsIngresaDeNuevoTrasReiniciarElServidor()
        {
            Midas.IAppServer app = Conectado();
            int recsOut;
            Aplicar(app, "reinicio", "R1");
            Reiniciar("secreto");
            // The read succeeds after the restart because the rows outlived the host in the static
            // dictionary.
            Assert.Equal(new object[] { "R1" }, Leer(app, "reinicio", out recsOut));
            Reiniciar("cambiada");
            // The login is retried with "secreto" after the host changed its password to
            // "cambiada", and the login error arrives as the exception message.
            COMException ex = Assert.Throws<COMException>(() => Leer(app, "reinicio", out recsOut));
            Assert.Equal("Usuario o clave no válidos", ex.Message);
        }

        [Fact]
        public void DBNullSeEnviaComoArregloConCadenaVacia()
        {
            Midas.IAppServer app = Conectado();
            object dataOut;
            Aplicar(app, "nulos", "N1");
            Assert.Equal(new object[] { "" }, app.AS_DataRequest("nulos", DBNull.Value));
            server.Generic(DBNull.Value, out dataOut);
            Assert.Equal(new object[] { "" }, dataOut);
        }

        [Fact]
        public void DisposeCierraElCanalYLoAbortaSiFallo()
        {
            Conectado();
            server.Dispose();
            // After Dispose, a call fails with a COMException mentioning ObjectDisposedException,
            // and Conectado then connects again.
            Assert.Contains("ObjectDisposedException", Assert.Throws<COMException>(() => server.GenerarRMT(new object[0])).Message);
            Conectado();
            FallarCanal();
            // Dispose on a faulted channel must not throw, or the test fails.
            server.Dispose();
        }
    }
}
