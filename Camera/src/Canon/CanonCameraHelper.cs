/*
 * Thin wrappers over the Canon EDSDK property calls that turn its error codes into a bool,
 * rejecting a null camera handle or property id 0 before calling in.
 */
using EDSDKLib;
using System;
using System.Runtime.InteropServices;

namespace Camera.Canon
{
    internal class CanonCameraHelper
    {            
        public static bool GetPropertyValue(IntPtr camera, uint prop, out uint value)
        {
            value = 0;

            if (camera == IntPtr.Zero || prop == 0)
            {
                return false;
            }

            uint err = EDSDK.EdsGetPropertyData(camera, prop, 0, out value);

            if (err != EDSDK.EDS_ERR_OK)
            {
                return false;
            }

            return true;
        }

        public static bool SetPropertyValue(IntPtr camera, uint prop, object value)
        {
            if (camera == IntPtr.Zero || prop == 0 || value == null)
            {
                return false;
            }

            // The byte size comes from the runtime type of the boxed value, so a uint sends 4
            // bytes.
            uint err = EDSDK.EdsSetPropertyData(camera, prop, 0, Marshal.SizeOf(value.GetType()), value);

            return err == EDSDK.EDS_ERR_OK;
        }
    }
}
