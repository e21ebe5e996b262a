using System;
using System.Runtime.InteropServices;
using Xunit;

namespace Tests
{
    /// <summary>
    /// A session dropped by a restart of the stand-in: the calls that log in again and retry, and
    /// those that report it.
    /// </summary>
    public class DropTests
    {
        private const string Idle = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        private object ownerData;

        [Fact]
        public void GetRecordsAndEjecutarSQL_LogInAgainAndRetry()
        {
            using var standIn = new StandIn();
            var server = standIn.Connect();
            standIn.Restart();
            int recsOut;
            object param = new object[] { "PRG1" };
            Assert.Equal(new object[] { new object[] { "PRG1" } }, server.AS_GetRecords("SALIDAS", -1, out recsOut, 0, "SELECT @p0", ref param, ref ownerData));

            standIn.Restart();
            object rows;
            string error;
            Assert.Equal(0, server.EjecutarSQL(new object[] { "SELECT @p0", 5 }, out rows, out error));
            Assert.Equal(new object[] { new object[] { 5L } }, rows);
        }

        [Fact]
        public void FechaAndExecute_ReportTheDropAndDisposeStillReturns()
        {
            using var standIn = new StandIn();
            var server = standIn.Connect();
            standIn.Restart();
            var e = Assert.Throws<COMException>(() => server.BuscarFechaServidor());
            Assert.Matches(@"^System\.ServiceModel\.\w+Exception  " + Idle + "$", e.Message);
            object param = null;
            Assert.Throws<COMException>(() => server.AS_Execute("SALIDAS", "DELETE FROM SALIDAS", ref param, ref ownerData));
            server.Dispose();
        }

        [Fact]
        public void ReplayedLoginRefused_ThrowsTheRefusal()
        {
            using var standIn = new StandIn();
            var server = standIn.Connect();
            standIn.Restart("otra");
            int recsOut;
            object param = DBNull.Value;
            var e = Assert.Throws<COMException>(() => server.AS_GetRecords("SALIDAS", -1, out recsOut, 0, "", ref param, ref ownerData));
            Assert.Equal("Usuario o clave incorrectos", e.Message);
        }
    }
}
