/*
 * Turns Win32 device-change broadcasts and a registered desktop-shortcut message into managed
 * events, using two native threads. Start creates a hidden window on a window thread, which
 * registers for device-interface notifications of all classes and runs a message loop. WindowProc
 * snapshots each relevant message into an OperatingSystemMessage, enqueues it under the queue's
 * lock and sets eventQueueEvent. A queue thread waits on that event, drains the queue in
 * ProcessEventQueue, parses the LPARAM bytes by offset into volume, port or device-interface
 * payloads, and raises DeviceChangeEvent or DesktopShortcutEvent from that thread. Stop closes the
 * window, waits for both threads and closes the handles; Start also calls it to undo a partial
 * start.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using Galrotro.Wcf.Interop;

namespace Galrotro.CppInternals.OperatingSystemMessagePump
{
    /// <summary>
    /// Creates a Win32 window, and processes its messages
    /// </summary>
    public unsafe class OperatingSystemMessagePump
    {
        private static readonly Object singletonLock = new Object();
        internal static OperatingSystemMessagePump singleton = null;

        /// <summary>
        /// Gets the singleton instance of this class.
        /// </summary>
        /// <returns></returns>
        static public OperatingSystemMessagePump GetObject()
        {
            // The lock makes concurrent first calls share one instance instead of each creating
            // its own.
            lock (singletonLock)
            {
                if (singleton == null)
                {
                    singleton = new OperatingSystemMessagePump();
                }
                return singleton;
            }
        }

        public delegate void DeviceChangeEventHandler(Win32DeviceChangeEvent changeEvent);
        public delegate void DesktopShortcutEventHandler(Win32DesktopShortcutEvent shortcutEvent);
        Action<Win32DeviceChangeEvent> deviceChangeEvent;
        Action<Win32DesktopShortcutEvent> dsEvent;

        /// <summary>
        /// Native thread handles: null while the pump is not running, and reset to null by Stop.
        /// </summary>
        void* mainThread;
        void* extraThread;
        /// <summary>
        /// Manual-reset events. The window thread sets mainThreadEvent once its setup has succeeded
        /// or failed, and the queue thread sets extraThreadEvent as it leaves ExtraFunction.
        /// </summary>
        void* mainThreadEvent;
        void* extraThreadEvent;
        /// <summary>
        /// The queue thread reads this on each pass, and Stop clears it. Because each wait times
        /// out after 1000 ms, the loop sees the change within about a second even without a signal.
        /// </summary>
        bool isExtraThreadRunning;
        HINSTANCE__* moduleHandle;
        /// <summary>
        /// Holds boxed OperatingSystemMessage values. All access goes through eventQueue.SyncRoot,
        /// because WindowProc on the window thread and ProcessEventQueue on the queue thread share
        /// it.
        /// </summary>
        Queue eventQueue;
        void* eventQueueEvent;
        /// <summary>
        /// The window thread writes this before it sets mainThreadEvent, and Start reads it only
        /// after waiting on that event; null there means setup failed.
        /// </summary>
        HWND__* windowHandle;
        /// <summary>
        /// Device notification registration; the window thread unregisters it after its message
        /// loop ends.
        /// </summary>
        void* deviceHandle;
        /// <summary>
        /// ID of the registered desktop-shortcut message, assigned on the window thread.
        /// RegisterWindowMessage gives every process the same number for the same name.
        /// </summary>
        uint dsMsgId;

        public event DeviceChangeEventHandler DeviceChangeEvent;
        protected void OnDeviceChangeEvent(Win32DeviceChangeEvent changeEvent)
        {
            // Copying the delegate to a local first means a subscriber removed between the null
            // check and the call cannot cause a null invocation.
            DeviceChangeEventHandler handler = DeviceChangeEvent;
            if (handler != null)
            {
                handler(changeEvent);
            }
        }

        public event DesktopShortcutEventHandler DesktopShortcutEvent;
        protected void OnDesktopShortcutEvent(Win32DesktopShortcutEvent shortcutEvent)
        {
            // Same local-copy pattern as OnDeviceChangeEvent.
            DesktopShortcutEventHandler handler = DesktopShortcutEvent;
            if (handler != null)
            {
                handler(shortcutEvent);
            }
        }

        /// <summary>
        /// Runs on the window thread for each message of the pump's window. The desktop-shortcut
        /// message is queued with only its time and number, and WM_DESTROY posts WM_QUIT.
        /// WM_DEVICECHANGE with a non-zero WPARAM is queued with its parameters, and every other
        /// message is dropped here.
        /// </summary>
        internal void WindowProc( HWND__ * hwnd, uint uMsg, uint wParam, int lParam )
        {
            OperatingSystemMessage eventToQueue = new OperatingSystemMessage();
            // The time stamp is taken on arrival, so it records when the window got the message,
            // not when the queue thread handled it.
            eventToQueue.Time = DateTime.Now;
            eventToQueue.Message = (int)uMsg;

            // The shortcut check comes first, so that message bypasses the filters below and
            // reaches the queue with null parameters.
            if (uMsg != dsMsgId)
            {
                if (uMsg == (uint)NativeInterop.WindowsMessages.WM_DESTROY)
                {
                    NativeInterop.PostQuitMessage(0);
                    return;
                }
                if (uMsg != (uint)NativeInterop.WindowsMessages.WM_DEVICECHANGE || wParam == 0)
                {
                    return;
                }

                // WPARAM is stored as decimal text; for example, 0x8000 becomes "32768", and
                // ProcessEventQueue parses it back with Int32.TryParse.
                eventToQueue.WordParam = Encoding.UTF8.GetBytes(((Int32)wParam).ToString());

                eventToQueue.LongParam = null;
                if (lParam != 0)
                {
                    // The first Int32 of a DEV_BROADCAST structure is its total size in bytes.
                    // Copying that many bytes keeps the header and any trailing name readable
                    // after WindowProc returns.
                    Int32 size = Marshal.ReadInt32((IntPtr)lParam);
                    eventToQueue.LongParam = new Byte[size];
                    Marshal.Copy((IntPtr)lParam, eventToQueue.LongParam, 0, size);
                }
            }

            // Queue the received event and signal OperatingSystemMessagePump.eventQueueEvent
            lock (eventQueue.SyncRoot)
            {
                // Enqueue and SetEvent run under the same lock that ProcessEventQueue holds while
                // it finds the queue empty and resets the event. A message therefore cannot slip
                // in between that check and the reset and go unnoticed.
                eventQueue.Enqueue(eventToQueue);
                NativeInterop.SetEvent(eventQueueEvent);
            }
        }

        /// <summary>
        /// Body of the queue thread. Each pass waits up to 1000 ms for eventQueueEvent and then
        /// drains the queue, whether the wait was signalled or timed out. When isExtraThreadRunning
        /// is false on entry or after a pass, it sets extraThreadEvent, which Stop waits on.
        /// </summary>
        internal void ExtraFunction()
        {
            if (isExtraThreadRunning)
            {
                do
                {
                    NativeInterop.WaitForSingleObject(eventQueueEvent, 1000);
                    ProcessEventQueue();
                }
                while (isExtraThreadRunning);
            }
            NativeInterop.SetEvent(extraThreadEvent);
        }

        /// <summary>
        /// Dequeues messages one at a time until the queue is empty. A device-change message must
        /// pass each check in turn; a failed check appends text to logMessage and moves on with
        /// continue, so a malformed message raises no event.
        /// </summary>
        private void ProcessEventQueue()
        {
            while (true)
            {
                String logMessage;
                String name;
                OperatingSystemMessage eventFromQueue;

                // Only the dequeue runs under the lock. Handlers are called after it is released,
                // so WindowProc is never blocked while subscribers run.
                lock (eventQueue.SyncRoot)
                {
                    if (eventQueue.Count < 1)
                    {
                        // The reset happens while the lock is held and the queue is empty, which
                        // keeps it paired with WindowProc's SetEvent.
                        NativeInterop.ResetEvent(eventQueueEvent);
                        break;
                    }
                    eventFromQueue = (OperatingSystemMessage)eventQueue.Dequeue();
                }

                if (eventFromQueue.Message == (int)dsMsgId)
                {
                    // The desktop-shortcut message carries no data, so subscribers get an empty
                    // event object.
                    var dsEvent = new Win32DesktopShortcutEvent();

                    var handler = DesktopShortcutEvent;
                    if (handler != null)
                    {
                        handler(dsEvent);
                    }
                }
                else if (eventFromQueue.Message == (int)NativeInterop.WindowsMessages.WM_DEVICECHANGE)
                {
                    // Prefix of hours, minutes, seconds and milliseconds that starts every
                    // diagnostic text for this message.
                    logMessage = eventFromQueue.Time.ToString("HH.mm.ss.fff") + "   ->   ";

                    String strWparam = Encoding.UTF8.GetString(eventFromQueue.WordParam);
                    Int32 wparam = 0;
                    if (!Int32.TryParse(strWparam, out wparam))
                    {
                        logMessage = (logMessage + String.Concat("WPARAM is invalid (", strWparam + ")"));
                        continue;
                    }

                    Win32Dbt eventType;
                    Boolean lparamShouldExist;
                    Boolean lparamExists;
                    // Only these three WPARAM values are forwarded; any other device-change code
                    // is dropped in the default branch.
                    switch (wparam)
                    {
                        case NativeInterop.DBT_DEVNODES_CHANGED:
                            // DBT_DEVNODES_CHANGED comes without a structure, while arrival and
                            // removal must carry one; the check below enforces this pairing.
                            lparamShouldExist = false;
                            eventType = Win32Dbt.DeviceNodesChanged;
                            break;
                        case NativeInterop.DBT_DEVICEARRIVAL:
                            lparamShouldExist = true;
                            eventType = Win32Dbt.DeviceArrival;
                            break;
                        case NativeInterop.DBT_DEVICEREMOVECOMPLETE:
                            lparamShouldExist = true;
                            eventType = Win32Dbt.DeviceRemoveComplete;
                            break;
                        default:
                            logMessage = (logMessage + String.Concat("WPARAM is invalid (", strWparam + ")"));
                            continue;
                    }

                    // It is assumed here that "eventFromQueue.LongParam == null" and "LPARAM == 0" are the same condition
                    lparamExists = (eventFromQueue.LongParam != null);
                    if (lparamShouldExist != lparamExists)
                    {
                        logMessage = (logMessage + "LPARAM " +
                                     (lparamExists
                                       ? "should"
                                       : "does") + " not exist (" + eventType + ")");
                        continue;
                    }

                    if (!lparamExists)
                    {
                        // DeviceNodesChanged is raised with null Data.
                        SendDeviceChangeEvent(eventType, null);
                        continue;
                    }

                    // The header is three 4-byte fields (size, device type, reserved), which makes
                    // the 12-byte minimum.
                    Int32 size = eventFromQueue.LongParam.Length;
                    // Smallest allowed is DEV_BROADCAST_HDR
                    if (size < 12)
                    {
                        logMessage = (logMessage + String.Concat("LPARAM size (", size + ") is invalid (" + eventType) + ")");
                        continue;
                    }

                    // The device type is the Int32 at offset 4, stored little-endian, so byte 4 is
                    // its lowest byte.
                    Byte devtype = eventFromQueue.LongParam[4];

                    switch (devtype)
                    {
                        case NativeInterop.DBT_DEVTYP_VOLUME:
                            {
                                // DEV_BROADCAST_VOLUME is the 12-byte header plus a 4-byte unit
                                // mask and a 2-byte flags field, padded to 20 bytes.
                                if (size < 20)
                                {
                                    logMessage = (logMessage + String.Concat("LPARAM (VOLUME) size (", size + ") is invalid (" + eventType) + ", DBT_DEVTYP_VOLUME)");
                                    continue;
                                }

                                // Smallest allowed is DEV_BROADCAST_VOLUME
                                Int32 bitmask = (((eventFromQueue.LongParam[15] << 8) | eventFromQueue.LongParam[14]) << 8 | eventFromQueue.LongParam[13]) << 8 | eventFromQueue.LongParam[12];
                                // The unit mask above is bytes 12 to 15 read little-endian; the
                                // flags are the 16-bit field at bytes 16 and 17.
                                Int16 flags = (Int16)((eventFromQueue.LongParam[17] << 8) | eventFromQueue.LongParam[16]);

                                String volume = String.Empty;
                                if (bitmask != 0)
                                {
                                    Int32 bit = 1;
                                    Char letter = 'A';
                                    // Bit i stands for the letter 'A' + i. For example, bitmask
                                    // 0x14 has bits 2 and 4 set, which gives "CE".
                                    for (UInt32 i = 0; i < 26; i++, bit *= 2, letter++)
                                    {
                                        if ((bit & bitmask) != 0)
                                        {
                                            volume += letter;
                                        }
                                    }
                                }

                                Boolean affectsMedia = false;
                                Boolean isNetworkVolume = false;
                                if (flags != 0)
                                {
                                    // The switch compares the whole flags value, so a value with
                                    // both bits set matches neither case and leaves both booleans
                                    // false.
                                    switch (flags)
                                    {
                                        case NativeInterop.DBTF_MEDIA:
                                            affectsMedia = true;
                                            break;
                                        case NativeInterop.DBTF_NET:
                                            isNetworkVolume = true;
                                            break;
                                    }
                                }

                                var deviceBroadcastVolume = new Win32DevBroadcastVolume();
                                deviceBroadcastVolume.AffectsMedia = affectsMedia;
                                deviceBroadcastVolume.IsNetworkVolume = isNetworkVolume;
                                deviceBroadcastVolume.LogicalUnits = volume;
                                SendDeviceChangeEvent(eventType, deviceBroadcastVolume);
                                continue;
                            }
                        case NativeInterop.DBT_DEVTYP_PORT:
                            {
                                // DEV_BROADCAST_PORT is the 12-byte header followed by the port
                                // name.
                                if (size < 16)
                                {
                                    logMessage = (logMessage + String.Concat("LPARAM (PORT) size (", size + ") is invalid (" + eventType) + ", DBT_DEVTYP_PORT)");
                                    continue;
                                }

                                // Smallest allowed is DEV_BROADCAST_PORT
                                name = Encoding.Unicode.GetString(eventFromQueue.LongParam, (16 - 4), (size - (16 - 4))).TrimEnd((char)0);
                                var devBroadcastPort = new Win32DevBroadcastPort();
                                devBroadcastPort.Name = name;
                                SendDeviceChangeEvent(eventType, devBroadcastPort);
                                continue;
                            }
                        case NativeInterop.DBT_DEVTYP_DEVICEINTERFACE:
                        {
                            // DEV_BROADCAST_DEVICEINTERFACE is the 12-byte header, a 16-byte class
                            // GUID, and the name from byte 28.
                            if (size < 32)
                            {
                                logMessage = (logMessage + String.Concat("LPARAM (DEVICE INTERFACE) size (", size + ") is invalid (" + eventType) + ", DBT_DEVTYP_DEVICEINTERFACE)");
                                continue;
                            }
                            // Smallest allowed is DEV_BROADCAST_INTERFACE

                            Byte[] classGuidBin = new Byte[16];
                            // Copies bytes 12 to 27. The Guid(byte[]) constructor reads the same
                            // layout Windows uses for a GUID in memory.
                            for (Int32 i = 0; i < 16; i++)
                            {
                              classGuidBin[i] = eventFromQueue.LongParam[i + (16 - 4)];
                            }

                            // The name runs from byte 28, written as (32 - 4), to the end, with
                            // trailing NUL characters trimmed.
                            name = Encoding.Unicode.GetString(eventFromQueue.LongParam, (32 - 4), (size - (32 - 4))).TrimEnd((char)0);
                            // The C# literal "\\\\?\\" is the four characters \\?\ that start a
                            // device interface path; those four characters are skipped below.
                            if (!name.StartsWith("\\\\?\\"))
                            {
                                logMessage = (logMessage +
                                  String.Concat("LPARAM (DEVICE INTERFACE) name (", name + ") has invalid start (" + eventType) + ", DBT_DEVTYP_DEVICEINTERFACE)");
                                continue;
                            }

                            // "#{" opens the interface class GUID. An index below 4 means it was
                            // not found after the prefix.
                            Int32 instanceIdEnd = name.IndexOf("#{");
                            if (instanceIdEnd < 4)
                            {
                                logMessage = (logMessage +
                                  String.Concat("LPARAM (DEVICE INTERFACE) name (", name + ") has no instance ID end (" + eventType) + ", DBT_DEVTYP_DEVICEINTERFACE)");
                                continue;
                            }
                            // For example, the name \\?\ab#cd#ef#{...} gives the instance ID
                            // "ab#cd#ef".
                            String instanceId = name.Substring(4, (instanceIdEnd - 4));

                            Int32 firstHash = instanceId.IndexOf('#');
                            // This rejects an ID with no hash and one that starts with a hash.
                            if (firstHash < 1)
                            {
                                logMessage = (logMessage +
                                  String.Concat("LPARAM (DEVICE INTERFACE) name (", name + ") has wrong first hash (" + eventType) + ", DBT_DEVTYP_DEVICEINTERFACE)");
                                continue;
                            }

                            Int32 secondHash = instanceId.IndexOf('#', (firstHash + 1));
                            // This rejects a missing second hash, an empty middle part as in
                            // "ab##ef", and an empty last part as in "ab#cd#".
                            if (secondHash <= (firstHash + 1) || secondHash == (instanceId.Length - 1))
                            {
                                logMessage = (logMessage +
                                              String.Concat("LPARAM (DEVICE INTERFACE) name (",
                                                            name + ") has wrong second hash (" + eventType) +
                                                            ", DBT_DEVTYP_DEVICEINTERFACE)");
                                continue;
                            }
                            // Each hash is swapped for a backslash at the same index, so
                            // secondHash stays valid after the first swap.
                            instanceId = instanceId.Remove(firstHash, 1);
                            instanceId = instanceId.Insert(firstHash, "\\");
                            instanceId = instanceId.Remove(secondHash, 1);
                            instanceId = instanceId.Insert(secondHash, "\\");
                            // Continuing the example, "ab#cd#ef" becomes "AB\CD\EF".
                            instanceId = instanceId.ToUpperInvariant();

                            // Guid.Empty stays when the name has no adapter part after the class
                            // GUID.
                            Guid networkAdapterUniqueId = Guid.Empty;
                            // The C# literal "}\\{" is the three characters }\{, which close the
                            // class GUID and open a second braced GUID. Only a match past the "#{"
                            // counts.
                            Int32 adapterGuidStart = name.IndexOf("}\\{", (instanceIdEnd + 2));
                            if (adapterGuidStart > (instanceIdEnd + 1))
                            {
                                // This moves adapterGuidStart to the opening brace, so the
                                // substring includes both braces.
                                adapterGuidStart += 2;
                                // The search starts after the opening brace, so the closing brace
                                // found belongs to the adapter GUID.
                                Int32 adapterGuidEnd = name.IndexOf('}', (adapterGuidStart + 1));
                                if (adapterGuidEnd <= adapterGuidStart)
                                {
                                    logMessage = (logMessage +
                                                  String.Concat("LPARAM (DEVICE INTERFACE) name (",
                                                                name + ") has no network adapter GUID end (" + eventType) +
                                                                ", DBT_DEVTYP_DEVICEINTERFACE)");
                                    continue;
                                }

                                // The length includes both braces; for example, a start of 50 and
                                // an end of 87 give 38 characters, a braced GUID that the Guid
                                // constructor accepts.
                                String adapterGuid = name.Substring(adapterGuidStart, (adapterGuidEnd - adapterGuidStart + 1));
                                try
                                {
                                    networkAdapterUniqueId = new Guid(adapterGuid);
                                }
                                catch (Exception)
                                {
                                  // A malformed adapter GUID drops the whole message, not just the
                                  // adapter part.
                                  logMessage = (logMessage +
                                        String.Concat("LPARAM (DEVICE INTERFACE) name (",
                                                      name + ") has wrong network adapter GUID (" + eventType) +
                                                      ", DBT_DEVTYP_DEVICEINTERFACE)");
                                  continue;
                                }
                            }

                            var devBroadcastDeviceInterface = new Win32DevBroadcastDeviceInterface();
                            devBroadcastDeviceInterface.ClassGuid = new Guid(classGuidBin);
                            devBroadcastDeviceInterface.InstanceId = instanceId;
                            devBroadcastDeviceInterface.NetworkAdapterUniqueId = networkAdapterUniqueId;

                            SendDeviceChangeEvent(eventType, devBroadcastDeviceInterface);
                            continue;
                            }
                        default:
                            logMessage = (logMessage + String.Concat("LPARAM device type (", devtype + ") is invalid (" + eventType) + ", " + size + ")");
                            continue;
                    }
                }
            }
        }

        /// <summary>
        /// Wraps the type and its payload, which may be null, into one event and raises
        /// DeviceChangeEvent with the local-copy pattern.
        /// </summary>
        private void SendDeviceChangeEvent(Win32Dbt eventType, Win32DevBroadcastHeader eventData)
        {
            var deviceChangeEvent = new Win32DeviceChangeEvent();
            deviceChangeEvent.Type = eventType;
            deviceChangeEvent.Data = eventData;

            // Raise deviceChangeEvent
            var handler = DeviceChangeEvent;
            if (handler != null)
            {
                handler(deviceChangeEvent);
            }
        }

        /// <summary>
        /// Raises DesktopShortcutEvent with an empty event object, using the same local-copy
        /// pattern.
        /// </summary>
        private void SendDesktopShortcutEvent()
        {
            var shortcutEvent = new Win32DesktopShortcutEvent();
            var handler = DesktopShortcutEvent;
            if (handler != null)
            {
                handler(shortcutEvent);
            }
        }


        #region Start and Stop

        /// <summary>
        /// The class name of the pump's hidden window.
        /// </summary>
        private const String WindowClassName = "GalrotroOperatingSystemMessagePump";

        /// <summary>
        /// The name of the registered window message that stands for the desktop shortcut.
        /// </summary>
        private const String DesktopShortcutMessageName = "Galrotro-Mobile-WiFi-DesktopShortcut";

        /// <summary>
        /// How long Stop waits for each thread to end, in milliseconds.
        /// </summary>
        private const uint StopTimeout = 5000;

        /// <summary>
        /// Serializes Start and Stop. Start calls Stop while holding this lock, which works because
        /// a thread can re-enter a lock it already holds.
        /// </summary>
        private readonly Object startStopLock = new Object();

        // The delegates handed to native code live in fields, so the GC does not collect them
        // while the window and the threads use them.
        private NativeInterop.WindowProcedure windowProcedure;
        private NativeInterop.ThreadProcedure mainThreadProcedure;
        private NativeInterop.ThreadProcedure extraThreadProcedure;

        /// <summary>
        /// Starts the window thread and the queue thread.
        /// </summary>
        /// <returns>True once the window is ready, also when the pump already runs; false when a
        /// step fails, and then nothing is left running.</returns>
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool Start()
        {
            lock (startStopLock)
            {
                // A non-null mainThread means an earlier Start got as far as creating the window
                // thread, so nothing is recreated.
                if (mainThread != null)
                {
                    return true;
                }

                // Each start gets a fresh queue.
                eventQueue = new Queue();
                // ProcessEventQueue resets eventQueueEvent itself, so it is a manual-reset event.
                eventQueueEvent = NativeInterop.CreateEventW(IntPtr.Zero, true, false, null);
                // All three events start non-signalled and need an explicit ResetEvent; a failed
                // creation gives null.
                mainThreadEvent = NativeInterop.CreateEventW(IntPtr.Zero, true, false, null);
                extraThreadEvent = NativeInterop.CreateEventW(IntPtr.Zero, true, false, null);
                // The module handle of the process executable serves as the window class's
                // instance.
                moduleHandle = NativeInterop.GetModuleHandleW(null);
                if (eventQueueEvent == null || mainThreadEvent == null || extraThreadEvent == null || moduleHandle == null)
                {
                    // No thread exists yet, so Stop only closes the events that were created.
                    Stop();
                    return false;
                }

                windowProcedure = new NativeInterop.WindowProcedure(WindowProcedureFunction);
                mainThreadProcedure = new NativeInterop.ThreadProcedure(MainThreadFunction);
                extraThreadProcedure = new NativeInterop.ThreadProcedure(ExtraThreadFunction);

                // The window thread signals mainThreadEvent when its window is ready or a step has
                // failed; windowHandle tells which.
                mainThread = NativeInterop.CreateThread(IntPtr.Zero, UIntPtr.Zero, mainThreadProcedure, IntPtr.Zero, 0, IntPtr.Zero);
                // Start blocks here until the window thread sets mainThreadEvent. The INFINITE
                // wait is safe because MainThreadFunction sets that event on every path.
                if (mainThread == null
                    || NativeInterop.WaitForSingleObject(mainThreadEvent, NativeInterop.INFINITE) != NativeInterop.WAIT_OBJECT_0
                    || windowHandle == null)
                {
                    // The window thread has already finished setup and is ending, so Stop waits
                    // for it and closes the handles.
                    Stop();
                    return false;
                }

                // The flag is set before the thread starts, so ExtraFunction enters its loop
                // instead of signalling and returning at once.
                isExtraThreadRunning = true;
                extraThread = NativeInterop.CreateThread(IntPtr.Zero, UIntPtr.Zero, extraThreadProcedure, IntPtr.Zero, 0, IntPtr.Zero);
                if (extraThread == null)
                {
                    // With extraThread null, Stop closes the window and waits only for the window
                    // thread.
                    isExtraThreadRunning = false;
                    Stop();
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Ends both threads and closes the handles; also cleans up after a failed Start.
        /// </summary>
        /// <returns>True when nothing is left running, false when a thread did not end in
        /// time.</returns>
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool Stop()
        {
            lock (startStopLock)
            {
                // WM_CLOSE makes the window destroy itself; WindowProc then posts WM_QUIT, which
                // ends the window thread's message loop.
                if (windowHandle != null)
                {
                    NativeInterop.PostMessageW(windowHandle, (uint)NativeInterop.WindowsMessages.WM_CLOSE, IntPtr.Zero, IntPtr.Zero);
                }
                // After a 5-second timeout Stop returns false at once, leaving every handle open
                // and every field set.
                if (mainThread != null && NativeInterop.WaitForSingleObject(mainThread, StopTimeout) != NativeInterop.WAIT_OBJECT_0)
                {
                    return false;
                }

                // Setting eventQueueEvent wakes ExtraFunction at once; it sees isExtraThreadRunning
                // false and signals extraThreadEvent.
                isExtraThreadRunning = false;
                if (extraThread != null)
                {
                    // Setting the event wakes the queue thread at once instead of after its 1000
                    // ms timeout.
                    NativeInterop.SetEvent(eventQueueEvent);
                    if (NativeInterop.WaitForSingleObject(extraThreadEvent, StopTimeout) != NativeInterop.WAIT_OBJECT_0)
                    {
                        return false;
                    }
                }

                // Handles are closed only after both threads have ended. The helper skips null
                // fields, so a partial Start is cleaned up as well.
                CloseHandle(ref mainThread);
                CloseHandle(ref extraThread);
                CloseHandle(ref mainThreadEvent);
                CloseHandle(ref extraThreadEvent);
                CloseHandle(ref eventQueueEvent);
                // The window thread has already destroyed the window and unregistered the
                // notification; only the fields are cleared here.
                windowHandle = null;
                deviceHandle = null;
                return true;
            }
        }

        /// <summary>
        /// Nulls the field after closing it, so a second Stop does not close the same handle again.
        /// </summary>
        private static void CloseHandle(ref void* handle)
        {
            if (handle != null)
            {
                NativeInterop.CloseHandle(handle);
                handle = null;
            }
        }

        /// <summary>
        /// The window thread: a hidden window of its own class, registered for the device
        /// interface notifications of all classes, and its message loop.
        /// </summary>
        private uint MainThreadFunction(IntPtr parameter)
        {
            NativeInterop.WNDCLASSEXW windowClass = new NativeInterop.WNDCLASSEXW();
            windowClass.cbSize = (uint)Marshal.SizeOf(typeof(NativeInterop.WNDCLASSEXW));
            windowClass.lpfnWndProc = windowProcedure;
            windowClass.hInstance = (IntPtr)moduleHandle;
            windowClass.lpszClassName = WindowClassName;
            // If registration fails, no window is created, but mainThreadEvent is still set below.
            bool classRegistered = (NativeInterop.RegisterClassExW(ref windowClass) != 0);

            // RegisterWindowMessage returns 0 on failure, which stops window creation.
            dsMsgId = NativeInterop.RegisterWindowMessageW(DesktopShortcutMessageName);
            if (classRegistered && dsMsgId != 0)
            {
                // A top-level window without WS_VISIBLE: hidden, yet reached by broadcasts, which
                // a message-only window is not.
                windowHandle = NativeInterop.CreateWindowExW(0, WindowClassName, WindowClassName, 0, 0, 0, 0, 0, null, IntPtr.Zero, moduleHandle, IntPtr.Zero);
            }
            if (windowHandle != null)
            {
                NativeInterop.DEV_BROADCAST_DEVICEINTERFACE_W filter = new NativeInterop.DEV_BROADCAST_DEVICEINTERFACE_W();
                // With DEVICE_NOTIFY_ALL_INTERFACE_CLASSES the filter's class GUID is ignored, so
                // this zeroed filter covers every interface class.
                filter.dbcc_size = (uint)Marshal.SizeOf(typeof(NativeInterop.DEV_BROADCAST_DEVICEINTERFACE_W));
                filter.dbcc_devicetype = NativeInterop.DBT_DEVTYP_DEVICEINTERFACE;
                deviceHandle = NativeInterop.RegisterDeviceNotificationW(windowHandle, ref filter,
                    NativeInterop.DEVICE_NOTIFY_WINDOW_HANDLE | NativeInterop.DEVICE_NOTIFY_ALL_INTERFACE_CLASSES);
                if (deviceHandle == null)
                {
                    // Destroying the window leaves windowHandle null, which reports the failure to
                    // Start.
                    NativeInterop.DestroyWindow(windowHandle);
                    windowHandle = null;
                }
            }

            bool ready = (windowHandle != null);
            // Set on every path, so Start's infinite wait always returns.
            NativeInterop.SetEvent(mainThreadEvent);

            if (ready)
            {
                NativeInterop.MSG message;
                // GetMessage returns 0 for WM_QUIT and -1 on failure.
                while (NativeInterop.GetMessageW(out message, null, 0, 0) > 0)
                {
                    NativeInterop.DispatchMessageW(ref message);
                }
                // Runs once the loop has ended on WM_QUIT or an error.
                NativeInterop.UnregisterDeviceNotification(deviceHandle);
            }
            if (classRegistered)
            {
                // Unregistering the class lets a later Start register the same class name again.
                NativeInterop.UnregisterClassW(WindowClassName, moduleHandle);
            }
            return 0;
        }

        /// <summary>
        /// The window procedure of the pump's class: WindowProc sees every message, then the
        /// default handling follows (WM_CLOSE destroys the window).
        /// </summary>
        private IntPtr WindowProcedureFunction(IntPtr hWnd, uint uMsg, IntPtr wParam, IntPtr lParam)
        {
            // LPARAM is cut to 32 bits, as in the 32-bit product.
            WindowProc((HWND__*)hWnd, uMsg, (uint)wParam.ToInt64(), unchecked((int)lParam.ToInt64()));
            return NativeInterop.DefWindowProcW(hWnd, uMsg, wParam, lParam);
        }

        /// <summary>
        /// The queue thread.
        /// </summary>
        private uint ExtraThreadFunction(IntPtr parameter)
        {
            ExtraFunction();
            return 0;
        }

        #endregion

        private static void LogInfo(String info)
        {
        }
    }
}
