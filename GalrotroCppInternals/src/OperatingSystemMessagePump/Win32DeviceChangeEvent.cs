/*
 * Win32Dbt names the device-change kinds. Win32DeviceChangeEvent pairs a kind with its payload,
 * which is null for DeviceNodesChanged and a Win32DevBroadcastHeader subclass for arrival and
 * removal.
 */
using System;

public enum Win32Dbt
{
    Other,
    DeviceNodesChanged,
    DeviceArrival,
    DeviceRemoveComplete,
    DesktopShortcut
}

namespace Galrotro.CppInternals.OperatingSystemMessagePump
{
    public class Win32DeviceChangeEvent
    {
        private Win32Dbt type;
        private Win32DevBroadcastHeader data;

        public virtual Win32Dbt Type {
            get { return type; }
            set { type = value; }
        }

        public virtual Win32DevBroadcastHeader Data {
            get { return data; }
            set { data = value; }
        }
    }
}
