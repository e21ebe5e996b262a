using System;
using System.Runtime.InteropServices;
using KNmHeasiBD;
using Xunit;

namespace Tests
{
    /// <summary>
    /// One test per job of KNmHeasi, then the branches they rest on, against one stand-in.
    /// </summary>
    public class JobTests : IClassFixture<StandIn>, IDisposable
    {
        private readonly StandIn standIn;
        private readonly KNmHeasi server;
        private object ownerData;

        public JobTests(StandIn standIn)
        {
            this.standIn = standIn;
            server = standIn.Connect();
            // IF NOT EXISTS is needed because the database outlives every test but the first.
            Sql("CREATE TABLE IF NOT EXISTS CLIENTES (ID, NOMBRE)");
            Sql("DELETE FROM CLIENTES");
            // The table is emptied before the inserts, so SQLite numbers the rowids 1, 2 and 3,
            // matching ID. RowRequest and DataRequest rely on this.
            Sql("INSERT INTO CLIENTES VALUES (1, 'uno'), (2, 'dos'), (3, 'tres')");
        }

        public void Dispose()
        {
            server.Dispose();
        }

        private object[] Sql(string sql, params object[] values)
        {
            object rows;
            string error;
            object[] dataIn = new object[values.Length + 1];
            dataIn[0] = sql;
            values.CopyTo(dataIn, 1);
            Assert.Equal(0, server.EjecutarSQL(dataIn, out rows, out error));
            return (object[])rows;
        }

        [Fact]
        public void ProgramLogin_AcceptsTheUser()
        {
            // Uses Open rather than Connect, so that this ProgramLogin is the session's first.
            KNmHeasi fresh = standIn.Open();
            object dataOut;
            string error;
            Assert.Equal(0, fresh.ProgramLogin(new object[] { StandIn.User, StandIn.Password }, out dataOut, out error));
            Assert.Equal(new object[] { StandIn.User }, (object[])dataOut);
            Assert.Equal("", error);
        }

        [Fact]
        public void ApplyUpdatesThenGetRecords()
        {
            // No IF NOT EXISTS, so only one test in the shared database may create ALTAS.
            Sql("CREATE TABLE ALTAS (ID, NOMBRE)");
            int errors;
            object delta = new object[] { new object[] { 1, "a" }, new object[] { 2, "b" }, new object[] { 3, "c" } };
            // When no row fails, the test expects DBNull.Value.
            Assert.Equal(DBNull.Value, server.AS_ApplyUpdates("ALTAS", delta, 0, out errors, ref ownerData));
            Assert.Equal(0, errors);

            int recsOut;
            object param = new object[0];
            // Count 2 keeps the first two of the three rows.
            var rows = (object[])server.AS_GetRecords("ALTAS", 2, out recsOut, 0, null, ref param, ref ownerData);
            Assert.Equal(2, recsOut);
            // Integers come back as long.
            Assert.Equal(new object[] { new object[] { 1L, "a" }, new object[] { 2L, "b" } }, rows);
        }

        [Fact]
        public void GetRecords_BindsParamsAndHandsThemBackEmpty()
        {
            int recsOut;
            object param = new object[] { 2 };
            var rows = (object[])server.AS_GetRecords("CLIENTES", -1, out recsOut, 0, "SELECT NOMBRE FROM CLIENTES WHERE ID > @p0", ref param, ref ownerData);
            Assert.Equal(new object[] { new object[] { "tres" } }, rows);
            Assert.Equal("", param);

            param = DBNull.Value;
            rows = (object[])server.AS_GetRecords("CLIENTES", -1, out recsOut, 0, "SELECT @p0", ref param, ref ownerData);
            Assert.Equal(new object[] { new object[] { "" } }, rows);
            // In both cases the test expects Params to come back as an empty string. With DBNull
            // sent, SELECT @p0 is expected to yield one row holding "".
            Assert.Equal("", param);
        }

        [Fact]
        public void GetProviderNames_ListsTheTables()
        {
            var names = ((string)server.AS_GetProviderNames()).Split(',');
            Assert.Contains("CLIENTES", names);
            Assert.Contains("SALIDAS", names);
        }

        [Fact]
        public void GetParams_ListsTheColumns()
        {
            // The columns come back in declaration order.
            Assert.Equal(new object[] { "ID", "NOMBRE" }, (object[])server.AS_GetParams("CLIENTES", ref ownerData));
        }

        [Fact]
        public void RowRequest_ReturnsTheRow()
        {
            Assert.Equal(new object[] { 2L, "dos" }, (object[])server.AS_RowRequest("CLIENTES", 2, 0, ref ownerData));
        }

        [Fact]
        public void DataRequest_ReturnsTheRows()
        {
            var rows = (object[])server.AS_DataRequest("CLIENTES", new object[] { 1, 3 });
            // The rows follow the order of the ids sent.
            Assert.Equal(new object[] { new object[] { 1L, "uno" }, new object[] { 3L, "tres" } }, rows);
        }

        [Fact]
        public void Execute_RunsTheCommandWithItsParams()
        {
            object param = new object[] { "cuatro", 1 };
            // @p0 takes "cuatro" and @p1 takes 1, in array order. The next constructor restores
            // row 1.
            server.AS_Execute("CLIENTES", "UPDATE CLIENTES SET NOMBRE = @p0 WHERE ID = @p1", ref param, ref ownerData);
            Assert.Equal(new object[] { new object[] { "cuatro" } }, Sql("SELECT NOMBRE FROM CLIENTES WHERE ID = 1"));
        }

        [Fact]
        public void Generic_AfterAsignaEmpresa()
        {
            server.AsignaEmpresa(new object[] { "EMP01" });
            object dataOut;
            // 2 is the count of values sent, and the company comes first in dataOut.
            Assert.Equal(2, server.Generic(new object[] { "a", 7 }, out dataOut));
            Assert.Equal(new object[] { "EMP01", "a", 7 }, (object[])dataOut);
        }

        [Fact]
        public void BuscarFechaServidor_ReturnsNow()
        {
            Assert.InRange(server.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidas_RecordsTheExit()
        {
            server.ActualizarSalidas("PRG7");
            // SALIDAS is never emptied, so exactly one row holds only because PRG7 is used in no
            // other test.
            Assert.Single(Sql("SELECT FECHA FROM SALIDAS WHERE CODIGO = @p0", "PRG7"));
        }

        [Fact]
        public void BuscarPathProgramaArreglo_KnownAndUnknownCodes()
        {
            Sql("INSERT INTO PROGRAMAS VALUES (@p0, @p1)", "P1", "/opt/p1");
            object dataOut;
            server.BuscarPathProgramaArreglo(new object[] { "P1", "NADA" }, "", "", "", out dataOut);
            // An unknown code keeps its position, holding null.
            Assert.Equal(new object[] { "/opt/p1", null }, (object[])dataOut);
        }

        [Fact]
        public void GenerarRMT_CountsTheValues()
        {
            Assert.Equal(3, server.GenerarRMT(new object[] { "a", "b", "c" }));
        }

        [Fact]
        public void EjecutarSQL_ReturnsTheRows()
        {
            Assert.Equal(new object[] { new object[] { "dos" }, new object[] { "tres" } }, Sql("SELECT NOMBRE FROM CLIENTES WHERE ID >= @p0", 2));
        }

        [Fact]
        public void EjecutarSQL_BadSqlReturnsTheError()
        {
            object dataOut;
            string error;
            // The misspelt keyword makes SQLite report a syntax error, which returns as result 1
            // and text rather than as an exception.
            Assert.Equal(1, server.EjecutarSQL(new object[] { "SELEC 1" }, out dataOut, out error));
            Assert.Contains("syntax error", error);
        }

        [Fact]
        public void Dispose_ClosesTheChannel()
        {
            // The class's Dispose calls Dispose again after this test, so a second call must not
            // throw.
            server.Dispose();
            Assert.Throws<COMException>(() => server.BuscarFechaServidor());
        }

        [Fact]
        public void Login_WrongPasswordIsRefusedAndCallsBeforeLoginFault()
        {
            KNmHeasi fresh = standIn.Open();
            object dataOut;
            string error;
            Assert.Equal(1, fresh.ProgramLogin(new object[] { StandIn.User, "mala" }, out dataOut, out error));
            Assert.Equal("Usuario o clave incorrectos", error);
            var e = Assert.Throws<COMException>(() => fresh.AS_GetProviderNames());
            Assert.Equal("La sesion no ha hecho login", e.Message);
        }
    }
}
