/*
 * Starts the server and two printer processes under mono for an xUnit collection fixture, each
 * from its Debug net48 build under the stubs directory. Dispose kills any of them still running.
 * The server gets a fresh store directory in the temp folder. Each printer gets a data file and
 * its own loopback address.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace Agent.Tests
{
    /// <summary>
    /// The stand-in server on 127.0.0.1:18731/18732 and the colour and mono stand-in printers on
    /// 127.0.0.2:161 and 127.0.0.3:161, run as processes for the tests of one collection.
    /// </summary>
    public sealed class StandIns : IDisposable
    {
        public const string SampleLocation = "7d1f3c2a-5b6e-4f7a-9c8d-0e1f2a3b4c5d";

        private readonly List<Process> _processes = new List<Process>();

        public StandIns()
        {
            // A new GUID gives each fixture instance its own store directory.
            Store = Path.Combine(Path.GetTempPath(), "standin-store-" + Guid.NewGuid());
            Start("Server", "StandInServer.exe", $"--store {Store} --port 18731 --http-port 18732");
            Start("Printer", "StandInPrinter.exe", $"{Path.Combine(Stubs, "data", "printer-color.txt")} 127.0.0.2");
            Start("Printer", "StandInPrinter.exe", $"{Path.Combine(Stubs, "data", "printer-mono.txt")} 127.0.0.3");
            // The fixed three-second wait gives the processes time to start before the tests of
            // the collection use them.
            Thread.Sleep(3000);
        }

        public string Store { get; }

        public static string Stubs
        {
            get
            {
                var directory = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
                // Walks up from the test assembly's directory to the first one holding stubs/data;
                // if none is found, Parent becomes null and reading FullName throws.
                while (!Directory.Exists(Path.Combine(directory.FullName, "stubs", "data")))
                    directory = directory.Parent;
                return Path.Combine(directory.FullName, "stubs");
            }
        }

        internal Process Start(string project, string exe, string arguments)
        {
            var path = Path.Combine(Stubs, project, "bin", "Debug", "net48", exe);
            // The exe is passed to mono as its first argument, followed by the given arguments.
            var process = Process.Start(new ProcessStartInfo("mono", $"{path} {arguments}")
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            });
            // Their request log is read and dropped, so a full pipe never stops them.
            process.OutputDataReceived += (sender, line) => { };
            process.BeginOutputReadLine();
            _processes.Add(process);
            return process;
        }

        public void Dispose()
        {
            foreach (var process in _processes)
            {
                if (!process.HasExited) process.Kill();
            }
        }
    }

    [CollectionDefinition("stand-ins")]
    public class StandInsCollection : ICollectionFixture<StandIns>
    {
    }
}
