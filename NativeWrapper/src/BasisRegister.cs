using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using DiamondRegister;

namespace NativeWrapper
{
    /// <summary>
    /// BasisRegister
    /// </summary>
    public partial class BasisRegister : IDisposable
    {
        #region Methods

        /// <summary>
        /// Releases the resources held by this instance.
        /// </summary>
        private void Destroy()
        {
            Cleanup();
        }

        /// <summary>
        /// Find out if the pointer m_pDiamondRegister is null or not.
        /// </summary>
        /// <returns>Returns true if the m_pDiamondRegister is not null.</returns>
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool IsInitialized()
        {
            // Only the register pointer is tested; a loaded library handle with a null register
            // still reports false.
            return (IntPtr)m_pDiamondRegister != IntPtr.Zero;
        }

        /// <summary>
        /// Explicitly clean up the objects inside this class.
        /// </summary>
        /// <param name="disposing">True if the garbage collector is not running.</param>
        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            // Cleanup runs whatever the value of disposing, so both paths release the same
            // resources.
            Cleanup();
        }

        /// <summary>
        /// Clean up all objects resources inside this class.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // The call above has already released the native resources, so the object need not
            // stay queued for finalization.
            GC.SuppressFinalize(this);
        }

        #endregion Methods

        #region Fields

        /// <summary>
        /// The basis register instance
        /// </summary>
        private unsafe ISinglePhotoRegister* m_pDiamondRegister;

        private unsafe HINSTANCE__* m_hRegisterDll;

        #endregion Fields
    }
}
