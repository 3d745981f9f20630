/*
 * Holds an EDSDK object handle and releases it through EdsRelease when disposed or finalized, so a
 * zero handle means nothing to release.
 */
using EDSDKLib;
using System;

namespace Camera.Canon
{
    /// <summary>
    /// Container for the canon api points.
    /// </summary>
    internal class CanonRef : IDisposable
    {
        public IntPtr Ref
        {
            get;
            private set;
        }

        public CanonRef()
        {
            Ref = IntPtr.Zero;
        }

        public CanonRef(IntPtr ptr)
        {
            Ref = ptr;
        }
        /// <summary>
        /// Lets an instance be passed directly where the SDK expects an IntPtr.
        /// </summary>
        public static implicit operator IntPtr(CanonRef r)
        {
            return r.Ref;
        }
        public void Dispose()
        {
            if (Ref != IntPtr.Zero)
            {
                EDSDK.EdsRelease(Ref);
            }
            // Zeroing after release makes repeated Dispose calls, including the finalizer's, skip
            // EdsRelease.
            Ref = IntPtr.Zero;
        }
        /// <summary>
        /// Releases the handle if Dispose was never called.
        /// </summary>
        ~CanonRef()
        {
            Dispose();
        }
    }
}
