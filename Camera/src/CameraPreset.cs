/*
 * Holds one camera preset as a serializable value type: a version, a Guid, unsigned camera
 * settings, white-balance coefficient bytes and a color profile name.
 */
using System;

namespace Camera
{
    [Serializable]
    public struct CameraPreset
    {
		#region Public Properties

		public int Version
		{
			get;
			set;
		}

		public Guid ID
		{
			get;
			set;
		}

        public uint Exposure
		{
			get;
			set;
		}

        public uint Aperture
		{
			get;
			set;
		}

        public uint WhiteBalance
		{
			get;
			set;
		}

        public uint ColorTemperature
		{
			get;
			set;
		}

        public uint ISOSpeed
		{
			get;
			set;
		}

		public uint ImageQuality
		{
			get;
			set;
		}

		public uint Mode
		{
			get;
			set;
		}

		/// <summary>
		/// Copying the struct copies only this array reference, so every copy shares the same
		/// coefficient bytes.
		/// </summary>
		public byte[] WBCoeffs
		{
            get;
            set;
		}

		public string ColorProfileName
		{
			get;
			set;
		}

		#endregion
	}
}
