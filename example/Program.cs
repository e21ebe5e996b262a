using System;
using KNmHeasiBD;

namespace Example
{
    /// <summary>
    /// Does what the desktop client does when it starts: dotnet run -- HOST PORT USER PASSWORD
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            var server = new KNmHeasi();
            server.Set_Appserver(args[0], args[1]);
            object dataOut;
            string error;
            if (server.ProgramLogin(new object[] { args[2], args[3] }, out dataOut, out error) == 1)
            {
                Console.WriteLine(error);
                return 1;
            }
            Console.WriteLine(server.BuscarFechaServidor());
            Console.WriteLine(server.AS_GetProviderNames());
            server.Dispose();
            return 0;
        }
    }
}
