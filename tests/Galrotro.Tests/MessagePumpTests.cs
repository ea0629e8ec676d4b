/*
 * Checks that device-change lines appended to the file named by GALROTRO_DEVICE_EVENTS come back
 * from the shared message pump as typed events. Each test builds its lines, appends them with
 * Send, and then calls WaitFor, which blocks on the events list until OnDeviceChange has recorded
 * a match. The pump is one object for every test, and the file only grows, so each test needs
 * values of its own. A test can pass only while its constructor's handler is attached; Dispose
 * removes it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Galrotro.CppInternals.OperatingSystemMessagePump;
using Xunit;

namespace Galrotro.Tests
{
    /// <summary>
    /// The message pump as DeviceManager uses it (GetObject, DeviceChangeEvent, Start), fed by
    /// the stubs/win32 device file that GALROTRO_DEVICE_EVENTS names. Other handlers and other
    /// tests' events may share the pump, so each test waits for its own events.
    /// </summary>
    public class MessagePumpTests : IDisposable
    {
        /// <summary>
        /// GetObject hands every test instance the same pump, so the handler is attached in the
        /// constructor and detached in Dispose; otherwise earlier instances' lists would go on
        /// collecting events.
        /// </summary>
        private readonly OperatingSystemMessagePump pump = OperatingSystemMessagePump.GetObject();
        /// <summary>
        /// Guarded by locking on the list itself, which is also the monitor that WaitFor waits on
        /// and OnDeviceChange pulses, because DeviceChangeEvent can be raised while a test thread
        /// reads the list.
        /// </summary>
        private readonly List<Win32DeviceChangeEvent> events = new List<Win32DeviceChangeEvent>();

        public MessagePumpTests()
        {
            pump.DeviceChangeEvent += OnDeviceChange;
            // Start runs for every test instance, so it must also report true when the pump is
            // already running.
            Assert.True(pump.Start());
        }

        public void Dispose()
        {
            pump.DeviceChangeEvent -= OnDeviceChange;
        }

        [Fact]
        public void InterfaceArrivalAndRemovalReachTheHandler()
        {
            // Fresh GUIDs and a fresh serial keep these events apart from older lines in the
            // shared, append-only file.
            Guid classGuid = Guid.NewGuid();
            Guid adapter = Guid.NewGuid();
            String serial = "sn" + Guid.NewGuid().ToString("N");
            String name = @"\\?\usb#vid_12d1&pid_1506#" + serial + "#{" + classGuid + "}";
            Send("arrival " + name, @"arrival \\?\ROOT#NET#" + serial + "#{" + classGuid + @"}\{" + adapter + "}", "removal " + name);

            // The expected id drops the leading \\?\ and the trailing class GUID, turns '#' into
            // '\' and upper-cases the rest: usb#vid_12d1&pid_1506#snab12 becomes
            // USB\VID_12D1&PID_1506\SNAB12.
            String instanceId = @"USB\VID_12D1&PID_1506\" + serial.ToUpperInvariant();
            // The removal line carries the same instance id, so the type is matched too.
            var arrival = Interface(WaitFor(e => e.Type == Win32Dbt.DeviceArrival && Interface(e)?.InstanceId == instanceId));
            Assert.Equal(classGuid, arrival.ClassGuid);
            // An interface name without a trailing \{guid} part gives Guid.Empty as the adapter
            // id.
            Assert.Equal(Guid.Empty, arrival.NetworkAdapterUniqueId);
            // The ROOT#NET name yields the instance id ROOT\NET\<SERIAL>, and the GUID after its
            // last '\' becomes the adapter id.
            var network = Interface(WaitFor(e => Interface(e)?.InstanceId == @"ROOT\NET\" + serial.ToUpperInvariant()));
            Assert.Equal(adapter, network.NetworkAdapterUniqueId);
            WaitFor(e => e.Type == Win32Dbt.DeviceRemoveComplete && Interface(e)?.InstanceId == instanceId);
        }

        [Fact]
        public void VolumePortAndNodeEventsReachTheHandler()
        {
            // The lines "arrival E: G: media", "removal COM7" and "nodes" should produce a volume
            // event with units "EG" and the media flag set, a port removal, and a node change with
            // no Data.
            Send("arrival E: G: media", "removal COM7", "nodes");

            var volume = (Win32DevBroadcastVolume)WaitFor(e => e.Type == Win32Dbt.DeviceArrival && e.Data is Win32DevBroadcastVolume).Data;
            Assert.Equal("EG", volume.LogicalUnits);
            Assert.True(volume.AffectsMedia);
            Assert.False(volume.IsNetworkVolume);
            WaitFor(e => e.Type == Win32Dbt.DeviceRemoveComplete && (e.Data as Win32DevBroadcastPort)?.Name == "COM7");
            WaitFor(e => e.Type == Win32Dbt.DeviceNodesChanged && e.Data == null);
        }

        [Fact]
        public void InterfaceNamesWithoutPrefixOrSecondHashAreDropped()
        {
            Guid dropped = Guid.NewGuid();
            Guid kept = Guid.NewGuid();
            // The first name has no \\?\ prefix, and the second has '_' where the '#' before the
            // serial should be; only the third is well formed.
            Send(@"arrival USB#VID_12D1&PID_1506#0123456789#{" + dropped + "}",
                 @"arrival \\?\USB#VID_12D1&PID_1506_0123456789#{" + dropped + "}",
                 @"arrival \\?\USB#VID_12D1&PID_1506#0123456789#{" + kept + "}");

            // Events arrive in file order, so the dropped ones would have come before this one.
            WaitFor(e => Interface(e)?.ClassGuid == kept);
            // The lock keeps the handler from adding to the list while DoesNotContain enumerates
            // it.
            lock (events)
            {
                Assert.DoesNotContain(events, e => Interface(e)?.ClassGuid == dropped);
            }
        }

        [Fact]
        public void StartAgainAndStartAfterStopDeliverEachEventOnce()
        {
            // Start, Stop, Start, Start: repeated or restarted starts must still pass every
            // appended line to the handler exactly once.
            Assert.True(pump.Start());
            Assert.True(pump.Stop());
            Assert.True(pump.Start());
            Assert.True(pump.Start());
            Guid classGuid = Guid.NewGuid();
            Guid last = Guid.NewGuid();
            Send(@"arrival \\?\USB#VID_12D1&PID_1506#0123456789#{" + classGuid + "}",
                 @"arrival \\?\USB#VID_12D1&PID_1506#0123456789#{" + last + "}");

            // Given file order, waiting for the later line lets any copies of the earlier line
            // arrive before the count below.
            WaitFor(e => Interface(e)?.ClassGuid == last);
            lock (events)
            {
                Assert.Single(events, e => Interface(e)?.ClassGuid == classGuid);
            }
        }

        private void OnDeviceChange(Win32DeviceChangeEvent changeEvent)
        {
            lock (events)
            {
                events.Add(changeEvent);
                // PulseAll wakes every waiting WaitFor, so each one checks its own predicate
                // against the new event.
                Monitor.PulseAll(events);
            }
        }

        private static Win32DevBroadcastDeviceInterface Interface(Win32DeviceChangeEvent changeEvent)
        {
            // Null for volume, port or empty Data, which lets predicates use ?. on the result.
            return changeEvent.Data as Win32DevBroadcastDeviceInterface;
        }

        private static void Send(params String[] lines)
        {
            String path = Environment.GetEnvironmentVariable("GALROTRO_DEVICE_EVENTS");
            Assert.False(String.IsNullOrEmpty(path), "GALROTRO_DEVICE_EVENTS is not set");
            // Each line, the last one included, ends in "\n", and the whole batch goes out in one
            // append.
            File.AppendAllText(path, String.Concat(lines.Select(line => line + "\n")));
        }

        /// <summary>
        /// Waits up to five seconds for an event that matches.
        /// </summary>
        private Win32DeviceChangeEvent WaitFor(Func<Win32DeviceChangeEvent, bool> match)
        {
            // The deadline is fixed once, so wake-ups caused by unrelated events do not stretch
            // the five seconds.
            DateTime end = DateTime.Now.AddSeconds(5);
            lock (events)
            {
                Win32DeviceChangeEvent found;
                // The whole list is searched each time, so an event that arrived before WaitFor
                // was called still matches.
                while ((found = events.FirstOrDefault(match)) == null)
                {
                    TimeSpan left = end - DateTime.Now;
                    Assert.True(left > TimeSpan.Zero, "the expected device event did not arrive");
                    // Wait releases the lock while it sleeps, so the handler can add events; it
                    // returns on a pulse or when the time left has run out.
                    Monitor.Wait(events, left);
                }
                return found;
            }
        }
    }
}
