/*
 * Integration tests that run the Launcher's Worker inside the test process and drive it with
 * device events and desktop-shortcut messages, then check registry values, log lines and browser
 * starts. LauncherFixture writes the installer's values, puts its own settings XML in place only
 * while Initialize reads it, and serves a local HTTP page that answers every request. Tests A_ to
 * G_ share one Worker and run in name order, each building on the registry and device state the
 * earlier ones leave: E removes the device that D inserted, and G changes the PLMN that B relied
 * on. A device event is a line appended to the file named by GALROTRO_DEVICE_EVENTS, and each step
 * waits until the Launcher log shows it was handled.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Common;
using Galrotro.Launcher;
using Galrotro.SingleInstance;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;

namespace Galrotro.Tests
{
    /// <summary>
    /// Runs the Launcher's tests in the order of their names: the Launcher keeps the inserted
    /// devices and the browser URL for its whole life, as one process does.
    /// </summary>
    public class ByNameOrderer : ITestCaseOrderer
    {
        public IEnumerable<TTestCase> OrderTestCases<TTestCase>(IEnumerable<TTestCase> testCases) where TTestCase : ITestCase
        {
            // Sorts by method name, so the A_ to G_ prefixes fix the order in which the shared
            // Worker sees events.
            return testCases.OrderBy(t => t.TestMethod.Method.Name);
        }
    }

    /// <summary>
    /// The Launcher as its Main sets it going after the single-instance check: new Worker(),
    /// Initialize(), with the installer's values and a settings file of the test's own.
    /// </summary>
    public class LauncherFixture : IDisposable
    {
        /// <summary>
        /// Class GUID written into every device of the settings XML and placed at the end of the
        /// Stick paths; F_ sends a path with another GUID to show that it is ignored.
        /// </summary>
        internal const string Converted = "{6bdd1fc6-810f-11d0-bec7-08002be2092f}";
        internal readonly string PageUrl;
        /// <summary>
        /// GetTempFileName creates the file; the constructor deletes it so that its reappearance
        /// proves the Fresh Stick's eject command "/bin/touch" ran.
        /// </summary>
        internal readonly string ToolMarker = Path.GetTempFileName();
        internal readonly Worker Worker = new Worker();
        private readonly HttpListener page = new HttpListener();

        public LauncherFixture()
        {
            // The listener answers every request under PageUrl with a fixed two-byte body, so any
            // URL below it counts as a page that answers.
            PageUrl = "http://127.0.0.1:" + TestSupport.FreePort() + "/";
            page.Prefixes.Add(PageUrl);
            page.Start();
            // Serve runs on a pool thread and loops for as long as the listener is listening.
            ThreadPool.QueueUserWorkItem(delegate { Serve(); });
            File.Delete(ToolMarker);

            // InstallDateTime becomes the user's LastUpdate (test A_); PLMN 26201 matches no OpCo
            // in the XML, so devices use their default OpCo until G_ sets 26202.
            TestSupport.Install("SetupDirectory=" + AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/'), "InstallDateTime=20200101120000", "Updating=monthly", "VF_PLMN=26201");
            // The test XML is written only for Initialize; the finally block puts the shipped
            // content back even if Initialize throws, so ShippedSettingsFileLoads still reads the
            // original file.
            string shipped = File.ReadAllText(Helper.ConfigFilePathName);
            File.WriteAllText(Helper.ConfigFilePathName, string.Format(SettingsXml, Converted, PageUrl, ToolMarker));
            try
            {
                Worker.Initialize();
            }
            finally
            {
                File.WriteAllText(Helper.ConfigFilePathName, shipped);
            }
        }

        private void Serve()
        {
            while (page.IsListening)
            {
                HttpListenerResponse response = page.GetContext().Response;
                response.Close(new byte[] { 0x4f, 0x4b }, false);
            }
        }

        public void Dispose()
        {
            // Stops the listener, which ends the Serve loop and frees the port.
            page.Close();
        }

        /// <summary>
        /// Placeholders: {0} the class GUID, {1} PageUrl, {2} the marker path. Converted Stick has
        /// a 26202 OpCo pointing at PageUrl plus a default OpCo; Fresh Stick is unconverted and its
        /// eject command touches the marker; Plain Stick has only a 26202 OpCo.
        /// </summary>
        private const string SettingsXml = @"<Settings><Devices>
  <Device><Name>Converted Stick</Name><Manufacturer>Maker A</Manufacturer><InstanceId>usb\vid_aaaa&amp;pid_0001</InstanceId>
    <ClassGuid>{0}</ClassGuid><Converted>true</Converted><EjectCmd /><LaunchBrowser>false</LaunchBrowser><Opcos>
    <Opco><Plmn>26202</Plmn><AppName>Stick Web</AppName><WlanName>Web WLAN</WlanName><BrowserUrl>{1}</BrowserUrl></Opco>
    <Opco><Plmn>default</Plmn><AppName>Stick App</AppName><WlanName>Stick WLAN</WlanName><BrowserUrl /></Opco></Opcos></Device>
  <Device><Name>Fresh Stick</Name><Manufacturer>Maker B</Manufacturer><InstanceId>USB\VID_BBBB&amp;PID_0002</InstanceId>
    <ClassGuid>{0}</ClassGuid><Converted>false</Converted><EjectCmd>/bin/touch {2}</EjectCmd><LaunchBrowser>false</LaunchBrowser></Device>
  <Device><Name>Plain Stick</Name><Manufacturer>Maker D</Manufacturer><InstanceId>USB\VID_DDDD&amp;PID_0004</InstanceId>
    <ClassGuid>{0}</ClassGuid><Converted>true</Converted><EjectCmd /><LaunchBrowser>false</LaunchBrowser><Opcos>
    <Opco><Plmn>26202</Plmn><AppName>Plain Web</AppName><WlanName>Plain WLAN</WlanName><BrowserUrl>{1}</BrowserUrl></Opco></Opcos></Device>
</Devices><OpcoDefault><Plmn>default</Plmn><AppName>Default App</AppName><WlanName>Default WLAN</WlanName><BrowserUrl /></OpcoDefault></Settings>";
    }

    /// <summary>
    /// The orderer is named by type and assembly; the class fixture gives every test in this class
    /// the same Worker.
    /// </summary>
    [TestCaseOrderer("Galrotro.Tests.ByNameOrderer", "Galrotro.Tests")]
    public class LauncherTests : IClassFixture<LauncherFixture>
    {
        private readonly LauncherFixture launcher;

        public LauncherTests(LauncherFixture launcher)
        {
            this.launcher = launcher;
        }

        private static string Log(string app)
        {
            return TestSupport.ReadLog(Path.Combine(Path.GetTempPath(), app + ".log"));
        }

        private static int Count(string text, string part)
        {
            // Counts non-overlapping occurrences: splitting "a|b|a" on "a" gives three pieces, so
            // 2.
            return text.Split(new[] { part }, StringSplitOptions.None).Length - 1;
        }

        /// <summary>
        /// Hands a line to the Windows stand-in's device file and waits until the Launcher has
        /// logged the given text once more than before.
        /// </summary>
        private static void Device(string line, string logged)
        {
            // Counts before appending, so a line logged for an earlier event cannot satisfy the
            // wait.
            int before = Count(Log("Launcher"), logged);
            File.AppendAllText(Environment.GetEnvironmentVariable("GALROTRO_DEVICE_EVENTS"), line + "\n");
            Assert.True(TestSupport.WaitFor(() => Count(Log("Launcher"), logged) > before), "not logged: " + logged);
        }

        private static string Stick(string kind, string serial)
        {
            // For serial "12": "arrival \\?\USB#VID_AAAA&PID_0001#12#" and the class GUID, which
            // is the Converted Stick's vendor and product; a new serial makes each arrival a
            // distinct interface.
            return kind + @" \\?\USB#VID_AAAA&PID_0001#" + serial + "#" + LauncherFixture.Converted;
        }

        private static string User(string name)
        {
            return TestSupport.UserValue(Helper.RegistyPathLordeTo, name);
        }

        /// <summary>
        /// The desktop shortcut's message as a second start sends it; answers the box that it
        /// opens, if any, and returns the box's header and message texts.
        /// </summary>
        private string[] DesktopShortcut()
        {
            string[] texts = null;
            // The timer answers the box: every 100 ms it looks for a visible GuiInfoLarge, reads
            // its two labels and clicks its button; if no box appears, texts stays null.
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
            timer.Interval = 100;
            timer.Tick += delegate
            {
                // ToList copies OpenForms first, because the click can close a form while the loop
                // is still going through them.
                foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                {
                    if (form.GetType().Name == "GuiInfoLarge" && form.Visible)
                    {
                        texts = new[] { form.Controls.Find("labelMessageHeader", true)[0].Text, form.Controls.Find("labelMessage", true)[0].Text };
                        ((Button)form.Controls.Find("button", true)[0]).PerformClick();
                    }
                }
            };
            timer.Start();
            // The text a second instance sends; its PID and time are fixed values.
            launcher.Worker.OnMessageReceived(new MessageEventArgs("PID=0042|TIME=16:33:00:125|MSG=Not the first instance!"));
            timer.Stop();
            return texts;
        }

        [Fact]
        public void A_InitializeCreatesTheUserKeysFromTheInstallerValues()
        {
            // LastUpdate and Updating come from the installer's InstallDateTime and Updating, and
            // the HKLM backup keys hold the same values.
            Assert.Equal("20200101120000", User("LastUpdate"));
            Assert.Equal("monthly", User("Updating"));
            Assert.True(Helper.IsRegistryValueExisting(Registry.CurrentUser, Helper.RegistyPathLordeToLru, "LruDeviceName"));
            Assert.Equal("monthly", TestSupport.MachineValue(Helper.RegistyPathLordeTo_CurrentUserBackup, "Updating"));
            Assert.True(Helper.IsRegistryValueExisting(Registry.LocalMachine, Helper.RegistyPathLordeToLru_CurrentUserBackup, "LruDeviceName"));
        }

        [Fact]
        public void B_DesktopShortcutWithoutDeviceShowsProductNotFoundUnlessTheDefaultPageAnswers()
        {
            // With neither a current nor a last used device, the box names the global default
            // OpCo; with "Converted Stick" as last used and PLMN 26201 it names that device's
            // default OpCo.
            string[] texts = DesktopShortcut();
            Assert.Contains("Default App", texts[0]);
            Assert.Contains("Default WLAN", texts[1]);

            Helper.SetRegistryKeyValue(Logger.GetInstance("L"), Registry.CurrentUser, Helper.RegistyPathLordeToLru, "LruDeviceName", "Converted Stick");
            texts = DesktopShortcut();
            Assert.Contains("Stick App", texts[0]);
            Assert.Contains("Stick WLAN", texts[1]);

            // A last used device with neither an OpCo for the PLMN nor a default one: the global default.
            Helper.SetRegistryKeyValue(Logger.GetInstance("L"), Registry.CurrentUser, Helper.RegistyPathLordeToLru, "LruDeviceName", "Plain Stick");
            texts = DesktopShortcut();
            Assert.Contains("Default App", texts[0]);
            Assert.Contains("Default WLAN", texts[1]);

            // No device known: the global default OpCo's page answers, and the browser opens there.
            Helper.SetRegistryKeyValue(Logger.GetInstance("L"), Registry.CurrentUser, Helper.RegistyPathLordeToLru, "LruDeviceName", string.Empty);
            // Settings is a private static property of DeviceManager read through reflection;
            // setting its default BrowserUrl to a page that answers makes the shortcut open the
            // browser, so no box appears.
            Settings settings = (Settings)typeof(DeviceManager).GetProperty("Settings", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null, null);
            settings.OpcoDefault.BrowserUrl = launcher.PageUrl + "default";
            Assert.Null(DesktopShortcut());
            Assert.True(TestSupport.WaitFor(() => Log("Launcher").Contains("Starting default browser asynchronous with URL \"" + launcher.PageUrl + "default\"")));
        }

        [Fact]
        public void C_UnconvertedDeviceIsRecordedAndItsConversionToolRuns()
        {
            // VID_BBBB matches Fresh Stick's instance id when case is ignored, and that device is
            // not yet converted.
            Device(@"arrival \\?\USB#VID_BBBB&PID_0002#77#" + LauncherFixture.Converted, "Device has not yet been converted.");

            Assert.True(TestSupport.WaitFor(() => File.Exists(launcher.ToolMarker)));
            Assert.Equal("Fresh Stick", User("CurrentDeviceName"));
            Assert.Equal("Maker B", User("CurrentDeviceManufacturer"));
            Assert.Equal("Fresh Stick", TestSupport.UserValue(Helper.RegistyPathLordeToLru, "LruDeviceName"));
            Assert.Equal("Fresh Stick", TestSupport.MachineValue(Helper.RegistyPathLordeTo_CurrentUserBackup, "CurrentDeviceName"));
            Assert.Equal("Maker B", TestSupport.MachineValue(Helper.RegistyPathLordeToLru_CurrentUserBackup, "LruDeviceManufacturer"));
        }

        [Fact]
        public void D_ConvertedDeviceStartsTheUpdaterOnlyWhenThePeriodIsOver()
        {
            // Pairs an Updating value with the log line expected for it; with "weekly" LastUpdate
            // is one day ago, otherwise forty days, and in all three cases LastUpdate must stay
            // unchanged.
            string[] kept = { "never", "fortnightly", "weekly" };
            string[] logged = { "Will not start Updater!", "Will not start Updater!", "Update period not yet exceeded." };
            for (int i = 0; i < kept.Length; i++)
            {
                string lastUpdate = (i == 2 ? DateTime.Now.AddDays(-1) : DateTime.Now.AddDays(-40)).ToString("yyyyMMddHHmmss");
                Helper.SetRegistryKeyValue(Logger.GetInstance("L"), Registry.CurrentUser, Helper.RegistyPathLordeTo, "Updating", kept[i]);
                Helper.SetRegistryKeyValue(Logger.GetInstance("L"), Registry.CurrentUser, Helper.RegistyPathLordeTo, "LastUpdate", lastUpdate);
                Device(Stick("arrival", "1" + i), logged[i]);
                Assert.Equal(lastUpdate, User("LastUpdate"));
            }

            // "weekly" with a LastUpdate in 2020 is past the period, so LastUpdate is set to now
            // (checked within five minutes) and the Updater log gains an "Updater.exe -su" line
            // within 60 seconds.
            Helper.SetRegistryKeyValue(Logger.GetInstance("L"), Registry.CurrentUser, Helper.RegistyPathLordeTo, "Updating", "weekly");
            Helper.SetRegistryKeyValue(Logger.GetInstance("L"), Registry.CurrentUser, Helper.RegistyPathLordeTo, "LastUpdate", "20200101120000");
            int started = Count(Log("Updater"), "Updater.exe -su");
            Device(Stick("arrival", "20"), "Now calling updater tool");

            Assert.True(TestSupport.WaitFor(() => User("LastUpdate") != "20200101120000"));
            Assert.True((DateTime.Now - DateTime.ParseExact(User("LastUpdate"), "yyyyMMddHHmmss", null)).TotalMinutes < 5);
            Assert.True(TestSupport.WaitFor(() => Count(Log("Updater"), "Updater.exe -su") > started, 60000));
            Assert.Equal("Converted Stick", User("CurrentDeviceName"));
        }

        [Fact]
        public void E_RemovalClearsTheCurrentDeviceAndKeepsTheLastUsed()
        {
            // Same interface path as D_'s last arrival (serial 20); the current device is cleared
            // in both hives while the last used name stays.
            Device(Stick("removal", "20"), "OnDeviceInterfaceRemoved");

            Assert.Equal(string.Empty, User("CurrentDeviceName"));
            Assert.Equal(string.Empty, TestSupport.MachineValue(Helper.RegistyPathLordeTo_CurrentUserBackup, "CurrentDeviceManufacturer"));
            Assert.Equal("Converted Stick", TestSupport.UserValue(Helper.RegistyPathLordeToLru, "LruDeviceName"));
        }

        [Fact]
        public void F_OtherDevicesChangeNothing()
        {
            // The first path has Converted Stick's vendor and product but another interface GUID;
            // the second has the class GUID but a vendor that no device in the settings has, and
            // its instance id is logged with backslashes in place of the separators.
            Device(@"arrival \\?\USB#VID_AAAA&PID_0001#30#{a5dcbf10-6530-11d2-901f-00c04fb951ed}", "Didn't find important interface GUID.");
            Device(@"arrival \\?\USB#VID_CCCC&PID_0003#31#" + LauncherFixture.Converted, @"Device Instance Id: USB\VID_CCCC&PID_0003\31");
            // Leaves time for registry changes that must not happen before the asserts.
            Thread.Sleep(500);

            Assert.Equal(string.Empty, User("CurrentDeviceName"));
            Assert.Equal("Converted Stick", TestSupport.UserValue(Helper.RegistyPathLordeToLru, "LruDeviceName"));
        }

        [Fact]
        public void G_DesktopShortcutWithDeviceInOpensTheOpcoPage()
        {
            // "never" keeps the Updater from starting; PLMN 26202 makes the Converted Stick use
            // its OpCo whose BrowserUrl is PageUrl, so the shortcut opens the browser there and
            // shows no box.
            Helper.SetRegistryKeyValue(Logger.GetInstance("L"), Registry.CurrentUser, Helper.RegistyPathLordeTo, "Updating", "never");
            Helper.SetRegistryKeyValue(Logger.GetInstance("L"), Registry.LocalMachine, Helper.RegistyPathLordeTo, "VF_PLMN", "26202");
            Device(Stick("arrival", "40"), "Will use OpCo");

            Assert.Null(DesktopShortcut());
            Assert.True(TestSupport.WaitFor(() => Log("Launcher").Contains("Starting default browser asynchronous with URL \"" + launcher.PageUrl + "\"")));
        }
    }
}
