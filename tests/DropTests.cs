using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KNmHeasiBD;
using Xunit;

namespace Tests
{
    /// <summary>
    /// A session dropped by a restart of the stand-in, or a call that times out: the calls that
    /// log in again and retry, and those that report it.
    /// </summary>
    public class DropTests
    {
        /// <summary>
        /// The text each COMException is expected to carry after a drop or a timeout, after the
        /// exception's type name.
        /// </summary>
        private const string Idle = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// Passed by ref to the AS_ calls only because their signatures need it; no test here
        /// checks its value.
        /// </summary>
        private object ownerData;

        [Fact]
        public void GetRecordsAndEjecutarSQL_LogInAgainAndRetry()
        {
            // Disposing at the end of the test kills the process and deletes its database file.
            using var standIn = new StandIn();
            var server = standIn.Connect();
            // The new process knows nothing of the session that Connect opened, so the next call
            // arrives on a dropped session.
            standIn.Restart();
            int recsOut;
            object param = new object[] { "PRG1" };
            Assert.Equal(new object[] { new object[] { "PRG1" } }, server.AS_GetRecords("SALIDAS", -1, out recsOut, 0, "SELECT @p0", ref param, ref ownerData));

            standIn.Restart();
            object rows;
            string error;
            Assert.Equal(0, server.EjecutarSQL(new object[] { "SELECT @p0", 5 }, out rows, out error));
            // SQLite hands integers back as 64-bit, so the 5 that was sent returns as 5L.
            Assert.Equal(new object[] { new object[] { 5L } }, rows);
        }

        [Fact]
        public void FechaAndExecute_ReportTheDropAndDisposeStillReturns()
        {
            using var standIn = new StandIn();
            var server = standIn.Connect();
            standIn.Restart();
            var e = Assert.Throws<COMException>(() => server.BuscarFechaServidor());
            // \w+ accepts any exception type in System.ServiceModel, followed by two spaces and
            // Idle.
            Assert.Matches(@"^System\.ServiceModel\.\w+Exception  " + Idle + "$", e.Message);
            object param = null;
            Assert.Throws<COMException>(() => server.AS_Execute("SALIDAS", "DELETE FROM SALIDAS", ref param, ref ownerData));
            // The test fails if Dispose throws on the dropped session.
            server.Dispose();
        }

        /// <summary>
        /// Gives the call that follows half a second before it times out.
        /// </summary>
        private static void ShortTimeout(KNmHeasi server)
        {
            // GetField gives null if the private field com is renamed, and then GetValue throws.
            // The cast fails if the field holds anything but a WCF channel.
            object channel = typeof(KNmHeasi).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(server);
            ((IContextChannel)channel).OperationTimeout = TimeSpan.FromSeconds(0.5);
        }

        [Fact]
        public void TimedOutApplyUpdatesAndEjecutarSQL_AreNotSentAgain()
        {
            using var standIn = new StandIn();
            var server = standIn.Connect();
            object rows;
            string error;
            server.EjecutarSQL(new object[] { "CREATE TABLE LENTA (ID)" }, out rows, out error);
            // Each insert keeps the server busy for a few seconds before it answers.
            server.EjecutarSQL(new object[] { "CREATE TRIGGER DEMORA AFTER INSERT ON LENTA BEGIN SELECT count(*) FROM (WITH RECURSIVE c(x) AS (SELECT 1 UNION ALL SELECT x + 1 FROM c WHERE x < 10000000) SELECT x FROM c); END" }, out rows, out error);
            // Set only after the setup calls, so those run with the default timeout.
            ShortTimeout(server);
            int errors;
            var e = Assert.Throws<COMException>(() => server.AS_ApplyUpdates("LENTA", new object[] { new object[] { 1 } }, 0, out errors, ref ownerData));
            Assert.Equal("System.TimeoutException" + Idle, e.Message);
            // DELETE waits for the insert that is still running.
            server.EjecutarSQL(new object[] { "DELETE FROM LENTA RETURNING ID" }, out rows, out error);
            // A single row shows the insert ran once. If ApplyUpdates had been sent again, two
            // rows with ID 1 would come back.
            Assert.Equal(new object[] { new object[] { 1L } }, rows);

            ShortTimeout(server);
            e = Assert.Throws<COMException>(() => server.EjecutarSQL(new object[] { "INSERT INTO LENTA VALUES (2)" }, out rows, out error));
            Assert.Equal("System.TimeoutException  " + Idle, e.Message);
            server.EjecutarSQL(new object[] { "DELETE FROM LENTA RETURNING ID" }, out rows, out error);
            // The earlier DELETE emptied LENTA, so a lone 2 means this INSERT ran exactly once.
            Assert.Equal(new object[] { new object[] { 2L } }, rows);
        }

        [Fact]
        public void ReplayedLoginRefused_ThrowsTheRefusal()
        {
            using var standIn = new StandIn();
            var server = standIn.Connect();
            // The restarted server accepts only the password "otra", so logging in again with the
            // stored secret is refused.
            standIn.Restart("otra");
            int recsOut;
            object param = DBNull.Value;
            var e = Assert.Throws<COMException>(() => server.AS_GetRecords("SALIDAS", -1, out recsOut, 0, "", ref param, ref ownerData));
            // The test expects the refusal text from ProgramLogin, not Idle.
            Assert.Equal("Usuario o clave incorrectos", e.Message);
        }
    }
}
