// Stand-in application server: one connection's session, answering each operation from its
// input, the session or the server's in-memory SQLite database, where a provider is a table.
using System;
using System.Collections.Generic;
using System.Linq;
using KNmPconuBD.ServiceReference;
using Microsoft.Data.Sqlite;

namespace AppServer
{
    /// <summary>
    /// The state and operations of one session; calls other than ProgramLogin need its Usuario.
    /// </summary>
    public class Session : IAppServerService
    {
        readonly SqliteConnection database;
        string empresa;

        public string Usuario { get; private set; }

        public Session(SqliteConnection database)
        {
            this.database = database;
        }

        /// <summary>
        /// Runs the SQL with the values bound as @p1, @p2, … and returns its rows, a database
        /// NULL as null, and the names of its columns.
        /// </summary>
        public static object[] Run(SqliteConnection database, string sql, object[] values, out string[] columns)
        {
            lock (database)
            {
                using (SqliteCommand command = database.CreateCommand())
                {
                    command.CommandText = sql;
                    for (int i = 0; i < values.Length; i++)
                    {
                        command.Parameters.AddWithValue("@p" + (i + 1), values[i] ?? DBNull.Value);
                    }
                    using (SqliteDataReader reader = command.ExecuteReader())
                    {
                        columns = Enumerable.Range(0, reader.FieldCount).Select(reader.GetName).ToArray();
                        List<object> rows = new List<object>();
                        while (reader.Read())
                        {
                            object[] row = new object[reader.FieldCount];
                            reader.GetValues(row);
                            rows.Add(Array.ConvertAll(row, value => value is DBNull ? null : value));
                        }
                        return rows.ToArray();
                    }
                }
            }
        }

        object[] Run(string sql, params object[] values)
        {
            return Run(database, sql, values, out _);
        }

        static string Table(string ProviderName)
        {
            return "\"" + ProviderName.Replace("\"", "\"\"") + "\"";
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            List<object> refused = new List<object>();
            foreach (object[] row in (object[])Delta)
            {
                try
                {
                    Run("INSERT INTO " + Table(ProviderName) + " VALUES (" + string.Join(", ", row.Select((value, i) => "@p" + (i + 1))) + ")", row);
                }
                catch (SqliteException)
                {
                    refused.Add(row);
                }
            }
            ErrorCount = refused.Count;
            return refused.Count == 0 ? null : refused.ToArray();
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            object[] rows = Run(CommandText == "" ? "SELECT * FROM " + Table(ProviderName) : CommandText, Params);
            if (Count != -1)
            {
                rows = rows.Take(Count).ToArray();
            }
            RecsOut = rows.Length;
            return rows;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            return Data;
        }

        public object AS_GetProviderNames()
        {
            return Run("SELECT name FROM sqlite_master WHERE type = 'table'").Select(row => ((object[])row)[0]).ToArray();
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            string[] columns;
            Run(database, "SELECT * FROM " + Table(ProviderName) + " LIMIT 0", new object[0], out columns);
            return columns.ToArray<object>();
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            string first = (string)((object[])AS_GetParams(ProviderName, ref OwnerData))[0];
            return Run("SELECT * FROM " + Table(ProviderName) + " WHERE " + Table(first) + " = @p1", Row).FirstOrDefault();
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Run(CommandText, Params as object[] ?? new object[] { Params });
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string usuario = Convert.ToString(pDataIN[0]);
            if (usuario == "")
            {
                pDataOUT = null;
                pStError = "Falta el usuario";
                return 1;
            }
            Usuario = usuario;
            pDataOUT = new object[] { usuario };
            pStError = "";
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Run("INSERT INTO SALIDAS VALUES (@p1, @p2, @p3, @p4)", Usuario, empresa, pStCodProg, DateTime.Now);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            pDataOUT = pArrPrograma.Select(programa => (object)(programa + " " + pStParams)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            empresa = Convert.ToString(pDataIN[0]);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            try
            {
                pDataOUT = Run((string)pDataIN[0], pDataIN.Skip(1).ToArray());
                pStError = "";
                return 0;
            }
            catch (SqliteException ex)
            {
                pDataOUT = null;
                pStError = ex.Message;
                return 1;
            }
        }
    }
}
