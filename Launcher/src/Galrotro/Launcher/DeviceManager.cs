using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using System.Reflection;
using System.Resources;
using System.Drawing.Imaging;
using System.Security.Principal;
using System.IO;
using Common;
using Microsoft.Win32;
using Galrotro.CppInternals.OperatingSystemMessagePump;
using Galrotro.CppInternals;
using Galrotro.Launcher;
using Updater;


#region Enumerations

namespace Galrotro.Launcher
{
    public enum Win32Dbt
    {
        Other = 0,
        DeviceNodesChanged = 1,
        DeviceArrival = 2,
        DeviceRemoveComplete = 3
    }
}

#endregion



#region Device Manager


namespace Galrotro.Launcher
{
    public static class DeviceManager
    {
        #region Constants

        private const int DeviceInformationTimeoutInterval = 2000;

        #endregion

        #region Private Fields

        private static Microsoft.Win32.RegistryKey enumeratorKey = null;
        private static Microsoft.Win32.RegistryKey networkAdapterKey = null;

        private static List<Guid> importantGuids = null;
        private static OperatingSystemMessagePump messagePump = null;
        private static Cfgmgr32Dll cfgmgr32Api = null;
        #endregion

        #region Internal Properties

        internal static Settings Settings
        {
            get { return settings; }
        }

        #endregion

        #region Private Fields

        private static Settings settings = null;               // holds settings that are loaded later
        private static string plmnRegistry = string.Empty;     // plmn from registry (VF_PLMN)
        internal static string browserUrl = string.Empty;   // url for browser launching

        private static List<Device> currentlyInsertedDevices = new List<Device>();

        #endregion


        #region Public Methods

        /// <summary>
        /// Opens the registry keys, loads the settings and hooks device-change events. If the
        /// config file is missing or cannot be parsed, the process exits from inside ReadConfigFile
        /// instead of returning false.
        /// </summary>
        internal static bool Initialize()
        {
            Logger.GetInstance("L").WriteLine(string.Empty);

            // #####
            // open the registry keys of the device enumerator and the network adapters
            // ##########

            RegistryKey rootkey = Microsoft.Win32.Registry.LocalMachine;
            RegistryKey currentCcsKey = rootkey.OpenSubKey(@"SYSTEM\CurrentControlSet");
            enumeratorKey = currentCcsKey.OpenSubKey(@"Enum");
            networkAdapterKey = currentCcsKey.OpenSubKey(@"Control\Network\{4D36E972-E325-11CE-BFC1-08002BE10318}");
            currentCcsKey.Close();

            // #####
            // read XML settings file
            // #####

            ReadConfigFile();   // reads XML file, stores data in settings object

            // #####
            // create list and fill with device GUIDs to detect
            // needed to know wether the inserted device is the one of interest
            // creates list of GUIDs out from the devices nodes
            // ##########

            importantGuids = new List<Guid>();  // Class Guid

            // An empty device list is not an error. The pump still starts, but no event will ever
            // pass the GUID filter.
            if (settings.DeviceList.Count > 0)
            {
                foreach (Device dev in settings.DeviceList)
                {
                    importantGuids.Add(dev.ClassGuid);
                }
            }
            else
            {
                Logger.GetInstance("L").Log(TraceLevel.Info, "Device list is empty, no devices will be detected.");
            }

            // #####
            // set messagePump and cfgmgr32Api
            // launches the message pump
            // create two instances that get informed if something happens, eg. user plugged in a device
            // ##########

            messagePump = OperatingSystemMessagePump.GetObject();
            // The handler is attached before the pump is started, so the first events are not
            // lost.
            messagePump.DeviceChangeEvent += new OperatingSystemMessagePump.DeviceChangeEventHandler(OnDeviceChangeEvent);

            cfgmgr32Api = Cfgmgr32Dll.GetObject();   // object that is used to communicate with OS to get data like instanceid

            Configurator.ConfigureOperatingSystemMessagePump(true);    // true => message reception is turned on

            Logger.GetInstance("L").Log(TraceLevel.Info, "Device manager started with {0} important GUIDs", importantGuids.Count);

            return true;
        }

        /// <summary>
        /// The handler is not detached. After this, an event that arrives would hit a null
        /// importantGuids list.
        /// </summary>
        internal static void Deinitialize()
        {
            Configurator.ConfigureOperatingSystemMessagePump(false);

            enumeratorKey.Close();
            networkAdapterKey.Close();

            messagePump = null;
            importantGuids = null;

            Logger.GetInstance("L").Log(TraceLevel.Info, "device manager stopped");
        }


        #endregion


        #region Private Methods

        // called from inside Initialize() to read the XML file config data
        private static void ReadConfigFile()
        {
            Logger.GetInstance("L").WriteLine(string.Empty);

            // Settings must exist before any event is handled, because every handler dereferences
            // settings without checking it.
            if (!System.IO.File.Exists(Common.Helper.ConfigFilePathName))
            {
                Logger.GetInstance("L").WriteLine("Can't find \"" + Common.Helper.ConfigFilePathName + "\"");
                Environment.Exit(1);
            }

            try
            {
                settings = Common.Helper.LoadSettings(Logger.GetInstance("L"));

                Logger.GetInstance("L").WriteLine("Read " + Common.Helper.ConfigFilePathName + " finished.");
            }
            catch
            {
                Logger.GetInstance("L").WriteLine("Reading or parsing \"" + Common.Helper.ConfigFilePathName + "\" made problems!");
                Logger.GetInstance("L").WriteLine("Probably an entry is missing.");
                Environment.Exit(1);
            }
        }


        
        // used as callback in Initialize() to watch device system messages (USB, WiFi, etc.)
        private static void OnDeviceChangeEvent(Win32DeviceChangeEvent changeEvent)
        {
            Logger.GetInstance("L").WriteLine(string.Empty);

            if (changeEvent == null)
            {
                Logger.GetInstance("L").Log(TraceLevel.Info, "OnDeviceChangeEvent: null event");
                return;
            }

            bool deviceRemoved = false;

            // ##########
            // parse events
            // ##########

            switch (changeEvent.Type)   // see Enumeration Win32Dbt at the top of the file
            {
                case global::Win32Dbt.DeviceArrival:
                    Logger.GetInstance("L").Log(TraceLevel.Info, "Device has been arrived.");
                    break;

                case global::Win32Dbt.DeviceRemoveComplete:
                    Logger.GetInstance("L").Log(TraceLevel.Info, "Device has been removed.");
                    deviceRemoved = true;
                    break;

                case global::Win32Dbt.DeviceNodesChanged:
                    Logger.GetInstance("L").Log(TraceLevel.Info, "Device nodes have changed.");
                    return;

                default:
                    Logger.GetInstance("L").Log(TraceLevel.Error, string.Format("OnDeviceChangeEvent: changeEvent.Type={0}", changeEvent.Type));
                    return;
            }

            // ##########
            // get header data
            // ##########

            Win32DevBroadcastHeader deviceEventHeader = changeEvent.Data;

            if (deviceEventHeader == null)
            {
                Logger.GetInstance("L").Log(TraceLevel.Error, "OnDeviceChangeEvent: changeEvent.Data=null");
                return;
            }

            // ##########
            // cast event header
            // ##########

            if (deviceEventHeader is Win32DevBroadcastPort)
            {
                Win32DevBroadcastPort portEventHeader = deviceEventHeader as Win32DevBroadcastPort;
                if (portEventHeader != null)
                {
                    Logger.GetInstance("L").Log(TraceLevel.Info, "Ignoring port event (" + portEventHeader.Name + ")");
                }
                else
                {
                    Logger.GetInstance("L").Log(TraceLevel.Info, "Ignoring port event.");
                }

                return;
            }
            else if (deviceEventHeader is Win32DevBroadcastVolume)
            {
                Logger.GetInstance("L").Log(TraceLevel.Info, "Ignoring volume event.");

                return;
            }

            Win32DevBroadcastDeviceInterface deviceInterface = deviceEventHeader as Win32DevBroadcastDeviceInterface;
            if (deviceInterface == null)
            {
                Logger.GetInstance("L").Log(TraceLevel.Error, string.Format("OnDeviceChangeEvent: wrong header type ({0})", deviceEventHeader.GetType()));
                return;
            }

            // ##########
            // check the device class GUID
            // ##########

            Logger.GetInstance("L").Log(TraceLevel.Info, "Detected device interface event!");
            Logger.GetInstance("L").Log(TraceLevel.Info, "GUID = " + deviceInterface.ClassGuid.ToString() + "; " + "Instance ID = " + deviceInterface.InstanceId);

            // Only events whose class GUID appears in the configured device list continue. A list
            // holding the same GUID twice behaves the same as one entry.
            Guid classGuid = deviceInterface.ClassGuid;   // guid that identifies if we are interested in the device node

            Logger.GetInstance("L").Log(TraceLevel.Info, "Checking interface GUID: " + classGuid.ToString());
            bool importantDevice = false;   // we need to know wether the device is of interest for us
            foreach (Guid importantGuid in importantGuids)
            {
                if (importantGuid.Equals(classGuid))
                {
                    Logger.GetInstance("L").Log(TraceLevel.Info, "Found important GUID: " + classGuid.ToString());
                    importantDevice = true;
                    break;
                }
            }

            if (!importantDevice)
            {
                Logger.GetInstance("L").Log(TraceLevel.Info, "Didn't find important interface GUID.");
                return; 
            }

            // ##########
            // see if it's our device
            // ##########

            string deviceInstanceId = deviceInterface.InstanceId;     // the current device id
            Logger.GetInstance("L").Log(TraceLevel.Info, "Device Instance Id: " + deviceInstanceId);

            if (string.IsNullOrEmpty(deviceInstanceId))
            {
                Logger.GetInstance("L").Log(TraceLevel.Error, "OnDeviceChangeEvent: deviceInstanceId is null or empty");
                return;
            }

            // #####

            Device deviceInserted = null;

            foreach (Device dev in settings.DeviceList)
            {
                // Matching is a case-insensitive prefix test: an InstanceId of "USB\VID_12D1" in
                // the settings matches every instance id that begins with it, so one entry can
                // cover many serial-numbered instances of the same model. The first matching entry
                // wins.
                if (deviceInstanceId.ToLower().StartsWith(dev.InstanceId.ToLower()))      // if unique Id starts with the instance id prefix from the XML file
                {
                    if (deviceRemoved)
                    {
                        Logger.GetInstance("L").WriteLine(string.Format("Removed device matches XML file entry: Name={0}; InstanceId={1}", dev.Name, dev.InstanceId));

                        // The current-device registry values are cleared only if this entry was
                        // recorded as inserted. A removal without a matching earlier arrival
                        // leaves them untouched and still reaches OnDeviceInterfaceRemoved.
                        if (currentlyInsertedDevices.Contains(dev))
                        {
                            currentlyInsertedDevices.Remove(dev);

                            // set empty string as current device        // can also be seen with "regedit.exe" at "HKEY_CURRENT_USER/Software/Galrotro/LordeTo"
                            Common.Helper.SetRegistryKeyValue(Logger.GetInstance("L"), Microsoft.Win32.Registry.CurrentUser, Helper.RegistyPathLordeTo, "CurrentDeviceName", string.Empty);
                            Common.Helper.SetRegistryKeyValue(Logger.GetInstance("L"), Microsoft.Win32.Registry.CurrentUser, Helper.RegistyPathLordeTo, "CurrentDeviceManufacturer", string.Empty);

                            Common.Helper.SetRegistryKeyValue(Logger.GetInstance("L"), Microsoft.Win32.Registry.LocalMachine, Helper.RegistyPathLordeTo_CurrentUserBackup, "CurrentDeviceName", string.Empty);
                            Common.Helper.SetRegistryKeyValue(Logger.GetInstance("L"), Microsoft.Win32.Registry.LocalMachine, Helper.RegistyPathLordeTo_CurrentUserBackup, "CurrentDeviceManufacturer", string.Empty);
                        }

                        OnDeviceInterfaceRemoved(deviceInterface);
                        return;
                    }
                    else
                    {
                        Logger.GetInstance("L").WriteLine(string.Format("Inserted device matches XML file entry: Name={0}; InstanceId={1}; Converted={2}", dev.Name, dev.InstanceId, dev.Converted.ToString()));

                        // set device that was inserted
                        deviceInserted = dev;   // set the device that was inserted

                        // Repeated arrival events add the entry once, so one removal takes it out.
                        if (!currentlyInsertedDevices.Contains(dev))
                        {
                            currentlyInsertedDevices.Add(dev);
                        }

                        // "HKEY_CURRENT_USER/Software/Galrotro/LordeTo"
                        Common.Helper.SetRegistryKeyValue(Logger.GetInstance("L"), Microsoft.Win32.Registry.CurrentUser, Helper.RegistyPathLordeTo, "CurrentDeviceName", dev.Name);
                        Common.Helper.SetRegistryKeyValue(Logger.GetInstance("L"), Microsoft.Win32.Registry.CurrentUser, Helper.RegistyPathLordeTo, "CurrentDeviceManufacturer", dev.Manufacturer);

                        // The Lru values are written on insertion and never cleared on removal.
                        // This is what lets the desktop shortcut and the message box fall back to
                        // the last used device after it is unplugged.
                        Common.Helper.SetRegistryKeyValue(Logger.GetInstance("L"), Microsoft.Win32.Registry.CurrentUser, Helper.RegistyPathLordeToLru, "LruDeviceName", dev.Name);
                        Common.Helper.SetRegistryKeyValue(Logger.GetInstance("L"), Microsoft.Win32.Registry.CurrentUser, Helper.RegistyPathLordeToLru, "LruDeviceManufacturer", dev.Manufacturer);

                        // The LocalMachine copies mirror the per-user values so that another user
                        // on the same PC can still find a last-used device.
                        Common.Helper.SetRegistryKeyValue(Logger.GetInstance("L"), Microsoft.Win32.Registry.LocalMachine, Helper.RegistyPathLordeTo_CurrentUserBackup, "CurrentDeviceName", dev.Name);
                        Common.Helper.SetRegistryKeyValue(Logger.GetInstance("L"), Microsoft.Win32.Registry.LocalMachine, Helper.RegistyPathLordeTo_CurrentUserBackup, "CurrentDeviceManufacturer", dev.Manufacturer);

                        Common.Helper.SetRegistryKeyValue(Logger.GetInstance("L"), Microsoft.Win32.Registry.LocalMachine, Helper.RegistyPathLordeToLru_CurrentUserBackup, "LruDeviceName", dev.Name);
                        Common.Helper.SetRegistryKeyValue(Logger.GetInstance("L"), Microsoft.Win32.Registry.LocalMachine, Helper.RegistyPathLordeToLru_CurrentUserBackup, "LruDeviceManufacturer", dev.Manufacturer);

                        // VF_PLMN is read again on every arrival, and plmnRegistry keeps the last
                        // value read. ShowMessageBox relies on this field, so before any arrival
                        // it still holds the empty string.
                        plmnRegistry = Common.Helper.GetRegistryKeyValue(Logger.GetInstance("L"), Microsoft.Win32.Registry.LocalMachine, Helper.RegistyPathLordeTo, "VF_PLMN");

                        if (!plmnRegistry.Equals(string.Empty))
                        {
                            // get the corresponding OpCo
                            // try to get the corresponding OpCo entry from XML file object
                            // if this fails, try the default OpCo object
                            // if this fails log it
                            Opco opco = null;

                            opco = dev.GetOpco(plmnRegistry);

                            if (opco != null)
                            {
                                // browserUrl is only ever overwritten, never reset on removal.
                                // After a device has been seen once, the desktop shortcut skips
                                // its registry lookup and reuses this URL.
                                browserUrl = opco.BrowserUrl;

                                Logger.GetInstance("L").WriteLine("Will use OpCo " + opco);
                            }
                            else
                            {
                                Logger.GetInstance("L").WriteLine("Can't find OpCo " + plmnRegistry);

                                opco = dev.GetOpcoDefault();

                                if (opco != null)
                                {
                                    browserUrl = opco.BrowserUrl;

                                    Logger.GetInstance("L").WriteLine("Will use default OpCo " + opco);
                                }
                                else
                                {
                                    Logger.GetInstance("L").WriteLine("Can't find default OpCo.");
                                }
                            }
                        }
                        else
                        {
                            Logger.GetInstance("L").WriteLine("Registry key VF_PLMN is empty.");
                        }

                        // will launch browser if XML file says so
                        if (dev.LaunchBrowser)
                        {
                            // If no OpCo could be resolved, browserUrl still holds the empty
                            // string or the URL from an earlier insertion, and that value is what
                            // gets passed here.
                            Externals.LaunchBrowser(browserUrl);
                        }
                        else
                        {
                            Logger.GetInstance("L").WriteLine("Browser will not be launched (denied by XML settings).");
                        }

                        // Stop at the first matching entry so only one device is acted on per
                        // arrival event.
                        break;
                    }
                }
            }

            if (deviceInserted == null)
                return;
            
            // ##########
            // we found an inserted device
            // ##########

            if (deviceInserted.Converted)
            {
                Logger.GetInstance("L").WriteLine("Device has already been converted.");

                Externals.CallUpdaterTool();
            }
            else
            {
                Logger.GetInstance("L").WriteLine("Device has not yet been converted.");

                Externals.CallConversionTool(deviceInserted.EjectCmd);
            }
        }


        // called when user pressed our shortcut on the desktop
        public static void OnDesktopShortcutEvent()
        {
            // The registry fallback runs only while no arrival has set browserUrl. Once it is set,
            // it persists for the life of the process.
            if (browserUrl.Equals(string.Empty))   // no device inserted, but there's a WiFi connection we can use
            {
                Opco opco = null;

                // first we check the registry if there's a device entry named "CurrentDeviceName" (this one is set when user inserts device and cleaned if removed)
                // if that doesn't work, we use the last recently used device data of the current user
                // if that doesn't work either, use the last recently used device backup globally for this PC (not user specific)

                string deviceName = Common.Helper.GetRegistryKeyValue(Logger.GetInstance("L"), Microsoft.Win32.Registry.CurrentUser, Helper.RegistyPathLordeTo, "CurrentDeviceName");

                if (deviceName.Equals(string.Empty))
                {
                    deviceName = Common.Helper.GetRegistryKeyValue(Logger.GetInstance("L"), Microsoft.Win32.Registry.CurrentUser, Helper.RegistyPathLordeToLru, "LruDeviceName");

                    if (deviceName.Equals(string.Empty))
                    {
                        deviceName = Common.Helper.GetRegistryKeyValue(Logger.GetInstance("L"), Microsoft.Win32.Registry.LocalMachine, Helper.RegistyPathLordeToLru_CurrentUserBackup, "LruDeviceName");
                    }
                }

                if (!deviceName.Equals(string.Empty))
                {
                    // get device from XML file
                    Device device = settings.GetDeviceConverted(deviceName);

                    if (device != null)
                    {
                        // get plmn for this device from registry
                        string plmn = Common.Helper.GetRegistryKeyValue(Logger.GetInstance("L"), Microsoft.Win32.Registry.LocalMachine, Helper.RegistyPathLordeTo, "VF_PLMN");

                        // find the corresponding OpCo in the device
                        opco = device.GetOpco(plmn);

                        if (opco == null)
                        {
                            opco = device.GetOpco("default");
                        }
                    }
                }

                // last chance, use the globally applied default OpCo
                if (opco == null)
                {
                    opco = settings.OpcoDefault;
                }
                browserUrl = opco.BrowserUrl;
            }

            // ##########
            // check internet access
            // URL has been detected already, but we still don't know via WLAN or USB
            // ##########

            bool internetReached = false;
            int timeoutMilisec = 3000;
            // The ping decides whether a WLAN connection exists when no stick is plugged in; it
            // waits at most 3000 ms.
            internetReached = Common.Helper.PingUrl(Logger.GetInstance("L"), browserUrl, timeoutMilisec);

            // ##########
            // now we can tell the user why the browser will not be launched
            // ##########

            if (currentlyInsertedDevices.Count > 0 || internetReached)      // a logical or
            {
                Logger.GetInstance("L").WriteLine("Will now launch browser, because there's currently a device plugged in or connected via WLAN.");
                Externals.LaunchBrowser(browserUrl);
            }
            else
            {
                Logger.GetInstance("L").WriteLine("Will NOT launch browser, because there's currently no device plugged in or connected via WLAN.");
                DeviceManager.ShowMessageBox();
            }
        }



        #region Device events

        // fill classValue and serviceValue
        private static bool GetClassAndService(string instanceId, out string instanceClass, out string instanceService)
        {
            instanceClass = null;
            instanceService = null;

            RegistryKey instanceKey = enumeratorKey.OpenSubKey(instanceId);
            if (instanceKey == null)
            {
                Logger.GetInstance("L").Log(TraceLevel.Error, "GetClassAndService: instanceKey is null");
                return false;
            }

            instanceClass = instanceKey.GetValue("Class") as string;
            instanceService = instanceKey.GetValue("Service") as string;
            if (instanceClass == null)
            {
                Logger.GetInstance("L").Log(TraceLevel.Error, "GetClassAndService: classValue is null");
                return false;
            }

            if (instanceService == null)
            {
                Logger.GetInstance("L").Log(TraceLevel.Error, "GetClassAndService: serviceValue is null");
                return false;
            }

            return true;
        }

        // called from OnDeviceChangeEvent
        private static void OnDeviceInterfaceRemoved(Win32DevBroadcastDeviceInterface deviceInterface)
        {
            if (deviceInterface == null)
            {
                Logger.GetInstance("L").WriteLine("Win32DevBroadcastDeviceInterface event is null.");
                return;
            }

            string instanceId = deviceInterface.InstanceId;

            Logger.GetInstance("L").WriteLine("OnDeviceInterfaceRemoved: ");
            Logger.GetInstance("L").WriteLine(instanceId + " -> " + deviceInterface.ClassGuid + " -> " + deviceInterface.NetworkAdapterUniqueId);
        }

        // gets instance information, though instanceClass
        // can be used as a return value of true has been returned
        private static bool GetInstanceInformation(int instanceHandle, out string instanceId, out string instanceClass, out string instanceService)
        {
            instanceId = null;
            instanceClass = null;
            instanceService = null;

            bool result = cfgmgr32Api.CliCmGetDeviceId(instanceHandle, out instanceId);
            if (!result)
            {
                Logger.GetInstance("L").Log(TraceLevel.Error, "GetInstanceInformation: no instance ID for handle {0}", instanceHandle);
                return false;
            }

            return GetClassAndService(instanceId, out instanceClass, out instanceService);
        }
        #endregion

        #region Message Box

        internal static void ShowMessageBox()
        {
            Logger.GetInstance("L").WriteLine(string.Empty);

            // The dialog object is created before the settings check, so it is discarded unused
            // when settings is null.
            GuiInfoLarge guiInfo = new GuiInfoLarge();

            // check settings
            if (settings == null)
            {
                Logger.GetInstance("L").WriteLine("Settings object in null!");
                return;
            }

            // #########
            // load header/text resources
            // #########

            // if the application lauches, check for LastRecentlyUsed-Entry in registry
            // if no entry found, then use the default OpCo from the config file
            // otherwise use the converted device named by the registry entry "LruDeviceName"

            ResourceManager resourceMngr = new ResourceManager("Launcher.Resources.LordeTo", typeof(GuiInfoLarge).Assembly);

            if (resourceMngr == null)
            {
                Logger.GetInstance("L").WriteLine("Resource manager object object in null!");
                return;
            }


            // #########
            // load entries depending on last recently used
            // #########

            string headerReplace, wlanReplace;
            string lruDeviceName = Common.Helper.GetRegistryKeyValue(Logger.GetInstance("L"), Microsoft.Win32.Registry.CurrentUser, Helper.RegistyPathLordeToLru, "LruDeviceName");

            if (string.IsNullOrEmpty(lruDeviceName))
            {
                Logger.GetInstance("L").WriteLine("Last recently used device name not found in registry!");
                headerReplace = Common.Helper.ReplacePlaceholder(Logger.GetInstance("L"), settings.OpcoDefault.AppName);
                wlanReplace = settings.OpcoDefault.WlanName;
            }
            else // use this plmn from registry 
            {
                // find device used the last time
                Device deviceLastUsed = settings.GetDeviceConverted(lruDeviceName);

                if (deviceLastUsed == null)
                {
                    Logger.GetInstance("L").WriteLine("The LRU device \"" + lruDeviceName + "\" has no converted entry in the settings file.");
                    headerReplace = Common.Helper.ReplacePlaceholder(Logger.GetInstance("L"), settings.OpcoDefault.AppName);
                    wlanReplace = settings.OpcoDefault.WlanName;
                }
                else
                {
                    // find OpCo entry (plmn) in this device 
                    // if it is missing, the device's default OpCo is used, else the globally applied one
                    Opco opco = deviceLastUsed.GetOpco(plmnRegistry);
                    if (opco == null)
                    {
                        Logger.GetInstance("L").WriteLine("Can't find OpCo " + plmnRegistry + " for converted device " + lruDeviceName + ".");
                        opco = deviceLastUsed.GetOpcoDefault() ?? settings.OpcoDefault;
                        Logger.GetInstance("L").WriteLine("Will use OpCo '" + opco.Plmn + "' instead.");
                        headerReplace = Common.Helper.ReplacePlaceholder(Logger.GetInstance("L"), opco.AppName);
                        wlanReplace = opco.WlanName;
                    }
                    else
                    {
                        headerReplace = Common.Helper.ReplacePlaceholder(Logger.GetInstance("L"), opco.AppName);
                        wlanReplace = opco.WlanName;
                    }
                }
            }

            guiInfo.HeaderText = headerReplace;
            // The resource strings use the placeholders {ProductDisplayName} and
            // {WLANDisplayName}, which are filled from the chosen OpCo's app name and WLAN name.
            guiInfo.MessageHeaderText = resourceMngr.GetString("strProductNotFound").Replace("{ProductDisplayName}", headerReplace);
            string resourceStr = resourceMngr.GetString("strProductNotFoundMsg");
            resourceStr = resourceStr.Replace("{ProductDisplayName}", headerReplace);
            resourceStr = resourceStr.Replace("{WLANDisplayName}", wlanReplace);
            guiInfo.MessageText = resourceStr;
            guiInfo.ButtonText = resourceMngr.GetString("strBtnOk");

            // set picture
            Image picture = SystemIcons.Information.ToBitmap();
            guiInfo.Picture = picture;

            // show message box
            guiInfo.ShowDialog();
            guiInfo.Refresh();
            guiInfo.Dispose();
            picture.Dispose();
        }
        #endregion

        #endregion
    }
}
#endregion
