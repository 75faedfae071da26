// Stand-in for the host program's base helpers (TeltaTro.MelsaNex.Base), not the real host: unit
// conversions and helpers the layout library calls, computed from their inputs.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Media;

namespace TeltaTro.MelsaNex.Base
{
    public static class WpfHelper
    {
        public const double WpfPixelsPerInch = 96.0;
        public const double PointsPerInch = 72.0;

        public static double PixelsPerDensityIndependentPixel => 1.0;
        public static double GetWpfDeviceIndPixel => WpfPixelsPerInch;
        public static double DeviceIndependentPixelValue => 1 / WpfPixelsPerInch;

        public static bool DoublesGtEq(double a, double b) => a > b || DoublesEqual(a, b);
        public static bool DoublesLtEq(double a, double b) => a < b || DoublesEqual(a, b);
        public static bool PixelsEqual(double a, double b) => Math.Abs(a - b) < 0.5;

        /// <summary>A number as MapBasic writes it: invariant culture, at most the given decimals.</summary>
        public static string DoubleToMbString(this double value, int decimals = 6) => Math.Round(value, decimals).ToString("0.##########", CultureInfo.InvariantCulture);

        public static void GetDpiScaleFactors(this Visual visual, out double dpiX, out double dpiY)
        {
            var source = visual == null ? null : PresentationSource.FromVisual(visual);
            dpiX = source?.CompositionTarget?.TransformToDevice.M11 ?? 1.0;
            dpiY = source?.CompositionTarget?.TransformToDevice.M22 ?? 1.0;
        }

        /// <summary>Converts a size in WPF pixels to device pixels at the given resolution.</summary>
        public static void ResizeFromWpfPixels(ref double width, ref double height, double dpiX, double dpiY)
        {
            width = width * dpiX / WpfPixelsPerInch;
            height = height * dpiY / WpfPixelsPerInch;
        }

        /// <summary>The value rounded to three decimals.</summary>
        public static double ToDoubleN3(this double value) => Math.Round(value, 3);

        /// <summary>MapBasic colour value (red * 65536 + green * 256 + blue).</summary>
        public static int ToMapBasicColor(this Color color) => color.R * 65536 + color.G * 256 + color.B;

        public static bool DoublesEqual(double a, double b) => DoublesEqual(a, b, 1e-9);
        public static bool DoublesEqual(double a, double b, double epsilon) => Math.Abs(a - b) <= epsilon;

        public static double PointsToWpfPixels(double points) => points * WpfPixelsPerInch / PointsPerInch;
        public static double WpfPixelsToPoints(this double pixels) => pixels * PointsPerInch / WpfPixelsPerInch;
        public static double InchesToWpfPixels(double inches) => inches * WpfPixelsPerInch;
        public static double WpfPixelsToInches(this double pixels) => pixels / WpfPixelsPerInch;
    }

    public static class StringExtensions
    {
        /// <summary>Spreads the text out with a space between its characters.</summary>
        public static string Expand(this string text) => string.Join(" ", text.ToCharArray());
    }

    /// <summary>Controller of a host dialog.</summary>
    public interface IDialogController
    {
        void ShowDialogHelp();
    }

    /// <summary>MapBasic words of the layout's smoothing options.</summary>
    public static class RenderingModeExtensions
    {
        public static string ToMapBasicString(this EdgeMode? mode) => mode == null ? string.Empty : mode == EdgeMode.Aliased ? "None" : "Antialias";

        public static string ToMapBasicString(this BitmapScalingMode? mode)
        {
            switch (mode)
            {
                case null: return string.Empty;
                case BitmapScalingMode.HighQuality: return "High";
                case BitmapScalingMode.LowQuality: return "Low";
                default: return "None";
            }
        }
    }

    /// <summary>A modal dialog of the host, shown over an owner window.</summary>
    public class WpfModalDialog : Window
    {
        public WpfModalDialog(IDialogController dialogController) { }

        public bool? ShowModalDialog(IntPtr owner, bool centerOnOwner)
        {
            if (owner != IntPtr.Zero) new System.Windows.Interop.WindowInteropHelper(this).Owner = owner;
            WindowStartupLocation = centerOnOwner ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen;
            return ShowDialog();
        }
    }

    public static class ResourceHelper
    {
        /// <summary>The neutral-language text of a localized resource string of the assembly; the text itself when no resource holds it.</summary>
        public static string GetEnglishResourceValue(System.Reflection.Assembly assembly, string localizedValue)
        {
            foreach (var name in assembly.GetManifestResourceNames())
            {
                if (!name.EndsWith(".resources")) continue;
                var manager = new System.Resources.ResourceManager(name.Substring(0, name.Length - ".resources".Length), assembly);
                var set = manager.GetResourceSet(CultureInfo.CurrentUICulture, true, true);
                if (set == null) continue;
                foreach (System.Collections.DictionaryEntry entry in set)
                    if (Equals(entry.Value, localizedValue)) return manager.GetString((string)entry.Key, CultureInfo.InvariantCulture);
            }
            return localizedValue;
        }
    }
}
