/*
 * Connects a DataServerBridge to the address in the first argument and logs in with the user and
 * password in the second and third. On a refusal it prints the error text and ends with 1. After a
 * login it sets the company, reads the server date and runs a statement, then fetches records
 * through the IAppServer interface. The bridge is disposed before it ends with 0.
 */
using System;
using ComServiceBridge;

namespace BridgeClient
{
    /// <summary>
    /// Does a calling program's part: connects the bridge, logs in and makes a few calls.
    /// Arguments: the server's address, the user and the password.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            using (DataServerBridge bridge = new DataServerBridge())
            {
                bridge.Set_Appserver("NetTcpBinding_IKNmMsejuWCF", args[0]);
                object dataOut;
                string error;
                // ProgramLogin answers 1 on a refusal, with the reason in error.
                if (bridge.ProgramLogin(new object[] { args[1], args[2] }, out dataOut, out error) == 1)
                {
                    Console.WriteLine("Ingreso rechazado: " + error);
                    return 1;
                }
                Console.WriteLine("Ingreso: " + string.Join(", ", (object[])dataOut));
                bridge.AsignaEmpresa(new object[] { "01" });
                Console.WriteLine("Fecha del servidor: " + bridge.BuscarFechaServidor());
                int result = bridge.EjecutarSQL(new object[] { "SELECT * FROM EMPLEADOS WHERE COD_EMPR = ?", "01" }, out dataOut, out error);
                Console.WriteLine("EjecutarSQL: " + result + " [" + string.Join(", ", (object[])dataOut) + "] '" + error + "'");
                // The AS_ calls are made through the IAppServer view of the bridge, as the tests
                // also do.
                Midas.IAppServer appServer = bridge;
                int recsOut;
                object parameters = "01";
                object ownerData = null;
                // Against DataServerService a single parameter goes as a one-item list, so recsOut
                // is 1 and the answer is "SELECT * FROM EMPLEADOS;01".
                object records = appServer.AS_GetRecords("prvEmpleados", -1, out recsOut, 0, "SELECT * FROM EMPLEADOS", ref parameters, ref ownerData);
                Console.WriteLine("AS_GetRecords: " + recsOut + " " + records);
            }
            return 0;
        }
    }
}
