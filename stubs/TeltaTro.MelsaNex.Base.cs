// Stand-in for the host program's base helpers (TeltaTro.MelsaNex.Base), not the real host: unit
// conversions and helpers the layout library calls, computed from their inputs.
using System;
using System.Windows;
using System.Windows.Media;

namespace TeltaTro.MelsaNex.Base
{
    public static class WpfHelper
    {
        public const double WpfPixelsPerInch = 96.0;
        public const double PointsPerInch = 72.0;

        public static double PixelsPerDensityIndependentPixel => 1.0;

        public static bool DoublesEqual(double a, double b) => DoublesEqual(a, b, 1e-9);
        public static bool DoublesEqual(double a, double b, double epsilon) => Math.Abs(a - b) <= epsilon;

        public static double PointsToWpfPixels(double points) => points * WpfPixelsPerInch / PointsPerInch;
        public static double WpfPixelsToPoints(this double pixels) => pixels * PointsPerInch / WpfPixelsPerInch;
        public static double InchesToWpfPixels(double inches) => inches * WpfPixelsPerInch;
    }

    public static class StringExtensions
    {
        /// <summary>Spreads the text out with a space between its characters.</summary>
        public static string Expand(this string text) => string.Join(" ", text.ToCharArray());
    }

    public static class MiVisualTreeHelper
    {
        public static T FindParent<T>(DependencyObject child) where T : DependencyObject
        {
            var parent = child == null ? null : VisualTreeHelper.GetParent(child);
            while (parent != null && !(parent is T))
                parent = VisualTreeHelper.GetParent(parent);
            return parent as T;
        }
    }

    /// <summary>Controller of a host dialog.</summary>
    public interface IDialogController
    {
        void ShowDialogHelp();
    }
}
