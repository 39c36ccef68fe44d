// Runs the refusing portal stand-in on 127.0.0.1 until Enter is pressed (or forever without a console):
// PortalStandIn.exe [port] (default 8090).
using System;
using System.Threading;

namespace PortalStandIn
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            using (var portal = new RefusingPortal(args.Length > 0 ? int.Parse(args[0]) : 8090))
            {
                Console.WriteLine("Portal stand-in refusing every request at " + portal.BaseAddress + ". Press Enter to stop.");
                if (Console.ReadLine() == null)
                {
                    Thread.Sleep(Timeout.Infinite);
                }
            }
        }
    }
}
