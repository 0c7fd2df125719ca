// Stand-in: a plain application server behind IDataServerContract, so that the bridge can be tried
// and tested here; the real application server can't be had. It answers each call from what it
// was sent. Mono's WCF applies no ServiceKnownType to synchronous operations, so a value in an
// object-typed slot can't be an array: AS_GetRecords and AS_DataRequest join theirs into a string.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using ComServiceBridge.ServiceReference;

namespace DataServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class DataServerService : IDataServerContract
    {
        /// <summary>
        /// The password that ProgramLogin accepts, and the exits that ActualizarSalidas has recorded
        /// (program, user and company), for every session of this host.
        /// </summary>
        public static string Password;
        public static readonly List<string> Exits = new List<string>();

        private string user;
        private object company;
        private readonly List<string> providers = new List<string>();

        /// <summary>
        /// Arguments: the net.tcp address to listen on and the password. Runs until it is stopped.
        /// </summary>
        public static void Main(string[] args)
        {
            Password = args[1];
            Open(args[0]);
            Console.WriteLine("Servidor de datos escuchando en " + args[0]);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Hosts the service over net.tcp, without security, at the given address.
        /// </summary>
        public static ServiceHost Open(string address)
        {
            ServiceHost host = new ServiceHost(typeof(DataServerService));
            host.AddServiceEndpoint(typeof(IDataServerContract), new NetTcpBinding(SecurityMode.None), address);
            host.Open();
            return host;
        }

        /// <summary>
        /// Every operation but ProgramLogin needs a logged-in session. A provider name, when given,
        /// is noted as used by the session.
        /// </summary>
        private void Check(string ProviderName)
        {
            if (user == null)
                throw new FaultException("La sesión no ha iniciado, ingrese con ProgramLogin");
            if (ProviderName != null && !providers.Contains(ProviderName))
                providers.Add(ProviderName);
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            if (pDataIN == null || pDataIN.Length < 2 || !Equals(pDataIN[1], Password))
            {
                pDataOUT = null;
                pStError = "Usuario o contraseña incorrectos";
                return 1;
            }
            user = Convert.ToString(pDataIN[0]);
            pDataOUT = new object[] { user };
            pStError = "";
            return 0;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Check(ProviderName);
            ErrorCount = 0;
            return Delta;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Check(ProviderName);
            RecsOut = Params.Length;
            // Like a server that reads the command, a null CommandText fails here.
            return string.Join(";", new object[] { CommandText.Trim() }.Concat(Params));
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Check(ProviderName);
            return string.Join(";", Data);
        }

        public object AS_GetProviderNames()
        {
            Check(null);
            return string.Join(",", providers);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Check(ProviderName);
            return OwnerData;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Check(ProviderName);
            return Row;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Check(ProviderName);
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Check(null);
            pDataOUT = pDataIN;
            return 0;
        }

        public DateTime BuscarFechaServidor()
        {
            Check(null);
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Check(null);
            string exit = "Salida del programa " + pStCodProg + " de " + user + ", empresa " + company;
            lock (Exits)
                Exits.Add(exit);
            Console.WriteLine(exit);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Check(null);
            pDataOUT = pArrPrograma.Select(p => (object)(pStTipUsua + "/" + pStCodUsua + "/" + p + pStParams)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Check(null);
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Check(null);
            company = pDataIN[0];
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Check(null);
            pDataOUT = pDataIN;
            pStError = "";
            return 0;
        }
    }
}
