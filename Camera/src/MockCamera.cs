/*
 * The picture is loaded once, in the constructor. After that, JpegImageStream cannot change from
 * outside, and both properties raise PropertyChanged only when the value differs.
 */
using System.IO;
using System.Waf.Applications.Services;
using System.Waf.Foundation;

namespace Camera
{
    /// <summary>
    /// The camera used when none is attached (design time): its picture is the JPEG file picked
    /// through the dialog service, none without a service.
    /// </summary>
    public class MockCamera : Model, ICameraModel
    {
        private byte[] _jpegImageStream;
        private bool _doFPreview;

        public MockCamera(IFileDialogService fileDialogService)
        {
            if (fileDialogService == null)
                return;

            // The dialog is shown from the constructor and its result is awaited, so building the
            // camera waits until the dialog closes.
            FileDialogResult result = fileDialogService.ShowOpenFileDialog(new FileType("JPEG picture", ".jpg"));
            // A null or invalid result leaves JpegImageStream null and raises no notification.
            if (result != null && result.IsValid)
                JpegImageStream = File.ReadAllBytes(result.FileName);
        }

        public byte[] JpegImageStream
        {
            get { return _jpegImageStream; }
            private set
            {
                // Compares references, so a new array with the same bytes still notifies.
                if (_jpegImageStream != value)
                {
                    _jpegImageStream = value;
                    RaisePropertyChanged("JpegImageStream");
                }
            }
        }

        public bool DoFPreview
        {
            get { return _doFPreview; }
            set
            {
                if (_doFPreview != value)
                {
                    _doFPreview = value;
                    RaisePropertyChanged("DoFPreview");
                }
            }
        }
    }
}
