using System;
using System.IO;
using System.Security.Permissions;
using System.Windows;
using System.Windows.Media;
using TeltaTro.MelsaNex.Base;
using TeltaTro.MelsaNex.Controllers;
using TeltaTro.MelsaNex.Controls.Layout.Properties;
using System.Windows.Media.Imaging;

namespace TeltaTro.MelsaNex.Controls.Layout
{
	/// <summary>
	/// Interaction logic for ImageFrameControl.xaml
	/// </summary>
	public partial class ImageFrameControl : FrameControl, IFrame
	{
		private string _fileName;
		private Exception _imageLoadException;

		private Size _framePixelDimensions;
		private Point _frameDpi;
		private Size _maxDimensions;
		private bool _isDisposed;
		/// <summary>
		/// Registered under the field's name, so the XAML binding path "_noImageMessage" on
		/// ImageFrame resolves to it.
		/// </summary>
		private static readonly DependencyProperty _noImageMessageProperty = DependencyProperty.Register("_noImageMessage", typeof(string), typeof(ImageFrameControl));
		public static string ImageDirectory { get; set; } = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);

		private string _noImageMessage
		{
			get => (string)GetValue(_noImageMessageProperty);
			set => SetValue(_noImageMessageProperty, value);
		}

		/// <summary>
		/// Bound in XAML to the image's RenderOptions.BitmapScalingMode.
		/// </summary>
		private static readonly DependencyProperty BitmapScalingModeProperty = DependencyProperty.Register("BitmapScalingMode", typeof(BitmapScalingMode), typeof(ImageFrameControl));

		private BitmapScalingMode BitmapScalingMode
		{
			get => (BitmapScalingMode)GetValue(BitmapScalingModeProperty);
			set => SetValue(BitmapScalingModeProperty, value);
		}

        public ImageFrameControl(ILayoutController controller, Size maxDimensions, Size pageSize)
        {
            if (controller == null) throw new ArgumentNullException("controller");
            if (maxDimensions.IsEmpty) throw new ArgumentOutOfRangeException("maxDimensions");
            if (!ValidDimension(maxDimensions.Width)) throw new ArgumentOutOfRangeException("maxDimensions");
            if (!ValidDimension(maxDimensions.Height)) throw new ArgumentOutOfRangeException("maxDimensions");

            Controller = controller;
            _maxDimensions = maxDimensions;
            // This is a pixel count that CanResize compares against. An 800 by 600 page gives
            // 480000. pageSize itself is not checked.
            ImageSizeThreshold = pageSize.Width * pageSize.Height;

            InitializeComponent();
        }

		/// <summary>
		/// Chaining to the other constructor runs InitializeComponent first, so Image exists before
		/// Source is set.
		/// </summary>
		public ImageFrameControl(ILayoutController controller, string imageFileName, Size maxDimensions, Size pageSize)
			: this(controller, maxDimensions, pageSize)
		{
			FileName = imageFileName;
		}
		
		public ImageSource Source
		{
			get => Image.Source;
		    set => Image.Source = value;
		}

		/// <summary>
		/// Sets the fully qualified file name of this image frame.
		/// </summary>
		/// <value>The fully qualified image file name.</value>
		/// <exception cref="ArgumentNullException"/>
		/// <exception cref="ArgumentException"/>
		public string FileName
		{
			get => _fileName;
		    // Path.GetFullPath throws for a null or malformed path before any load is tried. Load
		    // failures are caught and reported through ImageLoadException instead.
		    set
			{
				// GetBitmapFrameInfo may set _imageLoadException, so do this first.
				_fileName = Path.GetFullPath(value);
				// This must come first because GetSourceFromFile reads the pixel size, DPI, TIFF
				// flag and max dimensions set here. GetSourceFromFile then resets
				// ImageLoadException, so only its own failure remains.
				GetBitmapFrameInfo();
				// The order of operations here is important- we load the image from the file, or we
				// get the error message "file in use" if we set the NoImage text first, rather than
				// loading the image.
				Source = GetSourceFromFile();
			}
		}

		/// <summary>
		/// When FileName is set, this is also set, might show an error message in place
		/// of the image. Cleared when FileName is cleared.
		/// </summary>
		public Exception ImageLoadException
		{
			get => _imageLoadException;
		    private set
			{
				_imageLoadException = value;
				// An IOException shows its own message; any other failure shows the unable-to-open
				// text with the file name. Every failure appends the double-click hint on a new
				// line, and a null value clears the text.
				if (_imageLoadException != null)
				{
					if (ImageLoadException is IOException)
					{
						_noImageMessage = validateMessage(ImageLoadException.Message);
					}
					else if (ImageLoadException is NotSupportedException)
					{
						_noImageMessage = String.Format(
							Resource.Layout_Image_Unable_To_Open,
							this.FileName);

					}
					else // it will be a security exception
					{
						_noImageMessage = String.Format(
							Resource.Layout_Image_Unable_To_Open,
							this.FileName);

					}
					_noImageMessage += Environment.NewLine;
					_noImageMessage += Resource.Layout_Image_Double_Click;
				}
				else
				{
					_noImageMessage = null;
				}
			}
		}

		static private String validateMessage(String s)
		{
			return s;
		}
		
		/// <summary>
		/// The natural width in inches
		/// </summary>
		public double SourceWidth
		{
			get
			{
				this.GetDpiScaleFactors(out double xPixelsToInches, out double _);
				// Without a source, this falls back to the control's Width. Otherwise it is the
				// source width converted to inches and scaled by the horizontal DPI factor.
				return Source == null ? Width : Source.Width.WpfPixelsToInches() * xPixelsToInches;
			}
		}


		/// <summary>
		/// The natural height in inches
		/// </summary>
		public double SourceHeight
		{
			get
			{
				this.GetDpiScaleFactors(out double _, out double yPixelsToInches);
				return Source == null ? Height : Source.Height.WpfPixelsToInches() * yPixelsToInches;
			}
		}

		public override void NotifyContentRemoved()
		{
			base.NotifyContentRemoved();
			// Unhooked so a removed frame does not reload its image if it is loaded again.
			Loaded -= OnLoad;
		}

		/// <summary>
		/// Indicates whether or not the content of the frame can be visually rotated.
		/// </summary>
		public override bool CanRotate => true;

		public override void UpdateWorkspaceVersion(LayoutFrameProperties layoutFrameProperties)
		{
			if (layoutFrameProperties == null)
			{
				return;
			}
			base.UpdateWorkspaceVersion(layoutFrameProperties);

            // Any nonzero rotation, positive or negative, selects the newer workspace version.
            if(Math.Abs(layoutFrameProperties.RotationAngle) > 0.0)
            {
                layoutFrameProperties.WorkspaceVersion = WorkspaceVersionType.WS_VER_120_31;  // 1520 for ImageFrame with LayoutRotation
            }
            else
            {
                layoutFrameProperties.WorkspaceVersion = WorkspaceVersionType.WS_VER_115_30;  // 1250 for ImageFrame with no LayoutRotation
            }
        }

		public override bool Refresh()
		{
			LayoutImages.ResetImageFrame(HostingDesignerItem, FileName);
			return true;
		}

		public override void OnEnhancedRenderingChanged()
		{
			BitmapScalingMode = Controller.GetLayoutBitmapScalingMode();
		}

		public bool IsTransparent { get; private set; }
		public double ImageSizeThreshold { get; }
		// if false, just use original Image.Source
		public bool IsTiffImage { get; private set; }
		/// <summary>
		/// True when the image has more pixels than the threshold: 4000 by 3000 is 12000000, which
		/// exceeds 480000. It is false before any image has been read, since the size is then zero.
		/// </summary>
		public bool CanResize => _framePixelDimensions.Height * _framePixelDimensions.Width > ImageSizeThreshold;

		///<inheritdoc/>
		public override string GetMbString(LayoutFrameProperties layoutFrameProperties)
		{
			if (layoutFrameProperties.Width <= 0 || layoutFrameProperties.Height <= 0)
			{
				throw new ArgumentException("One or more parameters are invalid.");
			}
			// {9} puts the From File clause on a new line. Rotation is left out when the angle is
			// zero.
			return string.Format(
					"Add Image Frame Position ({0},{1}) Units \"in\" Width {2} Units \"in\" Height {3} Units \"in\" {4} {5} {6} Priority {7}{8}{9}    From File \"{10}\"",
					layoutFrameProperties.X1.DoubleToMbString(),
					layoutFrameProperties.Y1.DoubleToMbString(),
					layoutFrameProperties.Width.DoubleToMbString(),
					layoutFrameProperties.Height.DoubleToMbString(),
					layoutFrameProperties.BorderPen?.ToMapBasicPen(), 
					layoutFrameProperties.BackgroundBrush?.ToMapBasicBrush(), 
					GetRotationAngle(layoutFrameProperties),
					Controller.GetFrameZPriority(this) + 1,
                    layoutFrameProperties.OptionalNameClause(Controller),
					Environment.NewLine,
                    Controller.GetPartialPathRelativeToWor(FileName));
		}

		private static string GetRotationAngle(LayoutFrameProperties layoutFrameProperties)
		{
			return Math.Abs(layoutFrameProperties.RotationAngle) > 0
				? "Angle " + layoutFrameProperties.RotationAngle.DoubleToMbString(1)
				: string.Empty;
		}
		protected override void Dispose(bool disposing)
		{
			if (!_isDisposed)
			{
				if (disposing)
				{
					// The bitmap is released only on explicit disposal. The flag guards the base
					// call so it runs once.
					Source = null;
				}
				_isDisposed = true;
				base.Dispose(disposing);
			}
		}

		public static bool ValidDimension(double dimension)
		{
			// NaN, zero and negative values are invalid; positive infinity passes.
			return !(double.IsNaN(dimension) || dimension <= 0);
		}

		/// <summary>
		/// With reference 200 by 100: a valid width of 50 forces the height to 25; only a valid
		/// height of 40 gives a width of 80; neither valid gives 200 by 100. With invalid
		/// references, nothing changes and only validity is reported.
		/// </summary>
		public static bool ValididateDimensions(
			ref double width,
			ref double height,
			double refWidth,
			double refHeight)
		{
			// if ref width and ref height not valid just return. If
			// the input dimensions aren't valid set to ref dimensions.
			if (ValidDimension(refWidth) && ValidDimension(refHeight))
			{
				if (!ValidDimension(width))
				{
					if (!ValidDimension(height))
					{
						width = refWidth;
						height = refHeight;
					}
					else // width is invalid, but height is valid. . .
					{
						width = height * refWidth / refHeight;
					}
				}
				else // width is valid. . .
				{
					// A valid width always wins, and the supplied height is overwritten.
					height = width * refHeight / refWidth;
				}
			}
			return ValidDimension(width) && ValidDimension(height);
		}

		private void ValidateMaxDimensions(ImageSource source)
		{
			var width = _maxDimensions.Width;
			var height = _maxDimensions.Height;

			// The max size is reshaped to the source's aspect ratio: a max of 400 by 400 with an
			// 800 by 200 source becomes 400 by 100. The return value is ignored.
			ValididateDimensions(ref width, ref height, source.Width, source.Height);

			_maxDimensions.Width = width;
			_maxDimensions.Height = height;
		}

		private void GetBitmapFrameInfo()
		{
			try
			{
				ImageLoadException = null;
				// BitmapFrame.Create locks the file forever, so rather than letting that happen [log 4385]
				// we use a stream to ensure the file is closed before we return. At one point
				// we used to get IsTransparent from the thumbnail, but that is superfluous since we
				// need the BitmapFrame for the pixel format.
				using (var fileStream = new FileStream(FileName, FileMode.Open, FileAccess.Read, FileShare.Read))
				{
					var bitmapFrame = BitmapFrame.Create(fileStream);
					// Only these four alpha formats count as transparent; any other format, such
					// as Bgr32, is treated as opaque.
					IsTransparent = (bitmapFrame.Format == PixelFormats.Bgra32 ||
						 bitmapFrame.Format == PixelFormats.Pbgra32 ||
						 bitmapFrame.Format == PixelFormats.Prgba64 ||
						 bitmapFrame.Format == PixelFormats.Prgba128Float);
					IsTiffImage = bitmapFrame.Decoder is TiffBitmapDecoder;
					_framePixelDimensions = new Size(bitmapFrame.PixelWidth, bitmapFrame.PixelHeight);
					// in theory dpi should be calculated this way, but some renderers might do the
					// dpi calculation differently. Also, color management may be performed to which we
					// don't have access at this stage hence, these dpi values may not be correct on a print
					_frameDpi.X = bitmapFrame.DpiX <= 1 && bitmapFrame.PixelWidth > 0 ? bitmapFrame.Width / bitmapFrame.PixelWidth : bitmapFrame.DpiX;
					_frameDpi.Y = bitmapFrame.DpiY <= 1 && bitmapFrame.PixelHeight > 0 ? bitmapFrame.Height / bitmapFrame.PixelHeight : bitmapFrame.DpiY;
					ValidateMaxDimensions(bitmapFrame);
				}
			}
			catch (Exception ex)
			{
				ImageLoadException = ex;
			}
		}

		private Size CalculateSize(Size actualSize)
		{
			// The factor is at least 1, so images are only shrunk, never enlarged: 1000 by 500
			// into 400 by 400 gives factor 2.5 and a result of 400 by 200.
			var factor = Math.Max(1, Math.Max(actualSize.Width / _maxDimensions.Width, actualSize.Height / _maxDimensions.Height));
			return new Size(actualSize.Width / factor, actualSize.Height / factor);
		}

		private ImageSource GetSourceFromFile()
		{
			ImageSource source = null;
			try
			{
				ImageLoadException = null;
				using (var fileStream = new FileStream(FileName, FileMode.Open, FileAccess.Read, FileShare.Read))
				{
					BitmapScalingMode = Controller.GetLayoutBitmapScalingMode();
					var bitmapImage = new BitmapImage();
					bitmapImage.BeginInit();
					bitmapImage.StreamSource = fileStream;
					// OnLoad decodes everything during EndInit, so the bitmap stays usable after
					// the using block closes the stream.
					bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
					if (CanResize)
					{
						// This is an optimisation for all image bigger than ImageSizeThreshold. Find out the dimension that has been shortened
						// the most and only decode or resize along that dimension. The final resized image is bigger than the original image
						// but has a better quality that processes faster.
						if (_framePixelDimensions.Height > _framePixelDimensions.Width)
						{
							// Vertical orientation - set frame height
							bitmapImage.DecodePixelHeight = (int)Math.Ceiling(Math.Min(_framePixelDimensions.Height,
								_frameDpi.Y / WpfHelper.GetWpfDeviceIndPixel * _maxDimensions.Height));
						}
						else
						{
							// Horizontal orientation - set frame width
							bitmapImage.DecodePixelWidth = (int)Math.Ceiling(Math.Min(_framePixelDimensions.Width,
								_frameDpi.X / WpfHelper.GetWpfDeviceIndPixel * _maxDimensions.Width));
						}
					}
					bitmapImage.EndInit();
					// Frozen so the bitmap is immutable and can be shared across threads.
					bitmapImage.Freeze();
					if (CanResize)
					{
						if (IsTiffImage)
						{
							// Resize image for tiff otherwise it gets compressed only horizontally or vertically.
							// Image aspect ratio is more important in the page.
							var desiredSize = CalculateSize(new Size(bitmapImage.Width, bitmapImage.Height));
							source = CreateResizedImage(bitmapImage, desiredSize);
						}
						else
						{
							// Scaling by Width over PixelWidth maps the decoded pixels back to the
							// bitmap's size in WPF units.
							source = new TransformedBitmap(
								bitmapImage,
								new ScaleTransform(bitmapImage.Width / bitmapImage.PixelWidth,
									bitmapImage.Height / bitmapImage.PixelHeight));
						}
					}
					else
					{
						source = bitmapImage;
					}
				}
			}
			catch (Exception ex)
			{
				ImageLoadException = ex;
			}

			return source;
		}

		private static ImageSource CreateResizedImage(ImageSource source, Size size)
		{
			var rect = new Rect(0, 0, size.Width, size.Height);
			var visual = new DrawingVisual();
			using (var dc = visual.RenderOpen())
			{
				dc.DrawImage(source, rect);
			}
			// The target is rounded to whole pixels, so 399.6 becomes 400.
			var rtb = new RenderTargetBitmap((int)Math.Round(rect.Width), (int)Math.Round(rect.Height),
				WpfHelper.GetWpfDeviceIndPixel, WpfHelper.GetWpfDeviceIndPixel, PixelFormats.Default);
			rtb.Render(visual);
			rtb.Freeze();
			return rtb;
		}

		private void ResizeImage(double width, double height)
		{
			// Rounded and kept at least 1, so a frame not yet laid out (size 0) never gives a zero
			// max, which CalculateSize would divide by.
			_maxDimensions.Width = Math.Max(Math.Round(width), 1);
			_maxDimensions.Height = Math.Max(Math.Round(height), 1);
			Source = GetSourceFromFile();
		}

		public override void Resize(double width, double height)
		{
			base.Resize(width, height);
			// Each resize re-reads and re-decodes the file at the new size.
			ResizeImage(width, height);
		}

		/// <summary>
		/// On load, it checks whether the resize parameter are large enough to warrent resizing the image.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		protected void OnLoad(object sender, RoutedEventArgs e)
		{
			// ActualWidth and ActualHeight are only meaningful once layout has run, which is why
			// this waits for Loaded.
			ResizeImage(ActualWidth, ActualHeight);
		}
	}
}
