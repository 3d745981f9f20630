namespace Camera
{
    /// <summary>
    /// The camera as its view model drives it.
    /// </summary>
    public interface ICameraModel
    {
        /// <summary>
        /// Depth-of-field preview on or off.
        /// </summary>
        bool DoFPreview { get; set; }
    }
}
