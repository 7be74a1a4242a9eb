using System.Windows;
using System.Windows.Media;

namespace TalbeTia.UI.Extensions
{
    /// <summary>
    /// Display scaling of a WPF window.
    /// </summary>
    internal static class WindowExtensions
    {
        /// <summary>
        /// The device scaling of the monitor the window is on (1 at 96 DPI, 1.5 at 144 DPI);
        /// false while the window has no presentation source yet.
        /// </summary>
        public static bool TryGetScalingFactor(this Window window, out Point scaleFactor)
        {
            var matrix = PresentationSource.FromVisual(window)?.CompositionTarget?.TransformToDevice;
            scaleFactor = matrix.HasValue ? new Point(matrix.Value.M11, matrix.Value.M22) : new Point(1, 1);
            return matrix.HasValue;
        }
    }
}
