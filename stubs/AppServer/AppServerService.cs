// Stand-in for the application server: the operations of the contract over a SQLite database.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using KNmHeasiBD.ServiceReference;
using Mono.Data.Sqlite;

namespace AppServer
{
    /// <summary>
    /// One instance is one session, that is one KNmHeasi channel. A provider is a table.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    public class AppServerService : IAppServerService
    {
        private bool loggedIn;
        private object company;

        /// <summary>
        /// Runs sql with values bound as @p0, @p1, ... and returns the rows it read, each an
        /// object[] of its values.
        /// </summary>
        public static object[] Sql(string sql, object[] values)
        {
            using (var connection = new SqliteConnection("Data Source=" + Program.Database))
            using (var command = new SqliteCommand(sql, connection))
            {
                connection.Open();
                for (int i = 0; values != null && i < values.Length; i++)
                {
                    command.Parameters.AddWithValue("@p" + i, values[i]);
                }
                var rows = new List<object>();
                using (SqliteDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var row = new object[reader.FieldCount];
                        reader.GetValues(row);
                        rows.Add(row.Select(v => v is DBNull ? null : v).ToArray());
                    }
                }
                return rows.ToArray();
            }
        }

        private static string Table(string providerName)
        {
            return "\"" + providerName.Replace("\"", "\"\"") + "\"";
        }

        private static object[] RowsById(string providerName, object rowid)
        {
            return Sql("SELECT * FROM " + Table(providerName) + " WHERE rowid = @p0", new[] { rowid });
        }

        private void CheckLogin()
        {
            if (!loggedIn)
            {
                throw new FaultException("La sesion no ha hecho login");
            }
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            loggedIn = pDataIN.Length == 2 && Program.User.Equals(pDataIN[0]) && Program.Password.Equals(pDataIN[1]);
            pDataOUT = loggedIn ? new object[] { Program.User } : new object[0];
            pStError = loggedIn ? "" : "Usuario o clave incorrectos";
            return loggedIn ? 0 : 1;
        }

        public object AS_GetProviderNames()
        {
            CheckLogin();
            object[] rows = Sql("SELECT name FROM sqlite_master WHERE type = 'table' ORDER BY name", null);
            return string.Join(",", rows.Select(row => ((object[])row)[0]));
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            CheckLogin();
            object[] rows = Sql(CommandText != "" ? CommandText : "SELECT * FROM " + Table(ProviderName), Params);
            if (Count >= 0)
            {
                rows = rows.Take(Count).ToArray();
            }
            RecsOut = rows.Length;
            return rows;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            CheckLogin();
            var errors = new List<object>();
            foreach (object[] row in (object[])Delta)
            {
                string marks = string.Join(", ", row.Select((v, i) => "@p" + i));
                try
                {
                    Sql("INSERT INTO " + Table(ProviderName) + " VALUES (" + marks + ")", row);
                }
                catch (SqliteException e)
                {
                    errors.Add(e.Message);
                }
            }
            ErrorCount = errors.Count;
            return errors.Count == 0 ? null : errors.ToArray();
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            CheckLogin();
            return Sql("PRAGMA table_info(" + Table(ProviderName) + ")", null).Select(row => ((object[])row)[1]).ToArray();
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            CheckLogin();
            return RowsById(ProviderName, Row).FirstOrDefault();
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            CheckLogin();
            return Data.SelectMany(id => RowsById(ProviderName, id)).ToArray();
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            CheckLogin();
            Sql(CommandText, Params as object[]);
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            CheckLogin();
            pDataOUT = new[] { company }.Concat(pDataIN).ToArray();
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            CheckLogin();
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            CheckLogin();
            Sql("INSERT INTO SALIDAS (CODIGO, FECHA) VALUES (@p0, @p1)", new object[] { pStCodProg, DateTime.Now });
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            CheckLogin();
            pDataOUT = pArrPrograma.Select(code => Sql("SELECT PATH FROM PROGRAMAS WHERE CODIGO = @p0", new[] { code })
                .Select(row => ((object[])row)[0]).FirstOrDefault()).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            CheckLogin();
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            CheckLogin();
            company = pDataIN[0];
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            CheckLogin();
            try
            {
                pDataOUT = Sql((string)pDataIN[0], pDataIN.Skip(1).ToArray());
                pStError = "";
                return 0;
            }
            catch (SqliteException e)
            {
                pDataOUT = new object[0];
                pStError = e.Message;
                return 1;
            }
        }
    }
}
