/*
 * Contract for a tool overlay: it takes zoom and image updates, each returning bool, and a
 * write-only visualizer.
 */
using System.Windows;
using System.Windows.Media.Imaging;

namespace Common.Tools
{
    public interface IToolAdorner
    {
        bool                    SetZoomLevel(double in_dZoom);
        bool                    ImageUpdated(BitmapSource image, bool isMainImage);
        IImageVisualizer        Visualizer { set; }
    }
}
