/*
 * Logs in to the app server through ComServiceClient with the user and password from the command
 * line, runs each further argument as one SQL statement and prints each result, then prints the
 * server's date and provider names. It exits with 1 when the login is refused or a call raises a
 * COMException, otherwise with 0.
 */
using System;
using System.Runtime.InteropServices;
using ComServiceBridge;

// Does the COM client's part: creates the bridge, logs in and runs the SQL statements given.
// Arguments: the server's address, the user, the password, then SQL statements.
class Program
{
    static int Main(string[] args)
    {
        using (ComServiceClient client = new ComServiceClient())
        {
            try
            {
                client.Set_Appserver("AppServer", args[0]);
                object dataOut;
                string error;
                int result = client.ProgramLogin(new object[] { args[1], args[2] }, out dataOut, out error);
                Console.WriteLine("ProgramLogin: " + result + " " + error);
                if (result != 0) return 1;
                for (int i = 3; i < args.Length; i++)
                {
                    result = client.EjecutarSQL(new object[] { args[i] }, out dataOut, out error);
                    Console.WriteLine("EjecutarSQL " + args[i] + ": " + result + " " + error);
                    foreach (object value in (object[])dataOut) Console.WriteLine(value);
                }
                Console.WriteLine("BuscarFechaServidor: " + client.BuscarFechaServidor());
                Console.WriteLine("AS_GetProviderNames: " + client.AS_GetProviderNames());
                return 0;
            }
            catch (COMException ex)
            {
                Console.WriteLine(ex.Message);
                return 1;
            }
        }
    }
}
