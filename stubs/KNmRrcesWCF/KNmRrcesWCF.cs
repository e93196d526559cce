// Stand-in for the Kactus application server KNmRrcesWCF: serves IAppServerService with providers kept in memory.
// Usage: mono KNmRrcesWCF.exe <puerto> <usuario> <clave>
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Threading;
using KNmRrcesBD.ServiceReference;

namespace KNmRrcesWCF
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class KNmRrcesWCF : IAppServerService
    {
        private static readonly Dictionary<string, List<object>> proveedores = new Dictionary<string, List<object>>();
        private static string usuario;
        private static string clave;
        private string empresa;

        public static ServiceHost Iniciar(int puerto, string pUsuario, string pClave)
        {
            usuario = pUsuario;
            clave = pClave;
            ServiceHost host = new ServiceHost(typeof(KNmRrcesWCF));
            ServiceEndpoint endpoint = host.AddServiceEndpoint(typeof(IAppServerService), new NetTcpBinding(SecurityMode.None), "net.tcp://localhost:" + puerto + "/KNmRrcesWCF");
            KactusDiscovery.KnownTypesBehavior.Aplicar(endpoint);
            host.Open();
            return host;
        }

        public static void Main(string[] args)
        {
            Iniciar(int.Parse(args[0]), args[1], args[2]);
            Console.WriteLine("KNmRrcesWCF en net.tcp://localhost:" + args[0] + "/KNmRrcesWCF");
            Thread.Sleep(Timeout.Infinite);
        }

        private void Imprimir(string operacion, params object[] argumentos)
        {
            Console.WriteLine((empresa == null ? "" : "[" + empresa + "] ") + operacion + "(" + string.Join(", ", argumentos.Select(Texto)) + ")");
        }

        private static string Texto(object valor)
        {
            object[] arreglo = valor as object[];
            return arreglo == null ? Convert.ToString(valor) : "[" + string.Join(", ", arreglo.Select(Texto)) + "]";
        }

        private static List<object> Proveedor(string nombre)
        {
            List<object> filas;
            if (!proveedores.TryGetValue(nombre, out filas))
            {
                throw new FaultException("Proveedor no existe: " + nombre);
            }
            return filas;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Imprimir("AS_ApplyUpdates", ProviderName, Delta, MaxErrors);
            lock (proveedores)
            {
                if (!proveedores.ContainsKey(ProviderName))
                {
                    proveedores[ProviderName] = new List<object>();
                }
                proveedores[ProviderName].Add(Delta);
            }
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Imprimir("AS_GetRecords", ProviderName, Count, Options, CommandText, Params);
            lock (proveedores)
            {
                List<object> filas = Proveedor(ProviderName);
                object[] registros = (Count == -1 ? filas : filas.Take(Count)).ToArray();
                RecsOut = registros.Length;
                return registros;
            }
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Imprimir("AS_DataRequest", ProviderName, Data);
            lock (proveedores)
            {
                Proveedor(ProviderName);
            }
            return Data;
        }

        public object AS_GetProviderNames()
        {
            Imprimir("AS_GetProviderNames");
            lock (proveedores)
            {
                return string.Join(",", proveedores.Keys);
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Imprimir("AS_GetParams", ProviderName);
            lock (proveedores)
            {
                return new object[] { ProviderName, Proveedor(ProviderName).Count };
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Imprimir("AS_RowRequest", ProviderName, Row, RequestType);
            lock (proveedores)
            {
                return Proveedor(ProviderName)[Convert.ToInt32(Row)];
            }
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Imprimir("AS_Execute", ProviderName, CommandText, Params);
            lock (proveedores)
            {
                List<object> filas = Proveedor(ProviderName);
                if (CommandText == "DELETE")
                {
                    filas.Clear();
                }
            }
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Imprimir("ProgramLogin", pDataIN);
            pDataOUT = null;
            pStError = null;
            if (pDataIN.Length < 2 || !usuario.Equals(pDataIN[0]) || !clave.Equals(pDataIN[1]))
            {
                pStError = "Usuario o clave no válidos";
                return 1;
            }
            pDataOUT = new object[] { usuario, DateTime.Now };
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Imprimir("Generic", pDataIN);
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Imprimir("BuscarFechaServidor");
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Imprimir("ActualizarSalidas", pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Imprimir("BuscarPathProgramaArreglo", pArrPrograma, pStParams, pStTipUsua, pStCodUsua);
            pDataOUT = pArrPrograma.Select(programa => (object)(programa + "?" + pStParams)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Imprimir("GenerarRMT", pDataIN);
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            empresa = Convert.ToString(pDataIN[0]);
            Imprimir("AsignaEmpresa", pDataIN);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Imprimir("EjecutarSQL", pDataIN);
            string sentencia = pDataIN.Length == 0 ? "" : Convert.ToString(pDataIN[0]);
            if (sentencia == "")
            {
                pDataOUT = new object[0];
                pStError = "Sentencia vacía";
                return 1;
            }
            pDataOUT = new object[] { sentencia };
            pStError = null;
            return 0;
        }
    }
}
