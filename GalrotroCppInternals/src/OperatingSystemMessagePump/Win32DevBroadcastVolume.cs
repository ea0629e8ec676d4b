/*
 * Payload for volume device events. LogicalUnits lists the drive letters from the unit mask in
 * order from A to Z. Each boolean is true only when the flags field equals exactly the media flag
 * or the network flag, and the U1 attributes marshal the bools as one byte.
 */
using System;
using System.Runtime.InteropServices;

namespace Galrotro.CppInternals.OperatingSystemMessagePump
{
    public class Win32DevBroadcastVolume : Win32DevBroadcastHeader
    {
        private String logicalUnits;
        private Boolean affectsMedia;
        private Boolean isNetworkVolume;

        public virtual String LogicalUnits {
            get { return logicalUnits; }
            set { logicalUnits = value; }
        }

        public virtual bool AffectsMedia {
            [return: MarshalAs(UnmanagedType.U1)]
            get { return affectsMedia; }
            [param: MarshalAs(UnmanagedType.U1)]
            set { affectsMedia = value; }
        }

        public virtual bool IsNetworkVolume {
            [return: MarshalAs(UnmanagedType.U1)]
            get { return isNetworkVolume; }
            [param: MarshalAs(UnmanagedType.U1)]
            set { isNetworkVolume = value; }
        }
    }
}
