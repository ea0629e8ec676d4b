/*
 * Log takes a static lock, and the finally block releases it even if the body throws.
 */
using System;
using System.Threading;

namespace Galrotro.CppInternals
{
    public class Win32Common
    {
        private static Object win32LoggerLock = new Object();

        internal static void Log(String message)
        {
            Monitor.Enter(win32LoggerLock);
            try
            {
            }
            finally
            {
                Monitor.Exit(win32LoggerLock);
            }
        }
    }
}
