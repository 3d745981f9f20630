/*
 * Exposes two read-only WPF points, a top-left and a bottom-right corner.
 */
using System.Windows;

namespace Common.Tools
{
    public interface IImageVisualizer
    {
        Point TopLeft { get; }
        Point BottomRight { get; }
    }
}
