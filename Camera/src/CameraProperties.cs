namespace Camera
{
    /// <summary>
    /// The adjustable camera properties, as CameraPreset holds them, that a view can focus.
    /// </summary>
    public enum CameraProperties
    {
        Exposure,
        Aperture,
        WhiteBalance,
        ColorTemperature,
        ISOSpeed,
        ImageQuality,
    }
}
