/*
 * Payload for port device events, holding the port name read after the header.
 */
using System;

namespace Galrotro.CppInternals.OperatingSystemMessagePump
{
    public class Win32DevBroadcastPort : Win32DevBroadcastHeader
    {
        private String name;

        public virtual String Name {
            get { return name; }
            set { name = value; }
        }
    }
}
