// Stand-in for the lorlaVel order-processing web service: starts it from the command line.
using System;
using System.Threading;

namespace LorlaVel.Stubs.OrderProcessing
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: OrderProcessingStandIn.exe <url, such as http://127.0.0.1:18080/OrderProcessing> <data file>");
                return 2;
            }
            using (OrderProcessingHost host = new OrderProcessingHost(args[0], args[1]))
            {
                host.Log = Console.Out;
                host.Start();
                Console.WriteLine("Order-processing stand-in serving {0} from {1}", args[0], args[1]);
                Thread.Sleep(Timeout.Infinite);
            }
            return 0;
        }
    }
}
