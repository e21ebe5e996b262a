// Stand-in for the application server: starts the WCF host that KNmHeasi connects to.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.Threading;
using KNmHeasiBD.ServiceReference;

namespace AppServer
{
    public static class Program
    {
        private const BindingFlags Hidden = BindingFlags.NonPublic | BindingFlags.Instance;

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

            // Mono's net.tcp listener loses a new connection that it accepts while a closed session
            // is still in its accepted_channels: it asks that session's socket for its remote end,
            // which throws. Nothing else needs that list, so the listener gets one that keeps none.
            object listener = host.ChannelDispatchers[0].Listener;
            listener = listener.GetType().GetField("inner_listener", Hidden).GetValue(listener);
            listener.GetType().GetField("accepted_channels", Hidden).SetValue(listener, new NoChannels());
            Console.WriteLine("AppServer listening on " + address);
            Thread.Sleep(Timeout.Infinite);
        }

        private class NoChannels : SynchronizedCollection<IDuplexSessionChannel>
        {
            protected override void InsertItem(int index, IDuplexSessionChannel item)
            {
            }
        }
    }
}
