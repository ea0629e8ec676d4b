/*
 * Holds one window message that WindowProc captured for the queue thread: its arrival time and
 * message number. WPARAM is kept as UTF-8 decimal text, and LPARAM as a copy of the bytes it
 * pointed to, or null when it was zero.
 */
using System;

namespace Galrotro.CppInternals.OperatingSystemMessagePump
{
    /// <summary>
    /// Operating system message queued for processing
    /// </summary>
    internal struct OperatingSystemMessage
    {
        private DateTime time;
        private Int32 message;
        private Byte[] wordParam;
        private Byte[] longParam;

        public DateTime Time {
            get { return time; }
            set { time = value; }
        }

        public Int32 Message {
            get { return message; }
            set { message = value; }
        }

        public Byte[] WordParam {
            get { return wordParam; }
            set { wordParam = value; }
        }

        public Byte[] LongParam {
            get { return longParam; }
            set { longParam = value; }
        }
    }
}
