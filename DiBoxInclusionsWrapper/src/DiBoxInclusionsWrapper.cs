/*
 * Wraps a native detector pointer and a native module handle in a disposable class, and routes
 * every shown disposal path to st().
 */
using System;

using DiBoxInclusions;

namespace DiBoxInclusionsWrapper
{
    public partial class DiBoxInclusionsWrapper : System.IDisposable
    {
        private unsafe DiBoxInclusions.ISemiAutoDectector* m_pDetector;
        private unsafe HINSTANCE__* m_hDll;

        private void Destroy()
        {
            st();
        }

        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing)
        {
            // st() runs whether disposing is true or false.
            if (disposing) st();
            else
            {
                st();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            // Runs after cleanup so the GC skips finalizing this object.
            System.GC.SuppressFinalize(this);
        }
    }
}
