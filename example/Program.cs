/*
 * Runs the legacy client's sequence against one server and prints each answer. It points the
 * client at args[0] and args[1], then logs in as args[2], and goes no further unless the result is
 * 0. After that it prints the server date, runs args[3] as SQL with any later arguments as its
 * values, and dumps the records of every provider through the same object cast to
 * Midas.IAppServer. Only a COMException is caught, and the finally block disposes the client on
 * every path, the early return included.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using KNmPconuBD;

namespace Example
{
    /// <summary>
    /// Does the legacy client's part:
    /// dotnet run --project example -- host:port path user "SQL" [values…]
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            IKNmPconu cliente = new KNmPconu();
            Midas.IAppServer proveedor = (Midas.IAppServer)cliente;
            try
            {
                cliente.Set_Appserver(args[0], args[1]);
                object datos;
                string error;
                int resultado = cliente.ProgramLogin(new object[] { args[2] }, out datos, out error);
                Console.WriteLine("ProgramLogin: " + resultado + " " + error);
                if (resultado != 0)
                {
                    return;
                }
                Console.WriteLine("BuscarFechaServidor: " + cliente.BuscarFechaServidor());
                // Skip(3) sends the SQL first and its values after it, all as command-line
                // strings.
                resultado = cliente.EjecutarSQL(args.Skip(3).ToArray<object>(), out datos, out error);
                Console.WriteLine("EjecutarSQL: " + resultado + " " + error);
                foreach (object[] fila in (object[])datos ?? new object[0])
                {
                    Console.WriteLine("  " + string.Join(" | ", fila));
                }
                foreach (object nombre in (object[])proveedor.AS_GetProviderNames())
                {
                    int registros;
                    object parametros = DBNull.Value;
                    object propietario = null;
                    object[] filas = (object[])proveedor.AS_GetRecords((string)nombre, -1, out registros, 0, "", ref parametros, ref propietario);
                    Console.WriteLine("AS_GetRecords " + nombre + ": " + registros);
                    foreach (object[] fila in filas)
                    {
                        Console.WriteLine("  " + string.Join(" | ", fila));
                    }
                }
            }
            catch (COMException ex)
            {
                Console.WriteLine("Error: " + ex.Message);
            }
            finally
            {
                ((IDisposable)cliente).Dispose();
            }
        }
    }
}
