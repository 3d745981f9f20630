// Stand-in for the camera maker's SDK, a device that cannot be had here: one attached camera that
// is listed, opens a session, keeps each property value set on it and returns it when read,
// reports its device info and takes the capacity and event handlers it is given (it raises no
// events). Set CameraAttached to false to have no camera attached.
using System;
using System.Collections.Generic;

namespace EDSDKLib
{
    public class EDSDK
    {
        public const uint EDS_ERR_OK = 0;
        private const uint ERR_INVALID_HANDLE = 1;
        private const uint ERR_NO_CAMERA = 2;
        private const uint ERR_SESSION_NOT_OPEN = 3;
        private const uint ERR_PROPERTY_UNAVAILABLE = 4;

        public const uint PropID_SaveTo = 0x0101;
        public const uint StateEvent_All = 0x0300;
        public const uint ObjectEvent_All = 0x0200;
        public const uint PropertyEvent_All = 0x0100;

        public struct EdsDeviceInfo
        {
            public uint DeviceSubType;
        }

        public struct EdsCapacity
        {
            public int NumberOfFreeClusters;
            public int BytesPerSector;
            public int Reset;
        }

        public delegate uint EdsStateEventHandler(uint inEvent, uint inParameter, IntPtr inContext);
        public delegate uint EdsObjectEventHandler(uint inEvent, IntPtr inRef, IntPtr inContext);
        public delegate uint EdsPropertyEventHandler(uint inEvent, uint inPropertyID, uint inParameter, IntPtr inContext);

        public static bool CameraAttached = true;

        private static readonly IntPtr s_cameraList = new IntPtr(1);
        private static readonly object s_lock = new object();
        private static readonly Dictionary<uint, object> s_properties = new Dictionary<uint, object>();
        private static long s_lastCameraHandle = 1;
        private static IntPtr s_camera = IntPtr.Zero;
        private static IntPtr s_session = IntPtr.Zero;

        public static uint EdsGetCameraList(out IntPtr outCameraListRef)
        {
            outCameraListRef = s_cameraList;
            return EDS_ERR_OK;
        }

        public static uint EdsGetChildCount(IntPtr inRef, out int outCount)
        {
            outCount = CameraAttached ? 1 : 0;
            return inRef == s_cameraList ? EDS_ERR_OK : ERR_INVALID_HANDLE;
        }

        /// <summary>
        /// Each call gives a new handle on the camera, without a session.
        /// </summary>
        public static uint EdsGetChildAtIndex(IntPtr inRef, int inIndex, out IntPtr outRef)
        {
            outRef = IntPtr.Zero;
            if (inRef != s_cameraList)
                return ERR_INVALID_HANDLE;
            if (!CameraAttached || inIndex != 0)
                return ERR_NO_CAMERA;
            lock (s_lock)
            {
                // Only the newest handle is kept, so earlier ones are refused from then on; in the
                // SDK each reference stays valid until it is released.
                s_camera = outRef = new IntPtr(++s_lastCameraHandle);
            }
            return EDS_ERR_OK;
        }

        /// <summary>
        /// Does nothing here; the SDK frees the object once its reference count reaches zero.
        /// </summary>
        public static uint EdsRelease(IntPtr inRef)
        {
            return EDS_ERR_OK;
        }

        public static uint EdsOpenSession(IntPtr inCameraRef)
        {
            if (!IsCamera(inCameraRef))
                return ERR_INVALID_HANDLE;
            s_session = inCameraRef;
            return EDS_ERR_OK;
        }

        public static uint EdsSetPropertyData(IntPtr inRef, uint inPropertyID, int inParam, int inPropertySize, object inPropertyData)
        {
            uint err = CheckSession(inRef);
            if (err == EDS_ERR_OK)
            {
                lock (s_lock)
                {
                    s_properties[inPropertyID] = inPropertyData;
                }
            }
            return err;
        }

        public static uint EdsGetPropertyData(IntPtr inRef, uint inPropertyID, int inParam, out uint outPropertyData)
        {
            outPropertyData = 0;
            uint err = CheckSession(inRef);
            if (err != EDS_ERR_OK)
                return err;
            lock (s_lock)
            {
                object value;
                // Gives only values set earlier through EdsSetPropertyData, whereas the SDK reads
                // the camera's current values.
                if (!s_properties.TryGetValue(inPropertyID, out value))
                    return ERR_PROPERTY_UNAVAILABLE;
                outPropertyData = Convert.ToUInt32(value);
            }
            return EDS_ERR_OK;
        }

        public static uint EdsGetDeviceInfo(IntPtr inCameraRef, out EdsDeviceInfo outDeviceInfo)
        {
            // Fixed here, even for a bad handle; the SDK reports the attached camera's own
            // subtype.
            outDeviceInfo = new EdsDeviceInfo { DeviceSubType = 1 };
            return IsCamera(inCameraRef) ? EDS_ERR_OK : ERR_INVALID_HANDLE;
        }

        public static uint EdsSetCapacity(IntPtr inCameraRef, EdsCapacity inCapacity)
        {
            // The capacity is ignored here; the SDK passes it to the camera so that it can count
            // the remaining shots.
            return CheckSession(inCameraRef);
        }

        public static uint EdsSetCameraStateEventHandler(IntPtr inCameraRef, uint inEvent, EdsStateEventHandler inStateEventHandler, IntPtr inContext)
        {
            return IsCamera(inCameraRef) ? EDS_ERR_OK : ERR_INVALID_HANDLE;
        }

        public static uint EdsSetObjectEventHandler(IntPtr inCameraRef, uint inEvent, EdsObjectEventHandler inObjectEventHandler, IntPtr inContext)
        {
            return IsCamera(inCameraRef) ? EDS_ERR_OK : ERR_INVALID_HANDLE;
        }

        public static uint EdsSetPropertyEventHandler(IntPtr inCameraRef, uint inEvent, EdsPropertyEventHandler inPropertyEventHandler, IntPtr inContext)
        {
            return IsCamera(inCameraRef) ? EDS_ERR_OK : ERR_INVALID_HANDLE;
        }

        private static bool IsCamera(IntPtr inRef)
        {
            return CameraAttached && inRef != IntPtr.Zero && inRef == s_camera;
        }

        private static uint CheckSession(IntPtr inCameraRef)
        {
            if (!IsCamera(inCameraRef))
                return ERR_INVALID_HANDLE;
            return inCameraRef == s_session ? EDS_ERR_OK : ERR_SESSION_NOT_OPEN;
        }
    }
}
