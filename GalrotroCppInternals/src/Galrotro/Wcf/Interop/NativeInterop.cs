/*
 * Declares the Win32 functions, constants and structures for a hidden window that receives
 * device-change messages: registering a window class, creating the window, subscribing it to
 * device-interface notifications, running a message loop on a native thread, and reading device
 * instance ids into heap buffers. HWND__ and HINSTANCE__ are empty and only pointers to them cross
 * the boundary, which is why the class is unsafe. Win32 requires the calls in this order:
 * RegisterClassExW, CreateWindowExW, RegisterDeviceNotificationW, then a GetMessageW and
 * DispatchMessageW loop. Teardown reverses that order.
 */
using System;
using System.Runtime.InteropServices;

namespace Galrotro.Wcf.Interop
{
    /// <summary>
    /// Opaque native window handle; only pointers to it are used.
    /// </summary>
    public struct HWND__
    {
    }

    /// <summary>
    /// Opaque native module handle; only pointers to it are used.
    /// </summary>
    public struct HINSTANCE__
    {
    }

    /// <summary>
    /// Win32 declarations and constants used by the message pump and the configuration manager
    /// wrapper.
    /// </summary>
    public static unsafe class NativeInterop
    {
        #region Constants

        /// <summary>
        /// WPARAM values of WM_DEVICECHANGE.
        /// </summary>
        public const int DBT_DEVNODES_CHANGED = 0x0007;
        /// <summary>
        /// DBT_DEVICEARRIVAL and DBT_DEVICEREMOVECOMPLETE come with an lParam that points to a
        /// DEV_BROADCAST_HDR. DBT_DEVNODES_CHANGED comes with no such data.
        /// </summary>
        public const int DBT_DEVICEARRIVAL = 0x8000;
        public const int DBT_DEVICEREMOVECOMPLETE = 0x8004;

        /// <summary>
        /// Device types in DEV_BROADCAST_HDR.dbch_devicetype.
        /// </summary>
        public const int DBT_DEVTYP_VOLUME = 0x0002;
        public const int DBT_DEVTYP_PORT = 0x0003;
        /// <summary>
        /// DBT_DEVTYP_DEVICEINTERFACE is also the value for dbcc_devicetype in the filter given to
        /// RegisterDeviceNotificationW.
        /// </summary>
        public const int DBT_DEVTYP_DEVICEINTERFACE = 0x0005;

        /// <summary>
        /// Flags in DEV_BROADCAST_VOLUME.dbcv_flags.
        /// </summary>
        public const int DBTF_MEDIA = 0x0001;
        /// <summary>
        /// DBTF_MEDIA marks a media change in an existing drive, and DBTF_NET marks a network
        /// volume.
        /// </summary>
        public const int DBTF_NET = 0x0002;

        /// <summary>
        /// Flags of RegisterDeviceNotification: the recipient is a window, and every device
        /// interface class is reported.
        /// </summary>
        public const uint DEVICE_NOTIFY_WINDOW_HANDLE = 0x00000000;
        public const uint DEVICE_NOTIFY_ALL_INTERFACE_CLASSES = 0x00000004;

        /// <summary>
        /// INFINITE passed as the timeout makes WaitForSingleObject block until the handle is
        /// signalled. WAIT_OBJECT_0 is the result it returns in that case.
        /// </summary>
        public const uint INFINITE = 0xFFFFFFFF;
        public const uint WAIT_OBJECT_0 = 0x00000000;

        /// <summary>
        /// DefWindowProcW answers WM_CLOSE by destroying the window, and the window then receives
        /// WM_DESTROY.
        /// </summary>
        public enum WindowsMessages : uint
        {
            WM_DESTROY = 0x0002,
            WM_CLOSE = 0x0010,
            WM_DEVICECHANGE = 0x0219
        }

        /// <summary>
        /// HEAP_ZERO_MEMORY makes HeapAlloc return a block filled with zeros.
        /// </summary>
        public enum HeapAlloc_Flags : uint
        {
            HEAP_ZERO_MEMORY = 0x00000008
        }

        public enum ConfigMgr32_Results : uint
        {
            /// <summary>
            /// CR_SUCCESS is the only result named here, so any other value from CM_Get_Device_IDW
            /// counts as a failure.
            /// </summary>
            CR_SUCCESS = 0x00000000
        }

        #endregion

        #region Structures and callbacks

        /// <summary>
        /// The window procedure of a window class.
        /// </summary>
        public delegate IntPtr WindowProcedure(IntPtr hWnd, uint uMsg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// The start function of a thread made by CreateThread.
        /// </summary>
        public delegate uint ThreadProcedure(IntPtr lpParameter);

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct WNDCLASSEXW
        {
            /// <summary>
            /// cbSize must hold the marshalled size of this structure, or RegisterClassExW fails.
            /// </summary>
            public uint cbSize;
            public uint style;
            /// <summary>
            /// The delegate is marshalled to a native function pointer. The managed delegate must
            /// stay referenced while the class is registered, or the garbage collector can free it
            /// while Windows still calls it.
            /// </summary>
            public WindowProcedure lpfnWndProc;
            public int cbClsExtra;
            public int cbWndExtra;
            public IntPtr hInstance;
            public IntPtr hIcon;
            public IntPtr hCursor;
            public IntPtr hbrBackground;
            public String lpszMenuName;
            public String lpszClassName;
            public IntPtr hIconSm;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct MSG
        {
            public IntPtr hwnd;
            public uint message;
            public IntPtr wParam;
            public IntPtr lParam;
            public uint time;
            /// <summary>
            /// ptX and ptY lay out the same as the native POINT field pt.
            /// </summary>
            public int ptX;
            public int ptY;
        }

        /// <summary>
        /// The filter of RegisterDeviceNotification; dbcc_name is the first character of the
        /// name, unused in a filter.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct DEV_BROADCAST_DEVICEINTERFACE_W
        {
            /// <summary>
            /// dbcc_size must hold the size of the whole structure. When
            /// DEVICE_NOTIFY_ALL_INTERFACE_CLASSES is passed, dbcc_classguid is ignored.
            /// </summary>
            public uint dbcc_size;
            public uint dbcc_devicetype;
            public uint dbcc_reserved;
            public Guid dbcc_classguid;
            public ushort dbcc_name;
        }

        #endregion

        #region kernel32

        // "kernel32" without ".dll": Windows loads the same library, and Mono's own dllmap for
        // "kernel32.dll" (to its internal functions) does not catch it, so Mono finds
        // libkernel32.so.

        [DllImport("kernel32", ExactSpelling = true, SetLastError = true)]
        public static extern IntPtr GetProcessHeap();

        /// <summary>
        /// dwBytes is a SIZE_T, 32 bits wide in the x86 product.
        /// </summary>
        [DllImport("kernel32", ExactSpelling = true, SetLastError = true)]
        public static extern IntPtr HeapAlloc(IntPtr hHeap, uint dwFlags, uint dwBytes);

        /// <summary>
        /// HeapFree releases blocks from HeapAlloc and takes the same GetProcessHeap handle.
        /// </summary>
        [DllImport("kernel32", ExactSpelling = true, SetLastError = true)]
        public static extern bool HeapFree(IntPtr hHeap, uint dwFlags, IntPtr lpMem);

        /// <summary>
        /// A null name returns the module of the running executable, used as hInstance for the
        /// class and the window.
        /// </summary>
        [DllImport("kernel32", ExactSpelling = true, CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern HINSTANCE__* GetModuleHandleW(String lpModuleName);

        /// <summary>
        /// A null return means failure; release the handle with CloseHandle.
        /// </summary>
        [DllImport("kernel32", ExactSpelling = true, CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern void* CreateEventW(IntPtr lpEventAttributes, bool bManualReset, bool bInitialState, String lpName);

        [DllImport("kernel32", ExactSpelling = true, SetLastError = true)]
        public static extern bool SetEvent(void* hEvent);

        [DllImport("kernel32", ExactSpelling = true, SetLastError = true)]
        public static extern bool ResetEvent(void* hEvent);

        [DllImport("kernel32", ExactSpelling = true, SetLastError = true)]
        public static extern uint WaitForSingleObject(void* hHandle, uint dwMilliseconds);

        [DllImport("kernel32", ExactSpelling = true, SetLastError = true)]
        public static extern bool CloseHandle(void* hObject);

        /// <summary>
        /// The same delegate rule applies here: the ThreadProcedure must stay referenced until the
        /// native thread ends.
        /// </summary>
        [DllImport("kernel32", ExactSpelling = true, SetLastError = true)]
        public static extern void* CreateThread(IntPtr lpThreadAttributes, UIntPtr dwStackSize, ThreadProcedure lpStartAddress, IntPtr lpParameter, uint dwCreationFlags, IntPtr lpThreadId);

        #endregion

        #region user32

        /// <summary>
        /// Returns the class atom, or zero on failure. SetLastError lets Marshal.GetLastWin32Error
        /// report the cause.
        /// </summary>
        [DllImport("user32.dll", ExactSpelling = true, CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern ushort RegisterClassExW(ref WNDCLASSEXW lpwcx);

        /// <summary>
        /// Fails while a window of the class still exists, so DestroyWindow has to come first.
        /// </summary>
        [DllImport("user32.dll", ExactSpelling = true, CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern bool UnregisterClassW(String lpClassName, HINSTANCE__* hInstance);

        [DllImport("user32.dll", ExactSpelling = true, CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern HWND__* CreateWindowExW(uint dwExStyle, String lpClassName, String lpWindowName, uint dwStyle, int x, int y, int nWidth, int nHeight, HWND__* hWndParent, IntPtr hMenu, HINSTANCE__* hInstance, IntPtr lpParam);

        [DllImport("user32.dll", ExactSpelling = true, SetLastError = true)]
        public static extern bool DestroyWindow(HWND__* hWnd);

        [DllImport("user32.dll", ExactSpelling = true)]
        public static extern IntPtr DefWindowProcW(IntPtr hWnd, uint uMsg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Returns 0 on WM_QUIT and -1 on error, so a loop must continue only while the result is
        /// greater than zero.
        /// </summary>
        [DllImport("user32.dll", ExactSpelling = true, SetLastError = true)]
        public static extern int GetMessageW(out MSG lpMsg, HWND__* hWnd, uint wMsgFilterMin, uint wMsgFilterMax);

        [DllImport("user32.dll", ExactSpelling = true)]
        public static extern IntPtr DispatchMessageW(ref MSG lpMsg);

        /// <summary>
        /// Queues the message and returns without waiting, so another thread can use it to signal
        /// the window's thread.
        /// </summary>
        [DllImport("user32.dll", ExactSpelling = true, SetLastError = true)]
        public static extern bool PostMessageW(HWND__* hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Posts WM_QUIT to the calling thread's queue, so it must run on the thread that pumps the
        /// messages.
        /// </summary>
        [DllImport("user32.dll", ExactSpelling = true)]
        public static extern void PostQuitMessage(int nExitCode);

        /// <summary>
        /// The same string gives the same message id in every process.
        /// </summary>
        [DllImport("user32.dll", ExactSpelling = true, CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern uint RegisterWindowMessageW(String lpString);

        /// <summary>
        /// A null return means failure. The returned handle is released with
        /// UnregisterDeviceNotification.
        /// </summary>
        [DllImport("user32.dll", ExactSpelling = true, SetLastError = true)]
        public static extern void* RegisterDeviceNotificationW(HWND__* hRecipient, ref DEV_BROADCAST_DEVICEINTERFACE_W NotificationFilter, uint Flags);

        [DllImport("user32.dll", ExactSpelling = true, SetLastError = true)]
        public static extern bool UnregisterDeviceNotification(void* Handle);

        #endregion

        #region cfgmgr32

        /// <summary>
        /// Writes the instance id of dnDevInst into Buffer. BufferLen counts UTF-16 characters, so
        /// a HeapAlloc block needs twice that many bytes; for example, 200 characters need 400
        /// bytes.
        /// </summary>
        [DllImport("cfgmgr32.dll", ExactSpelling = true, CharSet = CharSet.Unicode)]
        public static extern ConfigMgr32_Results CM_Get_Device_IDW(uint dnDevInst, IntPtr Buffer, uint BufferLen, uint ulFlags);

        #endregion
    }
}
