// Stand-in program: with no arguments it serves, on loopback, the console's REST service and the
// Torritix server that the plug-in's service talks to; with "validate" or "collect" it is the
// diagnostic tool. None of them is the real product: each answers from stubs/console.xml and from
// what its callers sent.
using System;
using System.Threading;

namespace Stubs
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length > 0)
            {
                return DiagnosticTool.Run(args);
            }
            StandIns.Start();
            Console.WriteLine("Stand-ins serving; Ctrl+C stops them.");
            var stopped = new ManualResetEvent(false);
            Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stopped.Set(); };
            stopped.WaitOne();
            StandIns.Stop();
            return 0;
        }
    }
}
