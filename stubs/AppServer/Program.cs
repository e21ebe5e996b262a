// Stand-in for the application server: starts the WCF host that KNmHeasi connects to.
using System;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Threading;
using KNmHeasiBD.ServiceReference;

namespace AppServer
{
    public static class Program
    {
        public static string User;
        public static string Password;
        public static string Database;

        /// <summary>
        /// mono AppServer.exe PORT USER PASSWORD DATABASE
        /// </summary>
        public static void Main(string[] args)
        {
            User = args[1];
            Password = args[2];
            Database = args[3];
            AppServerService.Sql("CREATE TABLE IF NOT EXISTS PROGRAMAS (CODIGO, PATH)", null);
            AppServerService.Sql("CREATE TABLE IF NOT EXISTS SALIDAS (CODIGO, FECHA)", null);

            string address = "net.tcp://127.0.0.1:" + args[0] + "/";
            var host = new ServiceHost(typeof(AppServerService));
            host.Description.Behaviors.Add(new FaultHandler());
            ServiceEndpoint endpoint = host.AddServiceEndpoint(typeof(IAppServerService), new NetTcpBinding(SecurityMode.None), address);
            foreach (OperationDescription operation in endpoint.Contract.Operations)
            {
                operation.Behaviors.Add(new ObjectArrayFormatter());
            }
            host.Open();
            Console.WriteLine("AppServer listening on " + address);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
