/*
 * Holds a crop selection for a single or a stereo (left/right) image and raises property-change
 * events for bound views. The left and right rectangles share one size: setting Width or Height
 * copies it into both rectangles, and setting a rectangle's width or height writes it back to the
 * shared value. The equality guard at the top of each setter stops these mutual updates from
 * recursing. Square mode keeps width and height equal, and switching stereo mode clears
 * IsCropDefined.
 */
using System;
using System.Windows;
using System.Waf.Applications;
using System.Waf.Foundation;


namespace Common.Tools
{
    public class CropViewModel : Model
    {
        public CropViewModel()
        {
            IsCropDefined = false;
            // The field defaults to false, so this assignment really runs the setter and raises
            // IsStereo; every new instance starts in stereo mode.
            IsStereo = true;
        }

        // Fields
        bool _isStereo = false;
	
        /// <summary>
        /// Per-rectangle positions are independent of each other and of Left/Top, while the sizes
        /// are mirrored through Width and Height.
        /// </summary>
        int _leftRectWidth = 0;
        int _leftRectLeft = 0;
        int _leftRectHeight = 0;
        int _leftRectTop = 0;

        int _rightRectWidth = 0;
        int _rightRectLeft = 0;
        int _rightRectHeight= 0;
        int _rightRectTop = 0;

        /// <summary>
        /// These offsets are only stored and raised; nothing in this class applies them to the
        /// rectangles.
        /// </summary>
        int _stereoHorizontalShift = 0;
        int _stereoVerticalShift = 0;

        int _left = 0;
        int _top = 0;
        int _width = 0;
        int _height = 0;

        bool _isCropDefined = false;
        bool _isSquareSize = false;

        // Properties
        public bool IsStereo
        {
            get { return _isStereo; }
            set
            {
                if(_isStereo == value) return;
                _isStereo = value;
                // Switching mode marks the crop undefined but leaves every rectangle and size
                // value as it was.
                IsCropDefined = false;
                RaisePropertyChanged("IsStereo");
            }
        }
        public int LeftRectWidth
        {
            get { return _leftRectWidth; }
            set
            {
                // This guard ends the cycle: setting LeftRectWidth to 50 sets Width to 50, which
                // sets RightRectWidth to 50 and then LeftRectWidth to 50, which returns here at
                // once.
                if(_leftRectWidth == value) return;
                _leftRectWidth = value;
                // Routing through Width keeps the right rectangle the same width as the left.
                Width = value;
                RaisePropertyChanged("LeftRectWidth");
            }
        }
        public int LeftRectLeft
        {
            get { return _leftRectLeft; }
            set
            {
                if(_leftRectLeft == value) return;
                _leftRectLeft = value;
                RaisePropertyChanged("LeftRectLeft");
            }
        }
        public int LeftRectHeight
        {
            get { return _leftRectHeight; }
            set
            {
                if(_leftRectHeight == value) return;
                _leftRectHeight = value;
                Height = value;
                RaisePropertyChanged("LeftRectHeight");
            }
        }
        public int LeftRectTop
        {
            get { return _leftRectTop; }
            set
            {
                if(_leftRectTop == value)return;
                _leftRectTop = value;
                RaisePropertyChanged("LeftRectTop");
            }
        }


        public int RightRectWidth
        {
            get { return _rightRectWidth; }
            set
            {
                if(_rightRectWidth == value)return;
                _rightRectWidth = value;
                // Writing the shared Width also updates the left rectangle, so both eyes keep the
                // same width.
                Width = value;
                RaisePropertyChanged("RightRectWidth");
            }
        }
        public int RightRectLeft
        {
            get { return _rightRectLeft; }
            set
            {
                if(_rightRectLeft == value)return;
                _rightRectLeft = value;
                RaisePropertyChanged("RightRectLeft");
            }
        }
        public int RightRectHeight
        {
            get { return _rightRectHeight; }
            set
            {
                if(_rightRectHeight == value)return;
                _rightRectHeight = value;
                Height = value;
                RaisePropertyChanged("RightRectHeight");
            }
        }
        public int RightRectTop
        {
            get { return _rightRectTop; }
            set
            {
                if(_rightRectTop == value) return;
                _rightRectTop = value;
                RaisePropertyChanged("RightRectTop");
            }
        }


        public int StereoHorizontalShift
        {
            get { return _stereoHorizontalShift; }
            set
            {
                if(_stereoHorizontalShift == value) return;
                _stereoHorizontalShift = value;
                RaisePropertyChanged("StereoHorizontalShift");
            }
        }
        public int StereoVerticalShift
        {
            get { return _stereoVerticalShift; }
            set
            {
                if(_stereoVerticalShift == value) return;
                _stereoVerticalShift = value;
                RaisePropertyChanged("StereoVerticalShift");
            }
        }

        public int Left
        {
            get { return _left; }
            set
            {
                if(_left == value) return;
                _left = value;
                RaisePropertyChanged("Left");
            }
        }

        public int Top
        {
            get { return _top; }
            set
            {
                if(_top == value) return;
                _top = value;
                RaisePropertyChanged("Top");
            }
        }

        public int Width
        {
            get { return _width; }
            set
            {
                if(_width == value) return;
                _width = value;
                // Both rectangles are updated before "Width" is raised, so their notifications
                // fire first.
                RightRectWidth = value;
                LeftRectWidth = value;

                // In square mode Height follows; its setter calls back into Width, which stops at
                // the equality guard.
                if(_isSquareSize)
                    Height = value;

                RaisePropertyChanged("Width");
            }
        }
        public int Height
        {
            get { return _height; }
            set
            {
                if(_height == value) return;
                _height = value;
                RightRectHeight = value;
                LeftRectHeight = value;

                if(_isSquareSize)
                        Width = value;

                RaisePropertyChanged("Height");
            }
        }

        public bool IsCropDefined
        {
            get { return _isCropDefined; }
            set
            {
                if(_isCropDefined == value) return;
                _isCropDefined = value;
                RaisePropertyChanged("IsCropDefined");
            }
        }

        public bool IsSquareSize
        {
            get { return _isSquareSize; }
            set
            {
                if(_isSquareSize == value) return;
                _isSquareSize = value;

                if(_isSquareSize)
                {
                    // The smaller side wins: with Width 80 and Height 60, Width becomes 60 and
                    // Height stays 60.
                    Width = Math.Min(Width, Height);
                    Height = Width;
                }
                RaisePropertyChanged("IsSquareSize");
            }
        }
    }
}
