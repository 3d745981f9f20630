/*
 * Lets the user draw a crop rectangle over the adorned image and then resize or move it. It
 * handles one rectangle, or in stereo mode a left and right pair kept the same size. Mouse down
 * picks the rectangle slot and enters draw mode, each mouse move rebuilds the rectangle from the
 * drag start, and mouse up switches to edit mode. In edit mode nine thumbs per rectangle feed
 * their drag deltas into HandleThumb through per-thumb weight tuples. Rectangles are stored in
 * image units (adorner position divided by zoom) and multiplied by zoom again for drawing and
 * thumb layout. Every edit is written back to the CropViewModel as rounded integers, with
 * _reactChanges cleared so the view model's PropertyChanged handler does not feed those writes
 * back into the rectangles.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using Common.Tools;

namespace UIElements.Tools
{
    public class CropAdorner : Adorner, IToolAdorner
    {

        #region fields

        /// <summary>
        /// Gate for the view model PropertyChanged handler. It starts false and becomes true only
        /// at the end of HandleThumb, UpdateDrawingRect or a committing mouse up. External view
        /// model changes are therefore ignored until the user has edited once, and the adorner's
        /// own writes in between are ignored too.
        /// </summary>
        private bool _reactChanges;
        /// <summary>
        /// Crop rectangles in image units, indexed by MONO_RECT, LEFT_RECT and RIGHT_RECT; mono
        /// mode draws and edits only slot 0, stereo mode only slots 1 and 2.
        /// </summary>
        private Rect[] _cropRectangles;
        CropViewModel _cropViewModel;

        /// <summary>
        /// Each thumb array is indexed like _cropRectangles, and each thumb's Tag holds that same
        /// index so the shared drag handlers know which rectangle to change.
        /// </summary>
        readonly CropThumb[] topLeft;
        private CropThumb[] topRight;
        private CropThumb[] bottomLeft;
        private CropThumb[] bottomRight;

        private Thumb[] left;
        private Thumb[] right;
        private Thumb[] top;
        private Thumb[] bottom;

        private Thumb[] all;

        /// <summary>
        /// Image bounds in image units, recomputed at the start of every HandleThumb call from the
        /// adorned element's desired size divided by zoom.
        /// </summary>
        private double m_dMaxWidth;
        private double m_dMaxHeight;

        /// <summary>
        /// Holds all 27 thumbs (nine per slot); VisualChildrenCount and GetVisualChild expose this
        /// collection so WPF arranges, renders and hit-tests the thumbs.
        /// </summary>
        VisualCollection visualChildren;

        /// <summary>
        /// True in edit mode (rectangle committed, thumbs shown); false in draw mode, where a mouse
        /// drag creates a new rectangle and thumb positioning is skipped.
        /// </summary>
        bool bCropRectangleSet;
        /// <summary>
        /// Rectangle built by the current drawing drag, copied into the current slot on mouse up.
        /// </summary>
        Rect rectPossibleCrop;
        /// <summary>
        /// Where the drawing drag began, converted to image units in AdornerMouseDown so
        /// UpdateDrawingRect can compare it with converted mouse positions.
        /// </summary>
        Point startDrag;

        private const int RECTANGLES_COUNT = 3;
        private const int MONO_RECT= 0;
        private const int LEFT_RECT = 1;
        private const int RIGHT_RECT = 2;

        /// <summary>
        /// Slot chosen at mouse down; drawing, the mouse-up commit and SetStereoPair all start from
        /// this slot.
        /// </summary>
        private int _currentCropRect;
        #endregion

        #region window from which crop operation is called
        /// <summary>
        /// Here a code duplication
        /// </summary>
        /// <param name="drcL">drc are adorners whoch are repsponsible for each of sizes of rectangle (Left, Top, Width, Height)</param>
        private void HandleThumb(double drcL, double drcT, double drcW, double drcH, double dx, double dy, bool bKeepSize, int rectNumber)
        {
            // The nine thumb handlers all call this method with weights saying how dx moves Left
            // and changes Width and how dy moves Top and changes Height. For example, the left
            // edge passes (1, 0, -1, 0), so dragging it 5 to the right adds 5 to Left and removes
            // 5 from Width, keeping the right edge fixed. bKeepSize marks the move thumb, which
            // shifts the rectangle without resizing it.
            m_dMaxWidth = this.AdornedElement.DesiredSize.Width / zoom;
            m_dMaxHeight = this.AdornedElement.DesiredSize.Height / zoom;
            Rect cropRect = _cropRectangles[rectNumber];

            // In square mode the larger of the two deltas drives both axes. When the Width and
            // Height weights differ in sign, the driven axis's weights are flipped so that Width and
            // Height change by the same amount.
            if (_cropViewModel != null && _cropViewModel.IsSquareSize && !bKeepSize)
            {
                // True when |dx| is the larger delta, ties included. Example for the other branch:
                // bottom-left (1, 0, -1, 1) with dx = -2 and dy = 6 sets dx to 6 and flips the
                // Left and Width weights to -1 and 1. Left then drops by 6 while Width and Height
                // both grow by 6, so the top-right corner stays put.
                if (Math.Abs(Math.Max(Math.Abs(dx), Math.Abs(dy)) - Math.Abs(dx)) < 1e-5)
                {
                    dy = dx;
                    // Top is flipped together with Height below, so the anchored corner stays
                    // fixed: for top-right (0, 1, 1, -1) Top moves up as Height grows.
                    if (drcW * drcH < 0)
                    {
                        drcT = (-drcT);
                    }
                    if (drcW * drcH < 0)
                    {
                        drcH = -drcH;
                    }
                }
                else
                {
                    dx = dy;
                    if (drcW * drcH < 0)
                    {
                        drcL = (-drcL);
                    }
                    if (drcW * drcH < 0)
                    {
                        drcW = (-drcW);
                    }
                }

            }

            // Deltas arrive in adorner units; dividing by zoom puts them in the image units of
            // _cropRectangles, e.g. a 10 px drag at zoom 2 moves the rectangle 5 image pixels.
            dx = dx / zoom;
            dy = dy / zoom;
            // When a stereo rectangle is moved, Shift restricts the move to horizontal and Control
            // to vertical; the same keys decide below which stereo shift gets recorded.
            if (_cropViewModel.IsStereo & bKeepSize)
            {
                if ((Keyboard.Modifiers & ModifierKeys.Shift) > 0)
                {
                    dy = 0;
                }
                if ((Keyboard.Modifiers & ModifierKeys.Control) > 0)
                {
                    dx = 0;
                }
            }

            // Stops an edge from crossing the opposite edge by cutting the delta so the size
            // becomes exactly zero. Example: Width 10, left edge (drcW = -1) and dx = 15 give 10 -
            // 15 < 0, so dx becomes 10, Left grows by 10 and Width ends at 0.
            if (cropRect.Width + (drcW * dx) < 0)
            {
                dx = -cropRect.Width / drcW;
            }
            if (cropRect.Height + (drcH * dy) < 0)
            {
                dy = -cropRect.Height / drcH;
            }

            if (!bKeepSize)
            {
                cropRect = new Rect(
                    cropRect.Left + drcL * dx,
                    cropRect.Top + drcT * dy,
                    cropRect.Width + drcW * dx,
                    cropRect.Height + drcH * dy

                );
                // Clips the resized rectangle to the image, so any part dragged past an image
                // border is cut off rather than the rectangle being shifted back.
                cropRect.Intersect(new Rect(0, 0, m_dMaxWidth, m_dMaxHeight));
            }
            else
            {
                
                // A move keeps the size and clamps the position so the whole rectangle stays
                // inside the image. Example: image width 400, Width 100, Left 280 and dx 50 give
                // 330, which is pulled back to 400 - 100 = 300.
                var newLeft = cropRect.Left + drcL * dx;
                var newTop = cropRect.Top + drcT * dy;

                if (newLeft < 0)
                {
                    newLeft = 0;
                }
                if (newLeft + cropRect.Width > m_dMaxWidth)
                {
                    newLeft = m_dMaxWidth - cropRect.Width;
                }

                if (newTop < 0)
                {
                    newTop = 0;
                }
                if (newTop + cropRect.Height > m_dMaxHeight)
                {
                    newTop = m_dMaxHeight - cropRect.Height;
                }
                
                cropRect = new Rect(
                    newLeft,
                    newTop,
                    cropRect.Width + drcW * dx,
                    cropRect.Height + drcH * dy
                );
                    
                   
                    
            }
            _cropRectangles[rectNumber] = cropRect;
            // Cleared so the view model writes below do not trigger the PropertyChanged handler,
            // which would rebuild every slot from the view model's rounded values.
            _reactChanges = false;
            if (_cropViewModel.IsStereo)
            {
                // With Shift, the dragged stereo rectangle moves alone: the difference of the two
                // rounded Left values becomes the stored horizontal shift, so SetStereoPair leaves
                // the partner in place. Example: the left rectangle moved to Left 50 while the
                // right one sits at 250 gives shift = -200 and StereoHorizontalShift = 200, and
                // the right one is recomputed at 50 + 200 = 250.
                if (bKeepSize & (Keyboard.Modifiers & ModifierKeys.Shift) > 0)
                {

                    int cmpRectInd = rectNumber == LEFT_RECT ? RIGHT_RECT : LEFT_RECT;
                    int shift = (int)(_cropRectangles[rectNumber].Left + 0.5) - (int)(_cropRectangles[cmpRectInd].Left + 0.5);

                    if (rectNumber == LEFT_RECT)
                    {
                        _cropViewModel.StereoHorizontalShift = -shift;
                    }
                    else
                    {
                        _cropViewModel.StereoHorizontalShift = shift;
                    }
                }
                // With Control, the same happens vertically: the difference of the rounded Top
                // values becomes StereoVerticalShift, sign-adjusted for the left rectangle.
                if (bKeepSize & (Keyboard.Modifiers & ModifierKeys.Control) > 0)
                {

                    int cmpRectInd = rectNumber == LEFT_RECT ? RIGHT_RECT : LEFT_RECT;
                    int shift = (int)(_cropRectangles[rectNumber].Top + 0.5) - (int)(_cropRectangles[cmpRectInd].Top + 0.5);

                    if (rectNumber == LEFT_RECT)
                    {
                        _cropViewModel.StereoVerticalShift = -shift;
                    }
                    else
                    {
                        _cropViewModel.StereoVerticalShift = shift;
                    }
                }
                // Without a modifier the stored shifts are unchanged, so the partner follows the
                // dragged rectangle and takes on its new size.
                SetStereoPair(rectNumber);

            }


            if (_cropViewModel != null)
            {
                if (!_cropViewModel.IsStereo)
                {
                    // Adding 0.5 before the int cast rounds non-negative values to the nearest
                    // integer, e.g. 12.5 becomes 13 and 12.49 becomes 12.
                    _cropViewModel.Left = (int)(cropRect.X + 0.5);
                    _cropViewModel.Top = (int)(cropRect.Y + 0.5);
                    _cropViewModel.Height = (int)(cropRect.Height + 0.5);
                    _cropViewModel.Width = (int)(cropRect.Width + 0.5);
                }
                else
                {
                    // Both rectangles are written because SetStereoPair may have moved or resized
                    // the partner.
                    _cropViewModel.LeftRectLeft = (int)(_cropRectangles[LEFT_RECT].Left + 0.5);
                    _cropViewModel.LeftRectTop = (int)(_cropRectangles[LEFT_RECT].Top + 0.5);
                    _cropViewModel.LeftRectWidth = (int)(_cropRectangles[LEFT_RECT].Width + 0.5);
                    _cropViewModel.LeftRectHeight = (int)(_cropRectangles[LEFT_RECT].Height + 0.5);

                    _cropViewModel.RightRectLeft = (int)(_cropRectangles[RIGHT_RECT].Left + 0.5);
                    _cropViewModel.RightRectTop = (int)(_cropRectangles[RIGHT_RECT].Top + 0.5);
                    _cropViewModel.RightRectWidth = (int)(_cropRectangles[RIGHT_RECT].Width + 0.5);
                    _cropViewModel.RightRectHeight = (int)(_cropRectangles[RIGHT_RECT].Height + 0.5);

                    _cropViewModel.IsCropDefined = true;
                }
            }

            _reactChanges = true;
            // Re-arranges the thumbs around the changed rectangle; InvalidateVisual then redraws
            // the dark area and outlines through OnRender.
            SetThumbsPos();

            this.InvalidateVisual();

        }

        private void HandleBottomLeft(object sender, DragDeltaEventArgs args)
        {
            Thumb      hitThumb   = sender as Thumb;
            if (sender is CropThumb)
            {
                // Bottom-left corner: dx moves Left and shrinks Width by the same amount, and dy
                // grows Height, so the top-right corner stays fixed.
                HandleThumb(
                    1, 0, -1, 1,
                    args.HorizontalChange, args.VerticalChange,
                    false, (int)hitThumb.Tag
                );

            }
        }

        private void HandleBottomRight(object sender, DragDeltaEventArgs args)
        {
            Thumb      hitThumb   = sender as Thumb;
            if (sender is CropThumb)
            {
                // Bottom-right corner: dx and dy only grow Width and Height, so the top-left
                // corner stays fixed.
                HandleThumb(
                   0, 0, 1, 1,
                   args.HorizontalChange, args.VerticalChange,
                   false, (int)hitThumb.Tag
               );
            }
        }

        private void HandleTopRight(object sender, DragDeltaEventArgs args)
        {
            Thumb      hitThumb   = sender as Thumb;
            if (sender is CropThumb)
            {
                // Top-right corner: dx grows Width, and dy moves Top while shrinking Height, so
                // the bottom-left corner stays fixed.
                HandleThumb(
                    0, 1, 1, -1,
                    args.HorizontalChange, args.VerticalChange,
                    false, (int)hitThumb.Tag
                );
            }
        }

        private void HandleTopLeft(object sender, DragDeltaEventArgs args)
        {
            Thumb      hitThumb   = sender as Thumb;
            if (sender is CropThumb)
            {
                // Top-left corner: dx and dy move Left and Top and shrink Width and Height, so the
                // bottom-right corner stays fixed.
                HandleThumb(
                    1, 1, -1, -1,
                    args.HorizontalChange, args.VerticalChange,
                    false, (int)hitThumb.Tag
                );
            }
        }

        private void HandleTop(object sender, DragDeltaEventArgs args)
        {
            Thumb      hitThumb   = sender as Thumb;
            if (sender is Thumb)
            {
                // Top edge: only Top and Height change; the zero weights make dx have no effect.
                HandleThumb(
                   0, 1, 0, -1,
                   args.HorizontalChange, args.VerticalChange,
                   false, (int)hitThumb.Tag
               );
            }

        }

        private void HandleLeft(object sender, DragDeltaEventArgs args)
        {
            Thumb      hitThumb   = sender as Thumb;
            if (sender is Thumb)
            {

                // Left edge: Left moves and Width shrinks so the right edge stays fixed; dy has no
                // effect.
                HandleThumb(
                   1, 0, -1, 0,
                   args.HorizontalChange, args.VerticalChange,
                   false, (int)hitThumb.Tag
               );
            }

        }

        private void HandleRight(object sender, DragDeltaEventArgs args)
        {
            Thumb      hitThumb   = sender as Thumb;
            if (sender is Thumb)
            {

                // Right edge: dx changes only Width.
                HandleThumb(
                    0, 0, 1, 0,
                    args.HorizontalChange, args.VerticalChange,
                    false, (int)hitThumb.Tag
                );
            }
        }

        private void HandleBottom(object sender, DragDeltaEventArgs args)
        {
            Thumb      hitThumb   = sender as Thumb;
            if (sender is Thumb)
            {
                // Bottom edge: dy changes only Height.
                HandleThumb(
                    0, 0, 0, 1,
                    args.HorizontalChange, args.VerticalChange,
                    false, (int)hitThumb.Tag
                );
            }
        }

        private void HandleAll(object sender, DragDeltaEventArgs args)
        {
            Thumb      hitThumb   = sender as Thumb;
            if (sender is Thumb)
            {
                
                // Move thumb: Left and Top follow the drag, while zero size weights and bKeepSize
                // = true keep the size and switch HandleThumb to position clamping.
                HandleThumb(1, 1, 0, 0,
                    args.HorizontalChange, args.VerticalChange,
                    true, (int)hitThumb.Tag
               );
            }

        }
        #endregion

        #region IToolAdorner interface: input parameters, notifications on state chage
        public IImageVisualizer Visualizer { private get; set; }

        /// <summary>
        /// Adorner pixels per image pixel: mouse positions and deltas are divided by it, and stored
        /// rectangles are multiplied by it for drawing.
        /// </summary>
        public double zoom
        {
             get;
             set;
        }

        public bool SetZoomLevel(double in_dZoom)
        {
            // Values within 1e-5 of zero are rejected with false, since every mouse position and
            // delta is divided by zoom.
            if(Math.Abs(in_dZoom) > 1e-5)
            {
                zoom = in_dZoom;
                return true;
            }
            return false;
        }

        public bool ImageUpdated(BitmapSource image, bool isMainImage)
        {
            // Image changes need no work in this adorner; the call reports true whatever the
            // arguments.
            return true;
        }
        #endregion

        #region draw rect pens, brushes

        private Pen _blackPen = new Pen(Brushes.Black, 1);
        /// <summary>
        /// _crossPen is white at alpha 100 of 255 and _crossBrush is black at alpha 50; DrawRect
        /// uses both for the centre cross.
        /// </summary>
        private Pen _crossPen = new Pen(new SolidColorBrush(Color.FromArgb(100, 255, 255, 255)), 1);
        private Brush _crossBrush = new SolidColorBrush(Color.FromArgb(50, 0, 0, 0));


        #endregion


        public CropAdorner(UIElement adornedElement, object dataContext):
            base(adornedElement)
        {
            // Snapping to device pixels plus aliased edges keeps the 1 px outlines and thumb
            // borders sharp instead of blurred across two pixels.
            this.SnapsToDevicePixels = true;

            VisualEdgeMode = EdgeMode.Aliased;
            // Starts at 1 so image and adorner units coincide until SetZoomLevel is called.
            zoom = 1;
            bCropRectangleSet = false;
            _cropRectangles = new Rect[RECTANGLES_COUNT];

            // A dataContext of any other type leaves this null, and OnInitialized then neither
            // subscribes to changes nor loads a rectangle.
            _cropViewModel = dataContext as CropViewModel;

            this.MouseLeftButtonDown +=new MouseButtonEventHandler(AdornerMouseDown);
            this.MouseLeftButtonUp += new MouseButtonEventHandler(AdornerMouseUp);
            this.MouseMove += new MouseEventHandler(AdornerMouseMove);
            // Focusable lets the Keyboard.Focus calls in the mouse handlers take effect, so
            // KeyDown is routed to AdornerKeyDown.
            this.Focusable = true;
            this.KeyDown += new KeyEventHandler(AdornerKeyDown);



            // Parents the thumbs to this adorner; BuildSideAdorner and BuildAdornerCorner add each
            // new thumb here.
            visualChildren = new VisualCollection(this);

            all = new Thumb[RECTANGLES_COUNT];
            left = new Thumb[RECTANGLES_COUNT];
            right = new Thumb[RECTANGLES_COUNT];
            top = new Thumb[RECTANGLES_COUNT];
            bottom = new Thumb[RECTANGLES_COUNT];
            topLeft = new CropThumb[RECTANGLES_COUNT];
            topRight = new CropThumb[RECTANGLES_COUNT];
            bottomLeft = new CropThumb[RECTANGLES_COUNT];
            bottomRight = new CropThumb[RECTANGLES_COUNT];

            // All three slots get thumbs in both modes. The corners are added after the side and
            // move thumbs, so they render above them and receive the click where they overlap.
            for (int rectInd = 0; rectInd < RECTANGLES_COUNT; rectInd++)
            {
                BuildSideAdorner(ref all[rectInd], Cursors.SizeAll);
                BuildSideAdorner(ref left[rectInd], Cursors.SizeWE);
                BuildSideAdorner(ref right[rectInd], Cursors.SizeWE);
                BuildSideAdorner(ref top[rectInd], Cursors.SizeNS);
                BuildSideAdorner(ref bottom[rectInd], Cursors.SizeNS);

                BuildAdornerCorner(ref topLeft[rectInd], Cursors.SizeNWSE);
                BuildAdornerCorner(ref topRight[rectInd], Cursors.SizeNESW);
                BuildAdornerCorner(ref bottomLeft[rectInd], Cursors.SizeNESW);
                BuildAdornerCorner(ref bottomRight[rectInd], Cursors.SizeNWSE);

                bottomLeft[rectInd].DragDelta += new DragDeltaEventHandler(HandleBottomLeft);
                bottomRight[rectInd].DragDelta += new DragDeltaEventHandler(HandleBottomRight);
                topLeft[rectInd].DragDelta += new DragDeltaEventHandler(HandleTopLeft);
                topRight[rectInd].DragDelta += new DragDeltaEventHandler(HandleTopRight);

                top[rectInd].DragDelta += new DragDeltaEventHandler(HandleTop);
                bottom[rectInd].DragDelta += new DragDeltaEventHandler(HandleBottom);
                right[rectInd].DragDelta += new DragDeltaEventHandler(HandleRight);
                left[rectInd].DragDelta += new DragDeltaEventHandler(HandleLeft);
                all[rectInd].DragDelta += new DragDeltaEventHandler(HandleAll);

                // The slot index is boxed into Tag; the handlers unbox it with (int) before
                // passing it to HandleThumb.
                bottomLeft[rectInd].Tag = rectInd;
                bottomRight[rectInd].Tag = rectInd;
                topLeft[rectInd].Tag = rectInd;
                topRight[rectInd].Tag =rectInd;
                top[rectInd].Tag = rectInd;
                bottom[rectInd].Tag = rectInd;
                right[rectInd].Tag = rectInd;
                left[rectInd].Tag = rectInd;
                all[rectInd].Tag = rectInd;
            }
        }
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            if (_cropViewModel == null)
            {
                return;
            }
            _cropViewModel.PropertyChanged += (s, ev) =>
                {
                    // Only geometry and IsCropDefined changes trigger a rebuild; other properties,
                    // such as the stereo shifts, are ignored here.
                    var cropParams = new List<string>() { "Left", "Top", "Width", "Height", "IsCropDefined" };

                    if (_reactChanges && cropParams.Any(p => ev.PropertyName == p))
                    {
                        // All three slots are rebuilt whichever property changed, so mono and
                        // stereo values both track the view model.
                        _cropRectangles[MONO_RECT] = new Rect(_cropViewModel.Left, _cropViewModel.Top, _cropViewModel.Width, _cropViewModel.Height);

                        _cropRectangles[LEFT_RECT] = new Rect(
                            _cropViewModel.LeftRectLeft,
                            _cropViewModel.LeftRectTop,
                            _cropViewModel.LeftRectWidth,
                            _cropViewModel.LeftRectHeight);

                        _cropRectangles[RIGHT_RECT] = new Rect(
                            _cropViewModel.RightRectLeft,
                            _cropViewModel.RightRectTop,
                            _cropViewModel.RightRectWidth,
                            _cropViewModel.RightRectHeight);
                        // IsCropDefined turning false returns the adorner to draw mode and hides
                        // every thumb; turning true only rebuilds the rectangles.
                        if (ev.PropertyName == "IsCropDefined")
                        {
                            if ( !_cropViewModel.IsCropDefined)
                            {
                                ShowAdorners(false);
                                bCropRectangleSet = false;
                            }
                        }
                        SetThumbsPos();
                        InvalidateVisual();
                    }
                };
            //load existing rectangle
            if ( !_cropViewModel.IsCropDefined)
            {
                return;
            }
            // Loads only the slots used by the current mode, then enters edit mode directly, so a
            // saved crop appears with thumbs without being redrawn.
            if (_cropViewModel.IsStereo)
            {
                _cropRectangles[LEFT_RECT] = new Rect(
                    _cropViewModel.LeftRectLeft,
                    _cropViewModel.LeftRectTop,
                    _cropViewModel.LeftRectWidth,
                    _cropViewModel.LeftRectHeight);
                _cropRectangles[RIGHT_RECT] = new Rect(
                    _cropViewModel.RightRectLeft,
                    _cropViewModel.RightRectTop,
                    _cropViewModel.RightRectWidth,
                    _cropViewModel.RightRectHeight);
            }
            else
            {
                _cropRectangles[MONO_RECT] = new Rect(
                    _cropViewModel.Left,
                    _cropViewModel.Top,
                    _cropViewModel.Width,
                    _cropViewModel.Height);
            }
            StartCropEdit();

        }
        
        private void ShowAdorners(bool in_bShow)
        {
            Visibility show = Visibility.Hidden;
            if (in_bShow)
            {
                show = Visibility.Visible;
            }
            // Only the active mode's slots are shown, while hiding covers all three, so thumbs
            // from the other mode never remain visible after a mode switch.
            int[] rectIndicies = _cropViewModel.IsStereo ? new int[] { LEFT_RECT, RIGHT_RECT } : new int[] { MONO_RECT };
            if (!in_bShow)
            {
                rectIndicies = new int[] { MONO_RECT, LEFT_RECT, RIGHT_RECT };
            }
            foreach (int rectInd in rectIndicies)
            {
                bottomLeft[rectInd].Visibility = show;
                bottomRight[rectInd].Visibility = show;
                topLeft[rectInd].Visibility = show;
                topRight[rectInd].Visibility = show;
                top[rectInd].Visibility = show;
                bottom[rectInd].Visibility = show;
                right[rectInd].Visibility = show;
                left[rectInd].Visibility = show;
                all[rectInd].Visibility = show;
            }
        }


        private void AdornerKeyDown(object sender, KeyEventArgs e)
        {
            // Pressing Shift during a drawing drag reapplies the square constraint immediately at
            // the current mouse position, without waiting for the next move.
            if (e.Key == Key.LeftShift || e.Key == Key.RightShift)
            {
                if (this.IsMouseCaptured)
                {
                    UpdateDrawingRect(Mouse.GetPosition(this));
                    e.Handled = true;
                }

            }
            // In edit mode Enter is marked handled so it does not bubble to elements above the
            // adorner.
            if (e.Key == Key.Return && bCropRectangleSet)
            {
                e.Handled = true;
            }
        }

        private void AdornerMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Focus is taken so Shift and Enter presses reach AdornerKeyDown.
            Keyboard.Focus(this);
            startDrag = e.GetPosition(this);

            //mark left or right rectangle to crop
            if (_cropViewModel.IsStereo)
            {
                // The stereo side is chosen by which half of the element was pressed. The test
                // runs before the division by zoom below, because DesiredSize and the mouse
                // position are both in adorner units.
                _currentCropRect = startDrag.X < (this.AdornedElement.DesiredSize.Width / 2) ? LEFT_RECT : RIGHT_RECT;
            }
            else
            {
                _currentCropRect = MONO_RECT;
            }
            // A release without a move commits the current rectangle, thumb edits included.
            rectPossibleCrop = _cropRectangles[_currentCropRect];

            startDrag.X = startDrag.X / zoom;
            startDrag.Y = startDrag.Y / zoom;

            // Enters draw mode: thumbs are hidden, and AdornerMouseMove and AdornerMouseUp start
            // acting on the drag.
            bCropRectangleSet = false;
            ShowAdorners(false);

            // Capture keeps MouseMove and MouseLeftButtonUp arriving when the pointer leaves the
            // adorner.
            if (!IsMouseCaptured)
            {
                CaptureMouse();
            }
            Cursor = Cursors.Cross;
            e.Handled = true;

        }


        private void SetStereoPair(int rectInd)
        {
           // A horizontal shift of 0 is treated as unset and replaced with half the image width in
           // image units, e.g. a desired width of 800 at zoom 2 gives 800 / 2 / 2 = 200. A
           // Shift-drag that produces an offset of exactly 0 is replaced the same way.
           if(_cropViewModel.StereoHorizontalShift == 0)
           {
               _cropViewModel.StereoHorizontalShift = (int)(this.AdornedElement.DesiredSize.Width/zoom/2);
           }
            // The partner takes the given rectangle's size, offset by the stored shifts: right =
            // left + shift, and left = right - shift.
            if (rectInd == LEFT_RECT)
            {


                _cropRectangles[RIGHT_RECT] = new Rect(
                    _cropRectangles[LEFT_RECT].Left + _cropViewModel.StereoHorizontalShift,
                    _cropRectangles[LEFT_RECT].Top + _cropViewModel.StereoVerticalShift,
                    _cropRectangles[LEFT_RECT].Width,
                    _cropRectangles[LEFT_RECT].Height
                );
            }
            else
            {

                _cropRectangles[LEFT_RECT] = new Rect(
                    _cropRectangles[RIGHT_RECT].Left - _cropViewModel.StereoHorizontalShift,
                    _cropRectangles[RIGHT_RECT].Top - _cropViewModel.StereoVerticalShift,
                    _cropRectangles[RIGHT_RECT].Width,
                    _cropRectangles[RIGHT_RECT].Height
                );
            }
        }

        
        private void AdornerMouseUp(object sender, MouseButtonEventArgs e)
        {
            // In edit mode a release, such as the end of a thumb drag, changes nothing; only the
            // end of a drawing drag commits.
            if (bCropRectangleSet)
            {
                return;
            }
            Keyboard.Focus(this);
            if (IsMouseCaptured)
            {
                ReleaseMouseCapture();
                //mark left or right rectangle to crop
                if (_cropViewModel.IsStereo)
                {
                    // The drawn rectangle goes into the pressed slot, and the other stereo slot is
                    // derived from it.
                    _cropRectangles[_currentCropRect] = rectPossibleCrop;
                    SetStereoPair(_currentCropRect);

                }
                else
                {
                    _cropRectangles[MONO_RECT] = rectPossibleCrop;
                }

                StartCropEdit();
                // From here on, view model changes made elsewhere rebuild the rectangles.
                _reactChanges = true;
                e.Handled = true;
            }

        }

        private void StartCropEdit()
        {
            // Entry to edit mode, shared by the mouse-up commit and the load in OnInitialized;
            // bCropRectangleSet must be set first or SetThumbsPos would skip layout.
            bCropRectangleSet = true;
            ShowAdorners(true);
            SetThumbsPos();
            this.InvalidateVisual();
            Cursor = Cursors.Arrow;
        }

        private void UpdateDrawingRect(Point currentPoint)
        {
            // The mouse point is converted to image units so it matches startDrag.
            currentPoint.X = currentPoint.X / zoom;
            currentPoint.Y = currentPoint.Y / zoom;
            _reactChanges = false;
            // Shift or square mode lengthens the shorter side to match the longer one, moving the
            // point away from the start. Example: start (10, 10) and point (40, 20) give w = 30
            // and h = 10, so Y moves by 20 to (40, 30), a 30 x 30 square. With point (40, 0), Y
            // moves by -20 to (40, -20).
            if ((Keyboard.Modifiers & ModifierKeys.Shift) > 0 || (_cropViewModel != null && _cropViewModel.IsSquareSize) )
            {
                double h = Math.Abs(startDrag.Y - currentPoint.Y);
                double w = Math.Abs(startDrag.X - currentPoint.X);
                if (w > h)
                {
                    if (currentPoint.Y > startDrag.Y)
                    {
                        currentPoint.Offset(0, w - h);
                    }
                    else
                    {
                        currentPoint.Offset(0, h - w);
                    }
                }
                else
                {
                    if (currentPoint.X > startDrag.X)
                    {
                        currentPoint.Offset(h - w, 0);
                    }
                    else
                    {
                        currentPoint.Offset(w - h, 0);
                    }
                }
            }

            // Rect(Point, Point) normalizes corner order, so dragging up or left still yields a
            // positive size; the result is not clipped to the image.
            rectPossibleCrop = new Rect(startDrag, currentPoint);
            _cropRectangles[_currentCropRect] = rectPossibleCrop;

            if (_cropViewModel != null)
            {
                if (_cropViewModel.IsStereo)
                {
                    // The partner is derived first so both stereo rectangles are written out
                    // together.
                    SetStereoPair(_currentCropRect);
                    _cropViewModel.LeftRectLeft = (int)(_cropRectangles[LEFT_RECT].Left + 0.5);
                    _cropViewModel.LeftRectTop = (int)(_cropRectangles[LEFT_RECT].Top + 0.5);
                    _cropViewModel.LeftRectWidth = (int)(_cropRectangles[LEFT_RECT].Width + 0.5);
                    _cropViewModel.LeftRectHeight = (int)(_cropRectangles[LEFT_RECT].Height + 0.5);

                    _cropViewModel.RightRectLeft = (int)(_cropRectangles[RIGHT_RECT].Left + 0.5);
                    _cropViewModel.RightRectTop = (int)(_cropRectangles[RIGHT_RECT].Top + 0.5);
                    _cropViewModel.RightRectWidth = (int)(_cropRectangles[RIGHT_RECT].Width + 0.5);
                    _cropViewModel.RightRectHeight = (int)(_cropRectangles[RIGHT_RECT].Height + 0.5);

                    _cropViewModel.IsCropDefined = true;

                }
                else
                {
                    // In mono mode the current slot is always MONO_RECT.
                    _cropViewModel.Left = (int)(_cropRectangles[_currentCropRect].Left + 0.5);
                    _cropViewModel.Top = (int)(_cropRectangles[_currentCropRect].Top + 0.5);
                    _cropViewModel.Width = (int)(_cropRectangles[_currentCropRect].Width + 0.5);
                    _cropViewModel.Height = (int)(_cropRectangles[_currentCropRect].Height + 0.5);

                    _cropViewModel.IsCropDefined = true;
                }
            }

            _reactChanges = true;
            InvalidateVisual();
        }
        private void AdornerMouseMove(object sender, MouseEventArgs e)
        {
            // In edit mode moves are left to the thumbs.
            if(bCropRectangleSet)
            {
                return;
            }
            // Capture holds only between mouse down and mouse up, so plain hovering draws nothing.
            if(this.IsMouseCaptured)
            {
                Keyboard.Focus(this);
                Point currentPoint = e.GetPosition(this);
                UpdateDrawingRect(currentPoint);
                e.Handled = true;
            }
        }

        #region arranging thumbs

        private void BuildAdornerCorner(ref CropThumb cornerThumb, Cursor customizedCursor)
        {
            if (cornerThumb != null)
            {
                return;
            }
            // Corner thumbs are 10 px squares at 40% opacity, so the image stays visible beneath
            // them.
            cornerThumb = new CropThumb(10);
            cornerThumb.Cursor = customizedCursor;
            cornerThumb.Opacity = 0.4;
            visualChildren.Add(cornerThumb);
        }

        private void BuildSideAdorner(ref Thumb sideThumb, Cursor customizedCursor)
        {
            if(sideThumb != null)
            {
                return;
            }
            // Opacity 0 hides the side and move thumbs, but unlike Hidden it keeps them
            // hit-testable, so they still catch drags.
            sideThumb = new Thumb { Cursor = customizedCursor, Opacity = 0 };
            visualChildren.Add(sideThumb);
        }

        protected override System.Windows.Size ArrangeOverride(System.Windows.Size finalSize)
        {
            // Thumbs are re-placed on every layout pass, so they follow size and zoom changes.
            SetThumbsPos();
            return finalSize;
        }

        private void SetThumbPos(int ind, Rect rect)
        {
            // Converts the stored rectangle back to adorner units for arranging.
            Rect zoomedR = new Rect(rect.X * zoom, rect.Y * zoom, rect.Width * zoom, rect.Height * zoom);
            all[ind].Arrange(zoomedR);

            // Each edge gets a 10 px strip starting 1 px before the edge, so the left and top
            // strips lie mostly inside the rectangle and the right and bottom ones mostly outside.
            // Example: a zoomed Left of 100 gives a strip from 99 to 109.
            left[ind].Arrange(new Rect(zoomedR.Left - 1, zoomedR.Top, 10, zoomedR.Height));
            right[ind].Arrange(new Rect(zoomedR.Right - 1, zoomedR.Top, 10, zoomedR.Height));
            top[ind].Arrange(new Rect(zoomedR.Left, zoomedR.Top - 1, zoomedR.Width, 10));
            bottom[ind].Arrange(new Rect(zoomedR.Left, zoomedR.Bottom - 1, zoomedR.Width, 10));

            // Corner squares are centred on the rectangle's zoomed corners.
            topLeft[ind].SetPos(zoomedR.TopLeft);
            topRight[ind].SetPos(zoomedR.TopRight);
            bottomLeft[ind].SetPos(zoomedR.BottomLeft);
            bottomRight[ind].SetPos(zoomedR.BottomRight);

        }

        private void SetThumbsPos()
        {
            // In draw mode thumbs are hidden and left unplaced.
            if (!bCropRectangleSet)
            {
                return;
            }
            if (_cropViewModel.IsStereo)
            {
                SetThumbPos(LEFT_RECT, _cropRectangles[LEFT_RECT]);
                SetThumbPos(RIGHT_RECT, _cropRectangles[RIGHT_RECT]);
            }
            else
            {
                SetThumbPos(MONO_RECT, _cropRectangles[MONO_RECT]);
            }
        }
        #endregion

        #region draw overriden methods
        // adorner  method
        protected override int VisualChildrenCount
        {
            get
            {
                return visualChildren.Count;
            }
        }
        // adorner  method
        protected override Visual GetVisualChild(int index)
        {
            return visualChildren[index];
        }

        private void DrawRect(Rect rect, DrawingContext drawingContext)
        {
            Rect zr = GetZoomedRect(rect);
            // While drawing, only a dashed outline is drawn; in edit mode the outline gets a
            // centre cross; otherwise nothing is drawn.
            if (!bCropRectangleSet && IsMouseCaptured)
            {
                Pen penWhite = new Pen(Brushes.White, 1);
                penWhite.DashStyle = DashStyles.Dash;
                drawingContext.DrawRectangle(null, penWhite, zr);
            }
            else if (bCropRectangleSet)
            {
                Pen penWhite = new Pen { Brush = new SolidColorBrush(System.Windows.Media.Colors.White), Thickness = 1 };
                penWhite.DashStyle = DashStyles.Dash;
                drawingContext.DrawRectangle(null, penWhite, zr);

                //draw cross point
                Point optCenter = new Point((zr.Left + zr.Right) / 2, (zr.Top + zr.Bottom) / 2);

                // The cross is 16 px long: 3 px dark bars with 1 px light lines over them.
                double size = 16;
                double thickness = 3;
                drawingContext.DrawRectangle(_crossBrush, null, new Rect(optCenter.X - size / 2, optCenter.Y - thickness / 2, size, thickness));
                drawingContext.DrawRectangle(_crossBrush, null, new Rect(optCenter.X - thickness / 2, optCenter.Y - size / 2, thickness, size));

                drawingContext.DrawLine(_crossPen, new Point(optCenter.X + 0.5 - size / 2, optCenter.Y), new Point(optCenter.X + 0.5 + size / 2, optCenter.Y));
                drawingContext.DrawLine(_crossPen, new Point(optCenter.X, optCenter.Y + 0.5 - size / 2), new Point(optCenter.X, optCenter.Y + 0.5 + size / 2));

            }

        }
        //return rect in adorner coordinates
        private Rect GetZoomedRect(Rect rect)
        {
            // Converts image units to adorner units for drawing.
            return new Rect(rect.X * zoom, rect.Y * zoom, rect.Width * zoom, rect.Height * zoom);
        }

        private PathGeometry CreatePathFromRect(Rect rectExterior, Rect r)
        {
            // Clipping to the element keeps each cut-out within the dark area.
            Rect drawnArea = Rect.Intersect(rectExterior, r);
            PathGeometry pathGeo = new PathGeometry();
            PathFigure drawArea = new PathFigure();
            drawArea.StartPoint = drawnArea.TopLeft;
            // The unstroked segments make this figure serve only as an area for geometry
            // combining.
            drawArea.Segments.Add(new LineSegment(drawnArea.TopRight, false));
            drawArea.Segments.Add(new LineSegment(drawnArea.BottomRight, false));
            drawArea.Segments.Add(new LineSegment(drawnArea.BottomLeft, false));
            drawArea.Segments.Add(new LineSegment(drawnArea.TopLeft, false));
            pathGeo.Figures.Add(drawArea);
            return pathGeo;
        }

        private void DrawDarkArea(DrawingContext drawingContext)
        {
            // Everything outside the crop rectangles is dimmed with 40% black.
            SolidColorBrush brush = new SolidColorBrush(Colors.Black) { Opacity = 0.4 };

            PathGeometry pathGeo = new PathGeometry();
            PathFigure drawArea = new PathFigure();
            // RenderSize is already in adorner units, so no zoom factor is applied here.
            Rect rectExterior = new Rect(0, 0, AdornedElement.RenderSize.Width, AdornedElement.RenderSize.Height);
            drawArea.StartPoint = rectExterior.TopLeft;
            drawArea.Segments.Add(new LineSegment(rectExterior.TopRight, false));
            drawArea.Segments.Add(new LineSegment(rectExterior.BottomRight, false));
            drawArea.Segments.Add(new LineSegment(rectExterior.BottomLeft, false));
            drawArea.Segments.Add(new LineSegment(rectExterior.TopLeft, false));
            pathGeo.Figures.Add(drawArea);
            

            CombinedGeometry combinedGeometry ; 
            //from left rectangle
            if (_cropViewModel.IsStereo)
            {
                // Each crop rectangle is excluded in turn; the second exclusion is applied to the
                // first result, leaving two holes.
                combinedGeometry  = new CombinedGeometry(GeometryCombineMode.Exclude, pathGeo, CreatePathFromRect(rectExterior, GetZoomedRect(_cropRectangles[LEFT_RECT])));
                //from right one
                combinedGeometry = new CombinedGeometry(GeometryCombineMode.Exclude, combinedGeometry, CreatePathFromRect(rectExterior, GetZoomedRect(_cropRectangles[RIGHT_RECT])));
                
                
            }
            else
            {
                combinedGeometry = new CombinedGeometry(GeometryCombineMode.Exclude, pathGeo, CreatePathFromRect(rectExterior, GetZoomedRect(_cropRectangles[MONO_RECT])));
            }
            drawingContext.DrawGeometry(brush, null, combinedGeometry);
        }

        // adorner  method
        protected override void OnRender(DrawingContext drawingContext)
        {
            // In draw mode, a transparent fill over the whole element makes clicks anywhere hit
            // the adorner; a null brush would not be hit-testable.
            if (!bCropRectangleSet)
            {
                var brush = Brushes.Transparent;
                Rect rectExterior = new Rect(0, 0, AdornedElement.DesiredSize.Width, AdornedElement.DesiredSize.Height);
                drawingContext.DrawRectangle(brush, null, rectExterior);
            }
            else
            {
                DrawDarkArea(drawingContext);
            }

            // The outline is drawn after the dark area, so it sits on top of it.
            if ( !_cropViewModel.IsStereo)
            {
                DrawRect(_cropRectangles[MONO_RECT], drawingContext);
            }
            else
            {
                DrawRect(_cropRectangles[LEFT_RECT], drawingContext);
                DrawRect(_cropRectangles[RIGHT_RECT], drawingContext);
            }

        }

        #endregion

        #region nested classes: CropThumb - small square, DoubleFormatConverter - converter of double value rounding
        private class CropThumb : Thumb
        {
            /// <summary>
            /// Side length of the square in pixels.
            /// </summary>
            private int _cpx;

            internal CropThumb(int cpx)
            {
                _cpx = cpx;
                this.SnapsToDevicePixels = true;
            }
            /// <summary>
            /// This thumb has no template children; OnRender draws it directly.
            /// </summary>
            protected override Visual GetVisualChild(int index)
            {
                return null;
            }
            protected override void OnRender(DrawingContext drawingContext)
            {
                // White square with a 1 px black border, drawn at the origin of the arranged area.
                drawingContext.DrawRectangle(Brushes.White, new Pen(Brushes.Black, 1), new Rect(new System.Windows.Size(_cpx, _cpx)));
            }

            internal void SetPos(Point p)
            {
                // Centres the square on p; integer division makes 10 / 2 = 5, so the square spans
                // p - 5 to p + 5.
                Arrange(new Rect(p.X - _cpx / 2, p.Y - _cpx / 2, _cpx, _cpx));
            }

        }

        public class DoubleFormatConverter : IValueConverter
        {
            public object Convert(object value,
                                  Type targetType,
                                  object parameter,
                                  System.Globalization.CultureInfo culture)
            {
                // value must be a boxed double. Math.Round with no mode rounds halves to even,
                // e.g. 2.5 becomes 2 and 3.5 becomes 4.
                double result =  Math.Round((double)value);
                return result;
            }
            public object ConvertBack(object value,
                                      Type targetType,
                                      object parameter,
                                      System.Globalization.CultureInfo culture)
            {
                return null;
            }
        } 
        #endregion
    }
}
