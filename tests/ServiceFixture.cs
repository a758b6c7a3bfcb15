/*
 * Prepares the shared environment for the "Service" test collection: it empties the data folder,
 * starts the helper services and two local Python servers for SMTP and FTP, then starts the
 * JobsService. xUnit builds one ServiceFixture for the whole collection and disposes it after the
 * last test, so all tests share this one environment, and parallel runs are switched off because
 * the tests share static state. StartServer returns only when its port accepts a connection, and
 * WaitFor lets tests poll for work done on the jobs' threads.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Torritix.Services.PHome.Jobs.PhomePluginWindowsService;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// One fresh data folder, the stand-ins and the served SMTP and FTP servers, for every test
    /// </summary>
    public class ServiceFixture : IDisposable
    {
        public static readonly string BaseDir = AppDomain.CurrentDomain.BaseDirectory;
        /// <summary>
        /// What the SMTP and FTP servers printed, the mails received among it
        /// </summary>
        public static readonly StringBuilder ServerOutput = new StringBuilder();
        /// <summary>
        /// The service with its jobs, started as PHomeJobs starts it
        /// </summary>
        public static readonly JobsService Jobs = new JobsService();
        private Process mySmtpServer;
        private Process myFtpServer;

        public ServiceFixture()
        {
            // The data folder comes from the DataDir app setting, relative to the base directory,
            // and is deleted with its contents so no earlier run's data remains.
            string dataDir = Path.Combine(BaseDir, ConfigurationManager.AppSettings["DataDir"]);
            if (Directory.Exists(dataDir))
            {
                Directory.Delete(dataDir, true);
            }
            // Creating the ftp subfolder also creates the data folder; the FTP server serves that
            // subfolder.
            Directory.CreateDirectory(Path.Combine(dataDir, "ftp"));
            Stubs.StandIns.Start();
            mySmtpServer = StartServer("/usr/bin/python3", "-u -m aiosmtpd -n -l 127.0.0.1:2525", 2525);
            myFtpServer = StartServer("/usr/bin/python3", "-u -m pyftpdlib -i 127.0.0.1 -p 2121 -d " + Path.Combine(dataDir, "ftp"), 2121);
            // Jobs start last, after every server they may contact is listening.
            Jobs.Start();
        }

        private static Process StartServer(string program, string arguments, int port)
        {
            // Both streams are redirected and read asynchronously; only standard output is
            // collected, while reading standard error keeps the child from blocking on a full
            // pipe.
            var server = Process.Start(new ProcessStartInfo(program, arguments) { UseShellExecute = false, RedirectStandardError = true, RedirectStandardOutput = true });
            // The handler runs on thread-pool threads, so appends take a lock on ServerOutput.
            server.OutputDataReceived += (sender, e) => { lock (ServerOutput) { ServerOutput.AppendLine(e.Data); } };
            server.BeginErrorReadLine();
            server.BeginOutputReadLine();
            // Up to 100 connection attempts 100 ms apart, about ten seconds, before giving up; the
            // first accepted connection is closed at once and the process returned.
            for (int attempt = 0; attempt < 100; attempt++)
            {
                try
                {
                    using (new TcpClient("127.0.0.1", port))
                    {
                        return server;
                    }
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
            throw new InvalidOperationException(program + " " + arguments + " did not start");
        }

        /// <summary>
        /// Waits until the condition holds, as the service runs its jobs on other threads
        /// </summary>
        public static bool WaitFor(Func<bool> condition, int seconds = 30)
        {
            // The condition is checked before the time, so an already-true condition returns at
            // once; otherwise it is polled every 100 ms until more than the given seconds have
            // passed.
            var stopwatch = Stopwatch.StartNew();
            while (!condition())
            {
                if (stopwatch.Elapsed.TotalSeconds > seconds)
                {
                    return false;
                }
                Thread.Sleep(100);
            }
            return true;
        }

        public void Dispose()
        {
            // Stops the jobs before the servers they use, then kills each Python server and waits
            // for it to exit so its port is free afterwards.
            Jobs.Stop();
            Stubs.StandIns.Stop();
            foreach (var server in new[] { mySmtpServer, myFtpServer })
            {
                server.Kill();
                server.WaitForExit();
            }
        }
    }

    /// <summary>
    /// Binds the "Service" collection name used by the test classes to this fixture.
    /// </summary>
    [CollectionDefinition("Service")]
    public class ServiceCollection : ICollectionFixture<ServiceFixture>
    {
    }
}
