/*
 * Payload types handed to DeviceChangeEvent subscribers. Win32DevBroadcastHeader is the empty
 * common base; the device-interface payload carries the class GUID, the upper-case instance ID
 * with backslashes, and the adapter GUID or Guid.Empty.
 */
using System;

namespace Galrotro.CppInternals.OperatingSystemMessagePump
{
    public class Win32DevBroadcastHeader
    {}

    public class Win32DevBroadcastDeviceInterface : Win32DevBroadcastHeader
    {
        private Guid classGuid;
        private String instanceId;
        private Guid networkAdapterUniqueId;
        public virtual Guid ClassGuid {
            get { return classGuid; }
            set { classGuid = value; }
        }
        public virtual String InstanceId {
            get { return instanceId; }
            set { instanceId = value; }
        }
        public virtual Guid NetworkAdapterUniqueId {
            get { return networkAdapterUniqueId; }
            set { networkAdapterUniqueId = value; }
        }
    }
}
