using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using Galrotro.CppInternals;

namespace Galrotro.Base.Win32
{
    /// <summary>
    /// The Running Object Table half: Explorer asks an object registered there under the
    /// class moniker of CLSID_QueryCancelAutoPlay before it shows AutoPlay.
    /// </summary>
    public partial class AutoPlayCanceller
    {
        #region COM declarations

        /// <summary>
        /// CLSID_QueryCancelAutoPlay, the class moniker Explorer looks up in the Running Object
        /// Table.
        /// </summary>
        private static readonly Guid CLSID_QueryCancelAutoPlay = new Guid("331F1768-05A9-4ddd-B86E-DAE34DDC998A");

        /// <summary>
        /// ROTFLAGS_REGISTRATIONKEEPSALIVE: the table holds a strong reference to the object.
        /// </summary>
        private const int ROTFLAGS_REGISTRATIONKEEPSALIVE = 0x1;

        /// <summary>
        /// Explorer's question before AutoPlay: S_OK lets it run, S_FALSE cancels it. Public,
        /// because COM reaches only public interfaces.
        /// </summary>
        [ComImport]
        [Guid("DDEFE873-6997-4e68-BE26-39B633ADBE12")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        public interface IQueryCancelAutoPlay
        {
            [PreserveSig]
            int AllowAutoPlay([MarshalAs(UnmanagedType.LPWStr)] String pszPath, uint dwContentType,
                              [MarshalAs(UnmanagedType.LPWStr)] String pszLabel, uint dwSerialNumber);
        }

        /// <summary>
        /// Answers every AutoPlay question with cancel.
        /// </summary>
        [ComVisible(true)]
        [ClassInterface(ClassInterfaceType.None)]
        private class QueryCancelAutoPlay : IQueryCancelAutoPlay
        {
            public int AllowAutoPlay(String pszPath, uint dwContentType, String pszLabel, uint dwSerialNumber)
            {
                // S_FALSE
                return 1;
            }
        }

        private static class NativeMethods
        {
            [DllImport("ole32.dll")]
            public static extern int CoInitializeEx(IntPtr pvReserved, uint dwCoInit);

            [DllImport("ole32.dll")]
            public static extern int GetRunningObjectTable(uint reserved, out IRunningObjectTable pprot);

            [DllImport("ole32.dll")]
            public static extern int CreateClassMoniker([In] ref Guid rclsid, out IMoniker ppmk);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Registers the cancelling object in the Running Object Table, once; m_dwRot keeps the
        /// registration token.
        /// </summary>
        /// <returns>True when the object is registered.</returns>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool DoCancel()
        {
            if (m_dwRot != 0)
            {
                return true;
            }

            IRunningObjectTable rot;
            IMoniker moniker;
            Guid clsid = CLSID_QueryCancelAutoPlay;
            if (NativeMethods.GetRunningObjectTable(0, out rot) != 0
                || NativeMethods.CreateClassMoniker(ref clsid, out moniker) != 0)
            {
                Win32Common.Log("AutoPlayCanceller: no Running Object Table or moniker");
                return false;
            }

            try
            {
                m_dwRot = (uint)rot.Register(ROTFLAGS_REGISTRATIONKEEPSALIVE, new QueryCancelAutoPlay(), moniker);
                return true;
            }
            catch (COMException e)
            {
                Win32Common.Log("AutoPlayCanceller: registration failed: " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Revokes the Running Object Table registration, if there is one; AutoPlay runs again.
        /// </summary>
        public void Destroy()
        {
            if (m_dwRot == 0)
            {
                return;
            }

            IRunningObjectTable rot;
            if (NativeMethods.GetRunningObjectTable(0, out rot) == 0)
            {
                try
                {
                    rot.Revoke((int)m_dwRot);
                }
                catch (COMException e)
                {
                    Win32Common.Log("AutoPlayCanceller: revoke failed: " + e.Message);
                }
            }
            m_dwRot = 0;
        }

        #endregion
    }
}
