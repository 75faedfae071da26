using System;
using System.Security.Permissions;
using System.Windows.Input;
using TeltaTro.MelsaNex.Base;
using TeltaTro.MelsaNex.Controllers;

namespace TeltaTro.MelsaNex.Controls.Layout
{
    /// <summary>
    /// Tracks the frame size in WPF pixels. InitializeFrame must run first, because the mouse and
    /// key handlers call Controller without a null check.
    /// </summary>
    public class FrameControl : BasicFrameControl, IDisposable
    {
        private bool _initialized;
        private double _frameWidth;
        private double _frameHeight;
        private bool _disposed;

        #region Public methods

        /// <summary>
        /// Initializes the frame.
        /// </summary>
        /// <param name="controller">The frame controller.</param>
        /// <param name="width">The frame width in inches</param>
        /// <param name="height">The frame height in inches.</param>
        public void InitializeFrame(ILayoutController controller, double width, double height)
        {
            // A second call throws, so the controller and the starting size are set exactly once.
            if (_initialized)
                throw new NotSupportedException("Can only InitializeFrame once");
            if (controller == null)
                throw new ArgumentNullException("controller", "Frame must have a controller");

            Controller = controller;

            // Inches are converted here and written to the fields directly. This bypasses the
            // setters, so there is no greater-than-zero check and no change notification.
            _frameWidth = WpfHelper.InchesToWpfPixels(width);
            _frameHeight = WpfHelper.InchesToWpfPixels(height);

            _initialized = true;
        }
        #endregion

        public ILayoutController Controller { get; protected set; }

        /// <summary>
        /// Gets or sets the width of the frame control in WPF pixels.
        /// </summary>
        /// <value>The width of this frame in WPF pixels.</value>
        public double FrameWidth
        {
            get
            {
                return _frameWidth;
            }
            protected set
            {
                if (value <= 0)
                {
                    throw new ArgumentOutOfRangeException("value", "Frame width must be greater than 0");
                }

                // An equal value returns early, so listeners are notified only on a real change.
                if (WpfHelper.DoublesEqual(_frameWidth, value, double.Epsilon))
                {
                    return;
                }

                _frameWidth = value;
                NotifyPropertyChanged("FrameWidth");
            }
        }

        /// <summary>
        /// Gets or sets the height of this frame in WPF pixels.
        /// </summary>
        /// <value>The height of this frame in WPF pixels.</value>
        public double FrameHeight
        {
            get => _frameHeight;
            protected set
            {
                if (value <= 0)
                {
                    throw new ArgumentOutOfRangeException("value", "Frame height must be greater than 0");
                }

                if (WpfHelper.DoublesEqual(_frameHeight, value, double.Epsilon))
                {
                    return;
                }

                _frameHeight = value;
                NotifyPropertyChanged("FrameHeight");
            }
        }

        public override void Resize(double width, double height)
        {
            // base.Resize runs first. A zero or negative width or height therefore throws only
            // after the base has already resized.
            base.Resize(width, height);
            FrameWidth = width;
            FrameHeight = height;
        }

        /// <summary>
        /// Resizes the designer item container.
        /// </summary>
        /// <remarks>Here we are not resizing the frame itself, but rather resizing the selection rectangle around the frame.</remarks>
        public void ResizeDesignerItemContainer()
        {
            // Layout is brought up to date before the container is sized. The container is laid
            // out again before the resize event, so handlers see the new size.
            UpdateLayout();
            HostingDesignerItem.Width = FrameWidth;
            HostingDesignerItem.Height = FrameHeight;
            HostingDesignerItem.UpdateLayout();
            HostingDesignerItem.RaiseResizeEvent();
        }

        #region IDisposable Members

        /// <summary>
        /// Releases unmanaged resources and performs other cleanup operations before the <see cref="BasicFrameControl"/> is reclaimed by garbage collection.
        /// </summary>
        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        public void Dispose()
        {
            Dispose(true);
            // The finalizer is suppressed so cleanup does not run a second time after an explicit
            // Dispose.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Called to release unmanaged and managed resources.
        /// </summary>
        /// <param name="disposing"></param>
        /// <remarks>If disposing equals true, the method has been called directly or indirectly by a user's code.
        /// Managed and unmanaged resources can be disposed. If disposing equals false, the method has been called by the 
        /// runtime from inside the finalizer and you should not reference other objects. Only unmanaged resources can be disposed.
        /// </remarks>
        protected virtual void Dispose(Boolean disposing)
        {
            // The flag makes repeated calls do nothing. Derived classes override this and call the
            // base.
            if (!_disposed)
            {
                _disposed = true;
            }
        }
        #endregion


        /// <summary>
        /// Destructor
        /// </summary>
        ~FrameControl()
        {
            // Passing false limits the finalizer to unmanaged cleanup only.
            Dispose(false);
        }

        /// <summary>
        /// The cast succeeds only for derived types that implement IFrame, such as
        /// ImageFrameControl; otherwise it throws InvalidCastException.
        /// </summary>
        public void FrameControl_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            Controller.NotifyFrameMouseDown((IFrame)this);
        }

        public void FrameControl_OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            Controller.NotifyFrameMouseUp((IFrame)this);
        }
        public void FrameControl_OnKeyDown(object sender, KeyEventArgs e)
        {
            Controller.NotifyFrameKeyDown((IFrame)this, e);
        }

        public void FrameControl_OnKeyUp(object sender, KeyEventArgs e)
        {
            Controller.NotifyFrameKeyUp((IFrame)this, e);
        }
    }
}
