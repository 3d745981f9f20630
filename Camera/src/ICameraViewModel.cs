/*
 * Apart from RotateImage180, CapturedPhotoCollection and IsLiveViewActive, every member is
 * read-only, so a view changes state through the commands.
 */
using System.ComponentModel;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace Camera
{
    /// <summary>
    /// What a camera view binds to: the camera, its pictures and its commands.
    /// </summary>
    public interface ICameraViewModel
    {
        /// <summary>
        /// Read-only, yet its DoFPreview can still be switched through the returned model.
        /// </summary>
        ICameraModel Camera { get; }
        BitmapSource Image { get; }
        byte[] JpegImageStream { get; }
        byte[] LiveViewImageStream { get; }
        ICollectionView ColorProfiles { get; }
        bool RotateImage180 { get; set; }
        ICommand LiveViewCommand { get; }
        ICommand SetCustomWBCommand { get; }
        ICollectionView CapturedPhotoCollection { get; set; }
        ICommand LoadPresetCommand { get; }
        ICommand SavePresetCommand { get; }
        ICommand SetPropertyFocusCommand { get; }
        ICommand InvertDoFPreviewCommand { get; }
        ICommand PrepareShootingCommand { get; }
        bool IsLiveViewActive { get; set; }
    }
}
