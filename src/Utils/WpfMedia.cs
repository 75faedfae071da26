using System;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace TeltaTro.MelsaNex.Controls.Layout.Utils
{
    /// <summary>
    /// Bitmaps rendered from visuals, such as the page thumbnails.
    /// </summary>
    public static class WpfMedia
    {
        /// <summary>
        /// Renders the visual, moved so that origin is the bitmap's top left and scaled by scale,
        /// into a bitmap of pixelSize pixels at the given resolution. A frozen bitmap can be shared
        /// across threads.
        /// </summary>
        public static RenderTargetBitmap CreateRenderTargetBitmap(Visual visual, Point origin, Size pixelSize, double dpiX, double dpiY, double scale, bool freeze)
        {
            var width = (int)System.Math.Ceiling(pixelSize.Width);
            var height = (int)System.Math.Ceiling(pixelSize.Height);
            if (visual == null || width <= 0 || height <= 0)
                return null;

            var drawingVisual = new DrawingVisual();
            using (var context = drawingVisual.RenderOpen())
            {
                context.PushTransform(new ScaleTransform(scale, scale));
                context.PushTransform(new TranslateTransform(-origin.X, -origin.Y));
                context.DrawRectangle(new VisualBrush(visual) { Stretch = Stretch.None, AlignmentX = AlignmentX.Left, AlignmentY = AlignmentY.Top }, null,
                    new Rect(0, 0, width * 96.0 / dpiX / scale + origin.X, height * 96.0 / dpiY / scale + origin.Y));
            }

            var bitmap = new RenderTargetBitmap(width, height, dpiX, dpiY, PixelFormats.Pbgra32);
            bitmap.Render(drawingVisual);
            if (freeze)
                bitmap.Freeze();
            return bitmap;
        }

        /// <summary>
        /// Releases the bitmap's pixels.
        /// </summary>
        public static void Dispose(RenderTargetBitmap bitmap)
        {
            if (bitmap != null && !bitmap.IsFrozen)
                bitmap.Clear();
        }
    }

    /// <summary>
    /// Shows a System.Drawing bitmap, such as a map frame's inactive snapshot, as a WPF image.
    /// </summary>
    public class DrawingBitmapToImageSourceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var bitmap = value as System.Drawing.Bitmap;
            if (bitmap == null)
                return null;
            using (var stream = new MemoryStream())
            {
                bitmap.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
                stream.Position = 0;
                return BitmapFrame.Create(stream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
