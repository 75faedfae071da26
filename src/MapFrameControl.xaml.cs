namespace TeltaTro.MelsaNex.Controls.Layout
{
    using TeltaTro.MelsaNex.Base;
    using TeltaTro.MelsaNex.Controllers;
    using TeltaTro.MelsaNex.Controls;
    using System;
    using System.Drawing;
    using System.Windows;
    using System.Windows.Input;

    public partial class MapFrameControl : IActivatableFrame
    {
        #region constants

        private const double FullyOpaque = 1.0;
        #endregion

        #region member variables
        /// <summary>
        /// The frame shows a map window either live through a ControlHost while active, or as a
        /// bitmap snapshot of it while inactive.
        /// </summary>
        private ControlHost _activeContent;
        /// <summary>
        /// Frames start active; a snapshot is taken only when leaving the active state.
        /// </summary>
        private bool _active = true;
        private Bitmap _inactiveContent;
        private bool _loaded;
        /// <summary>
        /// Guards against re-entry: the snapshot raises property-change and controller
        /// notifications, and OnRender can call UpdateInactiveContent again.
        /// </summary>
        private bool _updatingInactiveContent;
        private bool _isDisposed;
        #endregion
        #region constructor / destructor
        /// <summary>
        /// Instantiates an instance of this <see cref="MapFrameControl"/> class.
        /// </summary>
        /// <param name="controller">Layout controller</param>
        /// <param name="srcWinId">TeltaTro Pro window handle of the map window source being framed</param>
        /// <param name="dWidth">Initial frame width in layout (in WPF pixels)</param>
        /// <param name="dHeight">Initial frame height in layout (in WPF pixels)</param>
        public MapFrameControl(ILayoutController controller, IntPtr srcWinId, double dWidth, double dHeight)
        {
            // Controller is read just below, so the frame is initialized with the controller
            // before the ControlHost is created.
            InitializeFrame(controller, dWidth, dHeight);
            // Hook up to the active frame window
            _activeContent = new ControlHost(Controller, srcWinId, dWidth, dHeight);

            // The named elements exist only after InitializeComponent, so the host is attached
            // after it.
            InitializeComponent();

            if (ControlHostElement != null)
            {
                ControlHostElement.Content = _activeContent;
            }

            // Hook up the Loaded event handler
            Loaded += MapFrameControl_Loaded;
        }

        /// <summary>
        /// Finalizes an instance of this <see cref="MapFrameControl"/> class.
        /// </summary>
        ~MapFrameControl()
        {
            // Passes false so the ControlHost is not disposed from the finalizer thread.
            Dispose(false);
        }
        #endregion

        #region methods

        /// <summary>
        /// Method called when the layout is being reset (via the 'Back to map' button in the ribbon). This method supports the opening of multiple .mwl files.
        /// </summary>
        public void Initialize()
        {
            // Loaded can fire more than once, for example when the element is put back into the
            // visual tree; the snapshot is taken only on the first call.
            if (_loaded)
            {
                return;
            }

            _loaded = true;

            // A frame deactivated before loading got no snapshot in the Active setter, since that
            // requires _loaded, so it is taken here.
            if (!Active && UpdateInactiveContent())
            {
                // As in the Active setter, _active is set true only while Activating(false) is
                // raised, so handlers see Active as true during the deactivating notification.
                _active = true;
                OnFrameActivating(new FrameActivatingEventArgs(false));
                _active = false;

                // Fire notification so bindings can update
                NotifyPropertyChanged("Active");

                // Display sizes depend on the new bitmap and the zoom, so their bindings are
                // refreshed.
                NotifyPropertyChanged("FrameWidth");
                NotifyPropertyChanged("FrameHeight");
                NotifyPropertyChanged("ScaledWidth");
                NotifyPropertyChanged("ScaledHeight");
                NotifyPropertyChanged("ReverseScale");
                NotifyPropertyChanged("DisplayLeft");
                NotifyPropertyChanged("DisplayTop");
                NotifyPropertyChanged("DisplayWidth");
                NotifyPropertyChanged("DisplayHeight");
            }
        }

        /// <summary>
        /// Handles the <see cref="FrameworkElement.Loaded" /> event on this
        /// <see cref="MapFrameControl"/>.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void MapFrameControl_Loaded(object sender, RoutedEventArgs e)
        {
            Initialize();
        }

        /// <summary>
        /// Indicates if this Frame object is active
        /// </summary>
        public bool Active
        {
            get
            {
                return _active;
            }

            set
            {
                // Only a real change raises Activating; setting the current value just raises
                // Activated.
                if (_active && value == false)
                {
                    _active = false;
                    // Before load no snapshot is taken; Initialize takes it once the control has
                    // loaded.
                    if (_loaded && UpdateInactiveContent())
                    {
                        NotifyPropertyChanged("FrameWidth");
                        NotifyPropertyChanged("FrameHeight");
                        NotifyPropertyChanged("ScaledWidth");
                        NotifyPropertyChanged("ScaledHeight");
                        NotifyPropertyChanged("ReverseScale");
                        NotifyPropertyChanged("DisplayLeft");
                        NotifyPropertyChanged("DisplayTop");
                        NotifyPropertyChanged("DisplayWidth");
                        NotifyPropertyChanged("DisplayHeight");
                    }

                    // _active is checked again because the notifications above run handlers
                    // outside this class.
                    if (!_active)
                    {
                        _active = true;
                        OnFrameActivating(new FrameActivatingEventArgs(false));
                        _active = false;
                        NotifyPropertyChanged("Active");
                    }
                }
                else if (!_active && value == true)
                {
                    // Activating is raised before _active becomes true, so handlers still see the
                    // frame as inactive.
                    var args = new FrameActivatingEventArgs(true);
                    OnFrameActivating(args);
                    _active = true;
                    NotifyPropertyChanged("Active");
                }

                // Raised on every set, even when the value did not change.
                OnFrameActivated(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Updates the inactive content.
        /// </summary>
        /// <returns>True if successful.</returns>
        private bool UpdateInactiveContent()
        {
            // Renders the live map window to a bitmap at the frame size and stores it as the
            // inactive content. Returns false when re-entered, with no active content, with no
            // bitmap, or on ArgumentNullException.
            bool fSuccess = false;
            if (!_updatingInactiveContent)
            {
                try
                {
                    _updatingInactiveContent = true;
                    if (_activeContent != null)
                    {
                        // FrameWidth is in WPF pixels of 1/96 inch, so a 480-pixel frame gives 5
                        // inches.
                        double width = WpfHelper.WpfPixelsToInches(FrameWidth);
                        double height = WpfHelper.WpfPixelsToInches(FrameHeight);
                        Bitmap bitmap = Controller.CreateRasterFrameWindow(_activeContent.FrameWin, width, height);
                        if (bitmap != null)
                        {
                            // The snapshot it replaces is released; the image shown was copied from it.
                            _inactiveContent?.Dispose();
                            _inactiveContent = bitmap;
                            NotifyPropertyChanged("ScaledWidth");
                            NotifyPropertyChanged("ScaledHeight");
                            NotifyPropertyChanged("ReverseScale");
                            NotifyPropertyChanged("DisplayLeft");
                            NotifyPropertyChanged("DisplayTop");
                            NotifyPropertyChanged("DisplayWidth");
                            NotifyPropertyChanged("DisplayHeight");
                            NotifyPropertyChanged("InactiveContent");

                            // Dirty events are suspended around the contents notification so
                            // refreshing the snapshot does not mark the workspace as changed.
                            Controller.SuspendWorkspaceDirtyEvents(true);
                            try
                            {
                                Controller.NotifyWinContentsChanged();
                            }
                            finally
                            {
                                Controller.SuspendWorkspaceDirtyEvents(false);
                            }
                            fSuccess = true;
                        }
                    }
                }
                catch (ArgumentNullException)
                {
                    fSuccess = false;
                }
                finally
                {
                    _updatingInactiveContent = false;
                }
            }

            return fSuccess;
        }

        /// <summary>
        /// True if the Bitmap that represents the inactive content is not in synch with the current map frame
        /// </summary>
        public bool InactiveContentDirty { get; set; }

        /// <summary>
        /// Flags this frame as requiring a redraw of the inactive content
        /// </summary>
        public void InvalidateContent()
        {
            // Before load nothing is marked; the first snapshot is taken in Initialize.
            if (_loaded)
            {
                InactiveContentDirty = true;
                InvalidateVisual();
            }
        }

        /// <summary>
        /// Called when something changes about this control host
        /// </summary>
        /// <param name="drawingContext">The drawing instructions for a specific element.</param>
        protected override void OnRender(System.Windows.Media.DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            // If this object is not active and we need to update the bitmap
            if (!Active && InactiveContentDirty)
            {
                // The snapshot is rebuilt on the next render, so several invalidations cost one
                // rebuild. The flag is cleared even if the rebuild fails, so a failed rebuild is
                // not retried until the next invalidation.
                UpdateInactiveContent();
                InactiveContentDirty = false;
            }
        }

        /// <summary>
        /// Active content (an example of this would be a Map window that is being edited)
        /// </summary>
        public ControlHost ActiveContent
        {
            get { return _activeContent; }
        }

        /// <summary>
        /// Inactive content (an example of this would be a Map window that has been fully rendered)
        /// </summary>
        public Bitmap InactiveContent
        {
            get { return _inactiveContent; }
        }

        /// <summary>
        /// Opacity of the inactive bitmap
        /// </summary>
        public double BitmapOpacity
        {
            get { return FullyOpaque; }
        }

        /// <summary>
        /// If this frame has inactive content and the inactive content is transparent, this tells what color to 
        /// make transparent
        /// </summary>
        public Color TransparentBitmapColor
        {
            // Read from the controller on every get, not cached.
            get { return Controller.GetTransparentBitmapColor(); }
        }

        /// <summary>
        /// Occurs when the state of the <see cref="Active"/> property changes for this control.
        /// </summary>
        public event FrameActivatingEventHandler Activating;

        /// <summary>
        /// Occurs when the state of the <see cref="Active"/> property has already changed for this control. 
        /// </summary>
        public event EventHandler Activated;

        /// <summary>
        /// Raises the <see cref="MapFrameControl.Activating"/> event.
        /// </summary>
        /// <param name="e">The <see cref="TeltaTro.MelsaNex.Controls.FrameActivatingEventArgs"/> instance containing the event data.</param>
        protected virtual void OnFrameActivating(FrameActivatingEventArgs e)
        {
            Activating?.Invoke(this, e);
        }

        /// <summary>
        /// Raises the <see cref="MapFrameControl.Activated"/> event. 
        /// </summary>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected virtual void OnFrameActivated(EventArgs e)
        {
            Activated?.Invoke(this, e);
        }

        /// <summary>
        /// Win id of active content
        /// </summary>
        public IntPtr FrameWin
        {
            get
            {
                ControlHost controlHost = _activeContent;
                // Zero when there is no host, as after RemoveFrameWindow or Dispose.
                return controlHost?.FrameWin ?? IntPtr.Zero;
            }
        }

        /// <summary>
        /// Method called when this frame control is removed from the layout - to be used for fixed frames that call external classes
        /// </summary>
        public override void NotifyContentRemoved()
        {
            base.NotifyContentRemoved();
            // A later Loaded on this instance no longer calls Initialize.
            Loaded -= MapFrameControl_Loaded;
        }

        /// <summary>
        /// Removes the given frame window from the active content of this
        /// <see cref="TeltaTro.MelsaNex.Controls.Layout.MapFrameControl"/>.
        /// </summary>
        /// <param name="frameWin">Frame Window</param>
        /// <returns>True if the frame window was removed</returns>
        public bool RemoveFrameWindow(IntPtr frameWin)
        {
            bool fSuccess = false;
            // Only this frame's own window is removed. The host is disposed and dropped only when
            // it reports success, after which FrameWin returns zero.
            if (frameWin == FrameWin && _activeContent != null)
            {
                if (_activeContent.RemoveFrameWindow(frameWin))
                {
                    _activeContent.Dispose();
                    _activeContent = null;
                    fSuccess = true;
                }
            }

            return fSuccess;
        }

        /// <summary>
        /// Disposes of the resources used by this control.
        /// </summary>
        /// <param name="disposing">Indicates if we are actually disposing.</param>
        protected override void Dispose(bool disposing)
        {
            if (!_isDisposed)
            {
                // The host is disposed only from Dispose(true); _isDisposed makes repeated calls
                // do nothing.
                if (disposing)
                {
                    if (_activeContent != null)
                    {
                        _activeContent.Dispose();
                        _activeContent = null;
                    }

                    _inactiveContent?.Dispose();
                    _inactiveContent = null;
                }

                _isDisposed = true;

                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// Resizes the frame
        /// </summary>
        /// <param name="width">The width.</param>
        /// <param name="height">The height.</param>
        public override void Resize(double width, double height)
        {
            base.Resize(width, height);
            // Keeps the live map window the same size as the frame.
            _activeContent?.ResizeWindow(width, height);
        }

        /// <summary>
        /// Gets the scaled width.
        /// </summary>
        /// <value>The scaled width.</value>
        public double ScaledWidth
        {
            get
            {
                // Zoom is a percentage: at 150 a 200-pixel frame gives 300.
                var dZoom = 1.0;
                Controller.GetZoom(ref dZoom);
                return FrameWidth * (dZoom / 100.0);
            }
        }

        /// <summary>
        /// Gets the scaled height.
        /// </summary>
        /// <value>The scaled height.</value>
        public double ScaledHeight
        {
            get
            {
                var dZoom = 1.0;
                Controller.GetZoom(ref dZoom);
                return FrameHeight * (dZoom / 100.0);
            }
        }

        /// <summary>
        /// Gets the reverse scale.
        /// </summary>
        /// <value>The reverse scale.</value>
        public double ReverseScale
        {
            get
            {
                double dZoom = 100.0;
                Controller.GetZoom(ref dZoom);
                // Inverse of the zoom factor: 200 percent gives 0.5.
                return 100.0 / dZoom;
            }
        }

        /// <summary>
        /// Gets or sets the left position of the visible part of the full map rendering.  
        /// When the whole map window is visible, this will have a value of 0.0.
        /// </summary>
        public double VisibleLeft { get; set; }

        /// <summary>
        /// Gets or sets the top position of the visible part of the full map rendering.  
        /// When the whole map window is visible, this will have a value of 0.0.
        /// </summary>
        public double VisibleTop { get; set; }

        /// <summary>
        /// Gets or sets the width of the visible part of the full map rendering.  
        /// When the whole map window is visible, this will have the same value as 
        /// <see cref="ScaledWidth"/>.
        /// </summary>
        public double VisibleWidth { get; set; }

        /// <summary>
        /// Gets or sets the height of the visible part of the full map rendering.  
        /// When the whole map window is visible, this will have the same value as 
        /// <see cref="ScaledHeight"/>.
        /// </summary>
        public double VisibleHeight { get; set; }

        /// <summary>
        /// Get or set value showing whether or not the map is partially visible.
        /// </summary>
        public bool IsPartial { get; set; }

        /// <summary>
        /// Display left vlaue.
        /// </summary>
        public double DisplayLeft
        {
            get
            {
                // When the whole map is visible, the snapshot is placed at the origin and sized to
                // the zoomed frame; otherwise the externally set Visible values are used.
                return IsPartial ? VisibleLeft : 0.0;
            }
        }

        /// <summary>
        /// Display top value.
        /// </summary>
        public double DisplayTop
        {
            get
            {
                return IsPartial ? VisibleTop : 0.0;
            }
        }
        /// <summary>
        /// Display width value.
        /// </summary>
        public double DisplayWidth
        {
            get
            {
                return IsPartial ? VisibleWidth : ScaledWidth;
            }
        }

        /// <summary>
        /// Display height value.
        /// </summary>
        public double DisplayHeight
        {
            get
            {
                return IsPartial ? VisibleHeight : ScaledHeight;
            }
        }

        /// <summary>
        /// Notify that something about the zoom has changed.
        /// </summary>
        public void NotifyZoomChanged()
        {
            // Re-announces every value derived from the zoom; the snapshot itself is not rebuilt.
            NotifyPropertyChanged("ScaledWidth");
            NotifyPropertyChanged("ScaledHeight");
            NotifyPropertyChanged("ReverseScale");
            NotifyPropertyChanged("ReverseScale");
            NotifyPropertyChanged("DisplayLeft");
            NotifyPropertyChanged("DisplayTop");
            NotifyPropertyChanged("DisplayWidth");
            NotifyPropertyChanged("DisplayHeight");
        }
        #endregion

        /// <summary>
        /// Handles the mouse wheel event.
        /// </summary>
        /// <param name="e">Mouse event Args</param>
        public override void OnFrameControlPreviewMouseWheel(MouseWheelEventArgs e)
        {
            base.OnFrameControlPreviewMouseWheel(e);
            // A wheel event already handled by the base frame does not change the zoom.
            if (e.Handled)
            {
                return;
            }

            // A positive Delta divides the front window's map zoom by two, a negative one
            // multiplies it by two.
            Controller.RunMapBasicCommand(e.Delta > 0 ? "Set Map Zoom MapperInfo(frontwindow(), 1)/2" : "Set Map Zoom MapperInfo(frontwindow(), 1)*2", true, true);
            // Marked handled so parent elements do not also process the wheel.
            e.Handled = true;
        }
    }
}
