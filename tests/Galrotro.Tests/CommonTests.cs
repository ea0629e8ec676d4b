/*
 * Unit tests of the Common library's lookups: devices by name and converted flag, OpCos by PLMN,
 * registry values read through Helper, and language ids turned into culture names. Tests that call
 * Helper with a logger first create a Logger for "Launcher" under the key "L" and then fetch it by
 * that key. The registry test writes its own key under the current user, so it does not depend on
 * an installer having run.
 */
using System.Collections.Generic;
using Microsoft.Win32;
using Common;
using Xunit;

namespace Galrotro.Tests
{
    public class CommonTests
    {
        /// <summary>
        /// Sets only the name and the Converted flag; every other field keeps its default, and test
        /// OpcoIsFoundByPlmnAndDefaultByItsName relies on such a device having no default OpCo.
        /// </summary>
        private static Device NewDevice(string name, bool converted)
        {
            Device device = new Device();
            device.Name = name;
            device.Converted = converted;
            return device;
        }

        [Fact]
        public void ShippedSettingsFileLoads()
        {
            // LoadSettings is handed the logger fetched by the key "L", so the instance has to
            // exist under that key first.
            Logger.CreateInstance("Launcher", "L");

            Settings settings = Helper.LoadSettings(Logger.GetInstance("L"));

            // The shipped file's global default OpCo has the PLMN "default", and its first device
            // has a default OpCo of its own.
            Assert.Equal("default", settings.OpcoDefault.Plmn);
            Assert.NotEmpty(settings.DeviceList);
            Assert.NotNull(settings.DeviceList[0].GetOpcoDefault());
        }

        [Fact]
        public void DevicesAreFoundByNameIgnoringCaseAndSkippingNullEntries()
        {
            Settings settings = new Settings();
            // The null entry comes first, so each lookup below has to step past it without
            // throwing.
            settings.DeviceList.Add(null);
            settings.DeviceList.Add(NewDevice("Stick", false));
            settings.DeviceList.Add(NewDevice("Other", true));

            // An empty name matches nothing, "STICK" finds "Stick" whatever the case, and the
            // converted flag must match as well, so converted "Stick" finds none.
            Assert.Empty(settings.GetDevices(string.Empty, false));
            Assert.Single(settings.GetDevices("STICK", false));
            Assert.Empty(settings.GetDevices("Stick", true));
            // An unconverted device is not returned, while a converted one is found as the same
            // object under a name with different case.
            Assert.Null(settings.GetDeviceConverted("Stick"));
            Assert.Same(settings.DeviceList[2], settings.GetDeviceConverted("other"));
        }

        [Fact]
        public void TwoConvertedDevicesOfOneNameGiveNone()
        {
            Settings settings = new Settings();
            settings.DeviceList.Add(NewDevice("Stick", true));
            settings.DeviceList.Add(NewDevice("stick", true));

            // "Stick" and "stick" both match when case is ignored; with two hits the lookup
            // returns null rather than picking one.
            Assert.Null(settings.GetDeviceConverted("Stick"));
        }

        [Fact]
        public void OpcoIsFoundByPlmnAndDefaultByItsName()
        {
            Device device = NewDevice("Stick", true);
            Opco opco = new Opco();
            opco.Plmn = "26202";
            Opco fallback = new Opco();
            fallback.Plmn = "default";
            device.OpcoList = new List<Opco> { opco, fallback };

            // An unknown PLMN gives null rather than the fallback; only GetOpcoDefault returns the
            // entry whose PLMN is "default", and a device without one gives null.
            Assert.Same(opco, device.GetOpco("26202"));
            Assert.Null(device.GetOpco("99999"));
            Assert.Same(fallback, device.GetOpcoDefault());
            Assert.Null(NewDevice("Bare", true).GetOpcoDefault());
        }

        [Fact]
        public void MissingRegistryKeyOrValueReadsAsEmpty()
        {
            Logger.CreateInstance("Launcher", "L");
            // Only "Present" under the Tests key exists, so the first read hits a missing key and
            // the second a missing value; both read as an empty string.
            Registry.CurrentUser.CreateSubKey(@"Software\Galrotro\Tests").SetValue("Present", "x");

            Assert.Equal(string.Empty, Helper.GetRegistryKeyValue(Logger.GetInstance("L"), Registry.CurrentUser, @"Software\Galrotro\Missing", "Present"));
            Assert.Equal(string.Empty, Helper.GetRegistryKeyValue(Logger.GetInstance("L"), Registry.CurrentUser, @"Software\Galrotro\Tests", "Absent"));
            Assert.Equal("x", Helper.GetRegistryKeyValue(Logger.GetInstance("L"), Registry.CurrentUser, @"Software\Galrotro\Tests", "Present"));
        }

        [Fact]
        public void LanguageCodesBecomeCultureNames()
        {
            // 1031 is the id of lcDeDE, so it maps to "de-DE"; an empty string and an unknown id
            // both give an empty string.
            Assert.Equal("de-DE", Helper.ConvertLanguageCode("1031"));
            Assert.Equal(string.Empty, Helper.ConvertLanguageCode(string.Empty));
            Assert.Equal(string.Empty, Helper.ConvertLanguageCode("4242"));
        }
    }
}
