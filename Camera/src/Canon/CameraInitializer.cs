/*
 * Connects to the first camera the Canon SDK reports and prepares it for use. ConnectToCamera runs
 * the steps in order: GetCameraPtr gets a raw camera pointer, which is wrapped in a CanonRef; then
 * SetEventHandlers, EdsOpenSession, the advanced-mode property write and SetSaveDevice run. Each
 * step logs through Trace and returns false on failure, which skips the steps after it. The three
 * handler properties should be assigned before connecting, since SetEventHandlers reads them.
 */
using System;
using EDSDKLib;
using System.Diagnostics;

namespace Camera.Canon
{
	internal class CameraInitializer
	{
		const uint CANON_ADVANCED_MODE_PROPERTY = 16777216; // 0x01000000;
		const int CANON_ADVANCED_MODE_PARAMETER = 8929;
		const uint CANON_ADVANCED_MODE_VALUE = 3155;

		public EDSDK.EdsStateEventHandler StateEventHandler { get; set; }
		public EDSDK.EdsObjectEventHandler ObjectEventHandler { get; set; }
		public EDSDK.EdsPropertyEventHandler PropertyEventHandler { get; set; }

		/// <summary>
		/// Returns true with the camera at index 0 when the list holds at least one camera; any
		/// other cameras are ignored.
		/// </summary>
		bool GetCameraPtr(out IntPtr cameraPtr)
		{
			cameraPtr = IntPtr.Zero;
			IntPtr cameraList;
			uint errorCode = EDSDK.EdsGetCameraList(out cameraList);

			IntPtr camera = IntPtr.Zero;
			// The list is wrapped before the error check so the using block disposes it on every
			// path, including the early returns.
			using (var cameraListRef = new CanonRef(cameraList))
			{
				if (errorCode != EDSDK.EDS_ERR_OK)
					return false;

				int countNum;
				errorCode = EDSDK.EdsGetChildCount(cameraListRef.Ref, out countNum);
				if (errorCode != EDSDK.EDS_ERR_OK)
					return false;

				if (countNum < 1)
					return false;

				errorCode = EDSDK.EdsGetChildAtIndex(cameraListRef.Ref, 0, out camera);
			}

			// If a pointer came back despite an error code, it is released here, so the caller
			// only receives a camera on success.
			if (errorCode != EDSDK.EDS_ERR_OK || camera == IntPtr.Zero)
			{
				Trace.WriteLine("Error connecting camera");
				if (camera != IntPtr.Zero)
					EDSDK.EdsRelease(camera);
				return false;
			}
			cameraPtr = camera;
			return true;
		}

		bool InitializeCamera(CanonRef camera)
		{
			if (!SetEventHandlers(camera))
				return false;

			return true;
		}

		/// <summary>
		/// Once a camera is found, cameraRef keeps it even when a later step returns false.
		/// </summary>
		public bool ConnectToCamera(out CanonRef cameraRef)
		{
			cameraRef = new CanonRef();
			IntPtr cameraPtr;
			if (!GetCameraPtr(out cameraPtr))
				return false;
			cameraRef = new CanonRef(cameraPtr);
			if (!SetEventHandlers(cameraRef))
				return false;

			if (EDSDK.EdsOpenSession(cameraRef.Ref) != EDSDK.EDS_ERR_OK)
			{
				Trace.WriteLine("Can't open camera session");
				return false;
			}

			uint value = CANON_ADVANCED_MODE_VALUE;
			if (EDSDK.EdsSetPropertyData(cameraRef.Ref,
				CANON_ADVANCED_MODE_PROPERTY, CANON_ADVANCED_MODE_PARAMETER, sizeof(uint), value) != EDSDK.EDS_ERR_OK)
			{
				Trace.WriteLine("Can't start canon magic");
				return false;
			}

			if (!SetSaveDevice(cameraRef))
				return false;

			return true;
		}

		static bool SetSaveDevice(CanonRef cameraRef)
		{
			uint value = 2;
			if (EDSDK.EdsSetPropertyData(cameraRef.Ref, EDSDK.PropID_SaveTo, 0, sizeof(uint), value) != EDSDK.EDS_ERR_OK)
			{
				Trace.WriteLine("Can't set PC as save host");
				return false;
			}

			EDSDK.EdsDeviceInfo deviceInfo;
			if (EDSDK.EdsGetDeviceInfo(cameraRef.Ref, out deviceInfo) != EDSDK.EDS_ERR_OK)
			{
				Trace.WriteLine("Can't get device type");
				return false;
			}

			// Capacity is only set when the device sub-type is nonzero; it reports int.MaxValue
			// free clusters of 4096 bytes each.
			if (deviceInfo.DeviceSubType != 0)
			{
				var capacity = new EDSDK.EdsCapacity { NumberOfFreeClusters = int.MaxValue,
													   BytesPerSector = 0x1000,
													   Reset = 1 };
				EDSDK.EdsSetCapacity(cameraRef.Ref, capacity);
			}

			return true;
		}

		private bool SetEventHandlers(CanonRef cameraRef)
		{
			// Each registration runs only if the one before it succeeded, so one message covers a
			// failure in any of the three.
			uint errorCode = EDSDK.EdsSetCameraStateEventHandler(cameraRef.Ref,
												EDSDK.StateEvent_All,
												StateEventHandler, IntPtr.Zero);
			if (errorCode == EDSDK.EDS_ERR_OK)
				errorCode = EDSDK.EdsSetObjectEventHandler(cameraRef.Ref,
												EDSDK.ObjectEvent_All,
												ObjectEventHandler, IntPtr.Zero);
			if (errorCode == EDSDK.EDS_ERR_OK)
				errorCode = EDSDK.EdsSetPropertyEventHandler(cameraRef.Ref,
												EDSDK.PropertyEvent_All,
												PropertyEventHandler, IntPtr.Zero);
			if (errorCode != EDSDK.EDS_ERR_OK)
			{
				Trace.WriteLine("Can't set camera events handlers");
				return false;
			}
			return true;
		}
	}
}
