/*
 * Runs Updater.exe -su under mono as a separate process against a Python HTTP server on a free
 * loopback port. The constructor clears and reinstalls the registry with the server URL, product
 * code, version and profile values, then adds the user's device and language values. StartServer
 * writes the tab-separated notification list into a per-test temp folder and waits until the port
 * accepts connections; the server writes uploaded profile entries to profiles.txt there. Tests
 * check the Updater's standard output, that file and the Updater log.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading.Tasks;
using Microsoft.Win32;
using Common;
using Xunit;

namespace Galrotro.Tests
{
    /// <summary>
    /// The check for updates as the Launcher starts it (Updater.exe -su), against the update
    /// server stand-in (stubs/updateserver) on loopback, through the FNCClient11Lib stand-in.
    /// </summary>
    public class UpdateCheckTests : IDisposable
    {
        /// <summary>
        /// The folder is unique to each test instance and is deleted with its contents in Dispose.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "UpdateCheckTests-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// The port is released again at once, so nothing listens on it until StartServer runs;
        /// CheckEndsNotConnectedWithoutServer relies on that.
        /// </summary>
        private readonly int port = TestSupport.FreePort();
        private Process server;

        public UpdateCheckTests()
        {
            Directory.CreateDirectory(dir);
            TestSupport.Install("GalrotroUpdateServer=http://127.0.0.1:" + port + "/", "GalrotroProductCode=GalrotroMW",
                "GalrotroUpdateVersion=2.1", "VF_PLMN=26202");
            Helper.SetRegistryKeyValue(Logger.GetInstance("L"), Registry.CurrentUser, Helper.RegistyPathLordeTo, "CurrentDeviceName", "K3765");
            Helper.SetRegistryKeyValue(Logger.GetInstance("L"), Registry.CurrentUser, Helper.RegistyPathLordeTo, "CurrentDeviceManufacturer", "Huawei");
            // Language 1031 is the value the first test's notification rows are compared with:
            // only the 1031 row is expected in the output.
            Helper.SetRegistryKeyValue(Logger.GetInstance("U"), Registry.CurrentUser, Helper.RegistyPathLordeTo, "Language", "1031");
        }

        public void Dispose()
        {
            // Null when the test never started a server.
            if (server != null)
            {
                server.Kill();
                server.WaitForExit();
            }
            Directory.Delete(dir, true);
        }

        [Fact]
        public void CheckUploadsProfileAndShowsPendingNotification()
        {
            // Columns are product, version, language, id, a flag and the text; here the flag is 0,
            // while the 1 in the next test leads to no notification.
            StartServer("GalrotroMW\t2.1\t1031\tn1\t0\tFirmware 2.2\n" +
                        "GalrotroMW\t2.1\t1033\tn2\t0\tFirmware 2.2 (English)\n");

            string output = RunUpdater();

            Assert.Contains("Notification n1: Firmware 2.2", output);
            Assert.DoesNotContain("n2", output);
            string profiles = File.ReadAllText(Path.Combine(dir, "profiles.txt"));
            // Each uploaded entry is product, GalrotroProfileData, name, value: VF_PLMN comes from
            // the installed value, Model and Manufacturer from the user values set in the
            // constructor.
            Assert.Contains("GalrotroMW\tGalrotroProfileData\tVF_PLMN\t26202\n", profiles);
            Assert.Contains("GalrotroMW\tGalrotroProfileData\tModel\tK3765\n", profiles);
            Assert.Contains("GalrotroMW\tGalrotroProfileData\tManufacturer\tHuawei\n", profiles);
        }

        [Fact]
        public void NothingShownWithoutPendingNotification()
        {
            StartServer("GalrotroMW\t2.1\t1031\tn1\t1\tFirmware 2.2\n");

            Assert.DoesNotContain("Notification", RunUpdater());
        }

        [Fact]
        public void CheckEndsNotConnectedWithoutServer()
        {
            string log = Logger.GetInstance("U").FilePathName;
            // Only text logged after this offset counts, so earlier runs' lines in the shared log
            // cannot satisfy the assertion; 0 when the log does not exist yet.
            long start = File.Exists(log) ? new FileInfo(log).Length : 0;

            Assert.DoesNotContain("Notification", RunUpdater());

            Assert.Contains("Agent.exe is not connected to notification server.", TestSupport.ReadLog(log, start));
        }

        #region Helpers

        private void StartServer(string notifications)
        {
            string list = Path.Combine(dir, "notifications.txt");
            File.WriteAllText(list, notifications);
            string script = Path.Combine(TestSupport.RepoRoot, "stubs", "updateserver", "update_server.py");
            // Script, list and output paths are quoted so that folders with spaces stay single
            // arguments.
            server = Process.Start(new ProcessStartInfo("python3",
                "\"" + script + "\" " + port + " \"" + list + "\" \"" + Path.Combine(dir, "profiles.txt") + "\"")
            {
                UseShellExecute = false,
                RedirectStandardError = true
            });
            // Standard error is redirected and read asynchronously with no handler attached, so
            // the server's messages are discarded rather than left to fill the pipe.
            server.BeginErrorReadLine();
            // Polls with real TCP connects until the server accepts one, for up to the default ten
            // seconds.
            Assert.True(TestSupport.WaitFor(() =>
            {
                try
                {
                    using (new TcpClient("127.0.0.1", port))
                    {
                        return true;
                    }
                }
                catch (SocketException)
                {
                    return false;
                }
            }));
        }

        /// <summary>
        /// Runs Updater.exe -su to its end and returns its standard output.
        /// </summary>
        private static string RunUpdater()
        {
            string updater = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Updater.exe");
            using (Process process = Process.Start(new ProcessStartInfo("mono", "\"" + updater + "\" -su")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            }))
            {
                // Reading starts before waiting, since an Updater blocked on a full output pipe
                // would never exit.
                Task<string> output = process.StandardOutput.ReadToEndAsync();
                bool ended = process.WaitForExit(60000);
                if (!ended)
                {
                    // A hung Updater is killed before the assertion fails, so it does not outlive
                    // the test.
                    process.Kill();
                }
                Assert.True(ended, "Updater -su did not end");
                return output.Result;
            }
        }

        #endregion
    }
}
