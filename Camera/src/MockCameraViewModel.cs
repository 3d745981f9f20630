/*
 * A view model exported under the ICameraViewModel contract that wraps a MockCamera built from an
 * imported file dialog service. It mirrors the mock camera's JPEG stream into its own
 * JpegImageStream, so bindings see new frames through this view model's change notifications. It
 * also exposes commands that toggle the camera's depth-of-field preview and record which camera
 * property has focus.
 */
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Windows.Input;
using System.Waf.Applications;
using System.Waf.Applications.Services;
using Common.Composition;
using System.Waf.Foundation;
using System.Windows.Media.Imaging;
using Common.Tools;
using System.Windows;

namespace Camera
{
    /// <summary>
    /// MEF exports this class under the string contract name ICameraViewModel with ICameraViewModel
    /// as the exported type, so importers must ask for that name.
    /// </summary>
    [Export("ICameraViewModel", typeof(ICameraViewModel))]
    [DesignTimeExport(DesignTime = true)]
    public class MockCameraViewModel : Model, ICameraViewModel
    {
        #region Fields

        private MockCamera _mockCamera;

        private CameraProperties? _focusedItem;

        #endregion

        #region Constructors
        
        /// <summary>
        /// MEF builds the view model through this constructor and supplies the dialog service
        /// imported by the contract name IFileDialogService.
        /// </summary>
        [ImportingConstructor]
        public MockCameraViewModel([Import("IFileDialogService", typeof(IFileDialogService))] IFileDialogService fileDialogService)
        {
            _mockCamera = new MockCamera(fileDialogService);
            // Live view does nothing here, and the command ignores its parameter.
            LiveViewCommand = new DelegateCommand(EmptyCommand);
            // Any property change on the mock camera copies its current JPEG stream. The setter
            // raises a change only when the array reference differs.
            _mockCamera.PropertyChanged += delegate(object s, PropertyChangedEventArgs e)
            {
                JpegImageStream = _mockCamera.JpegImageStream;
            };
            // Camera and _mockCamera are one instance, so changes made through Camera reach the
            // object whose events refresh JpegImageStream.
            Camera = _mockCamera;
            // A parameter that is not a CameraProperties value clears the focus to null.
            SetPropertyFocusCommand = new DelegateCommand((p) => { FocusedItem = p as CameraProperties?; });
            // Each execution reads DoFPreview through Camera and writes back its negation, so
            // repeated runs alternate the flag.
            InvertDoFPreviewCommand = new DelegateCommand(() => Camera.DoFPreview = !Camera.DoFPreview);
        }

        #endregion

        #region Properties
                
        public IToolView View { get; set; }

        public bool IsWBMode { get; set; }

        public CameraProperties? FocusedItem
        {
            get
            {
                return _focusedItem;
            }
            set 
            {
                // Unlike JpegImageStream, this setter raises FocusedItem even when the new value
                // equals the old one.
                _focusedItem = value;
                RaisePropertyChanged("FocusedItem");
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Parameterless path for design-time creation; passes a null dialog service to MockCamera.
        /// </summary>
        public MockCameraViewModel()
            : this(null)
        {
        }

        /// <summary>
        /// Used as the no-op handler for LiveViewCommand.
        /// </summary>
        private void EmptyCommand(object parameter)
        {
        }

        #endregion

        #region ICameraViewModel Members

        public ICameraModel Camera { get; private set; }

        /// <summary>
        /// Always null here.
        /// </summary>
        public BitmapSource Image
        {
            get { return null; }
        }

        private byte[] _jpegImageStream;

        public byte[] JpegImageStream
        {
            get { return _jpegImageStream; }
            private set 
            {
                if (_jpegImageStream != value)
	            {
                    _jpegImageStream = value;
                    RaisePropertyChanged("JpegImageStream");
	            }
            }
        }

        public byte[] LiveViewImageStream { get; private set; }

        public ICollectionView ColorProfiles { get; private set; }

        public bool RotateImage180 { get; set; }        

        public ICommand LiveViewCommand { get; private set; }

        public ICommand SetCustomWBCommand { get; private set; }

        public ICollectionView CapturedPhotoCollection { get; set; }

        public ICommand LoadPresetCommand { get; private set; }

        public ICommand SavePresetCommand { get; private set; }
        
        public ICommand SetPropertyFocusCommand { get; private set; }

        public ICommand InvertDoFPreviewCommand { get; private set; }

        public ICommand PrepareShootingCommand { get; private set; }

        public bool IsLiveViewActive { get; set; }

        #endregion
    }
}
