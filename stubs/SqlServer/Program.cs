// Stand-in for SQL Server: starts the TDS listener from the command line.
using System;
using System.Linq;
using System.Threading;

namespace LorlaVel.Stubs.SqlServer
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length < 5)
            {
                Console.Error.WriteLine("usage: SqlServerStandIn.exe <port> <data file> <user> <password> <database> [script ...]");
                Console.Error.WriteLine("Scripts run when the data file is created by this start.");
                return 2;
            }
            using (TdsServer server = new TdsServer(int.Parse(args[0]), args[1], args[2], args[3], args[4], args.Skip(5).ToArray()))
            {
                server.Log = Console.Out;
                server.Start();
                Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:{0}, database {1}, data in {2}", server.Port, args[4], args[1]);
                Thread.Sleep(Timeout.Infinite);
            }
            return 0;
        }
    }
}
