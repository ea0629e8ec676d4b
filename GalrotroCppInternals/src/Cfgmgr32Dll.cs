/*
 * Wraps the Configuration Manager call that turns a device instance handle into its instance ID
 * string, behind a singleton that is created lazily under a lock. CliCmGetDeviceId allocates a
 * zeroed buffer on the process heap, lets CM_Get_Device_IDW fill it, and copies the result into a
 * managed string. It frees the buffer on every path and reports failure as false with a null out
 * value rather than throwing.
 */
using System;
using System.Runtime.InteropServices;
using Galrotro.Wcf.Interop;

namespace Galrotro.CppInternals
{
    /// <summary>
    /// Loads CFGMGR32.DLL and wraps its functions
    /// </summary>
    public class Cfgmgr32Dll
    {
        private static readonly Object singletonLock = new Object();
        private static Cfgmgr32Dll singleton = null;

        /// <summary>
        /// Gets the singleton instance of this class.
        /// </summary>
        /// <returns></returns>
        static public Cfgmgr32Dll GetObject()
        {
            // The lock makes concurrent first calls share one instance instead of each creating
            // its own.
            lock (singletonLock)
            {
                if (singleton == null)
                {
                    singleton = new Cfgmgr32Dll();
                }
                return singleton;
            }
        }

        /// <summary>
        /// The constructor is private, so GetObject is the only way to get an instance.
        /// </summary>
        private Cfgmgr32Dll()
        {
        }

        /// <summary>
        /// Gets the device identifier.
        /// </summary>
        /// <param name="deviceInstanceHandle">The device's instance handle.</param>
        /// <param name="deviceInstanceId">The device's instance identifier.</param>
        /// <returns>Returns true if the device IDs are queried; otherwise, false.</returns>
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool CliCmGetDeviceId(int deviceInstanceHandle,
                                             out String deviceInstanceId)
        {
            IntPtr ptr = IntPtr.Zero;
            uint bufferLength;

            // The out value is set before anything can fail, so every false return leaves it null.
            deviceInstanceId = null;
            try
            {
                // The length counts UTF-16 characters: CM_Get_Device_IDW gets 200, while HeapAlloc
                // needs bytes, so it gets 200 * 2 = 400.
                bufferLength = 200;
                ptr = NativeInterop.HeapAlloc(NativeInterop.GetProcessHeap(), (uint)NativeInterop.HeapAlloc_Flags.HEAP_ZERO_MEMORY, bufferLength * 2);
                if (ptr == IntPtr.Zero)
                {
                    return false;
                }

                if (NativeInterop.CM_Get_Device_IDW((uint)deviceInstanceHandle, ptr, bufferLength, 0) != NativeInterop.ConfigMgr32_Results.CR_SUCCESS)
                {
                    NativeInterop.HeapFree(NativeInterop.GetProcessHeap(), 0, ptr);
                    // Clearing ptr after each free keeps the catch block from freeing the same
                    // block a second time.
                    ptr = IntPtr.Zero;
                    return false;
                }
                else
                {
                    // PtrToStringUni reads up to the first NUL character in the buffer.
                    deviceInstanceId = Marshal.PtrToStringUni(ptr);
                    NativeInterop.HeapFree(NativeInterop.GetProcessHeap(), 0, ptr);
                    ptr = IntPtr.Zero;
                }
                return true;
            }
            catch (Exception)
            {
                // Only a buffer that was allocated and not yet freed is released here.
                if (ptr != IntPtr.Zero)
                {
                  NativeInterop.HeapFree(NativeInterop.GetProcessHeap(), 0, ptr);
                }
                return false;
            }
        }
    }
}
