/*
 * Holds the launcher's start-up work and receives messages passed on from later launcher instances
 * through the ISingleInstance callbacks. Initialize reads the command line, stops early when
 * another Launcher process is running, initializes DeviceManager, seeds the updater's registry
 * values and, after a fresh install, starts the conversion command of each unconverted device.
 * CreateUpdaterRegistryKeys copies the installer's period and install date from HKLM into a new
 * HKCU key and a matching HKLM backup, and writes nothing when the HKCU key already exists. Each
 * message that arrives through OnMessageReceived is handed to DeviceManager as a desktop-shortcut
 * event.
 */
using System;
using System.Diagnostics;
using System.Threading;
using Microsoft.Win32;
using Galrotro.SingleInstance;
using Galrotro.Launcher.Base.Contracts;

using Common;

namespace Galrotro.Launcher
{
    /// <summary>
    /// MarshalByRefObject means callers in another application domain reach this object through a
    /// proxy rather than through a copy.
    /// </summary>
    public class Worker : MarshalByRefObject, ISingleInstance
    {
        /// <summary>
        /// The switches are compared with ==, so only this exact spelling, given as the single
        /// argument, is recognized.
        /// </summary>
        private static string argumentShortcut = "/desktopshortcut";
        private static string argumentJustInstalled = "/justinstalled";
        /// <summary>
        /// Static, and only ever set to true, by Initialize; it stays set for the life of the
        /// process.
        /// </summary>
        private static bool justInstalled = false;

        /// <summary>
        /// Returns false only when more than one Launcher process is found; bad or extra arguments
        /// are logged and ignored. The later steps run in order: DeviceManager is initialized
        /// before its device list is read, and the registry keys exist before any conversion tool
        /// starts.
        /// </summary>
        public bool Initialize()
        {
            //
            // First look at command line arguments.

            string[] args = Environment.GetCommandLineArgs();

            //check if launcher is already running
            Process[] processes = Process.GetProcessesByName("Launcher");
            Logger.GetInstance("L").WriteLine("Number of running processes = " + processes.Length.ToString());
            // When this executable runs as Launcher, the count includes itself, so a Length of 2
            // means one other instance. The Process objects are disposed right away because only
            // the array length is used afterwards.
            foreach (Process process in processes)
            {
                process.Dispose();
            }

            if (processes.Length > 1)
            {
                Logger.GetInstance("L").WriteLine("More than one process running, exit without doing anything.");
                return false;
            }

            // args[0] holds the program path, so args.Length - 1 is the number of real arguments.
            // One argument selects case 1; two or more go to default.
            switch (args.Length - 1)
            {
                case 0: // No arguments. Carry on as normal.
                    Logger.GetInstance("L").WriteLine("No arguments. Carry on as normal.");
                    break;
                case 1:
                    if (args[1] == argumentShortcut)
                    {
                        Logger.GetInstance("L").WriteLine("One argument: User clicked on the desktop shortcut.");
                    }
                    else if (args[1] == argumentJustInstalled)
                    {
                        Logger.GetInstance("L").WriteLine("One argument: Product has just been installed.");
                        justInstalled = true;
                    }
                    else
                    {
                        Logger.GetInstance("L").WriteLine("Invalid argument. Carry on as normal.");
                    }
                    break;
                default: // Invalid number of arguments. Carry on as normal.
                    Logger.GetInstance("L").WriteLine("Invalid number of arguments. Carry on as normal.");
                    break;
            }

            DeviceManager.Initialize();

            //create registry keys for Updater, if missing
            CreateUpdaterRegistryKeys();

            //call conversion tool in case the product has just been installed for the first time
            if (justInstalled)
            {
                System.Collections.Generic.List<Device> deviceList = DeviceManager.Settings.DeviceList;

                foreach (Device device in deviceList)
                {
                    if (!device.Converted)
                    {
                        Externals.CallConversionTool(device.EjectCmd);
                        // CallConversionTool returns as soon as its BackgroundWorker is queued, so
                        // this sleep only spaces out the tool starts and waits for none of them.
                        // With three unconverted devices, Initialize blocks for about 3 s here.
                        Thread.Sleep(1000);
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Creates all registry keys necessary for the Updater tool
        /// </summary>
        private static void CreateUpdaterRegistryKeys()
        {
            Logger.GetInstance("L").WriteLine(string.Empty);

            // Both values default to empty strings, so when the installer's key or values are
            // missing, empty values are written. CallUpdaterTool later falls back to
            // InstallDateTime for an empty LastUpdate and starts nothing for an empty period.
            string lastUpdate = string.Empty;
            string updating = string.Empty;

            try
            {
                // Reading and writing sit in separate try blocks, so an error while reading still
                // lets the keys be created with whatever was read.
                if (Helper.IsRegistryKeyExisting(Registry.LocalMachine, Helper.RegistyPathLordeTo))
                {
                    //Copy "Updating" time value from Registry Key that is created by WiFi Installer
                    if (Helper.IsRegistryValueExisting(Registry.LocalMachine, Helper.RegistyPathLordeTo, "Updating"))
                    {
                        updating = Helper.GetRegistryKeyValue(Logger.GetInstance("L"), Registry.LocalMachine, Helper.RegistyPathLordeTo, "Updating");
                    }
                    else
                    {
                        Logger.GetInstance("L").WriteLine("Can't find registry key " + Registry.LocalMachine + @"\" + Helper.RegistyPathLordeTo + @"\Updating");
                    }

                    //Copy "InstallDateTime" time value from Registry Key that is created by WiFi Installer
                    if (Helper.IsRegistryValueExisting(Registry.LocalMachine, Helper.RegistyPathLordeTo, "InstallDateTime"))
                    {
                        lastUpdate = Helper.GetRegistryKeyValue(Logger.GetInstance("L"), Registry.LocalMachine, Helper.RegistyPathLordeTo, "InstallDateTime");                        
                    }
                    else
                    {
                        Logger.GetInstance("L").WriteLine("Can't find registry key " + Registry.LocalMachine + @"\" + Helper.RegistyPathLordeTo + @"\InstallDateTime");
                    }
                }
                else
                {
                    Logger.GetInstance("L").WriteLine("Can't find registry key " + Registry.LocalMachine + @"\" + Helper.RegistyPathLordeTo);
                }
            }
            catch
            {
                Logger.GetInstance("L").WriteLine("Problems when accessing registry keys from Installer!");
            }


            //write registry keys for Updater
            try
            {
                // Creation happens only when the HKCU key is missing, so values already set for
                // this user, such as a newer LastUpdate, survive restarts. The HKLM backup is also
                // written only in this case.
                if (!Helper.IsRegistryKeyExisting(Registry.CurrentUser, Helper.RegistyPathLordeTo))
                {
                    Helper.CreateRegistryKey(Logger.GetInstance("L"), Registry.CurrentUser, Helper.RegistyPathLordeTo);
                    Helper.SetRegistryKeyValue(Logger.GetInstance("L"), Registry.CurrentUser, Helper.RegistyPathLordeTo, "CurrentDeviceManufacturer", string.Empty);
                    Helper.SetRegistryKeyValue(Logger.GetInstance("L"), Registry.CurrentUser, Helper.RegistyPathLordeTo, "CurrentDeviceName", string.Empty);
                    Helper.SetRegistryKeyValue(Logger.GetInstance("L"), Registry.CurrentUser, Helper.RegistyPathLordeTo, "LastUpdate", lastUpdate);   //Example date string: 20080530163300 = 2008-05-30 16:33:00
                    Helper.SetRegistryKeyValue(Logger.GetInstance("L"), Registry.CurrentUser, Helper.RegistyPathLordeTo, "Updating", updating);  //daily, weekly, monthly or never
                    Helper.CreateRegistryKey(Logger.GetInstance("L"), Registry.CurrentUser, Helper.RegistyPathLordeToLru);
                    Helper.SetRegistryKeyValue(Logger.GetInstance("L"), Registry.CurrentUser, Helper.RegistyPathLordeToLru, "LruDeviceManufacturer", string.Empty);
                    Helper.SetRegistryKeyValue(Logger.GetInstance("L"), Registry.CurrentUser, Helper.RegistyPathLordeToLru, "LruDeviceName", string.Empty);

                    // The backup under HKLM gets the same values as the HKCU key. An exception
                    // anywhere in this block stops it partway, keeps whatever was already written,
                    // and is logged once by the catch below.
                    Helper.CreateRegistryKey(Logger.GetInstance("L"), Registry.LocalMachine, Helper.RegistyPathLordeTo_CurrentUserBackup);
                    Helper.SetRegistryKeyValue(Logger.GetInstance("L"), Registry.LocalMachine, Helper.RegistyPathLordeTo_CurrentUserBackup, "CurrentDeviceManufacturer", string.Empty);
                    Helper.SetRegistryKeyValue(Logger.GetInstance("L"), Registry.LocalMachine, Helper.RegistyPathLordeTo_CurrentUserBackup, "CurrentDeviceName", string.Empty);
                    Helper.SetRegistryKeyValue(Logger.GetInstance("L"), Registry.LocalMachine, Helper.RegistyPathLordeTo_CurrentUserBackup, "LastUpdate", lastUpdate);   //Example date string: 20080530163300 = 2008-05-30 16:33:00
                    Helper.SetRegistryKeyValue(Logger.GetInstance("L"), Registry.LocalMachine, Helper.RegistyPathLordeTo_CurrentUserBackup, "Updating", updating);  //daily, weekly, monthly or never
                    Helper.CreateRegistryKey(Logger.GetInstance("L"), Registry.LocalMachine, Helper.RegistyPathLordeToLru_CurrentUserBackup);
                    Helper.SetRegistryKeyValue(Logger.GetInstance("L"), Registry.LocalMachine, Helper.RegistyPathLordeToLru_CurrentUserBackup, "LruDeviceManufacturer", string.Empty);
                    Helper.SetRegistryKeyValue(Logger.GetInstance("L"), Registry.LocalMachine, Helper.RegistyPathLordeToLru_CurrentUserBackup, "LruDeviceName", string.Empty);
                }
                else
                {
                    Logger.GetInstance("L").WriteLine("Registry key " + Registry.CurrentUser + @"\" + Helper.RegistyPathLordeTo + " is already existing.");
                }
            }
            catch
            {
                Logger.GetInstance("L").WriteLine("Problems when writing registry keys for Updater!");
            }

            Logger.GetInstance("L").WriteLine("All registry keys created. Now checking registry ...");

            //dump current registry
            Helper.DumpRegistry(Logger.GetInstance("L"), true);
        }


        /// <summary>
        /// Called for each message a later launcher instance sends. The text is only logged, and
        /// every message, whatever it says, leads to DeviceManager.OnDesktopShortcutEvent.
        /// </summary>
        public void OnMessageReceived(MessageEventArgs e)
        {
            Logger.GetInstance("L").WriteLine((string)e.Message);

            DeviceManager.OnDesktopShortcutEvent();
        }


        public void OnNewInstanceCreated(MessageEventArgs e)
        {
            Logger.GetInstance("L").WriteLine((string)e.Message);

            //This is not supported.
        }

    }
}
