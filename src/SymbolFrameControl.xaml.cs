/*
 * A WPF layout frame that shows one legend symbol. It holds a frozen swatch drawing, a symbol
 * width and height, and symbol properties kept in a dependency property. Setting Properties raises
 * a change notification and also tells the layout controller, so the constructor must assign
 * Controller before Properties. Resize keeps the frame at the symbol's own size whatever size is
 * asked for. Enhanced-rendering changes only affect picture symbols.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Media;

namespace TeltaTro.MelsaNex.Controls.Layout
{
	/// <summary>
	/// A legend symbol in a layout.
	/// </summary>
	/// <threadsafety static="true" instance="false" />
	[SuppressMessage("Microsoft.Naming", "CA1724:TypeNamesShouldNotMatchNamespaces", Justification = "MSP naming convention")]
	public partial class SymbolFrameControl : ISymbolFrameControl
	{
		#region ISymbolFrameControl conformance

		/// <summary>
		/// Registered under the name "Properties" so it matches the wrapper below; its default
		/// value is null.
		/// </summary>
		public static readonly DependencyProperty SymbolProperty = DependencyProperty.Register("Properties", typeof (SymbolProperties), typeof (SymbolFrameControl), new PropertyMetadata(null));

		public SymbolProperties Properties
		{
			get { return (SymbolProperties) GetValue(SymbolProperty); }
			set
			{
				SetValue(SymbolProperty, value);
				// Only assignments through this wrapper send these notifications; WPF bindings
				// call SetValue directly and skip them.
				NotifyPropertyChanged("Properties");
				Controller.NotifySymbolFramePropertiesChanged(this);
			}
		}

		private double _symbolWidth;
		private double _symbolHeight;

		public double SymbolWidth
		{
			get { return _symbolWidth; }
			set
			{
				_symbolWidth = value;
				NotifyPropertyChanged("SymbolWidth");
			}
		}

		public double SymbolHeight
		{
			get { return _symbolHeight; }
			set
			{
				_symbolHeight = value;
				NotifyPropertyChanged("SymbolHeight");
			}
		}

		#endregion

		private bool _isDisposed;

		#region Constructor

		/// <summary>
		/// Create a frame to contain a symbol
		/// </summary>
		/// <param name="controller">Own interface to Layout</param>
		/// <param name="width">Width of the symbol</param>
		/// <param name="height">Height of the symbol</param>
		/// <param name="symbolDrawing">Drawing that represents the symbol</param>
		/// <param name="symbolProperties">Properties describing e.g. images</param>
		public SymbolFrameControl(Controllers.ILayoutController controller, double width, double height, ISwatchDrawing symbolDrawing, SymbolProperties symbolProperties)
		{
			// Controller is assigned first because the Properties assignment below calls into it.
			Controller = controller ?? throw new ArgumentNullException(nameof(controller));

			InitializeComponent();

			SymbolDrawing = symbolDrawing ?? throw new ArgumentNullException(nameof(symbolDrawing));
			SymbolWidth = width;
			SymbolHeight = height;
			Properties = symbolProperties;
		}

		#endregion

		#region IFrame conformance

		// FrameId
		string IFrame.UniqueFrameId => UniqueFrameId;

		// Draw Order
		int IFrame.NormalZIndex
		{
			get { return NormalZIndex; }
			set { NormalZIndex = value; }
		}

		// Designer Item
		DesignerItem IFrame.HostingDesignerItem
		{
			get { return HostingDesignerItem; }
			set { HostingDesignerItem = value; }
		}

		#endregion

		#region Disposes

		protected override void Dispose(bool disposing)
		{
			if (!_isDisposed)
			{
				if (disposing)
				{
					// free managed resources
					SymbolDrawing = null;
				}

				// The flag is set before base.Dispose, so any later Dispose call does nothing.
				_isDisposed = true;

				// dispose base 
				base.Dispose(disposing);
			}
		}

		#endregion

		#region other members

		public override void Resize(double width, double height)
		{
			// The requested size is ignored: Resize(200, 50) on a 16 by 16 symbol keeps both the
			// frame and its hosting item at 16 by 16.
			base.Resize(SymbolWidth, SymbolHeight);

			if (HostingDesignerItem != null)
			{
				HostingDesignerItem.Height = SymbolHeight;
				HostingDesignerItem.Width = SymbolWidth;
			}
		}

		public override void UpdateWorkspaceVersion(LayoutFrameProperties layoutFrameProperties)
		{
			if (layoutFrameProperties == null)
				return;

			base.UpdateWorkspaceVersion(layoutFrameProperties);
			// Runs after the base call so that the layout version is the value that stays.
			layoutFrameProperties.WorkspaceVersion = WorkspaceVersionType.MELSANEX_LAYOUT;
		}

		public override void OnEnhancedRenderingChanged()
		{
			// Only picture symbols carry a bitmap whose scaling depends on the layout's rendering
			// setting.
			if (Properties.Type != SymbolProperties.SymbolType.Picture)
				return;

			SymbolDrawing.SetBitmapScalingMode(Controller.GetLayoutBitmapScalingMode());
			NotifyPropertyChanged("SymbolDrawing");
		}

		public ISwatchDrawing SymbolDrawing
		{
			get { return _symbolDrawing; }
			set
			{
				var symbolDrawing = value;

				// Freeze this object.  There is a (supposed) memory leak in .NET 3.0 in a drawing that isn't frozen.
				symbolDrawing?.Freeze();

				// Null is accepted here; Dispose relies on that to release the drawing.
				_symbolDrawing = symbolDrawing;
				NotifyPropertyChanged("SymbolDrawing");
			}
		}
		private ISwatchDrawing _symbolDrawing;

		#endregion
	}
}
