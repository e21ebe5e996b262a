using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using KNmHeasiBD;

namespace Tests
{
    /// <summary>
    /// Runs the stand-in application server under mono on a free loopback port with a temporary
    /// database, and joins KNmHeasi to it as the example does.
    /// </summary>
    public sealed class StandIn : IDisposable
    {
        public const string User = "admin";
        public const string Password = "secret";
        public readonly string Port;
        public readonly string Database = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");
        private Process process;

        public StandIn()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port.ToString();
            listener.Stop();
            Start(Password);
        }

        /// <summary>
        /// Starts the stand-in and waits for the line it prints once it listens.
        /// </summary>
        public void Start(string password)
        {
            var bin = new DirectoryInfo(AppContext.BaseDirectory).Parent;
            string exe = Path.Combine(bin.FullName, "../../../stubs/AppServer/bin", bin.Name, "net48/AppServer.exe");
            process = Process.Start(new ProcessStartInfo("mono", new[] { exe, Port, User, password, Database }) { RedirectStandardOutput = true });
            if (process.StandardOutput.ReadLine() == null)
            {
                throw new InvalidOperationException("The stand-in did not start");
            }
        }

        /// <summary>
        /// Kills the stand-in and starts it again on the same port and database, which drops every
        /// open session.
        /// </summary>
        public void Restart(string password = Password)
        {
            process.Kill();
            process.WaitForExit();
            Start(password);
        }

        /// <summary>
        /// A KNmHeasi whose channel leads to the stand-in, not logged in yet.
        /// </summary>
        public KNmHeasi Open()
        {
            var server = new KNmHeasi();
            server.Set_Appserver("127.0.0.1", Port);
            return server;
        }

        public KNmHeasi Connect()
        {
            KNmHeasi server = Open();
            server.ProgramLogin(new object[] { User, Password }, out _, out _);
            return server;
        }

        public void Dispose()
        {
            process.Kill();
            process.WaitForExit();
            File.Delete(Database);
        }
    }
}
