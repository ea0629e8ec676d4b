using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Microsoft.Win32;
using Common;

namespace Galrotro.Tests
{
    /// <summary>
    /// What the tests share: the registry as the installer leaves it, the loggers that the
    /// programs' Main methods create, and waiting for something another thread does.
    /// </summary>
    internal static class TestSupport
    {
        /// <summary>
        /// The checkout's root folder (where Galrotro.slnx is).
        /// </summary>
        internal static string RepoRoot
        {
            get
            {
                string dir = AppDomain.CurrentDomain.BaseDirectory;
                while (!File.Exists(Path.Combine(dir, "Galrotro.slnx")))
                {
                    dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
                }
                return dir;
            }
        }

        /// <summary>
        /// Removes every value the product and its users wrote, then runs the installer stand-in
        /// with the given Name=Value pairs. Also creates the loggers as both Mains do.
        /// </summary>
        internal static void Install(params string[] values)
        {
            Logger.CreateInstance("Launcher", "L");
            Logger.CreateInstance("Updater", "U");
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\Galrotro", false);
            Registry.LocalMachine.DeleteSubKeyTree(@"Software\Galrotro", false);
            Galrotro.Stubs.Installer.Program.Main(values);
        }

        internal static string UserValue(string path, string name)
        {
            return Helper.GetRegistryKeyValue(Logger.GetInstance("L"), Registry.CurrentUser, path, name);
        }

        internal static string MachineValue(string path, string name)
        {
            return Helper.GetRegistryKeyValue(Logger.GetInstance("L"), Registry.LocalMachine, path, name);
        }

        /// <summary>
        /// A loopback port that nothing listens on.
        /// </summary>
        internal static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// A log's text from the given length on; empty while it does not exist. Shared for
        /// writing: the programs go on logging while the test reads.
        /// </summary>
        internal static string ReadLog(string file, long from = 0)
        {
            if (!File.Exists(file))
            {
                return string.Empty;
            }
            using (FileStream stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                stream.Seek(from, SeekOrigin.Begin);
                return new StreamReader(stream).ReadToEnd();
            }
        }

        /// <summary>
        /// Polls until the condition holds; false after the timeout.
        /// </summary>
        internal static bool WaitFor(Func<bool> condition, int timeoutMs = 10000)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.ElapsedMilliseconds > timeoutMs)
                {
                    return false;
                }
                Thread.Sleep(50);
            }
            return true;
        }
    }
}
