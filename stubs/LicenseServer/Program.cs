// Part of the licence server stand-in: LicenseServer.StandIn.exe --prefix http://127.0.0.1:<port>/
using System;
using System.Threading;

namespace LicenseServerStandIn
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var index = Array.IndexOf(args, "--prefix");
            if (index < 0 || index + 1 >= args.Length)
            {
                Console.Error.WriteLine("Usage: LicenseServer.StandIn.exe --prefix http://127.0.0.1:<port>/");
                return 2;
            }

            using (LicenseServer.Start(args[index + 1]))
            {
                Console.WriteLine("Licence server stand-in (always refuses) listening on " + args[index + 1]);
                Thread.Sleep(Timeout.Infinite);
            }
            return 0;
        }
    }
}
