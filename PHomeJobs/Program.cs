using System;
using Mono.Unix;
using Mono.Unix.Native;

namespace Torritix.Services.PHome.Jobs.PhomePluginWindowsService
{
    /// <summary>
    /// Runs the plug-in's service as its Windows service would: started by `mono PHomeJobs.dll`,
    /// stopped by Ctrl+C or SIGTERM
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            var jobsService = new JobsService();
            jobsService.Start();
            Console.WriteLine("PhomePluginWCFService serving; Ctrl+C or SIGTERM stops it.");
            UnixSignal.WaitAny(new[] { new UnixSignal(Signum.SIGINT), new UnixSignal(Signum.SIGTERM) });
            jobsService.Stop();
        }
    }
}
