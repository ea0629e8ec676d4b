using System;
using Galrotro.CppInternals;
using System.Runtime.InteropServices;

namespace Galrotro.Base.Win32
{
    /// <summary>
    /// Manages the cancellation of the default AutoPlay behavior
    /// </summary>
    public partial class AutoPlayCanceller : IDisposable
    {
        /// <summary>
        /// ROT registration token
        /// </summary>
        protected uint m_dwRot;

        /// <summary>
        /// Initializes a new instance of the <see cref="AutoPlayCanceller"/> class.
        /// </summary>
        public AutoPlayCanceller()
        {
            // The token stays zero until something registers in the running object table, so zero
            // marks "nothing registered".
            m_dwRot = 0;

            // Initializes COM for the multithreaded apartment
            NativeMethods.CoInitializeEx(IntPtr.Zero, 0u);
        }

        #region Implementation of IDisposable
        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        /// <param name="disposing"><b>true</b> to release both managed and unmanaged resources; <b>false</b> to release only unmanaged resources.</param>
        [System.Diagnostics.CodeAnalysis.SuppressMessage ("Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods")]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            // Destroy runs only on explicit disposal; a finalizer call with false releases nothing
            // here.
            if (disposing)
            {
                // Release resources needing immediate disposing
                Destroy();
            }
        }
        /// <summary>
        /// Releases the unmanaged resources used by the AutoPlayCanceller and optionally releases the managed resources.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // Finalization is suppressed because Destroy has already run on this path.
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
