/*
 * Wraps one layout page: a LayoutCanvas of designer items inside an AirspaceScrollViewer, plus the
 * page-level operations a layout window needs, such as tool modes, zoom and pan, thumbnail
 * rendering, z-ordering, selection queries, text styling, alignment and the creation of each kind
 * of frame. The canvas is reached only through the scroll viewer's Content, so once Dispose nulls
 * the viewer, LayoutCanvas reads null and most members return early or hand back defaults. Canvas
 * change events feed OnLayoutCanvasChanged for pan and zoom gestures and controller notification,
 * and also two debounce timers: one re-renders the page thumbnail, the other refreshes text
 * frames. Frames created here go through AddFrameEx, which wraps the control in a DesignerItem via
 * AddLayoutItem and then sets its z index. Item numbers in the public accessors are indexes into
 * the canvas children, and coordinates cross the public surface in inches, converted to WPF pixels
 * with WpfHelper.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using TeltaTro.MelsaNex.Airspace;
using TeltaTro.MelsaNex.Base;
using TeltaTro.MelsaNex.Controllers;
using TeltaTro.MelsaNex.Controls;
using TeltaTro.MelsaNex.Controls.Layout;
using TeltaTro.MelsaNex.Controls.Layout.Properties;
using TeltaTro.MelsaNex.Controls.Layout.Utils;


namespace TeltaTro.MelsaNex.Controls.Layout
{
    /// <summary>
    /// Represents a layout page.  Each page contains a LayoutCanvas, which in turn can contain frames.
    /// </summary>
    public class LayoutPage : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// This is the lag time between coming off a designer canvas changed call and 
        /// refreshing the layout page thumbnail.  Tests show that macros using MapBasic
        /// route/buffer need to have a timeout greater than 0.25.  The MapBasic route/buffer
        /// is not setting parts of the whole operation as threads and is spinning its wheels
        /// retrieving database information for that period of time.
        /// </summary>
        private const double SmartTextTimeSpan = 0.25;

        /// <summary>
        /// Time to wait for updates to thumbnails
        /// </summary>
        private const double ThumbnailTimeSpan = 0.25;

        /// <summary>
        /// Debounce timer for the text refresh. CheckRefresh restarts it on each qualifying canvas
        /// change, so RefreshSmartText runs once, 0.25 s after the last change in a burst. A
        /// DispatcherTimer ticks on the dispatcher of the thread that created it, so the handler
        /// runs on that UI thread.
        /// </summary>
        private DispatcherTimer _refreshTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(SmartTextTimeSpan) };
        /// <summary>
        /// Debounce timer for the thumbnail, driven by StartUpdateThumbnailTimer in the same way. A
        /// burst of edits yields one render 0.25 s after the last edit instead of one render per
        /// edit.
        /// </summary>
        private DispatcherTimer _updateThumbnailTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(ThumbnailTimeSpan) };
        /// <summary>
        /// Set once through the Controller property; a second, different value throws.
        /// </summary>
        private ILayoutController _controller;
        private LayoutControl _layoutControl;

        /// <summary>
        /// True while UpdateRefreshTimerOnTick is attached to _refreshTimer. It keeps
        /// StartRefreshTimer from attaching the handler a second time.
        /// </summary>
        private bool _updatePendingRefresh;
        /// <summary>
        /// True while UpdateThumbnailTimerOnTick is attached to _updateThumbnailTimer; it plays the
        /// same role for the thumbnail timer.
        /// </summary>
        private bool _updatePending;
        /// <summary>
        /// Backing values for ThumbnailWidth and ThumbnailHeight. The height is always derived from
        /// the width and the page proportions.
        /// </summary>
        private double _thumbnailWidth;
        private double _thumbnailHeight;
        /// <summary>
        /// Last rendered page image. CreateBitmap and Dispose release it through WpfMedia.Dispose
        /// before dropping the reference.
        /// </summary>
        private RenderTargetBitmap _thumbnailBitmap;
        /// <summary>
        /// Set at the end of the first Dispose call, so a later call from code or from the
        /// finalizer does nothing.
        /// </summary>
        private bool _disposed;

        /// <summary>
        /// Amount of pixels to add to the visible extents of the canvas to create padding.
        /// </summary>
        private const int _paddingToAddToVisibleExtents = 10;

        /// <summary>
        /// The width/height of a frame in inches.  When a new frame is added in AutomationMode, this is the offset applied
        /// to the x,y coordinates in the previous frame.  That way the new frame does not exactly overlap the old frame.
        /// </summary>
        private const double _positionOffset = .25;
        /// <summary>
        /// Scroll offsets seen by the last UpdateNextNewFrameCoordinates call, in WPF pixels. A
        /// change of more than 0.1 px since then makes the next frame start at the view's top-left.
        /// </summary>
        private double _latestHorizOffset = 0;
        private double _latestVertOffset = 0;
        /// <summary>
        /// Position in inches for the next auto-placed frame. It is seeded with the page margins
        /// and advanced by _positionOffset on each UpdateNextNewFrameCoordinates call.
        /// </summary>
        private double _nextX;
        private double _nextY;

        /// <summary>
        /// Bit flags so GetSelectionState can report several frame kinds at once. A selection
        /// holding a text frame and a line shape gives HasTextFrames | HasFrameFrames |
        /// HasLineFrames, value 0x32.
        /// </summary>
        [Flags]
        public enum SelectionState
        {
            /// <summary>
            /// Zero means no selected DesignerItem matched any of GetSelectionState's tests.
            /// </summary>
            Empty = 0,
            HasSymbolFrames = 0x01,
            HasTextFrames = 0x02,
            HasMapFrames = 0x04,
            HasShapeFrames = 0x08,
            HasLineFrames = 0x10,
            HasFrameFrames = 0x20,
            HasEmptyFrames = 0x40,
            HasRotatableFrames = 0x80
        }

        /// <summary>
        /// Returns true if a polyline is being drawn. This is used to prevent updating grid tree view while drawing in progress. It is potentially
        /// very resource intensive.
        /// </summary>
        /// <returns>True if drawing a polyline; else false</returns>
        public bool IsPolyLineDrawInProgress
        {
            // All three conditions must hold: a canvas exists, the current operation is a polyline
            // drawing, and the shape reports a draw in progress. The short-circuit order keeps
            // CanvasShape from being read when there is no canvas.
            get { return LayoutCanvas != null && LayoutCanvas.IsCanvasPolylineDrawOperation && LayoutCanvas.CanvasShape.IsDrawInProgress; }
        }

        #region Constructors

        ///<summary>
        /// Create an instance of a LayoutPage.
        /// </summary>
        /// <param name="controller">The layout controller.</param>
        /// <param name="layoutControl">The layout control</param>
        /// <param name="bEnableThumbnail">Whether or not to generate thumbnails (expensive).</param>
        public LayoutPage(ILayoutController controller, LayoutControl layoutControl, bool bEnableThumbnail)
        {
            // Controller and LayoutControl are assigned before the canvas exists, so the
            // Controller setter cannot forward to LayoutCanvas here. The canvas gets the
            // controller through its own constructor instead.
            Controller = controller;
            LayoutControl = layoutControl;
            ThumbnailEnabled = bEnableThumbnail;
            LayoutCanvas layoutCanvas = new LayoutCanvas(controller)
                {
                    Background = Brushes.LightGray,
                    GridDisplay = true,
                    Focusable = true,
                    Name = "LayoutCanvas",
                    LayoutTransform = new ScaleTransform(),
                    RenderTransform = new TranslateTransform()
                };

            // The canvas becomes the viewer's Content, and that link is the only place the page
            // keeps it; the LayoutCanvas property reads it back from Content on every access.
            LayoutScrollViewer = new AirspaceScrollViewer
                {
                    Content = layoutCanvas,
                    Name = "LayoutScrollViewer",
                    Background = SystemColors.ScrollBarBrush,
                    HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
                    VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                    Focusable = false
                };

            if (LayoutScrollViewer != null)
            {
                if (layoutCanvas != null)
                {
                    // Ties the canvas to the viewer that scrolls it.
                    layoutCanvas.ScrollOwner = LayoutScrollViewer;
                    // Each handler attached here, including the viewer's ScrollChanged, is removed
                    // again in Dispose. Scale and SetScrollbarForZoom also detach ScrollChanged
                    // for the duration of their own scrolling.
                    layoutCanvas.DesignerCanvasChanged += LayoutCanvasDesignerCanvasChanged;
                    layoutCanvas.Loaded += LayoutCanvasLoaded;
                    layoutCanvas.ShapeAdded += LayoutCanvas_ShapeAdded;
                    LayoutScrollViewer.ScrollChanged += OnLayoutScrollChanged;
                    layoutCanvas.MarqueeSelectTool += LayoutCanvas_MarqueeSelectTool;
                }

                if (LayoutControl != null)
                {
                    // Lets the canvas prepare itself whenever the owning LayoutControl prints or
                    // exports.
                    LayoutControl.LayoutPrintingOrExporting += OnLayoutPrintingOrExporting;
                }

                // The canvas is not loaded yet, so CreateBitmap returns without rendering. This
                // call only sets the thumbnail size; the first real bitmap comes from
                // LayoutCanvasLoaded.
                UpdateThumbnail();

            }
            // Runs after the canvas exists so GetPageMargins can read its margins. A margin set
            // later through SetLayoutPageSize does not move this starting point.
            InitializeNewFramePositions();
        }

        #endregion

        private void OnLayoutPrintingOrExporting(object sender, EventArgs e)
        {
            LayoutCanvas?.OnLayoutPrintingOrExporting();
        }

        public ILayoutController Controller
        {
            get { return _controller; }
            set
            {
                // Assigning the same controller again is a no-op. Any other value after the first
                // non-null one throws, so a page keeps one controller for its life.
                if (value == _controller)
                    return;
                if (_controller != null)
                {
                    throw new ArgumentException("Can't change Controller");
                }
                _controller = value;
                // Reached only when the canvas already exists; during the constructor it does not
                // yet.
                if (LayoutCanvas != null)
                {
                    LayoutCanvas.Controller = value;
                }
            }
        }

        public LayoutControl LayoutControl
        {
            get { return _layoutControl; }
            set
            {
                // Same rule as Controller: the first non-null LayoutControl is kept, the same
                // value is ignored and a different one throws.
                if (value == _layoutControl)
                {
                    return;
                }
                if (_layoutControl != null)
                {
                    throw new ArgumentException("Can't change LayoutControl");
                }
                _layoutControl = value;
            }
        }

        /// <summary>
        /// Sets the current tool to the correct settings. 
        /// When a tool is selected any other tool that may be in use is removed.
        /// </summary>
        public bool ResetToolDefaults()
        {
            // Returns false only when there is no canvas. SetZoomInTool, SetEmptyFrameTool and the
            // other tool setters use that result as their canvas check before touching the canvas.
            if (LayoutCanvas != null)
            {
                // The in-progress polyline preview is removed first, so a half-drawn line does not
                // survive a tool switch.
                LayoutCanvas.RemovePolylineShapeBeingDrawn();
                // Cancel indicator rectangle if it's on screen
                LayoutCanvas.CancelDrawing();
                // Cancel resize/move operation of a frame.
                LayoutCanvas.CancelEdits();
                // Clears any pending empty-frame tool and tool cursor, leaving the canvas in
                // Tool.None with its default cursor.
                LayoutCanvas.AddingNewEmptyFrame = false;
                LayoutCanvas.CurrentTool = LayoutCanvas.Tool.None;
                LayoutCanvas.ResetDefaultCursor();
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Turns draw mode on
        /// </summary>
        public void TurnDrawModeOn()
        {
            if (LayoutCanvas != null)
            {
                // The cross cursor doubles as the marker HandlePreviewMouseLeftButtonDown tests
                // for symbol placement.
                LayoutCanvas.OverrideCursor = Cursors.Cross;
                LayoutCanvas.DrawModeOn = true;
            }
        }

        /// <summary>
        /// Turns draw mode off
        /// </summary>
        public void TurnDrawModeOff()
        {
            if (LayoutCanvas != null)
            {
                // Leaves draw mode completely: the preview polyline is removed, the drawing flags
                // are cleared and the shape's draw option is reset so the next draw starts fresh.
                // The cursor is not changed here.
                LayoutCanvas.RemovePolylineShapeBeingDrawn();
                LayoutCanvas.DrawModeOn = false;
                LayoutCanvas.IsDrawing = false;
                if (LayoutCanvas.CanvasShape != null)
                {
                    LayoutCanvas.CanvasShape.ShapeDrawOption = ShapeDrawOptions.Unknown;
                }
            }
        }

        public bool SetZoomOutTool()
        {
            if (LayoutCanvas == null || Controller == null)
            {
                return false;
            }

            // Needs the cursor loaded by Init. Without it, or without a canvas or controller, the
            // tool is not switched and false is returned.
            if (LayoutCanvas.ZoomOutCursor != null && ResetToolDefaults())
            {
                LayoutCanvas.CurrentTool = LayoutCanvas.Tool.ZoomOut;
                LayoutCanvas.OverrideCursor = LayoutCanvas.ZoomOutCursor;
                return true;
            }
            return false;
        }

        public bool SetZoomInTool()
        {
            if (LayoutCanvas == null || Controller == null)
            {
                return false;
            }

            if (LayoutCanvas.ZoomInCursor != null && ResetToolDefaults())
            {
                LayoutCanvas.CurrentTool = LayoutCanvas.Tool.ZoomIn;
                LayoutCanvas.OverrideCursor = LayoutCanvas.ZoomInCursor;
                return true;
            }
            return false;
        }

        public bool SetPanTool()
        {
            if (LayoutCanvas == null || Controller == null)
            {
                return false;
            }

            if (LayoutCanvas.PanCursor != null && ResetToolDefaults())
            {
                LayoutCanvas.CurrentTool = LayoutCanvas.Tool.Pan;
                LayoutCanvas.OverrideCursor = LayoutCanvas.PanCursor;
                return true;
            }

            return false;

        }

        public void SetEmptyFrameTool()
        {
            // A true result from ResetToolDefaults guarantees the canvas exists before the flag is
            // set.
            if (ResetToolDefaults())
            {
                LayoutCanvas.AddingNewEmptyFrame = true;
            }
        }

        public void SetInsertTextTool()
        {
            if (ResetToolDefaults())
            {
                LayoutCanvas.OverrideCursor = Cursors.IBeam;
            }
        }

        public void HandlePreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            if (LayoutCanvas == null)
            {
                return;
            }
            //Adding a symbol frame
            if (LayoutCanvas.OverrideCursor == Cursors.Cross && LayoutCanvas.SymbolMode == true)
            {
                // Symbol placement is active only while both the cross cursor set by
                // TurnDrawModeOn and SymbolMode are on.
                Point p = e.GetPosition(LayoutCanvas);
                // HitTest returns null when the click lands on no visual of the canvas, so such
                // clicks add nothing.
                if (VisualTreeHelper.HitTest(LayoutCanvas, p) != null)
                {
                    // The click position is converted from canvas pixels to inches before it is
                    // passed to the controller.
                    double x = WpfHelper.WpfPixelsToInches(p.X);
                    double y = WpfHelper.WpfPixelsToInches(p.Y);
                    // The event is marked handled only when the controller returns a symbol, so a
                    // failed add lets the click continue to the canvas. The focus bounce below
                    // runs either way.
                    if (Controller.AddCurrentSymbol(x, y, -1) != null)
                    {
                        e.Handled = true;
                    }
                    RefreshUndoRedoButtonState();
                }
            }
        }

        /// <summary>
        /// Xaml uses Key.Z (Constrol-Z) and Key.Y (Control-Y) for layout Undo and Redo functionality.
        /// However status bar focus caused them not to be enabled.  these commands should always be enabled.
        /// </summary>
        private void RefreshUndoRedoButtonState()
        {
            // Force focus so undo redo works
            Keyboard.Focus(this.LayoutControl);
            // Force the focus back to layoutCanvas so subsequent actions will still work.
            Keyboard.Focus(LayoutCanvas);
        }

        /// <summary>
        /// Handler for when frame text is double-clicked
        /// </summary>
        public void HandleTextFrameDoubleClick(DesignerItem designerItem)
        {
            // Nothing happens without an item or a canvas.
            if (designerItem == null || LayoutCanvas == null)
            {
                return;
            }

            // With Ctrl or Shift held, an unselected item is added to the current selection
            // instead of replacing it before editing starts.
            if ((Keyboard.Modifiers &
                 (ModifierKeys.Control | ModifierKeys.Shift)) !=
                ModifierKeys.None && !designerItem.IsSelected)
            {
                LayoutCanvas.AddDesignerItemToSelection(designerItem);
            }

            // Editing is started by raising a synthetic left-button double-click routed event on
            // the frame's content; content that is not a UserControl is left alone.
            UserControl userControl = designerItem.Content as UserControl;
            if (userControl != null)
            {
                // Start edit mode. 
                MouseButtonEventArgs args = new MouseButtonEventArgs(Mouse.PrimaryDevice, 0, MouseButton.Left)
                {
                    RoutedEvent = DesignerItem.MouseDoubleClickEvent
                };
                userControl.RaiseEvent(args);
            }
        }

        public void HandleShapeFrameDoubleClick(DesignerItem designerItem)
        {

            if (designerItem == null || Controller == null || LayoutCanvas == null)
            {
                return;
            }

            // The style picker opens only when this item is the sole selection. Double-clicking
            // one item of a multi-selection does nothing.
            if (LayoutCanvas.SelectedItems.Count == 1 && designerItem.IsSelected)
            {
                ShapeFrameControl shape = designerItem.Content as ShapeFrameControl;

                shape?.ShowStylePicker();
            }
        }

        /// <summary>
        /// Must run before the zoom and pan tools can be chosen, because SetZoomInTool,
        /// SetZoomOutTool and SetPanTool refuse while their cursor is null.
        /// </summary>
        public void Init(ResourceDictionary resourceDictionary, int? defaultGridSize)
        {
            if (LayoutCanvas != null)
            {
                LayoutCanvas.GridLinesBrush = (DrawingBrush)resourceDictionary["GridBrush"];
                // A null grid size keeps the canvas default.
                if (defaultGridSize != null)
                {
                    LayoutCanvas.GridSize = defaultGridSize.Value;
                }
                LayoutCanvas.GuidelineColor = Colors.DarkBlue;

                // Each cursor comes from a TextBlock resource's Cursor. The dictionary must hold
                // these keys: for an absent key the indexer yields null and reading Cursor throws.
                LayoutCanvas.ZoomInCursor = ((TextBlock)resourceDictionary["ZoomInCursor"]).Cursor;
                LayoutCanvas.ZoomOutCursor = ((TextBlock)resourceDictionary["ZoomOutCursor"]).Cursor;
                LayoutCanvas.PanCursor = ((TextBlock)resourceDictionary["PanCursor"]).Cursor;
            }
        }

        /// <summary>
        /// Called from ApplyTemplate to update physical layout
        /// </summary>
        public void UpdatePageLayout()
        {
            // Forces a synchronous measure and arrange of the viewer and the canvas it holds.
            LayoutScrollViewer?.UpdateLayout();
        }

        /// <summary>
        /// Called from PrepareIPreviewPageDocument to update image for inactive content (e.g., map data)
        /// </summary>
        public void UpdateInactiveContent()
        {
            if (LayoutCanvas == null)
            {
                return;
            }
            foreach (DesignerItem designerItem in LayoutCanvas.Children.OfType<DesignerItem>())
            {
                MapFrameControl mapFrameControl = designerItem.Content as MapFrameControl;
                // Only map frames whose inactive content is flagged dirty are invalidated; clean
                // frames keep their current image.
                if (mapFrameControl != null && mapFrameControl.InactiveContentDirty)
                {
                    mapFrameControl.InvalidateContent();
                }
            }
        }

        /// <summary>
        /// Initialize the position which will be used when a new frame is added.  This resets the position
        /// and is called when a new page is added, must be first to take into account page margins.
        /// </summary>
        private void InitializeNewFramePositions()
        {
            _nextX = 0;
            _nextY = 0;

            double leftMargin;
            double topMargin;
            // Right and bottom margins are discarded; only the top-left corner matters for
            // placement. Without a canvas the margins read 0, so the start is 0,0. Example:
            // margins of 0.5 in give a first auto-placed frame at 0.75, 0.75 when the view has not
            // scrolled.
            GetPageMargins(out leftMargin, out topMargin, out _, out _);
            _nextX = leftMargin;
            _nextY = topMargin;
        }

        #region ThumbnailHandling

        /// <summary>
        /// Checked at each stage of the thumbnail path: timer start, tick and UpdateThumbnail.
        /// Turning it off stops further renders but keeps the last bitmap.
        /// </summary>
        public bool ThumbnailEnabled { get; set; }

        private void LayoutCanvasLoaded([SuppressMessage("ReSharper", "UnusedParameter.Local")] object sender, RoutedEventArgs e)
        {
            // The first point at which CreateBitmap's IsLoaded checks can pass, so the initial
            // thumbnail is rendered here.
            UpdateThumbnail();
        }

        private void LayoutCanvas_MarqueeSelectTool(object sender, bool e)
        {
            // Forwards the marquee flag, suspending the controller's selection-changed handling
            // while it is true.
            Controller?.SuspendSelectionChanged(e);
        }

        private void LayoutCanvasDesignerCanvasChanged([SuppressMessage("ReSharper", "UnusedParameter.Local")] object sender, DesignerCanvasEventArgs e)
        {
            // Events from canvases that are not loaded are dropped, so changes made before the
            // page is displayed trigger no notifications, thumbnails or refreshes.
            var layoutCanvas = sender as LayoutCanvas;
            if (layoutCanvas == null) return;
            if (!layoutCanvas.IsLoaded) return;

            // Gesture handling and the controller notice run first; the thumbnail render and text
            // refresh are then scheduled for the same event.
            OnLayoutCanvasChanged(e);
            CheckUpdateThumbnail(e);
            CheckRefresh(e);
        }

        private void CheckUpdateThumbnail(DesignerCanvasEventArgs e)
        {
            // These event types leave the thumbnail untouched. LayoutThumbnailChanged renders at
            // once, and each other type goes through the debounce timer.
            if (e.EventType == DesignerCanvasEventType.MouseMoveEvent ||
                e.EventType == DesignerCanvasEventType.CloseContextMenu ||
                e.EventType == DesignerCanvasEventType.SelectPoint ||
                e.EventType == DesignerCanvasEventType.SelectArea ||
                e.EventType == DesignerCanvasEventType.ZoomApplied)
            {
                return;
            }
            if (e.EventType == DesignerCanvasEventType.LayoutThumbnailChanged)
            {
                UpdateThumbnailNow();
                return;
            }
            StartUpdateThumbnailTimer();
        }

        private void CheckRefresh(DesignerCanvasEventArgs e)
        {
            // Selection, zoom, gesture-end and shape-point events do not refresh text frames. Each
            // other event type restarts the 0.25 s refresh timer.
            if (e.EventType == DesignerCanvasEventType.SelectionChanged ||
                e.EventType == DesignerCanvasEventType.EndResize ||
                e.EventType == DesignerCanvasEventType.ZoomApplied ||
                e.EventType == DesignerCanvasEventType.EndRotate ||
                e.EventType == DesignerCanvasEventType.SelectPoint ||
                e.EventType == DesignerCanvasEventType.SelectArea ||
                e.EventType == DesignerCanvasEventType.ItemSelected ||
                e.EventType == DesignerCanvasEventType.AddEmptyFrame ||
                e.EventType == DesignerCanvasEventType.InitLayouts ||
                e.EventType == DesignerCanvasEventType.ShapePointMove ||
                e.EventType == DesignerCanvasEventType.ShapePointInsert)
            {
                return;
            }
            StartRefreshTimer();
        }

        private void StartRefreshTimer()
        {
            // When a refresh is already pending, Stop then Start restarts the interval and pushes
            // the refresh back. Example: changes at 0.0, 0.1 and 0.2 s give one refresh at about
            // 0.45 s.
            if (_updatePendingRefresh)
            {
                _refreshTimer.Stop();
                _refreshTimer.Start();
                return;
            }

            // The handler is attached only here, when nothing is pending, and detached on the
            // tick, so it is never attached twice.
            _updatePendingRefresh = true;
            _refreshTimer.Tick += UpdateRefreshTimerOnTick;
            _refreshTimer.Start();
        }

        private void UpdateRefreshTimerOnTick([SuppressMessage("ReSharper", "UnusedParameter.Local")] object sender, [SuppressMessage("ReSharper", "UnusedParameter.Local")] EventArgs eventArgs)
        {
            // Stopped and detached before refreshing, so the timer fires once per burst; a change
            // during RefreshSmartText starts a new cycle.
            _refreshTimer.Stop();
            _refreshTimer.Tick -= UpdateRefreshTimerOnTick;
            _updatePendingRefresh = false;
            RefreshSmartText();
        }

        /// <summary>
        /// Refreshes the text object so that any placeholders will be refreshed. 
        /// </summary>
        private void RefreshSmartText()
        {
            // No refresh while the workspace is loading, and none without a controller or a
            // canvas.
            if (Controller == null || LayoutCanvas == null || Controller.WorkspaceLoading)
            {
                return;
            }

            foreach (object obj in LayoutCanvas.Children)
            {
                DesignerItem designerItem = obj as DesignerItem;
                if (designerItem != null)
                {
                    // Only ITextFrameControl content is refreshed, through its IFrame.Refresh;
                    // other frame types are skipped.
                    IFrame frame = designerItem.Content as ITextFrameControl;
                    frame?.Refresh();
                }
            }
        }

        /// <summary>
        /// Whether or not the page has an active map frame on it.
        /// </summary>
        public bool HasActiveMapFrame
        {
            get
            {
                if (LayoutCanvas == null) return false;

                // Returns true as soon as any map frame on the page is active. UpdateThumbnail
                // uses this to skip rendering.
                bool found = false;
                foreach (DesignerItem designerItem in LayoutCanvas.Children.OfType<DesignerItem>())
                {
                    MapFrameControl frame = designerItem.Content as MapFrameControl;
                    if (frame != null)
                    {
                        found = frame.Active;
                        if (found)
                        {
                            break;
                        }
                    }
                }
                return found;
            }
        }

        private void StartUpdateThumbnailTimer()
        {
            // Optimization
            if (!ThumbnailEnabled)
            {
                return;
            }

            // Same debounce as the refresh timer: a pending render is pushed back, otherwise the
            // handler is attached once and the timer started.
            if (_updatePending)
            {
                _updateThumbnailTimer.Stop();
                _updateThumbnailTimer.Start();
                return;
            }

            _updatePending = true;
            _updateThumbnailTimer.Tick += UpdateThumbnailTimerOnTick;
            _updateThumbnailTimer.Start();
        }

        private void UpdateThumbnailTimerOnTick([SuppressMessage("ReSharper", "UnusedParameter.Local")] object sender, [SuppressMessage("ReSharper", "UnusedParameter.Local")] EventArgs eventArgs)
        {
            if (!ThumbnailEnabled)
            {
                return;
            }
            // Stop, detach and clear the pending flag before rendering, so the next change starts
            // a fresh cycle.
            _updateThumbnailTimer.Stop();
            _updateThumbnailTimer.Tick -= UpdateThumbnailTimerOnTick;
            _updatePending = false;

            UpdateThumbnail();
        }

        /// <summary>
        /// Updates Thumbnail on undo/redo.
        /// </summary>
        public void UpdateThumbnailNow()
        {
            // Runs the tick handler directly. A pending timer is stopped, removing a handler that
            // was never attached has no effect, and the thumbnail renders without waiting.
            UpdateThumbnailTimerOnTick(this, EventArgs.Empty);
        }

        private void UpdateThumbnail()
        {
            if (!ThumbnailEnabled)
            {
                return;
            }

            // Optimization
            if (HasActiveMapFrame)
            {
                return;
            }

            // Width is set first so ThumbnailHeight is recomputed from the current page
            // proportions before the bitmap is made.
            ComputeThumbnailSize();
            CreateBitmap();
        }

        /// <summary>
        /// The scroll viewer on the left side of the application
        /// </summary>
        public AirspaceScrollViewer LayoutScrollViewer { get; private set; }

        /// <summary>
        /// The canvas on which items are added.
        /// </summary>
        public LayoutCanvas LayoutCanvas
        {
            // Derived on each read from the viewer's Content, so it is null after Dispose nulls
            // the viewer; most members check it for null before use.
            [SuppressMessage("ReSharper", "ConditionIsAlwaysTrueOrFalse")]
            get { return LayoutScrollViewer?.Content as LayoutCanvas; }
        }

        public double ThumbnailWidth
        {
            [SuppressMessage("ReSharper", "CompareNonConstrainedGenericWithNull")]
            get { return _thumbnailWidth; }
            set
            {
                // A change notice is raised only when the width really changes, but the height
                // below is recomputed on every set, so a page-size change is picked up even when
                // the width stays at 100.
                if (!WpfHelper.DoublesEqual(_thumbnailWidth, value))
                {
                    _thumbnailWidth = value;
                    OnPropertyChanged("ThumbnailWidth");
                }
                ThumbnailHeight = ComputeHeight(_thumbnailWidth);
            }
        }

        public double ThumbnailHeight
        {
            get { return _thumbnailHeight; }
            private set
            {
                if (WpfHelper.DoublesEqual(_thumbnailHeight, value))
                {
                    return;
                }

                _thumbnailHeight = value;
                OnPropertyChanged("ThumbnailHeight");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// Setting the width also recomputes the height, so this one assignment sizes both
        /// dimensions.
        /// </summary>
        private void ComputeThumbnailSize()
        {
            // It could be argued that we should get the thumbnail size from the Thumbnail control itself.
            // The designer, however, is not instantiated at the time of this call, so fall back on a constant.
            ThumbnailWidth = 100;
        }

        private double ComputeHeight(double width)
        {
            double height = width;
            LayoutCanvas canvas = LayoutCanvas;
            if (canvas != null && canvas.PageWidth > 0 && canvas.PageHeight > 0)
            {
                // Keeps the page's aspect ratio. Example: a page of 816 x 1056 px with width 100
                // gives a height of 1056 × 100 / 816 ≈ 129.4. With no canvas or a zero page
                // dimension the thumbnail stays square.
                height = canvas.PageHeight * (width / canvas.PageWidth);
            }
            return height;
        }

        public RenderTargetBitmap ThumbnailBitmap
        {
            get { return _thumbnailBitmap; }
            private set
            {
                // Raises a change notice on every set, even when the same bitmap is assigned
                // again.
                _thumbnailBitmap = value;
                OnPropertyChanged("ThumbnailBitmap");
            }
        }

        private void CreateBitmap()
        {
            // Rendering needs both the viewer and the canvas loaded; before that the call is
            // skipped.
            if (LayoutScrollViewer == null || !LayoutScrollViewer.IsLoaded ||
                LayoutCanvas == null || !LayoutCanvas.IsLoaded)
                return;

            double deviceIndependentPixel = WpfHelper.GetWpfDeviceIndPixel;
            LayoutCanvas canvas = LayoutCanvas;
            if (canvas != null && canvas.PageWidth > 0)
            {
                // The bitmap covers the full page size, not the thumbnail size.
                // ResizeFromWpfPixels converts the page dimensions with the same
                // device-independent pixel value on both axes.
                double width = canvas.PageWidth * 1.0;
                double height = canvas.PageHeight * 1.0;
                WpfHelper.ResizeFromWpfPixels(ref width, ref height, deviceIndependentPixel, deviceIndependentPixel);

                Size bitmapSize = new Size(width, height);
                LayoutCanvas canvasCopy = canvas;
                // The previous bitmap is released before a new one is assigned, so repeated
                // renders do not keep old images alive.
                if (ThumbnailBitmap != null)
                {
                    WpfMedia.Dispose(ThumbnailBitmap);
                }
                // Rendered from the canvas origin at a scale of 1.
                ThumbnailBitmap = WpfMedia.CreateRenderTargetBitmap(canvasCopy, new Point(0, 0), bitmapSize, deviceIndependentPixel, deviceIndependentPixel, 1, false);
            }
        }

        #endregion

        public void SetLayoutPageSize(double width, double height, double leftMargin, double topMargin, double rightMargin, double bottomMargin)
        {
            LayoutCanvas canvas = LayoutCanvas;
            if (canvas != null)
            {
                // Inputs are in inches and stored on the canvas in WPF pixels; the margins go into
                // a Thickness in left, top, right, bottom order.
                canvas.PageWidth = WpfHelper.InchesToWpfPixels(width);
                canvas.PageHeight = WpfHelper.InchesToWpfPixels(height);

                canvas.PageMargin = new Thickness(WpfHelper.InchesToWpfPixels(leftMargin), WpfHelper.InchesToWpfPixels(topMargin), WpfHelper.InchesToWpfPixels(rightMargin), WpfHelper.InchesToWpfPixels(bottomMargin));

                // Causes thumbnail to need to be refreshed.
                StartUpdateThumbnailTimer(); // force the thumbnail to be updated
            }
        }

        #region IDisposable implementation

        ~LayoutPage()
        {
            // Passes false, so the finalizer touches no managed objects (timers, handlers, canvas,
            // viewer, bitmap) and only marks the page disposed.
            Dispose(false);
        }

        public void Dispose()
        {
            // Dispose(true) does the managed cleanup; suppressing finalization then keeps the
            // finalizer from running for a page already released.
            Dispose(true);
            GC.SuppressFinalize(this);//Take me off the finalize queue!
        }

        private void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    // Stopping the thumbnail timer and removing its handler keeps a late tick from
                    // rendering a page being torn down.
                    _updateThumbnailTimer.Stop();
                    _updateThumbnailTimer.Tick -= UpdateThumbnailTimerOnTick;
                    _updatePending = false;

                    if (LayoutControl != null)
                    {
                        LayoutControl.LayoutPrintingOrExporting -= OnLayoutPrintingOrExporting;
                    }

                    // Canvas handlers are detached and the canvas disposed while the viewer still
                    // holds it, because LayoutCanvas is read through the viewer's Content. Once
                    // Content is cleared below, LayoutCanvas returns null.
                    if (LayoutCanvas != null)
                    {
                        LayoutCanvas.DesignerCanvasChanged -= LayoutCanvasDesignerCanvasChanged;
                        LayoutCanvas.Loaded -= LayoutCanvasLoaded;
                        LayoutCanvas.ShapeAdded -= LayoutCanvas_ShapeAdded;
                        LayoutCanvas.MarqueeSelectTool -= LayoutCanvas_MarqueeSelectTool;

                        LayoutCanvas.Dispose();
                    }

                    if (LayoutScrollViewer != null)
                    {
                        LayoutScrollViewer.ScrollChanged -= OnLayoutScrollChanged;
                        // Clearing Content before disposing the viewer detaches the canvas. After
                        // the viewer is nulled, each LayoutCanvas read returns null, so later
                        // calls mostly return early.
                        LayoutScrollViewer.Content = null;
                        LayoutScrollViewer.Dispose();
                        LayoutScrollViewer = null;
                    }

                    if (ThumbnailBitmap != null)
                    {
                        WpfMedia.Dispose(ThumbnailBitmap);
                        ThumbnailBitmap = null;
                    }
                }

                // Indicate that the instance has been disposed.
                _disposed = true;
            }
        }
        #endregion //IDisposable implementation

        public void Invalidate()
        {
            if (LayoutCanvas == null)
            {
                return;
            }

            // Marks both measure and rendering stale so the canvas recomputes its size and redraws
            // on the next layout pass.
            LayoutCanvas.InvalidateMeasure();
            LayoutCanvas.InvalidateVisual();
        }

        public void SelectAll()
        {
            LayoutCanvas?.SelectAll();

        }

        public void DeselectAll()
        {
            LayoutCanvas?.ClearDesignerItemSelection(true);
        }

        public void CleanupFramesOnPage(LayoutControl layoutControl)
        {
            if (layoutControl == null)
            {
                return;
            }
            LayoutCanvas layoutCanvas = LayoutCanvas;
            if (layoutCanvas?.Children == null)
            {
                return;
            }

            // Walks children from last to first because RemoveItem shrinks the collection; a
            // forward loop would skip the item after each removal.
            for (int i = layoutCanvas.Children.Count - 1; i >= 0; i--)
            {
                DesignerItem designerItem = layoutCanvas.Children[i] as DesignerItem;
                if (designerItem != null)
                {
                    // Event subscriptions are dropped and the controller is told of the removal,
                    // using the item number and page index looked up while the frame is still on
                    // the page, before the item is removed and disposed.
                    layoutControl.UnSubscribeFromActivatableEvents(designerItem.Content as IFrame);
                    IFrame frame = designerItem.Content as IFrame;
                    if (frame != null)
                    {
                        int pageIdx;
                        int itemNum = layoutControl.GetItemNumAndPageIndex(frame, out pageIdx);
                        layoutControl.Controller.NotifyFrameRemoved(itemNum, pageIdx, frame.UniqueFrameId);
                    }

                    layoutCanvas.RemoveItem(designerItem, true);
                }
            }
        }

        public void GetPageSize(out double width, out double height)
        {
            // Outputs are inches; both stay 0 without a canvas.
            width = 0;
            height = 0;
            LayoutCanvas layoutCanvas = LayoutCanvas;
            if (layoutCanvas == null)
            {
                return;
            }
            width = WpfHelper.WpfPixelsToInches(layoutCanvas.PageWidth);
            height = WpfHelper.WpfPixelsToInches(layoutCanvas.PageHeight);
        }

        public void GetPageMargins(out double left, out double top, out double right, out double bottom)
        {
            left = 0;
            top = 0;
            right = 0;
            bottom = 0;
            LayoutCanvas layoutCanvas = LayoutCanvas;
            if (layoutCanvas == null)
            {
                return;
            }
            left = WpfHelper.WpfPixelsToInches(layoutCanvas.PageMargin.Left);
            top = WpfHelper.WpfPixelsToInches(layoutCanvas.PageMargin.Top);
            right = WpfHelper.WpfPixelsToInches(layoutCanvas.PageMargin.Right);
            bottom = WpfHelper.WpfPixelsToInches(layoutCanvas.PageMargin.Bottom);
        }

        public int GetNumItemsOnPage()
        {
            int num = 0;
            if (LayoutCanvas != null)
            {
                // Counts every child of the canvas, including any child that is not a
                // DesignerItem. MakeAllInactive uses this as its loop bound.
                num = LayoutCanvas.Children.Count;
            }
            return num;
        }

        private void OnLayoutScrollChanged([SuppressMessage("ReSharper", "UnusedParameter.Local")] object sender, [SuppressMessage("ReSharper", "UnusedParameter.Local")] ScrollChangedEventArgs e)
        {
            if (LayoutCanvas == null)
            {
                return;
            }
            // Any scroll invalidates the content of every map frame on the page through the
            // controller.
            foreach (MapFrameControl mapFrameControl in LayoutCanvas.Children.OfType<DesignerItem>().Select(designerItem => designerItem.Content).OfType<MapFrameControl>())
            {
                Controller.InvalidateContent(mapFrameControl.FrameWin);
            }
        }


        /// <summary>
        /// Notifies Controller when zoom has changed
        /// </summary>
        private void OnPaperZoomChanged()
        {
            if (Controller == null)
            {
                return;
            }

            if (LayoutCanvas == null)
            {
                return;
            }

            // The controller is told first, then the LayoutControl's Scale property notice is
            // raised, then each frame is adjusted to the new scale.
            Controller.NotifyZoomChanged();
            // The zoom box of the layout window shows the new scale.
            LayoutControl?.OnPropertyChanged(nameof(LayoutControl.Scale));

            foreach (DesignerItem di in LayoutCanvas.Children.OfType<DesignerItem>())
            {
                MapFrameControl iFrame = di.Content as MapFrameControl;
                if (iFrame != null)
                {
                    IntPtr frameWindow = iFrame.FrameWin;
                    double frameWidth;
                    double frameHeight;
                    // A map frame's window is resized to the designer item's size only when that
                    // size can be read; the frame is then told, so it can update its inactive
                    // content.
                    if (di.GetDesignerItemSize(out frameWidth, out frameHeight))
                    {
                        Controller.ResizeFrameWindow(frameWindow, frameWidth, frameHeight);
                        iFrame.NotifyZoomChanged();//Notifies the map frame so that it updates its inactive content.
                    }
                }
                ICustomFrameControl customFrameControl = di.Content as ICustomFrameControl;
                if (customFrameControl != null)
                {
                    // Custom frames receive the page scale directly instead of a window resize.
                    customFrameControl.LayoutPageScale = Scale;
                }
            }
        }

        public void NotifyFrameContentChanged()
        {
            // Raises the canvas's core-changed notification for a change made inside a frame's
            // content.
            LayoutCanvas?.RaiseCoreChanged();
        }

        /// <summary>
        /// Evaluates the layout frames on the page and marks the document as dirty if necessary.
        /// </summary>
        private void NotifyLayoutCanvasChanged()
        {
            // Marks the window contents changed on the controller; a missing controller makes this
            // a no-op.
            Controller?.NotifyWinContentsChanged();
        }

        /// <summary>
        /// Called when canvas has changed.  Helps the controller thread maintain the right
        /// numbering for layout frames by notifying the controller thread of layout changes
        /// that will affect the controller's Winids array.
        /// </summary>
        private void OnLayoutCanvasChanged(DesignerCanvasEventArgs e)
        {
            if (LayoutCanvas == null)
            {
                return;
            }

            // Starts true so the four gesture cases notify the controller; only the default case
            // clears it.
            bool bNotify = true;

            // May be null when the event did not come from a designer item; EndMove then does
            // nothing but still notifies.
            DesignerItem designerItem = e.OriginalSource as DesignerItem;

            switch (e.EventType)
            {
            case DesignerCanvasEventType.EndMove:
                // EndMove can be triggered even if not a true move.  Calling mb move
                // can cause a move even when pixels are unchanged.  Invalidate the
                // bounds and have map frame only redraw if move changes pixels.
                if (designerItem != null)
                {
                    MapFrameControl mapFrameControl = designerItem.Content as MapFrameControl;
                    if (mapFrameControl != null)
                    {
                        Controller.InvalidateContent(mapFrameControl.FrameWin);
                    }

                    // Every selected item is processed, not only the source item: custom frames
                    // get their stored X and Y updated from the item position, and each selected
                    // frame is reported moved to the controller.
                    foreach (ISelectable selectable in LayoutCanvas.SelectedItems)
                    {
                        DesignerItem selectedItem = selectable as DesignerItem;
                        if (selectedItem != null)
                        {
                            ICustomFrameControl customFrame = selectedItem?.Content as ICustomFrameControl;
                            if (customFrame != null)
                            {
                                double x;
                                double y;
                                GetDesignerItemPosition(selectedItem, out x, out y);
                                customFrame.InternalAddInFrame.XCoord = x;
                                customFrame.InternalAddInFrame.YCoord = y;

                            }
                            Controller.NotifyFrameMoved(selectedItem.Content as IFrame);
                        }
                    }
                }
                break;
            case DesignerCanvasEventType.MouseMoveEvent:
                // While pan mode is on, each mouse move pans by the distance from the pan start
                // point.
                if (LayoutCanvas.IsPanMode)
                {
                    PanCanvas(e.ClickedPoint);
                }
                break;
            case DesignerCanvasEventType.SelectArea:
                // A marquee drawn in zoom mode zooms in or out to the rectangle depending on the
                // current tool.
                if (LayoutCanvas.IsZoomMode)
                {
                    MarqueeZoom(e.ZoomRect);
                }
                break;
            case DesignerCanvasEventType.SelectPoint:
                if (LayoutCanvas.IsZoomMode)
                {
                    // A single click zooms in or out by a factor of 2 around the clicked point;
                    // with neither zoom tool current nothing changes.
                    if (LayoutCanvas.CurrentTool == LayoutCanvas.Tool.ZoomIn)
                    {
                        ZoomInOnClick(e.ClickedPoint);
                    }
                    if (LayoutCanvas.CurrentTool == LayoutCanvas.Tool.ZoomOut)
                    {
                        ZoomOutOnClick(e.ClickedPoint);
                    }
                }
                break;
            default:
                bNotify = false;
                break;
            }

            if (bNotify)
            {
                NotifyLayoutCanvasChanged();
            }
        }

        public double Scale
        {
            get
            {
                // Reads 1.0 when there is no canvas.
                return LayoutCanvas?.Scale ?? 1.0;
            }

            set
            {
                if (LayoutCanvas == null)
                {
                    return;
                }

                if (LayoutScrollViewer != null)
                {
                    // ScrollChanged is detached while scale and scroll change, so SetCenter's
                    // scrolling does not run OnLayoutScrollChanged over every map frame;
                    // OnPaperZoomChanged handles map frames for the new scale.
                    LayoutScrollViewer.ScrollChanged -= OnLayoutScrollChanged;
                }

                double x;
                double y;

                // The center in inches is read before the scale changes and restored after, so the
                // point in the middle of the view stays there. Example: a center of 4.25, 5.5 in
                // at scale 1 is still the center at scale 2.
                GetCenter(out x, out y);
                LayoutCanvas.Scale = value;
                SetCenter(x, y);
                OnPaperZoomChanged();

                if (LayoutScrollViewer != null)
                {
                    LayoutScrollViewer.ScrollChanged += OnLayoutScrollChanged;
                }
            }
        }

        /// <summary>
        /// Returns (x,y) in inches.
        /// </summary>
        /// <param name="x">
        /// Returns x-coordinate of the center of the visible portion of the layout in inches
        /// </param>
        /// <param name="y">
        /// Returns y-coordinate of the center of the visible portion of the layout in inches
        /// </param>
        public void GetCenter(out double x, out double y)
        {
            x = 0;
            y = 0;
            // Scales below 0.01 leave the result at 0,0 instead of dividing by a near-zero scale.
            if (LayoutCanvas != null && LayoutScrollViewer != null && LayoutCanvas.Scale >= .01)
            {
                // Offset plus half the viewport gives the view center in scaled pixels; dividing
                // by scale gives unscaled canvas pixels, then inches. Example: offset 400,
                // viewport 800, scale 2 give (400 + 400) / 2 = 400 unscaled pixels.
                x = WpfHelper.WpfPixelsToInches(((LayoutScrollViewer.HorizontalOffset)
                                                + (LayoutScrollViewer.ViewportWidth / 2.0)) / LayoutCanvas.Scale);
                y = WpfHelper.WpfPixelsToInches(((LayoutScrollViewer.VerticalOffset)
                                                + (LayoutScrollViewer.ViewportHeight / 2.0)) / LayoutCanvas.Scale);
            }
        }

        /// <summary>
        /// Set the center position of the visible portion of the Layout canvas.
        /// </summary>
        /// <param name="x">
        /// X coordinate in inches
        /// </param>
        /// <param name="y">
        /// Y coordinate in inches
        /// </param>
        public void SetCenter(double x, double y)
        {
            if (LayoutCanvas != null && LayoutScrollViewer != null)
            {
                // UpdateLayout first so ViewportWidth and the scrollable extent reflect a scale
                // set just before; the second call after scrolling applies the new offsets at
                // once.
                LayoutScrollViewer.UpdateLayout();

                // Inverse of GetCenter: the point in scaled pixels minus half the viewport is the
                // offset that puts it in the middle. Negative offsets are clamped to 0, so points
                // near the top-left cannot be centered.
                double scrollX = WpfHelper.InchesToWpfPixels(x * LayoutCanvas.Scale) - (LayoutScrollViewer.ViewportWidth / 2.0);
                double scrollY = WpfHelper.InchesToWpfPixels(y * LayoutCanvas.Scale) - (LayoutScrollViewer.ViewportHeight / 2.0);

                LayoutScrollViewer.ScrollToHorizontalOffset(Math.Max(scrollX, 0));
                LayoutScrollViewer.ScrollToVerticalOffset(Math.Max(scrollY, 0));
                LayoutScrollViewer.UpdateLayout();
            }
        }

        /// <summary>
        /// Pans the canvas so that the point that was moused down on stays in the same position
        /// relative to the current mouse position.
        /// </summary>
        /// <param name="clickedPoint">Point in pixels</param>
        private void PanCanvas(Point clickedPoint)
        {
            if (LayoutCanvas == null)
            {
                return;
            }

            // Drag distance from where the pan started, in canvas coordinates.
            double deltaX = clickedPoint.X - LayoutCanvas.PanStartPoint.X;
            double deltaY = clickedPoint.Y - LayoutCanvas.PanStartPoint.Y;

            double x;
            double y;
            GetCenter(out x, out y);
            // GetCenter works in inches, so the center is converted back to pixels, shifted
            // opposite to the drag and converted again for SetCenter. Example: a drag of 30 px to
            // the right moves the center 30 px left, so the page follows the pointer.
            x = WpfHelper.InchesToWpfPixels(x);
            y = WpfHelper.InchesToWpfPixels(y);
            double newX = x - deltaX;
            double newY = y - deltaY;
            // SetCenter is skipped when the shift is zero, so a stationary mouse move causes no
            // layout passes.
            if (!WpfHelper.DoublesEqual(x, newX) || !WpfHelper.DoublesEqual(y, newY))
            {
                SetCenter((WpfHelper.WpfPixelsToInches(newX)), WpfHelper.WpfPixelsToInches(newY));
            }
        }

        public void SetScrollbarForZoom(double currentScale)
        {
            if (LayoutCanvas == null)
            {
                return;
            }

            if (LayoutScrollViewer != null)
            {
                if (LayoutScrollViewer != null)
                {
                    LayoutScrollViewer.ScrollChanged -= OnLayoutScrollChanged;
                }
                Point mousePos = Mouse.GetPosition(LayoutScrollViewer);
                // Zooms about the mouse: the content point under the pointer stays under it.
                // Example: horizontal offset 100, mouse at 50, scale going from 1 to 2: content
                // point 150 becomes 300, so the new offset is 300 − 50 = 250.
                double scrollX = ((LayoutScrollViewer.HorizontalOffset + mousePos.X)
                                 * currentScale / LayoutCanvas.Scale) - mousePos.X;
                double scrollY = ((LayoutScrollViewer.VerticalOffset + mousePos.Y)
                                 * currentScale / LayoutCanvas.Scale) - mousePos.Y;

                // The scale is set only after both offsets are computed, because the formulas
                // divide by the old LayoutCanvas.Scale.
                LayoutCanvas.Scale = currentScale;
                LayoutScrollViewer.ScrollToHorizontalOffset(Math.Max(scrollX, 0));
                LayoutScrollViewer.ScrollToVerticalOffset(Math.Max(scrollY, 0));
                LayoutScrollViewer.UpdateLayout();
                OnPaperZoomChanged();

                if (LayoutScrollViewer != null)
                {
                    LayoutScrollViewer.ScrollChanged += OnLayoutScrollChanged;
                }
            }
        }

        /// <summary>
        /// Zooms in on the visible part of the canvas
        /// </summary>
        /// <param name="scale">Desired max scale = scale</param>
        /// <param name="centerPoint">Center point (x,y) = (centerPoint) to zoom on</param>
        public void Zoom(double scale, Point centerPoint)
        {
            if (LayoutCanvas == null || LayoutScrollViewer == null)
            {
                return;
            }

            // The requested scale is clamped to 0.05–4. Example: a request of 10 gives 4, and 0.01
            // gives 0.05.
            double newScale = Math.Min(scale, 4);
            newScale = Math.Max(newScale, .05);
            LayoutCanvas.Scale = newScale;

            // centerPoint is in inches; it is scaled, converted to pixels and offset by half the
            // viewport to center it, with negative offsets clamped to 0. Unlike SetCenter, no
            // UpdateLayout runs before the viewport is read.
            double scrollX = WpfHelper.InchesToWpfPixels(centerPoint.X * LayoutCanvas.Scale) - (LayoutScrollViewer.ViewportWidth / 2.0);
            double scrollY = WpfHelper.InchesToWpfPixels(centerPoint.Y * LayoutCanvas.Scale) - (LayoutScrollViewer.ViewportHeight / 2.0);

            LayoutScrollViewer.ScrollToHorizontalOffset(Math.Max(scrollX, 0));
            LayoutScrollViewer.ScrollToVerticalOffset(Math.Max(scrollY, 0));
            OnPaperZoomChanged();
        }

        /// <summary>
        /// In zoom mode this toggles the zoom mode to zoom in or zoom out.
        /// </summary>
        private void MarqueeZoom(Rect rect)
        {
            if (LayoutCanvas == null)
            {
                return;
            }

            if (LayoutScrollViewer == null)
            {
                return;
            }

            if (LayoutCanvas.CurrentTool == LayoutCanvas.Tool.ZoomIn)
            {
                // Zoom-in fits the marquee to the viewport; the smaller of the two fit factors
                // becomes the new scale so the whole rectangle stays visible. Example: viewport
                // 800 x 600 and a 200 x 100 marquee give 4 and 6, so scale 4.
                double zoomFactorX = LayoutScrollViewer.ViewportWidth / rect.Width;
                double zoomFactorY = LayoutScrollViewer.ViewportHeight / rect.Height;

                double newZoomFactor = Math.Min(zoomFactorX, zoomFactorY);

                // The marquee center is converted to inches and becomes the new view center.
                double centerX = WpfHelper.WpfPixelsToInches(rect.Left + (rect.Width / 2));
                double centerY = WpfHelper.WpfPixelsToInches(rect.Top + (rect.Height / 2));

                Zoom(newZoomFactor, new Point(centerX, centerY));
            }
            else
            {
                // Zoom-out shrinks by how much of the viewport the marquee covers. Example: scale
                // 2, marquee 200 x 100, viewport 800 x 600 give factors 0.5 and 0.333; the smaller
                // times 2 is a new scale of about 0.667.
                double zoomFactorX = rect.Width * LayoutCanvas.Scale / LayoutScrollViewer.ViewportWidth;
                double zoomFactorY = rect.Height * LayoutCanvas.Scale / LayoutScrollViewer.ViewportHeight;

                double newZoomFactor = Math.Min(zoomFactorX, zoomFactorY);
                newZoomFactor = LayoutCanvas.Scale * newZoomFactor;

                double centerX = WpfHelper.WpfPixelsToInches(rect.Left + (rect.Width / 2));
                double centerY = WpfHelper.WpfPixelsToInches(rect.Top + (rect.Height / 2));

                Zoom(newZoomFactor, new Point(centerX, centerY));
            }
        }

        private void ZoomOnClick(Point clickedPoint, double scale)
        {
            // The clicked point is converted from canvas pixels to inches and becomes the new view
            // center.
            double centerX = WpfHelper.WpfPixelsToInches(clickedPoint.X);
            double centerY = WpfHelper.WpfPixelsToInches(clickedPoint.Y);
            Zoom(scale, new Point(centerX, centerY));
        }

        private void ZoomInOnClick(Point clickedPoint)
        {
            if (LayoutCanvas == null)
            {
                return;
            }

            // Doubling is clamped in Zoom; example: scale 3 would become 6 and is held at 4.
            double scale = Scale * 2;

            ZoomOnClick(clickedPoint, scale);
        }

        private void ZoomOutOnClick(Point clickedPoint)
        {
            if (LayoutCanvas == null)
            {
                return;
            }

            // Halving is clamped in Zoom; example: scale 0.08 halves to 0.04 and is raised to
            // 0.05.
            double scale = Scale / 2;

            ZoomOnClick(clickedPoint, scale);
        }

        /// <summary>
        /// windowWidth and windowHeight are treated as inches, since padding converted to inches is
        /// subtracted from them; visible scrollbars add their thickness to the padding first. The
        /// result is the scroll offset in inches plus half the remaining window size, both divided
        /// by the scale.
        /// </summary>
        public void GetCenterUnmaximized(out double x, out double y, double windowWidth, double windowHeight, double guiPaddingWidth, double guiPaddingHeight)
        {
            x = 0;
            y = 0;
            if (LayoutCanvas != null && LayoutScrollViewer != null && LayoutCanvas.Scale >= .01)
            {
                if (LayoutScrollViewer.ComputedHorizontalScrollBarVisibility == Visibility.Visible)
                {
                    guiPaddingHeight += SystemParameters.HorizontalScrollBarHeight;
                }

                if (LayoutScrollViewer.ComputedVerticalScrollBarVisibility == Visibility.Visible)
                {
                    guiPaddingWidth += SystemParameters.VerticalScrollBarWidth;
                }

                //Prevents from crashing
                windowWidth -= WpfHelper.WpfPixelsToInches(guiPaddingWidth);
                windowHeight -= WpfHelper.WpfPixelsToInches(guiPaddingHeight);

                x = WpfHelper.WpfPixelsToInches(LayoutScrollViewer.HorizontalOffset / LayoutCanvas.Scale)
                    + ((windowWidth / 2) / LayoutCanvas.Scale);
                y = WpfHelper.WpfPixelsToInches(LayoutScrollViewer.VerticalOffset / LayoutCanvas.Scale)
                    + ((windowHeight / 2) / LayoutCanvas.Scale);
            }
        }

        #region FitToWindow

        /// <summary>
        /// Vertical and horizontal are: width/height
        /// </summary>
        private Size _visibleExtents => GetVisibleExtents();

        /// <summary>
        /// Gets the extents of the layout designer items.  Not exactly the same as layout canvas because layout
        /// canvas might have a padding amount applied to it.
        /// </summary>
        /// <returns>
        /// The size of the extents of all visible frames.  If no frames are visible then the size of the page.
        /// </returns>
        private Size GetVisibleExtents()
        {
            if (LayoutCanvas == null)
            {
                return new Size();
            }

            bool frameNotVisible = false;
            // Starts from the page size and grows to the right and bottom edges of visible items
            // whose size can be read.
            Size visibleExtents = new Size(LayoutCanvas.PageWidth, LayoutCanvas.PageHeight);

            foreach (DesignerItem item in LayoutCanvas.Children)
            {
                // Hidden items are skipped but noted; the computed size is used only when at least
                // one item is hidden.
                if (item.IsVisible == false)
                {
                    frameNotVisible = true;
                    continue;
                }
                double itemX, itemY;
                LayoutCanvas.GetItemPosition(item, out itemX, out itemY);
                double itemW, itemH;
                if (item.GetItemPixelSize(out itemW, out itemH))
                {
                    visibleExtents.Width = Math.Max(visibleExtents.Width, (itemX + itemW));
                    visibleExtents.Height = Math.Max(visibleExtents.Height, (itemY + itemH));
                }
            }

            // With a hidden item the computed extents plus 10 px per axis are returned, otherwise
            // the canvas's own extent. Example: page 816 x 1056 and a visible item ending at 900 x
            // 500 give 910 x 1066.
            if (frameNotVisible)
            {
                visibleExtents.Width += _paddingToAddToVisibleExtents; // pad canvas slightly
                visibleExtents.Height += _paddingToAddToVisibleExtents;
                return visibleExtents;
            }

            return new Size(LayoutCanvas.ExtentWidth, LayoutCanvas.ExtentHeight);
        }

        /// <summary>
        /// Resizes to fit the available client window area, both horizontally and vertically
        /// </summary>
        /// <param name="minimumScale">
        /// The scale can never exceed this value.
        /// </param>
        public void FitLayoutInWindow(double minimumScale)
        {
            if (LayoutScrollViewer == null || LayoutCanvas == null)
            {
                return;
            }

            // The scrollbar thickness read here is overridden with 0 on the next step, so the fit
            // uses the whole viewport.
            double verticalPadding = LayoutScrollViewer.ComputedVerticalScrollBarVisibility == Visibility.Visible ? SystemParameters.VerticalScrollBarWidth : 0;
            double horizontalPadding = LayoutScrollViewer.ComputedHorizontalScrollBarVisibility == Visibility.Visible ? SystemParameters.HorizontalScrollBarHeight : 0;

            // Consume scroll bar space (for extremely large layouts, there may not be enough scrolled space when
            // zooming to previous layout items.)
            verticalPadding = horizontalPadding = 0;

            // Base calculations off of page size.  Page size might be larger than content.
            double layoutWidth = Math.Max(LayoutCanvas.ExtentWidth, LayoutCanvas.PageWidth);
            // The layout size is the larger of canvas extent and page, used only to decide whether
            // a scrollbar will appear after fitting.
            double layoutHeight = Math.Max(LayoutCanvas.ExtentHeight, LayoutCanvas.PageHeight);

            Size extent = _visibleExtents;
            double width = extent.Width;
            double height = extent.Height;
            // A zero or negative extent ends the fit and leaves the scale unchanged.
            if (width <= 0 || height <= 0)
            {
                return;
            }
            double layoutAspectRatio = extent.Width / extent.Height;
            double scrollViewerAspectRatio = LayoutScrollViewer.ViewportWidth / LayoutScrollViewer.ViewportHeight;

            // The scrollbar is not wide enough to allow for correct fit to window.  Doing the calculations the following 
            // way will correctly increase/decrease the necessary scaling factor which will cause scrollbars
            // to appear if the canvas size is reduced to such a point that it causes scrollbars to appear
            // but fails to take that into account when doing the calculation.
            double horizontalScrollBarHeight = 0;
            double verticalScrollBarWidth = 0;
            // A scrollbar is expected when the layout is bigger than the part being fitted: a
            // horizontal one when the content is relatively wider than the viewport, a vertical
            // one when relatively taller. Its thickness is then kept out of the fit.
            if (layoutWidth > extent.Width && layoutAspectRatio > scrollViewerAspectRatio)
            {
                horizontalScrollBarHeight = SystemParameters.HorizontalScrollBarHeight;
            }

            if (layoutHeight > extent.Height && layoutAspectRatio < scrollViewerAspectRatio)
            {
                verticalScrollBarWidth = SystemParameters.VerticalScrollBarWidth;
            }

            // subtract out pixel dimensions of scrollbars if present.
            // Subtract an additional amount to nuke ugly scrollbar set by error of pixel calculations
            // Compute the ratios of width/height of the LayoutPage container (the scrollviewer) and
            // the items known when the form is loading (from a Layout or from an XPS). If the aspect
            // ratio of the scrollviewer is smaller than that of the control, choose the vertical scaling
            // factors and view that entire picture; otherwise, use the horizontal scaling factors,
            // so all the horizontal are in view.
            double horizFit = (LayoutScrollViewer.ViewportWidth + verticalPadding - verticalScrollBarWidth) / width - 4.0 / LayoutCanvas.PageWidth;
            // Each fit is viewport over extent minus 4 divided by the page dimension. Example:
            // viewport 800 x 600, extent and page 816 x 1056, no scrollbars: 0.980 − 0.005 = 0.975
            // and 0.568 − 0.004 = 0.564.
            double vertFit = (LayoutScrollViewer.ViewportHeight + horizontalPadding - horizontalScrollBarHeight) / height - 4.0 / LayoutCanvas.PageHeight;

            // The smaller fit wins and Math.Max keeps it at or above minimumScale. Going through
            // the Scale property keeps the view center and runs OnPaperZoomChanged.
            Scale = Math.Max(minimumScale, (horizFit < vertFit) ? horizFit : vertFit);

            // This forces the scrollbar to correctly appear/disappear after the fit to window is calculated.
            if (LayoutScrollViewer.ComputedVerticalScrollBarVisibility == Visibility.Visible || LayoutScrollViewer.ComputedHorizontalScrollBarVisibility == Visibility.Visible)
            {
                // Cycling visibility to Hidden and back to Auto makes the viewer recompute whether
                // each scrollbar is needed at the new scale.
                LayoutScrollViewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden;
                LayoutScrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;

                LayoutScrollViewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
                LayoutScrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            }
            // Centering on 0,0 gives negative offsets, which are clamped, so the view ends at the
            // top-left of the page.
            SetCenter(0, 0);
        }

        /// <summary>
        /// Gets the canvas rect of the visible portion of the canvas
        /// </summary>
        /// <param name="canvasRect">
        /// The canvas rect in inches
        /// </param>
        public void GetCanvasRect(out Rect canvasRect)
        {
            // No null checks: both canvas and viewer must exist. Offsets and viewport sizes are
            // divided by the scale, giving unscaled canvas units. Example: offset 200 and viewport
            // 800 at scale 2 give left 100 and width 400.
            double zoomValue = LayoutCanvas.Scale;

            // cumulative scroll offsets.
            double canvasAreaLeft = LayoutScrollViewer.HorizontalOffset / zoomValue;

            // Width is the width of the control (should be the width of the window).
            double canvasAreaWidth = LayoutScrollViewer.ViewportWidth / zoomValue;
            double canvasAreaTop = LayoutScrollViewer.VerticalOffset / zoomValue;

            // rectHeightCurZoomValue is the height of the control (should be the height of the window) when
            // the screen is in the curent zoom state.
            double canvasAreaHeight = LayoutScrollViewer.ViewportHeight / zoomValue;

            canvasRect = new Rect(canvasAreaLeft, canvasAreaTop, canvasAreaWidth, canvasAreaHeight);
        }

        /// <summary>
        /// Gets data for the bounding rectangle of the given item canvas
        /// at the current zoom setting.
        /// </summary>
        /// <param name="itemMbr">
        /// Item mbr.
        /// </param>
        /// <param name="itemNum">
        /// Item number.
        /// </param>
        /// <returns>
        /// True if success, false if fail
        /// </returns>
        public bool GetItemMbr(int itemNum, out Rect itemMbr)
        {
            // Item numbers index the canvas children; an invalid index or a child that is not a
            // DesignerItem yields an empty rect and false.
            DesignerItem designerItem = GetDesignerItem(itemNum);
            if (designerItem == null || LayoutCanvas == null)
            {
                itemMbr = new Rect(0, 0, 0, 0);
                return false;
            }

            Rect itemMbrWpfPixels;
            if (LayoutCanvas.GetDesignerItemMBR(designerItem, out itemMbrWpfPixels))
            {
                // The bounding rectangle comes from the canvas in WPF pixels and is returned in
                // inches.
                double left = WpfHelper.WpfPixelsToInches(itemMbrWpfPixels.Left);// converted to inches
                double top = WpfHelper.WpfPixelsToInches(itemMbrWpfPixels.Top);
                double width = WpfHelper.WpfPixelsToInches(itemMbrWpfPixels.Width);// converted to inches
                double height = WpfHelper.WpfPixelsToInches(itemMbrWpfPixels.Height);
                itemMbr = new Rect(left, top, width, height);
                return true;
            }
            itemMbr = new Rect(0, 0, 0, 0);
            return false;
        }

        /// <summary>
        /// Intersects item with canvas and returns the overlap relative to the item's own top-left.
        /// Example: item at 10,10 sized 100 x 50 in canvas 0,0 sized 60 x 40 gives 0,0 sized 50 x
        /// 30; item at −20,5 sized 50 x 50 in 0,0 sized 100 x 100 gives 20,0 sized 30 x 50.
        /// </summary>
        private static void GetVisibleRect(Rect item, Rect canvas, out Rect visibleRect)
        {
            // left and right coordinates in canvas that can be used to build a visible canvas that should be clipped.
            double left = (item.Left >= canvas.Left) ? item.Left : canvas.Left;
            double top = (item.Top >= canvas.Top) ? item.Top : canvas.Top;
            double right = (item.Right <= canvas.Right) ? item.Right : canvas.Right;
            double bottom = (item.Bottom <= canvas.Bottom) ? item.Bottom : canvas.Bottom;

            // need left and top and width and height
            double visLeft = left - item.Left;
            double visTop = top - item.Top;
            double visWidth = right - left;
            double visHeight = bottom - top;
            // With no overlap the spans come out negative and are clamped to zero width and
            // height.
            visWidth = visWidth > 0 ? visWidth : 0.0;
            visHeight = visHeight > 0 ? visHeight : 0.0;
            visibleRect = new Rect(visLeft, visTop, visWidth, visHeight);
        }

        /// <summary>
        /// Gets the current zoom value of the LayoutCanvasDesigner
        /// </summary>
        /// <param name="zoom">
        /// The zoom level in a percent i.e. 100.0(%).
        /// </param>
        public void GetZoom(out double zoom)
        {
            zoom = 0.0;
            if (LayoutCanvas != null)
            {
                // Scale 1.5 reads as 150.
                zoom = LayoutCanvas.Scale * 100.0;
            }
        }

        /// <summary>
        /// Gets the intersection of a given item on a layout with the current visible canvas. If no intersection, an empty rect is returned.
        /// </summary>
        /// <param name="visibleRect">
        /// <param name="itemNum">Initem number, counts from 0.</param>
        /// The visible portion of the given item in wpf pixels at the current zoom setting.
        /// </param>
        /// <returns>True if success, false if failure.</returns>
        public bool GetItemVisibleRect(int itemNum, out Rect visibleRect)
        {
            Point visibleAreaTopLeft = new Point(0.0, 0.0);
            Point visibleAreaBottomRight = new Point(0.0, 0.0);
            DesignerItem designerItem = GetDesignerItem(itemNum);

            if (LayoutCanvas != null && designerItem != null)
            {
                // Reads the canvas's visible area as two corner points in WPF pixels.
                LayoutCanvas.GetCanvasVisibleArea(ref visibleAreaTopLeft, ref visibleAreaBottomRight);
                double frameWidth;
                double frameHeight;
                double frameX;
                double frameY;

                // Get properties of frame.
                if (designerItem.GetDesignerItemSize(out frameWidth, out frameHeight) &&
                    GetDesignerItemPosition(designerItem, out frameX, out frameY))
                {
                    int clippedWidth;
                    int clippedHeight;
                    // The frame size and position go through the controller's zoomed-pixel
                    // conversion, as do the visible corners after conversion to inches, so frame
                    // and view are compared in the same device pixels.
                    Controller.CalculateZoomedPixelSize(frameWidth, frameHeight, out clippedWidth, out clippedHeight);

                    // Frame outer values.
                    int frameXDevice;
                    int frameYDevice;
                    Controller.CalculateZoomedPixelSize(frameX, frameY, out frameXDevice, out frameYDevice);

                    // Visible area of the canvas in device units.
                    frameX = WpfHelper.WpfPixelsToInches(visibleAreaTopLeft.X);
                    frameY = WpfHelper.WpfPixelsToInches(visibleAreaTopLeft.Y);
                    int canvasTopDevice;
                    int canvasLeftDevice;
                    Controller.CalculateZoomedPixelSize(frameX, frameY, out canvasLeftDevice, out canvasTopDevice);

                    frameX = WpfHelper.WpfPixelsToInches(visibleAreaBottomRight.X);
                    frameY = WpfHelper.WpfPixelsToInches(visibleAreaBottomRight.Y);
                    int visibleCanvasRightDevice;
                    int visibleCanvasBottomDevice;
                    Controller.CalculateZoomedPixelSize(frameX, frameY, out visibleCanvasRightDevice,
                        out visibleCanvasBottomDevice);

                    // Width and Height of the Canvas - in device units.
                    int canvasWidth = visibleCanvasRightDevice - canvasLeftDevice;
                    int canvasHeight = visibleCanvasBottomDevice - canvasTopDevice;

                    // frame bounding rectangle - All parameters are in WPF pixels. Result in Device pixels.
                    int frameOuterRight = frameXDevice + clippedWidth;
                    int frameOuterBottom = frameYDevice + clippedHeight;
                    int canvasEdgeRight = visibleCanvasRightDevice;
                    int canvasEdgeBottom = visibleCanvasBottomDevice;

                    // A frame wholly outside the view still counts as success, with an empty rect.
                    if ((frameOuterRight < canvasLeftDevice) || (frameOuterBottom < canvasTopDevice) ||
                        (frameXDevice > canvasEdgeRight) ||
                        (frameYDevice > canvasEdgeBottom))
                    {
                        visibleRect = new Rect(0, 0, 0, 0);
                        return true;
                    }

                    Rect item = new Rect(frameXDevice, frameYDevice, clippedWidth, clippedHeight);
                    Rect canvas = new Rect(canvasLeftDevice, canvasTopDevice, canvasWidth, canvasHeight);
                    // The out rect is the frame's visible part relative to its own corner, in
                    // device pixels.
                    GetVisibleRect(item, canvas, out visibleRect);

                    // Map frames also get their visible part stored, computed separately in zoomed
                    // WPF pixels from the unscaled item size, item position and visible corners,
                    // each multiplied by the zoom.
                    IActivatableFrame iFrame = designerItem.Content as MapFrameControl;
                    if (iFrame != null)
                    {
                        // Preserve visible rect of frame
                        double unzoomedFrameX, unzoomedFrameY, frameWidthU, frameHeightU;
                        designerItem.GetItemPixelSize(out frameWidthU, out frameHeightU);
                        LayoutCanvas.GetItemPosition(designerItem, out unzoomedFrameX, out unzoomedFrameY);
                        double zoomValue;
                        // GetZoom gives a percentage, hence the division by 100.
                        GetZoom(out zoomValue);
                        zoomValue = zoomValue / 100.0;
                        unzoomedFrameX = unzoomedFrameX * zoomValue;
                        unzoomedFrameY = unzoomedFrameY * zoomValue;
                        frameWidthU = frameWidthU * zoomValue;
                        frameHeightU = frameHeightU * zoomValue;
                        visibleAreaTopLeft.X = visibleAreaTopLeft.X * zoomValue;
                        visibleAreaTopLeft.Y = visibleAreaTopLeft.Y * zoomValue;
                        visibleAreaBottomRight.X = visibleAreaBottomRight.X * zoomValue;
                        visibleAreaBottomRight.Y = visibleAreaBottomRight.Y * zoomValue;
                        Rect
                            unzoomedFrame = new Rect(unzoomedFrameX, unzoomedFrameY, frameWidthU, frameHeightU);
                        Rect canvasVisible = new Rect(visibleAreaTopLeft, visibleAreaBottomRight);
                        Rect canvasVisibleRect;
                        GetVisibleRect(unzoomedFrame, canvasVisible, out canvasVisibleRect);
                        MapFrameControl mapFrame = iFrame as MapFrameControl;
                        if (mapFrame != null)
                        {
                            mapFrame.VisibleLeft = canvasVisibleRect.Left;
                            mapFrame.VisibleTop = canvasVisibleRect.Top;
                            mapFrame.VisibleWidth = canvasVisibleRect.Width;
                            mapFrame.VisibleHeight = canvasVisibleRect.Height;
                        }
                    }
                    return true;
                }
            }
            visibleRect = new Rect(0, 0, 0, 0);
            return false;
        }

        #endregion

        /// <summary>
        /// Toggles the active state of the map item in the designer.
        /// </summary>
        public void ToggleActiveState(object o)
        {
            if (Controller == null)
            {
                return;
            }

            if (LayoutCanvas == null)
            {
                return;
            }

            if (o == null)
            {
                return;
            }

            // A frame disposed during the toggle ends the call silently.
            try
            {
                DesignerItem designerItem = o as DesignerItem;
                IActivatableFrame iFrame = designerItem?.Content as IActivatableFrame;
                if (iFrame != null)
                {
                    // Active frames cannot be dragged; dragging is allowed again once they are
                    // deactivated, and keyboard focus then goes back to the canvas.
                    iFrame.Active = !iFrame.Active;
                    designerItem.IsDragDisabled = iFrame.Active;

                    if (!iFrame.Active)
                    {
                        Keyboard.Focus(LayoutCanvas);
                    }
                }
            }
            catch (ObjectDisposedException) { }
        }

        /// <summary>
        /// Updates the next new frame coordinates to start at the top-left corner of the visible frame.
        /// For instance, if you created some frames, then zoomed in and panned down so that the first frame
        /// is above the viewing window, and then created a new frame, that new frame will be positioned
        /// in the upper left of the visible frame (because that is where you are looking).
        /// This makes testing easier, since the frames are not off the screen (which makes no sense).
        ///
        /// Adds _positionOffset (a quarter inch) to the coordinates, to avoid exactly overlapping the previously
        /// added frame.
        ///
        /// Once set, we still keep track of the coordinates.  If the visible frame was changed after
        /// inputs occurred, the next auto-added frame will be offset by a quarter inch from previous
        /// frame instead of jumping to the top left corner (assuming the previous set is still being used).
        /// </summary>
        public void UpdateNextNewFrameCoordinates(out double nextX, out double nextY)
        {
            if (LayoutScrollViewer != null)
            {
                // A scroll of more than 0.1 px since the last call restarts placement at the
                // view's top-left, converted to inches and divided by the zoom; otherwise
                // placement continues from the last frame.
                if ((Math.Abs(_latestHorizOffset - LayoutScrollViewer.HorizontalOffset) > .1) ||
                    (Math.Abs(_latestVertOffset - LayoutScrollViewer.VerticalOffset) > .1))
                {
                    // A zero scale is treated as 1 rather than dividing by zero.
                    double zoom = !WpfHelper.DoublesEqual(Scale, 0) ? Scale : 1.0;
                    _nextX = WpfHelper.WpfPixelsToInches(LayoutScrollViewer.HorizontalOffset) / zoom;
                    _nextY = WpfHelper.WpfPixelsToInches(LayoutScrollViewer.VerticalOffset) / zoom;
                }
                // Offsets are stored on every call, so only scrolling between calls causes a
                // restart.
                _latestHorizOffset = LayoutScrollViewer.HorizontalOffset;
                _latestVertOffset = LayoutScrollViewer.VerticalOffset;
            }

            // The step is 0.25 in. Example: after a restart at 2.0, 3.0 in the frame goes to 2.25,
            // 3.25, and the next one without scrolling to 2.5, 3.5.
            double pixelsOffset = _positionOffset;

            _nextX += pixelsOffset;
            _nextY += pixelsOffset;

            nextX = _nextX;
            nextY = _nextY;
        }

        /// <summary>
        /// Gets selected ITools in canvas. Including ITools which have a selected point.
        /// </summary>
        public List<DesignerItem> SelectedSymbols
        {
            get
            {
                // Matches any selected item whose content is an ISymbolFrameControl.
                return GetSelectedItems(i => i.Content is ISymbolFrameControl);
            }
        }

        public List<DesignerItem> SelectedLineItems
        {
            get
            {
                // Line items are shape frames whose IsLinear is true; SelectedShapeItemsNoLines
                // takes the other shape frames.
                return GetSelectedItems(i =>
                                        {
                                            ShapeFrameControl shape = i.Content as ShapeFrameControl;
                                            return shape != null && shape.IsLinear;
                                        });
            }
        }

        /// <summary>
        /// Gets selected shape tools in canvas.
        /// </summary>
        public List<DesignerItem> SelectedShapeItemsNoLines
        {
            get
            {
                return GetSelectedItems(i =>
                                        {
                                            ShapeFrameControl shape = i.Content as ShapeFrameControl;
                                            return shape != null && !shape.IsLinear;
                                        });
            }
        }

        /// <summary>
        /// An empty list when there is no canvas.
        /// </summary>
        public List<DesignerItem> GetSelectedItems(Func<DesignerItem, bool> p)
        {
            if (LayoutCanvas != null)
            {
                return LayoutCanvas.GetSelectedItems(p);
            }
            return new List<DesignerItem>();
        }

        public List<DesignerItem> GetItems(Func<DesignerItem, bool> p)
        {
            if (LayoutCanvas != null)
            {
                return LayoutCanvas.GetItems(p);
            }
            return new List<DesignerItem>();
        }

        public bool HasSelectedTextFrames()
        {
            if (LayoutCanvas == null)
            {
                return false;
            }
            // True when any selected item's content implements ITextFrameControl.
            return LayoutCanvas.SelectedItems.Cast<DesignerItem>().Select(item => item.Content).OfType<ITextFrameControl>().Any();
        }

        public bool HasSelection
        {
            get
            {
                return LayoutCanvas?.SelectedItems != null && LayoutCanvas.SelectedItems.Count > 0;
            }
        }

        public bool HasSingleSelection
        {
            get
            {
                return LayoutCanvas?.SelectedItems != null && LayoutCanvas.SelectedItems.Count == 1;
            }
        }

        public DesignerItem FirstSelectedItem
        {
            get
            {
                // First item in the canvas selection order, or null with no selection.
                return !HasSelection ? null : LayoutCanvas.SelectedItems.First() as DesignerItem;
            }
        }

        public int IndexOfItem(DesignerItem item)
        {
            // -1 when there is no canvas or the item is not a child.
            return LayoutCanvas?.Children.IndexOf(item) ?? -1;
        }

        /// <summary>
        /// This routine gets the state of any/all selected items.
        /// </summary>
        /// <param name="bOnlyRotatedSelected">
        ///  Used to decide if the Rotation tab should be displayed.
        ///  HasRotatableFrames indicates which type of frames have been selected. bOnlyRotatedSelected
        ///  will be true if there are rotatable frames and ALL the items selected are rotatable.
        /// </param>
        /// <returns>
        /// SelectionState - the selection type of all the selected items.
        /// </returns>
        public SelectionState GetSelectionState(out bool bOnlyRotatedSelected)
        {
            SelectionState state = SelectionState.Empty;

            if (LayoutCanvas == null)
            {
                bOnlyRotatedSelected = false;
                return state;
            }

            int itemsSelected = 0;

            foreach (ISelectable selectable in LayoutCanvas.SelectedItems)
            {
                DesignerItem selectedItem = selectable as DesignerItem;
                if (selectedItem != null)
                {
                    // TrueType-font symbols count as rotatable even when their frame does not
                    // report CanRotate.
                    bool bIsTTFSymbol = false;
                    SymbolFrameControl symbolFrameControl = selectedItem.Content as SymbolFrameControl;
                    if (symbolFrameControl != null)
                    {
                        SymbolProperties symbolProperties = symbolFrameControl.Properties;
                        if (symbolProperties != null && symbolProperties is TTFSymbolProperties)
                        {
                            bIsTTFSymbol = true;
                        }
                    }
                    IFrame iFrame = selectedItem.Content as IFrame;
                    if (iFrame != null && (iFrame.CanRotate || bIsTTFSymbol))
                    {
                        // Counts rotatable items; the final comparison with the selection count
                        // decides bOnlyRotatedSelected. Example: three selected, two rotatable
                        // gives false.
                        ++itemsSelected;// ++=1 means true.
                    }

                    // Text frames set HasTextFrames here and HasFrameFrames in the next test.
                    if (selectedItem.Content is ITextFrameControl)
                    {
                        state |= SelectionState.HasTextFrames;
                    }
                    if (selectedItem.Content is MapFrameControl)
                    {
                        state |= SelectionState.HasMapFrames;
                    }
                    if (selectedItem.Content is IActivatableFrame || selectedItem.Content is ImageFrameControl ||
                        selectedItem.Content is LegendControl || selectedItem.Content is ITextFrameControl ||
                        selectedItem.Content is CustomFrameControl)
                    {
                        state |= SelectionState.HasFrameFrames;
                    }
                    if (selectedItem.Content is EmptyFrameControl)
                    {
                        state |= SelectionState.HasEmptyFrames;
                    }
                    if (selectedItem.Content is SymbolFrameControl)
                    {
                        state |= SelectionState.HasSymbolFrames;
                    }
                    if (selectedItem.Content is ShapeFrameControl)
                    {
                        // Shape frames split on the canvas shape type: line shapes set
                        // HasLineFrames, all other shapes HasShapeFrames.
                        if (((ShapeFrameControl)selectedItem.Content).CanvasShape is CanvasLineShape)
                        {
                            state |= SelectionState.HasLineFrames;
                        }
                        else
                        {
                            state |= SelectionState.HasShapeFrames;
                        }
                    }
                }
            }
            // An empty selection gives false because itemsSelected must be positive.
            bOnlyRotatedSelected = itemsSelected > 0 && itemsSelected == LayoutCanvas.SelectedItems.Count;
            return state;
        }

        public void GetSelectedTextFrames(List<ITextFrameControl> list)
        {
            if (list != null)
            {
                // The list is cleared first, so it ends empty when nothing matches; a null list is
                // ignored.
                list.Clear();
                if (HasSelectedTextFrames())
                {
                    list.AddRange(LayoutCanvas.SelectedItems.Cast<DesignerItem>().Where(item => item.Content is ITextFrameControl).Select(item => item.Content as ITextFrameControl));
                }
            }
        }

        /// <summary>
        /// Gets selected frame items in canvas.
        /// </summary>
        public List<DesignerItem> SelectedFrameItems
        {
            get
            {
                // Unlike GetSelectionState's HasFrameFrames test, this one lists EmptyFrameControl
                // and does not list CustomFrameControl.
                return GetSelectedItems(i => i.Content is IActivatableFrame || i.Content is ImageFrameControl ||
                    i.Content is LegendControl || i.Content is EmptyFrameControl || i.Content is ITextFrameControl);
            }
        }

        public List<DesignerItem> GetAllSelectedItems()
        {
            List<DesignerItem> list = new List<DesignerItem>();
            if (LayoutCanvas != null)
            {
                // Copies the canvas selection into a new list, so the caller can change it without
                // touching the canvas selection.
                list.AddRange(LayoutCanvas.SelectedItems.Cast<DesignerItem>().Select(item => item));
            }
            return list;
        }

        public List<DesignerItem> GetZOrderSortedSelectedItems()
        {
            // Returns null, not an empty list, both without a canvas and with nothing selected;
            // callers must check.
            if (LayoutCanvas == null)
            {
                return null;
            }

            List<DesignerItem> selectedItems = null;
            List<UIElement> children = LayoutCanvas.SelectedItems.Cast<UIElement>().ToList();
            if (children.Count != 0)
            {
                // Ascending z index puts the back-most item first; items with equal z keep
                // selection order because OrderBy is stable.
                selectedItems = children.OrderBy(Panel.GetZIndex).Select(element => element as DesignerItem).ToList();
            }
            return selectedItems;
        }

        private DesignerItem GetDesignerItem(int itemNum)
        {
            // The one lookup for item numbers: out-of-range numbers and children that are not
            // DesignerItems both give null.
            if (LayoutCanvas == null || itemNum < 0 || itemNum >= LayoutCanvas.Children.Count)
            {
                return null;
            }
            return LayoutCanvas.Children[itemNum] as DesignerItem;
        }

        public IActivatableFrame GetActiveFrame()
        {
            IActivatableFrame iFrame = null;

            if (LayoutCanvas != null)
            {
                // Returns the first active frame in child order, or null when none is active.
                for (int i = 0; i < LayoutCanvas.Children.Count; i++)
                {
                    DesignerItem designerItem = GetDesignerItem(i);
                    IActivatableFrame testFrame = designerItem?.Content as IActivatableFrame;
                    if (testFrame != null && testFrame.Active)
                    {
                        iFrame = testFrame;
                        break;
                    }
                }
            }

            return iFrame;
        }

        public void MakeAllInactive(IActivatableFrame except)
        {
            if (LayoutCanvas == null)
            {
                return;
            }
            // The bound is re-read on each pass through GetNumItemsOnPage.
            for (int i = 0; i < GetNumItemsOnPage(); i++)
            {
                DesignerItem designerItem = GetDesignerItem(i);
                if (designerItem == null)
                {
                    continue;
                }
                IActivatableFrame testFrame = designerItem.Content as IActivatableFrame;
                // The excepted frame is skipped; if it is active it is made non-draggable and
                // added to the selection.
                if (except != null && Equals(testFrame, except))
                {
                    if (except.Active)
                    {
                        designerItem.IsDragDisabled = true;
                        LayoutCanvas.AddDesignerItemToSelection(designerItem);
                    }
                    continue;
                }

                // Each other activatable frame is deactivated, with keyboard focus moved to the
                // enclosing LayoutControl, and made draggable again even if it was already
                // inactive.
                if (testFrame != null && !Equals(testFrame, except))
                {
                    if (testFrame.Active)
                    {
                        testFrame.Active = false;

                        var layoutControl =
                            MiVisualTreeHelper.FindParent<LayoutControl>(LayoutScrollViewer);
                        if (layoutControl != null)
                        {
                            Keyboard.Focus(layoutControl);
                        }
                    }

                    designerItem.IsDragDisabled = false;
                }
            }

            // Menus are refreshed only when no frame is excepted, that is, when the page ends up
            // with no active frame.
            if (except == null)
            {
                Controller.UpdateMenuItems();
            }
        }

        public string GetItemFrameName(int itemNum)
        {
            // An empty string, not null, for an invalid item number.
            string name = "";
            DesignerItem designerItem = GetDesignerItem(itemNum);
            if (designerItem != null)
            {
                name = designerItem.ItemName;
            }
            return name;
        }

        public bool SetItemMetadataValue(int itemNum, string key, string value)
        {
            DesignerItem designerItem = GetDesignerItem(itemNum);
            // False when the item number is invalid or the item has no metadata dictionary; an
            // existing key is overwritten.
            if (designerItem?.Metadata != null)
            {
                designerItem.Metadata[key] = value;
                return true;
            }
            return false;
        }

        public string GetItemUniqueId(int itemNum)
        {
            DesignerItem designerItem = GetDesignerItem(itemNum);
            // Null for an invalid number or for content that is not an IFrame.
            return (designerItem?.Content as IFrame)?.UniqueFrameId;
        }

        public string GetItemMetadataValue(int itemNum, string key)
        {
            DesignerItem designerItem = GetDesignerItem(itemNum);
            string value;
            // Null for an invalid item, empty metadata or a key that is not present.
            if (designerItem != null && designerItem.Metadata.Count != 0 && designerItem.Metadata.TryGetValue(key, out value))
            {
                return value;
            }
            return null;
        }

        public bool SetItemFrameName(int itemNum, string name)
        {
            bool success = false;
            // Any exception from the ItemName setter results in false.
            try
            {
                DesignerItem designerItem = GetDesignerItem(itemNum);
                if (designerItem != null)
                {
                    designerItem.ItemName = name;
                    success = true;
                }
            }
            catch (Exception)
            {
                success = false;
            }
            return success;
        }

        public bool GetItemIsActivated(int itemNum, out bool bIsActivated)
        {
            // The return value only says whether the item number was valid; the out flag carries
            // the answer, false for content that is not activatable.
            bIsActivated = false;
            DesignerItem designerItem = GetDesignerItem(itemNum);
            if (designerItem != null)
            {
                IActivatableFrame iFrame = designerItem.Content as IActivatableFrame;
                //if null then all is false.
                bIsActivated = iFrame != null && iFrame.Active;
                return true;
            }
            return false;
        }

        public bool GetItemIsEmpty(int itemNum, out bool isEmpty)
        {
            isEmpty = false;
            DesignerItem designerItem = GetDesignerItem(itemNum);
            if (designerItem != null)
            {
                // Same contract: true for a valid item, with isEmpty set when its content is an
                // EmptyFrameControl.
                isEmpty = designerItem.Content is EmptyFrameControl;
                //if null then all is false.
                return true;
            }
            return false;
        }

        public bool GetItemIsSelected(int itemNum, out bool bIsSelected)
        {
            bIsSelected = false;
            DesignerItem designerItem = GetDesignerItem(itemNum);
            if (designerItem != null)
            {
                bIsSelected = designerItem.IsSelected;
                //if null then all is false.
                return true;
            }
            return false;
        }

        public bool SetItemPosition(DesignerItem designerItem, double x, double y)
        {
            if (LayoutCanvas == null)
            {
                return false;
            }

            if (designerItem != null)
            {
                // Inches in, clamped to the canvas minimum on each axis. Example: a request of x =
                // 0 with a minimum canvas X of 5 px places the item at 5 px.
                Point p = new Point(WpfHelper.InchesToWpfPixels(x), WpfHelper.InchesToWpfPixels(y));
                //set position to max(p, MinCanvasCoord)
                LayoutCanvas.SetItemPosition(designerItem, Math.Max(LayoutCanvas.MinCanvasCoord.X, p.X), Math.Max(LayoutCanvas.MinCanvasCoord.Y, p.Y));
                return true;
            }

            return false;
        }

        public bool SetItemIsSelected(int itemNum, bool bSelected)
        {
            if (LayoutCanvas == null)
            {
                return false;
            }

            DesignerItem designerItem = GetDesignerItem(itemNum);
            if (designerItem != null)
            {
                if (bSelected)
                {
                    LayoutCanvas.AddDesignerItemToSelection(designerItem);
                }
                else
                {
                    //Only one active map at a time, make that clear.
                    bool bIsActivated;
                    // Deselecting an active frame first deactivates every frame on the page
                    // through MakeAllInactive(null), which also refreshes the menus.
                    if (GetItemIsActivated(itemNum, out bIsActivated) && bIsActivated)
                    {
                        MakeAllInactive(null);
                    }
                    LayoutCanvas.RemoveDesignerItemFromSelection(designerItem);
                }
                return true;
            }
            return false;
        }

        public double GetItemFrameAngle(int itemNum)
        {
            double angle = 0;
            DesignerItem designerItem = GetDesignerItem(itemNum);
            if (designerItem != null)
            {
                // Symbol frames report the TrueType symbol's angle, or 0 for other symbol kinds;
                // all other frames report the designer item's rotation.
                ISymbolFrameControl symbolControl = designerItem.Content as ISymbolFrameControl;
                if (symbolControl != null)
                {
                    TTFSymbolProperties ttfSymbol = symbolControl.Properties as TTFSymbolProperties;
                    if (ttfSymbol != null)
                    {
                        angle = ttfSymbol.Angle;
                    }
                }
                else
                {
                    angle = designerItem.RotationAngle;
                }
            }
            return angle;
        }

        public bool SetItemFrameAngle(int itemNum, double angle)
        {
            bool success = false;
            DesignerItem designerItem = GetDesignerItem(itemNum);
            // Symbol frames are rotated through the controller, other frames directly only when
            // they report CanRotate; an invalid number or a non-rotatable frame gives false.
            if (designerItem?.Content as ISymbolFrameControl != null)
            {
                success = Controller != null && Controller.SetSymbolAngle(designerItem, angle);
            }
            else if (designerItem?.Content as IFrame != null && ((IFrame)designerItem.Content).CanRotate)
            {
                designerItem.RotationAngle = angle;
                success = true;
            }

            return success;
        }

        public double? GetItemAspectRatio(int itemNum)
        {
            DesignerItem designerItem = GetDesignerItem(itemNum);
            // Null without a canvas, for an invalid number, or when the item was added without a
            // fixed aspect ratio.
            return LayoutCanvas == null || designerItem == null ? null : designerItem.AspectRatio;
        }

        public int GetItemNum(IFrame iFrame)
        {
            int index = -1;
            if (LayoutCanvas != null)
            {
                // Linear search comparing references; -1 when the frame is not on this page.
                for (int i = 0; i < LayoutCanvas.Children.Count; ++i)
                {
                    IFrame tempFrame = GetDesignerItem(i)?.Content as IFrame;
                    if (tempFrame != null && tempFrame == iFrame)
                    {
                        index = i;
                        break;
                    }
                }
            }
            return index;
        }

        public bool GetDesignerItemPosition(DesignerItem designerItem, out double x, out double y)
        {
            x = 0;
            y = 0;
            bool bSuccess = false;
            if (LayoutCanvas != null)
            {
                bSuccess = LayoutCanvas.GetDesignerItemPosition(designerItem, out x, out y);
            }
            return bSuccess;
        }

        public void RemoveItem(int id, bool dispose)
        {
            if (LayoutCanvas != null)
            {
                DesignerItem designerItem = GetDesignerItem(id);
                if (designerItem != null)
                {
                    // The controller is notified only when an item was found and removed.
                    LayoutCanvas.RemoveItem(designerItem, dispose);

                    NotifyLayoutCanvasChanged();
                }
            }
        }

        public void RemoveSelectedItems()
        {
            // Notifies only when the canvas reports that something was removed.
            if (LayoutCanvas != null && LayoutCanvas.RemoveSelectedItems())
            {
                NotifyLayoutCanvasChanged();
            }
        }

        public bool MoveSelectedFrames()
        {
            bool bDidMove = false;
            if (LayoutCanvas != null)
            {
                bDidMove = LayoutCanvas.MoveSelectedDesignerItems();
            }
            return bDidMove;
        }

        public void RotateSelectedFrames(double angle)
        {
            if (LayoutCanvas == null)
            {
                return;
            }
            // Frames in the selection that cannot rotate keep their angle.
            foreach (DesignerItem frame in LayoutCanvas.SelectedItems.OfType<DesignerItem>().Where(x => x.Content is IFrame && ((IFrame)x.Content).CanRotate))
            {
                frame.RotationAngle = angle;
            }
        }

        private int GetMaxZIndex()
        {
            // Seeded from child 0 and scanned from index 1; int.MinValue when there is no canvas
            // or no child. Example: z indexes 3, 7, 5 give 7.
            int maxZIndex = int.MinValue;
            if (LayoutCanvas != null)
            {
                maxZIndex = LayoutCanvas.Children.Count > 0 ? Panel.GetZIndex(GetDesignerItem(0)) : maxZIndex;
                for (int i = 1; i < LayoutCanvas.Children.Count; i++)
                {
                    DesignerItem designerItem = GetDesignerItem(i);
                    if (designerItem != null)
                    {
                        int zindex = Panel.GetZIndex(designerItem);
                        if (zindex > maxZIndex)
                        {
                            maxZIndex = zindex;
                        }
                    }
                }
            }
            return maxZIndex;
        }

        /// <summary>
        /// Gets the min z value of the DesignerItems on this LayoutCanvas.
        /// </summary>
        /// <returns>The min z value of the DesignerItems on this LayoutCanvas.</returns>
        private int GetMinZIndex()
        {
            // Mirror of GetMaxZIndex; int.MaxValue when there is no child. Example: z indexes 3,
            // 7, 5 give 3.
            int minZIndex = int.MaxValue;
            if (LayoutCanvas != null)
            {
                minZIndex = LayoutCanvas.Children.Count > 0 ? Panel.GetZIndex(GetDesignerItem(0)) : minZIndex;
                for (int i = 1; i < LayoutCanvas.Children.Count; i++)
                {
                    DesignerItem designerItem = GetDesignerItem(i);
                    if (designerItem != null)
                    {
                        int zindex = Panel.GetZIndex(designerItem);
                        if (zindex < minZIndex)
                        {
                            minZIndex = zindex;
                        }
                    }
                }
            }
            return minZIndex;
        }

        public int GetFrameZIndex(int itemNum)
        {
            // int.MinValue marks an invalid item number.
            int zindex = int.MinValue;
            DesignerItem designerItem = GetDesignerItem(itemNum);
            if (designerItem != null)
            {
                zindex = Panel.GetZIndex(designerItem);
            }
            return zindex;
        }

        private int GetFrameZIndex(IFrame iFrame)
        {
            int itemNum = GetItemNum(iFrame);
            return GetFrameZIndex(itemNum);
        }

        private int GetPersistFrameZIndex(IFrame iFrame)
        {
            // Active frames are ordered by their stored NormalZIndex instead of their current z
            // index.
            IActivatableFrame activatableFrame = iFrame as IActivatableFrame;
            if (activatableFrame != null && activatableFrame.Active)
            {
                return iFrame.NormalZIndex;
            }
            return GetFrameZIndex(iFrame);
        }

        /// <summary>
        /// Gets the Z order of a frame on the page.
        /// </summary>
        /// <param name="iFrame">
        /// The frame to check.
        /// </param>
        /// <returns>
        /// Ordering value
        /// </returns>
        public int GetFrameZPriority(IFrame iFrame)
        {
            // Rank among all frames on the page in persisted z order, bottom-most 0. Example:
            // frames with z 2, 9, 4 rank 0, 2, 1. Stays -1 when the frame is not found or there is
            // no canvas.
            int priority = -1; // > -1 is success
            if (iFrame != null && LayoutCanvas != null)
            {
                // Collects every frame on the page, selected or not.
                List<IFrame> allSelected =
                    LayoutCanvas.Children.OfType<DesignerItem>().Select(selectedItem => selectedItem.Content).OfType<IFrame>().ToList();
                if (allSelected.Count != 0)
                {
                    int itemPriority = 0;
                    foreach (IFrame selectedFrame in allSelected.OrderBy(GetPersistFrameZIndex))
                    {
                        if (selectedFrame != null)
                        {
                            if (selectedFrame == iFrame)
                            {
                                priority = itemPriority;
                                break;
                            }
                            else
                            {
                                ++itemPriority;
                            }
                        }
                    }
                }
            }
            return priority;
        }

        /// <summary>
        /// Moves the frame layer to "Move To Front."
        /// </summary>
        /// <param name="iFrame">
        /// Frame object
        /// </param>
        /// <returns>
        /// True if success, false if not.
        /// </returns>
        public bool MoveFrameToZTop(IFrame iFrame)
        {
            bool success = false;
            if (LayoutCanvas != null)
            {
                int item = GetItemNum(iFrame);
                if (item >= 0)
                {
                    DesignerItem designerItem = GetDesignerItem(item);
                    if (designerItem != null)
                    {
                        // With one child the z index is left alone and true is still returned.
                        // With more, the frame goes one above the current maximum; example:
                        // maximum 7 gives 8.
                        if (LayoutCanvas.Children.Count > 1)
                        {
                            Panel.SetZIndex(designerItem, GetMaxZIndex() + 1);
                        }
                        success = true;
                    }
                }
            }
            return success;
        }

        /// <summary>
        /// Moves the frame layer to "Move To Back."
        /// </summary>
        /// <param name="iFrame">
        /// Frame object
        /// </param>
        /// <returns>
        /// True if success, false if not.
        /// </returns>
        public bool MoveFrameToZBottom(IFrame iFrame)
        {
            bool success = false;
            if (LayoutCanvas != null)
            {
                int item = GetItemNum(iFrame);
                if (item >= 0)
                {
                    DesignerItem designerItem = GetDesignerItem(item);
                    if (designerItem != null)
                    {
                        if (LayoutCanvas.Children.Count > 1)
                        {
                            // One below the current minimum; example: minimum 3 gives 2. Repeated
                            // moves can make values negative.
                            Panel.SetZIndex(designerItem, GetMinZIndex() - 1);
                        }
                        success = true;
                    }
                }
            }
            return success;
        }

        public bool MoveFrameToZIndex(IFrame iFrame, int index)
        {
            bool success = false;
            if (LayoutCanvas != null)
            {
                int itemNum = GetItemNum(iFrame);
                if (itemNum >= 0)
                {
                    DesignerItem designerItem = GetDesignerItem(itemNum);
                    if (designerItem != null)
                    {
                        // Sets the z index exactly as given, with no check for ties.
                        Panel.SetZIndex(designerItem, index);
                        success = true;
                    }
                }
            }
            return success;
        }

        /// <summary>
        /// Validates whether 'iFrame' is already at the edge layer of either of the allowable 'bFrontEnd' settings..
        /// </summary>
        /// <param name="iFrame">
        /// Frame object
        /// </param>
        /// <param name="bFrontEnd">
        /// True if move to front, false if move to back.
        /// </param>
        /// <returns>
        /// True if the frame is at the edge of the bFrontEnd setting (front or back)
        /// </returns>
        public bool IsFrameAtEnd(IFrame iFrame, bool bFrontEnd)
        {
            bool edge = false;
            if (LayoutCanvas != null && iFrame != null)
            {
                int itemNum = GetItemNum(iFrame);
                if (itemNum >= 0)
                {
                    DesignerItem designerItem = GetDesignerItem(itemNum);
                    if (designerItem != null)
                    {
                        // Ties count as being at the end: a frame sharing the maximum z is already
                        // at the front.
                        int zIndex = bFrontEnd ? GetMaxZIndex() : GetMinZIndex();
                        edge = Panel.GetZIndex(designerItem) == zIndex;
                    }
                }
            }
            return edge;
        }

        public void MoveToFrontOrBack(bool isToFront)
        {
            try
            {
                if (LayoutCanvas != null)
                {
                    DesignerCanvasPropertyChangingType changingType = isToFront ? DesignerCanvasPropertyChangingType.BeginMoveToFront : DesignerCanvasPropertyChangingType.BeginMoveToBack;
                    // Property-changing events for the selection are raised before any z index
                    // changes.
                    LayoutCanvas.RaisePropertyChangingEventsForSelection(changingType, null, true);
                    List<IFrame> allSelected = LayoutCanvas.SelectedItems.OfType<DesignerItem>().Select(selectedItem => selectedItem.Content).OfType<IFrame>().ToList();
                    // We want to send the top fame (or bottom item), depending on whether we are moving to front or back.
                    // We need to do it in reverse order, or we'll keep re-ordering the same ones over and over each time.
                    bool changedNeeded = false;
                    if (isToFront)
                    {
                        // To front visits selected frames from lowest to highest z, each going
                        // above the current top, so their relative order is kept. Example:
                        // selected at 2 and 5 with top 9 end at 10 and 11.
                        foreach (IFrame selectedFrame in allSelected.OrderBy(GetFrameZIndex))
                        {
                            if (!changedNeeded)
                            {
                                // Tested before each move until one frame is found not already at
                                // the end; the controller is notified only in that case.
                                changedNeeded = !IsFrameAtEnd(selectedFrame, true);
                            }
                            MoveFrameToZTop(selectedFrame);
                        }
                    }
                    else
                    {
                        // To back visits from highest to lowest z, each going below the current
                        // bottom. Example: selected at 5 and 2 with bottom 0 end at −1 and −2,
                        // with 5 still above 2.
                        foreach (IFrame selectedFrame in allSelected.OrderByDescending(GetFrameZIndex))
                        {
                            if (!changedNeeded)
                            {
                                changedNeeded = !IsFrameAtEnd(selectedFrame, false);
                            }
                            MoveFrameToZBottom(selectedFrame);
                        }
                    }

                    if (changedNeeded)
                    {
                        NotifyLayoutCanvasChanged();
                    }
                }
            }
            catch (ObjectDisposedException) { }
        }

        public bool RefreshItem(int id)
        {
            if (LayoutCanvas != null)
            {
                // False for no canvas, an invalid number, non-frame content, or when the frame's
                // Refresh returns false.
                return (GetDesignerItem(id)?.Content as IFrame)?.Refresh() ?? false;
            }
            return false;
        }

        public TextFrameAttributes GetFrameProperties(int itemNum)
        {
            // Default attributes come back when the item is not a text frame or reading the style
            // throws.
            TextFrameAttributes props = new TextFrameAttributes();
            try
            {
                DesignerItem designerItem = GetDesignerItem(itemNum);
                ITextFrameControl textFrameControl = designerItem?.Content as ITextFrameControl;
                if (textFrameControl != null)
                {
                    props = textFrameControl.GetTextStyle();
                }
            }
            catch (Exception)
            {
            }
            return props;
        }

        private ITextFrameControl GetTextFrameControl(int itemNum)
        {
            DesignerItem designerItem = GetDesignerItem(itemNum);
            return designerItem?.Content as ITextFrameControl;
        }

        public void UpdateFontSize(int itemNum, int fontSize)
        {
            try
            {
                ITextFrameControl textFrameControl = GetTextFrameControl(itemNum);
                if (textFrameControl != null)
                {
                    // Read-modify-write of the whole style; the size is assigned and written back
                    // even when unchanged.
                    TextFrameAttributes textFrameAttributes = textFrameControl.GetTextStyle();
                    textFrameAttributes.Size = fontSize;
                    textFrameControl.SetTextStyle(textFrameAttributes);
                }
            }
            catch (Exception) { }
        }

        public void UpdateFontFamily(int itemNum, string fontFamily)
        {
            try
            {
                ITextFrameControl textFrameControl = GetTextFrameControl(itemNum);
                if (textFrameControl != null)
                {
                    // Like the size, the family is written back without comparing to the current
                    // value.
                    TextFrameAttributes textFrameAttributes = textFrameControl.GetTextStyle();
                    textFrameAttributes.FontFamily = fontFamily;
                    textFrameControl.SetTextStyle(textFrameAttributes);
                }
            }
            catch (Exception) { }

        }

        public void UpdateTextFrameBoldState(int itemNum, bool isBold)
        {
            try
            {
                ITextFrameControl textFrameControl = GetTextFrameControl(itemNum);
                if (textFrameControl != null)
                {
                    TextFrameAttributes textFrameAttributes = textFrameControl.GetTextStyle();
                    // Written back only when the flag actually changes, so an unchanged request
                    // issues no SetTextStyle; the other toggles below follow the same pattern.
                    if (textFrameAttributes.Bold != isBold)
                    {
                        textFrameAttributes.Bold = isBold;
                        textFrameControl.SetTextStyle(textFrameAttributes);
                    }
                }
            }
            catch (Exception) { }
        }

        public void UpdateTextFrameItalicState(int itemNum, bool isItalic)
        {
            try
            {
                ITextFrameControl textFrameControl = GetTextFrameControl(itemNum);
                if (textFrameControl != null)
                {
                    TextFrameAttributes textFrameAttributes = textFrameControl.GetTextStyle();
                    if (textFrameAttributes.Italic != isItalic)
                    {
                        textFrameAttributes.Italic = isItalic;
                        textFrameControl.SetTextStyle(textFrameAttributes);
                    }
                }
            }
            catch (Exception) { }
        }

        public void UpdateTextFrameFontColor(int itemNum, Color color)
        {
            try
            {
                ITextFrameControl textFrameControl = GetTextFrameControl(itemNum);
                if (textFrameControl != null)
                {
                    TextFrameAttributes textFrameAttributes = textFrameControl.GetTextStyle();
                    // Colors are compared by value, so setting the current color again writes
                    // nothing.
                    if (textFrameAttributes.ForegroundColor != color)
                    {
                        textFrameAttributes.ForegroundColor = color;
                        textFrameControl.SetTextStyle(textFrameAttributes);
                    }
                }
            }
            catch (Exception) { }

        }

        public void UpdateTextFrameBackColor(int itemNum, Color color)
        {
            try
            {
                ITextFrameControl textFrameControl = GetTextFrameControl(itemNum);
                if (textFrameControl != null)
                {
                    TextFrameAttributes textFrameAttributes = textFrameControl.GetTextStyle();
                    if (textFrameAttributes.BackColor != color)
                    {
                        textFrameAttributes.BackColor = color;
                        textFrameControl.SetTextStyle(textFrameAttributes);
                    }
                }
            }
            catch (Exception) { }
        }

        public void UpdateTextFrameAlignment(int itemNum, TextAlignment alignment)
        {
            try
            {
                ITextFrameControl textFrameControl = GetTextFrameControl(itemNum);
                if (textFrameControl != null)
                {
                    TextFrameAttributes textFrameAttributes = textFrameControl.GetTextStyle();
                    if (textFrameAttributes.TextAlignment != alignment)
                    {
                        textFrameAttributes.TextAlignment = alignment;
                        textFrameControl.SetTextStyle(textFrameAttributes);
                    }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Updates an entire group of attributes for a text frame.
        /// </summary>
        /// <param name="itemNum"></param>
        /// <param name="textStyle"></param>
        public void UpdateTextStyle(int itemNum, TextFrameAttributes textStyle)
        {
            try
            {
                ITextFrameControl textFrameControl = GetTextFrameControl(itemNum);
                // Replaces the whole style in one call; unknown or non-text items are ignored and
                // errors swallowed.
                textFrameControl?.SetTextStyle(textStyle);
            }
            catch (Exception) { }

        }

        public void UpdateTextFrameUnderlineState(int itemNum, bool isUnderline)
        {
            try
            {
                ITextFrameControl textFrameControl = GetTextFrameControl(itemNum);
                if (textFrameControl != null)
                {
                    TextFrameAttributes textFrameAttributes = textFrameControl.GetTextStyle();
                    if (textFrameAttributes.Underline != isUnderline)
                    {
                        textFrameAttributes.Underline = isUnderline;
                        textFrameControl.SetTextStyle(textFrameAttributes);
                    }
                }
            }
            catch (Exception) { }
        }

        public void UpdateTextFrameShadowState(int itemNum, bool isShadow)
        {
            try
            {
                ITextFrameControl textFrameControl = GetTextFrameControl(itemNum);
                if (textFrameControl != null)
                {
                    TextFrameAttributes textFrameAttributes = textFrameControl.GetTextStyle();
                    if (textFrameAttributes.Shadow != isShadow)
                    {
                        textFrameAttributes.Shadow = isShadow;
                        textFrameControl.SetTextStyle(textFrameAttributes);
                    }
                }
            }
            catch (Exception) { }
        }

        public void GetSelectedTextFramesLineSpacing(out short bOne, out short bOnePointFive, out short bTwo)
        {
            bOne = 0;
            bOnePointFive = 0;
            bTwo = 0;

            if (LayoutCanvas == null)
            {
                return;
            }

            foreach (ISelectable selectable in LayoutCanvas.SelectedItems)
            {
                DesignerItem selectedItem = selectable as DesignerItem;
                ITextFrameControl textFrameControl = selectedItem?.Content as ITextFrameControl;
                if (textFrameControl != null)
                {
                    // Each flag is 1 if any selected text frame uses that spacing, so a mixed
                    // selection can set several; any spacing other than single or double counts as
                    // one-and-a-half.
                    if (textFrameControl.LineSpacing == LineSpacing.Single)
                        bOne = 1;
                    else if (textFrameControl.LineSpacing == LineSpacing.Double)
                        bTwo = 1;
                    else
                        bOnePointFive = 1;
                }
            }
        }

        public void GetSelectedTextFramesAlignment(out short bLeft, out short bCenter, out short bRight)
        {
            bLeft = 0;
            bCenter = 0;
            bRight = 0;

            if (LayoutCanvas == null)
            {
                return;
            }

            foreach (ISelectable selectable in LayoutCanvas.SelectedItems)
            {
                DesignerItem selectedItem = selectable as DesignerItem;
                ITextFrameControl textFrameControl = selectedItem?.Content as ITextFrameControl;
                if (textFrameControl != null)
                {
                    // Any alignment that is neither left nor right, justify included, counts as
                    // center.
                    if (textFrameControl.TextAlignment == TextAlignment.Left)
                        bLeft = 1;
                    else if (textFrameControl.TextAlignment == TextAlignment.Right)
                        bRight = 1;
                    else
                        bCenter = 1;
                }
            }
        }

        public bool EnableClipboardCutCopy()
        {
            if (LayoutCanvas == null)
            {
                return false;
            }

            // Enabled when at least one DesignerItem is selected, unless any selected item is a
            // custom frame or every selected item is a legend. Example: two legends alone disable
            // it; a legend plus a text frame enable it.
            int count = LayoutCanvas.SelectedItems.Count;
            int isLegend = 0;
            int isCustomFrame = 0;
            bool bEnable = false;

            foreach (DesignerItem designerItem in LayoutCanvas.SelectedItems.OfType<DesignerItem>())
            {
                ContentControl control = designerItem;
                // selection size will be large enough to allow drag group to trigger.
                bEnable = true;
                if (control.Content is LegendControl)
                {
                    ++isLegend;
                }
                if (control.Content is ICustomFrameControl)
                {
                    ++isCustomFrame;
                }
            }

            if (isCustomFrame > 0 || isLegend == count)
            {
                bEnable = false;
            }

            return bEnable;
        }

        public bool GridLinesVisible
        {
            get
            {
                return LayoutCanvas != null && LayoutCanvas.GridDisplay;
            }
            set
            {
                // The current snap setting is passed back, so changing grid visibility leaves
                // snapping as it was.
                LayoutCanvas?.ShowGrid(value, LayoutCanvas.SnapToGridEnabled);
            }
        }

        public bool SnapToGrid
        {
            get
            {
                return LayoutCanvas != null && LayoutCanvas.SnapToGridEnabled;
            }
            set
            {
                if (LayoutCanvas != null)
                {
                    LayoutCanvas.SnapToGridEnabled = value;
                }
            }
        }

        public double CanvasGridSize
        {
            get
            {
                // 0.0 without a canvas.
                return LayoutCanvas?.GridSize ?? 0.0;
            }
            set
            {
                if (LayoutCanvas != null)
                {
                    LayoutCanvas.GridSize = value;
                }
            }
        }

        public bool SmartGuidesEnabled
        {
            get
            {
                return LayoutCanvas != null && LayoutCanvas.SmartGuidesEnabled;
            }
            set
            {
                if (LayoutCanvas != null)
                {
                    LayoutCanvas.SmartGuidesEnabled = value;
                }
            }
        }

        public bool CanSnapToVertGuideline(object o = null)
        {
            return LayoutCanvas != null && LayoutCanvas.CanSnapToVertGuideline(o);
        }

        public bool CanSnapToHorizGuideline(object o = null)
        {
            return LayoutCanvas != null && LayoutCanvas.CanSnapToHorizGuideline(o);
        }

        public void SnapToLeftGuideline()
        {
            if (LayoutCanvas != null)
            {
                // Begin and end enclose the snap in one undo action group, so it is undone as one
                // step; without an undo stack the snap still runs.
                LayoutControl.UndoRedoStack?.BeginActionGroup(Resource.Layout_Action_MoveFrame);
                LayoutCanvas.SnapToLeftGuideline();
                LayoutControl.UndoRedoStack?.EndActionGroup();

            }
        }

        public void SnapToRightGuideline()
        {
            if (LayoutCanvas != null)
            {
                LayoutControl.UndoRedoStack?.BeginActionGroup(Resource.Layout_Action_MoveFrame);
                LayoutCanvas.SnapToRightGuideline();
                LayoutControl.UndoRedoStack?.EndActionGroup();

            }
        }

        public void SnapToTopGuideline()
        {
            if (LayoutCanvas != null)
            {
                LayoutControl.UndoRedoStack?.BeginActionGroup(Resource.Layout_Action_MoveFrame);
                LayoutCanvas.SnapToTopGuideline();
                LayoutControl.UndoRedoStack?.EndActionGroup();

            }
        }

        public void SnapToBottomGuideline()
        {
            if (LayoutCanvas != null)
            {
                LayoutControl.UndoRedoStack?.BeginActionGroup(Resource.Layout_Action_MoveFrame);
                LayoutCanvas.SnapToBottomGuideline();
                LayoutControl.UndoRedoStack?.EndActionGroup();

            }
        }

        public void RemoveAllGuideLines(object o)
        {
            LayoutCanvas?.RemoveAllGuideLines(o);
        }

        public bool GuidelinesAreVisible
        {
            get
            {
                return LayoutCanvas != null && LayoutCanvas.GuidelinesAreVisible;
            }
        }

        public void ShowHideGuideLines(bool bShow)
        {
            LayoutCanvas?.ShowHideGuideLines(bShow);
        }

        public void AddVerticalGuideline(object o)
        {
            LayoutCanvas?.AddVerticalGuideLineCommand.Execute(o);
        }

        public void AddHorizontalGuideline(object o)
        {
            LayoutCanvas?.AddHorizontalGuideLineCommand.Execute(o);
        }

        public bool CanRemoveGuidelines()
        {
            // Removal is possible only when the guideline set holds at least one guideline.
            return LayoutCanvas != null && !LayoutCanvas.GuidelineSet.IsEmpty;
        }

        public void AlignVerticalCenter()
        {
            if (LayoutCanvas == null)
            {
                return;
            }

            // One selected item is snapped to the page middle, several are centered along their
            // middle; with none, an empty action group is opened and closed.
            LayoutControl.UndoRedoStack?.BeginActionGroup(Resource.Layout_Action_MoveFrame);
            if (LayoutCanvas.SelectedItems.Count == 1)
            {
                LayoutCanvas.SnapToPageMiddle();
            }
            else
            {
                if (LayoutCanvas.SelectedItems.Count > 1) LayoutCanvas.CenterAlongMiddle();
            }

            LayoutControl.UndoRedoStack?.EndActionGroup();
        }

        public void DistributeSelectedItem(DistributeHow distributeHow, DistibuteTo distributeTo)
        {
            // Distribution needs at least two selected items; the null-conditional comparison is
            // false without a canvas.
            if (LayoutCanvas?.SelectedItems.Count > 1)
            {
                LayoutControl.UndoRedoStack?.BeginActionGroup(Resource.Layout_Action_MoveFrame);
                LayoutCanvas.DistributeSelectedItems(distributeHow, distributeTo);
                LayoutControl.UndoRedoStack?.EndActionGroup();
            }

        }

        public void AlignHorizontalCenter()
        {
            if (LayoutCanvas == null) return;

            // One selected item is snapped to the page center, several are centered along the
            // vertical, inside one undo group.
            LayoutControl.UndoRedoStack?.BeginActionGroup(Resource.Layout_Action_MoveFrame);
            if (LayoutCanvas.SelectedItems.Count == 1)
            {
                LayoutCanvas.SnapToPageCenter();
            }
            else
            {
                if (LayoutCanvas.SelectedItems.Count > 1) LayoutCanvas.CenterAlongVertical();
            }
            LayoutControl.UndoRedoStack?.EndActionGroup();
        }

        public void SnapToRight()
        {
            if (LayoutCanvas == null)
            {
                return;
            }
            LayoutControl.UndoRedoStack?.BeginActionGroup(Resource.Layout_Action_MoveFrame);
            // Visible vertical guidelines take precedence; otherwise one item snaps to the right
            // page margin and several align to a designer item. SnapToLeft, SnapToTop and
            // SnapToBottom follow the same order.
            if (LayoutCanvas.GuidelinesAreVisible && LayoutCanvas.GuidelineSet.HasVerticalGuidelines)
            {
                LayoutCanvas.SnapToRightGuideline();
            }
            else
            {
                if (LayoutCanvas.SelectedItems.Count == 1)
                {
                    LayoutCanvas.SnapToRightPageMargin();
                }
                else
                {
                    if (LayoutCanvas.SelectedItems.Count > 1) LayoutCanvas.SnapToRightDesignerItem();
                }
            }
            LayoutControl.UndoRedoStack?.EndActionGroup();
        }

        public void SnapToLeft()
        {
            if (LayoutCanvas == null)
            {
                return;
            }
            LayoutControl.UndoRedoStack?.BeginActionGroup(Resource.Layout_Action_MoveFrame);
            if (LayoutCanvas.GuidelinesAreVisible && LayoutCanvas.GuidelineSet.HasVerticalGuidelines)
            {
                LayoutCanvas.SnapToLeftGuideline();
            }
            else
            {
                if (LayoutCanvas.SelectedItems.Count == 1)
                {
                    LayoutCanvas.SnapToLeftPageMargin();
                }
                else
                {
                    if (LayoutCanvas.SelectedItems.Count > 1) LayoutCanvas.SnapToLeftDesignerItem();
                }
            }
            LayoutControl.UndoRedoStack?.EndActionGroup();
        }

        public void SnapToTop()
        {
            if (LayoutCanvas == null)
            {
                return;
            }
            LayoutControl.UndoRedoStack?.BeginActionGroup(Resource.Layout_Action_MoveFrame);
            if (LayoutCanvas.GuidelinesAreVisible && LayoutCanvas.GuidelineSet.HasHorizontalGuidelines)
            {
                LayoutCanvas.SnapToTopGuideline();
            }
            else
            {
                if (LayoutCanvas.SelectedItems.Count == 1)
                {
                    LayoutCanvas.SnapToTopPageMargin();
                }
                else
                {
                    if (LayoutCanvas.SelectedItems.Count > 1) LayoutCanvas.SnapToTopDesignerItem();
                }
            }
            LayoutControl.UndoRedoStack?.EndActionGroup();
        }

        public void SnapToBottom()
        {
            if (LayoutCanvas == null)
            {
                return;
            }
            LayoutControl.UndoRedoStack?.BeginActionGroup(Resource.Layout_Action_MoveFrame);
            if (LayoutCanvas.GuidelinesAreVisible && LayoutCanvas.GuidelineSet.HasHorizontalGuidelines)
            {
                LayoutCanvas.SnapToBottomGuideline();
            }
            else
            {
                if (LayoutCanvas.SelectedItems.Count == 1)
                {
                    LayoutCanvas.SnapToBottomPageMargin();
                }
                else
                {
                    if (LayoutCanvas.SelectedItems.Count > 1) LayoutCanvas.SnapToBottomDesignerItem();
                }
            }
            LayoutControl.UndoRedoStack?.EndActionGroup();
        }

        public bool IsLegendFrameSelected(LegendControl legendControl)
        {
            if (LayoutCanvas != null)
            {
                foreach (ISelectable selectable in LayoutCanvas.SelectedItems)
                {
                    DesignerItem selectedItem = selectable as DesignerItem;
                    // Compares each selected item's content by reference with the given legend.
                    if (selectedItem != null && selectedItem.Content == legendControl)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        // Used by Autoarrange only
        private void UpdatePageLegends()
        {
            if (LayoutCanvas == null)
            {
                return;
            }

            // UpdateLayout first so sizes are current before each visible legend updates itself.
            LayoutCanvas.UpdateLayout();
            foreach (object obj in LayoutCanvas.Children)
            {
                DesignerItem designerItem = obj as DesignerItem;
                if (designerItem != null && designerItem.Visibility == Visibility.Visible)
                {
                    (designerItem.Content as LegendControl)?.UpdateControl(false);
                }
            }
        }

        public void DoAutoArrange(bool bVerticalLayout, IEnumerable<LegendControl> legends, double x, double y)
        {
            if (LayoutCanvas != null)
            {
                // Legends are refreshed first so their ActualWidth and ActualHeight are current
                // when used to stack them.
                UpdatePageLegends();
                Point initialPosition = new Point(WpfHelper.InchesToWpfPixels(x), WpfHelper.InchesToWpfPixels(y));

                // Need snap to grid turned off to compute correct position.
                bool gridState = LayoutCanvas.SnapToGridEnabled;
                // Snapping is off while placing so positions land exactly; the previous state is
                // restored after the last legend.
                LayoutCanvas.SnapToGridEnabled = false;

                foreach (LegendControl legend in legends)
                {
                    DesignerItem item = MiVisualTreeHelper.FindParent<DesignerItem>(legend);
                    // Legends not hosted in a DesignerItem, or hidden, are skipped and do not
                    // advance the position.
                    if (item != null && item.Visibility == Visibility.Visible)
                    {
                        LayoutCanvas.SetInitialPosition(item, initialPosition);
                        if (bVerticalLayout)
                        {
                            // Example: vertical layout with legends 200 and 150 px tall: the
                            // second starts 200 px below the first, a third 350 px below.
                            initialPosition.Y += item.ActualHeight;
                        }
                        else
                        {
                            initialPosition.X += item.ActualWidth;
                        }
                    }
                }
                LayoutCanvas.InvalidateMeasure();
                LayoutCanvas.SnapToGridEnabled = gridState;
            }
        }

        private DesignerItem AddLayoutItem(UserControl control, LayoutFrameProperties layoutFrameProperties,
            bool fixAspectRatio, int itemIndex = -1)
        {
            DesignerItem designerItem = null;
            if (LayoutCanvas == null)
            {
                return null;
            }
            try
            {
                if (Controller != null && control != null)
                {
                    // The position is converted from inches to pixels, and the frame's default
                    // name is filled in before it is copied to the item.
                    Point point = new Point(WpfHelper.InchesToWpfPixels(layoutFrameProperties.X1), WpfHelper.InchesToWpfPixels(layoutFrameProperties.Y1));
                    layoutFrameProperties.CheckEmptyFrameDefaultName();

                    // AspectRatio is height over width when fixed, so a frame 4 in wide and 2 in
                    // tall gives 0.5; null leaves resizing free. Empty frames cannot have dragging
                    // disabled.
                    DesignerItem newItem = new DesignerItem
                    {
                        Content = control,
                        Width = WpfHelper.InchesToWpfPixels(layoutFrameProperties.Width),
                        Height = WpfHelper.InchesToWpfPixels(layoutFrameProperties.Height),
                        SnapsToDevicePixels = true,
                        AspectRatio = fixAspectRatio ? (layoutFrameProperties.Height / layoutFrameProperties.Width) : null,
                        ItemName = layoutFrameProperties.Name,
                        Metadata = layoutFrameProperties.Metadata,
                        RotationAngle = layoutFrameProperties.RotationAngle,
                        EnableResizing = true,
                        CanDisableDrag = !((control is EmptyFrameControl)),
                        FrameStyleEdgeMode = Controller.GetLayoutEdgeMode()
                    };
                    // Symbol frames are never resizable.
                    if (newItem.Content is SymbolFrameControl)
                    {
                        newItem.EnableResizing = false;
                    }
                    // An absent brush or pen falls back to a transparent one.
                    newItem.BackgroundBrush = layoutFrameProperties.BackgroundBrush ?? WpfBrush.TransparentBrush;
                    newItem.BorderPen = layoutFrameProperties.BorderPen ?? WpfPen.TransparentPen;
                    IFrame iFrame = newItem.Content as IFrame;
                    // Rotatable frames with a center axis rotate around their middle; others keep
                    // the default origin.
                    if (iFrame != null && iFrame.CanRotate && iFrame.RotationAxis == RotationAxisType.Center)
                    {
                        newItem.RenderTransformOrigin =new Point(.5, .5); // Rotate about center of frame
                    }

                    LayoutCanvas.AddDesignerItem(newItem, point, itemIndex);
                    designerItem = newItem;
                }
            }
            catch (Exception)
            {
                if (designerItem != null)
                {
                    LayoutCanvas.RemoveItem(designerItem, true);
                }
                designerItem = null;
            }

            // Null without a canvas, controller or control, or when any step throws.
            return designerItem;
        }

        private DesignerItem AddFrameEx(UserControl userControl, LayoutFrameProperties layoutFrameProperties, bool fixAspectRatio = false, int frameIndex = -1)
        {
            if (LayoutCanvas == null)
            {
                return null;
            }

            DesignerItem designerItem;
            try
            {
                // Any new frame except a polyline shape frame clears the in-progress polyline
                // preview first; adding a polyline frame keeps it.
                if ((userControl != null && !(userControl is ShapeFrameControl)) ||
                    ((userControl as ShapeFrameControl != null) && (((ShapeFrameControl)userControl).CanvasShape as CanvasPolylineShape == null)))
                {
                    // Clean up preview polyline
                    LayoutCanvas.RemovePolylineShapeBeingDrawn();
                }

                designerItem = AddLayoutItem(userControl, layoutFrameProperties, fixAspectRatio, frameIndex);
                var iFrame = userControl as IFrame;
                if (iFrame != null)
                {
                    // int.MaxValue means on top; any other value is applied as the exact z index.
                    if (layoutFrameProperties.ZIndex == int.MaxValue)
                    {
                        MoveFrameToZTop(iFrame);
                    }
                    else
                    {
                        MoveFrameToZIndex(iFrame, layoutFrameProperties.ZIndex);
                    }

                    // The resulting z index is stored as NormalZIndex, which GetPersistFrameZIndex
                    // uses while the frame is active.
                    iFrame.NormalZIndex = GetFrameZIndex(iFrame);
                }
            }
            catch (Exception)
            {
                designerItem = null;
            }

            return designerItem;
        }

        private DesignerItem AddFrameEx(UserControl userControl, double x, double y, double width, double height, string frameName, int zIndex = int.MaxValue, bool fixAspectRatio = false, int frameIndex = -1)
        {
            DesignerItem designerItem = null;
            try
            {
                // Builds properties with the canvas minimum coordinates; zIndex defaults to
                // int.MaxValue, putting the frame on top.
                LayoutFrameProperties properties = new LayoutFrameProperties(MinCoordInches)
                                                   {
                                                       X1 = x,
                                                       Y1 = y,
                                                       Width = width,
                                                       Height = height,
                                                       ZIndex = zIndex,
                                                       Name = frameName
                                                   };
                designerItem = AddFrameEx(userControl, properties, fixAspectRatio, frameIndex);
            }
            catch (Exception) { }
            return designerItem;
        }

        /// <summary>
        /// The minimum coordinates in inches used by the canvas.  The canvas does not go to 0,0, so
        /// all of the addins except for map cannot use 0,0.
        /// </summary>
        public Point MinCoordInches => new Point(WpfHelper.WpfPixelsToInches(LayoutCanvas.MinCanvasCoord.X), WpfHelper.WpfPixelsToInches(LayoutCanvas.MinCanvasCoord.Y));

        /// <summary>
        /// SYSWIDE-1918
        /// a designer item will size itself exactly around a text frame giving a truncated look to
        /// the text frame.  This will pad the width of the frame with enough space to overcome error
        /// in text frame measurement.  MapBasic fonts are rendered differently (different hinting) than
        /// design time WPF fonts.
        /// </summary>
        public void PadTextFrameDesignerItem(int itemNum)
        {
            DesignerItem designerItem = GetDesignerItem(itemNum);
            if (designerItem != null)
            {
                // Only items whose content is a text frame are changed.
                PadTextFrameDesignerItem(designerItem);
            }
        }

        private void PadTextFrameDesignerItem(DesignerItem designerItem)
        {
            if (LayoutCanvas == null)
            {
                return;
            }

            ITextFrameControl iTextFrame = designerItem.Content as ITextFrameControl;
            if (iTextFrame == null)
            {
                return;
            }

            // + 2 just to guarantee extra space, but how much do we really want to increase the size if we
            // really did not have to (yes it was wildly applied previously).
            double beyond = iTextFrame.GetTextWidth() + 2 - designerItem.Width;
            double padPixels;
            // A shortfall of up to 10 px is padded exactly; anything else, no shortfall or a large
            // one, gets 0.03 px. Example: text 98 px wide in a 95 px item gives 98 + 2 − 95 = 5
            // px; a 150 px shortfall gets 0.03.
            if (beyond > 0 && beyond <= 10)
            {
                padPixels = beyond;
            }
            else
            {
                padPixels = .03;
            }
            // Adjust the frame size
            designerItem.Width += padPixels;

            // Left-aligned text grows to the right only. Right-aligned items shift left by the
            // whole pad and centered ones by half, so the text stays anchored. Example: a 5 px pad
            // on centered text moves the item 2.5 px left.
            if (iTextFrame.TextAlignment != TextAlignment.Left)
            {
                double ulx, uly;// Temps: Empty frames need to have their position reset after
                LayoutCanvas.GetItemPosition(designerItem, out ulx, out uly);// The size change to reflect the new pos.

                // Divide by 2 for centered.
                if (iTextFrame.TextAlignment != TextAlignment.Right)
                {
                    padPixels = padPixels / 2;
                }
                LayoutCanvas.SetItemPosition(designerItem, ulx - padPixels, uly);
            }
        }

        /// <summary>
        /// Adds a text frame.
        /// </summary>
        /// <param name="textFrame">
        /// The text frame object to be added.
        /// </param>
        /// <param name="layoutFrameProperties">
        /// The layout frame properties from xaml/LayoutControl.
        /// </param>
        /// <param name="isUiCreated">
        /// True if we are adding the frame through the UI
        /// </param>
        /// <param name="bDoingWorkspaceOpen">
        /// True if we are doing a workspace open, false otherwise
        /// </param>
        /// <param name="frameIndex"></param>
        /// <returns></returns>
        public bool AddTextFrame(ITextFrameControl textFrame, LayoutFrameProperties layoutFrameProperties,
            bool isUiCreated, bool bDoingWorkspaceOpen, int frameIndex = -1)
        {
            if (LayoutCanvas == null)
            {
                return false;
            }
            bool bSuccess = false;
            if (textFrame != null)
            {
                UserControl userControl = textFrame as UserControl;
                DesignerItem item = AddFrameEx(userControl, layoutFrameProperties, false, frameIndex);
                bSuccess = item != null;
                if (bSuccess)
                {
                    // Sets the default minimum size for text frames
                    item.MinWidth = textFrame.DefaultMinSize;
                    // Both minimum dimensions use the text frame's DefaultMinSize, so it cannot be
                    // resized below that square.
                    item.MinHeight = textFrame.DefaultMinSize;

                    // SelectFrame on creation
                    if (isUiCreated)
                    {
                        LayoutCanvas.SetDesignerItemSelection(item);
                    }

                    // Padding applies to frames from a workspace open or from any non-UI source; a
                    // UI-created frame outside a workspace open is selected but not padded.
                    if (bDoingWorkspaceOpen || !isUiCreated)
                    {
                        PadTextFrameDesignerItem(item);
                    }
                }
            }
            return bSuccess;
        }

        /// <summary>
        /// Adds a frame to the designer
        /// </summary>
        /// <param name="userControl">
        /// The user control to be added
        /// </param>
        /// <param name="layoutFrameProperties">
        /// The frame object containing the properties of the frame.
        /// null will cause the frame to be auto-placed and default to a widths of .667 in x .556 in.
        /// </param>
        /// <param name="frameIndex"></param>
        /// <returns>The added frame</returns>
        public IActivatableFrame AddFrame(UserControl userControl, LayoutFrameProperties layoutFrameProperties, int frameIndex)
        {
            if (Controller == null)
            {
                return null;
            }

            // Returns the control as IActivatableFrame, which is null when the control does not
            // implement it even though it was added.
            DesignerItem item = AddFrameEx(userControl, layoutFrameProperties, fixAspectRatio: false, frameIndex: frameIndex);
            if (item != null)
            {
                return userControl as IActivatableFrame;
            }
            return null;
        }

        public bool AddImageFrame(ImageFrameControl imageFrameControl, LayoutFrameProperties layoutFrameProperties, int frameIndex = -1)
        {
            bool success = false;

            if (imageFrameControl != null)
            {
                //if x1 or y1 are NaN then update coordinates to upper left of visible canvas.
                if (double.IsNaN(layoutFrameProperties.X1) || double.IsNaN(layoutFrameProperties.Y1))
                {
                    double x;
                    double y;
                    // Auto placement fills in both coordinates even when only one of them was NaN.
                    UpdateNextNewFrameCoordinates(out x, out y);
                    layoutFrameProperties.X1 = x;
                    layoutFrameProperties.Y1 = y;
                }

                // Image frames keep their aspect ratio when resized.
                DesignerItem item = AddFrameEx(imageFrameControl, layoutFrameProperties, fixAspectRatio: true, frameIndex: frameIndex);
                success = item != null;
            }
            return success;
        }

        public IFrame AddEmptyFrame(LayoutFrameProperties layoutFrameProperties, int frameIndex = -1)
        {
            if (Controller == null || layoutFrameProperties == null)
            {
                return null;
            }

            try
            {
                EmptyFrameControl emptyFrame = new EmptyFrameControl(Controller);
                DesignerItem item = AddFrameEx(emptyFrame, layoutFrameProperties, fixAspectRatio: false, frameIndex: frameIndex);
                // The empty frame is returned as IFrame only when its item was added; any
                // exception gives null.
                return (item != null) ? (IFrame)emptyFrame : null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Initialize any mapper frames that are not loaded yet.
        /// </summary>
        /// <returns>True to initialize mapper frames</returns>
        public bool InitializeMapperFrames()
        {
            bool bInitialized = false;
            // Only map frames that are not yet loaded are touched; the result is true when at
            // least one was initialized.
            foreach (DesignerItem item in LayoutCanvas.Children.OfType<DesignerItem>())
            {
                IActivatableFrame iFrame = item.Content as IActivatableFrame;
                if (iFrame is MapFrameControl)
                {
                    MapFrameControl mapFrame = iFrame as MapFrameControl;
                    if (!mapFrame.IsLoaded) // If we've not created them yet, do it now
                    {
                        // Empty out this frame in case it was already active when the add in was loaded.
                        // Map data does not save state of active map.
                        if (mapFrame.Active)
                        {
                            mapFrame.Active = false;
                        }

                        mapFrame.Initialize();
                        bInitialized = true;
                    }
                }
            }
            return bInitialized;
        }

        public IActivatableFrame AddMapFrame(IntPtr srcWinId, LayoutFrameProperties layoutFrameProperties, int frameIndex = -1)
        {
            if (Controller == null)
            {
                return null;
            }
            try
            {
                // The map frame is built from the source window and the frame size in the
                // properties before being hosted.
                MapFrameControl mapFrameControl = new MapFrameControl(Controller, srcWinId, layoutFrameProperties.Width, layoutFrameProperties.Height);
                DesignerItem item = AddFrameEx(mapFrameControl, layoutFrameProperties, frameIndex: frameIndex);
                if (item != null)
                {
                    return mapFrameControl;
                }
            }
            catch (Exception)
            {
                return null;
            }
            return null;
        }

        private bool ValidFrameId(int itemNum)
        {
            return LayoutCanvas != null && itemNum >= 0 && (itemNum < LayoutCanvas.Children.Count);
        }

        private static bool ContentIsEmpty(object content)
        {
            return content is EmptyFrameControl;
        }

        /// <summary>
        /// Adding an MiDocument
        /// </summary>
        public bool AddDocumentFromWindow(IntPtr uintWin)
        {
            bool success = false;

            if (LayoutCanvas == null || uintWin == IntPtr.Zero)
            {
                return false;
            }

            // Works only with exactly one selected item whose content is an empty frame.
            if (LayoutCanvas.SelectedItems.Count == 1)
            {
                DesignerItem designerItem = LayoutCanvas.SelectedItems[0] as DesignerItem;
                if (designerItem != null && ContentIsEmpty(designerItem.Content))
                {
                    int index = LayoutCanvas.Children.IndexOf(designerItem);
                    if (ValidFrameId(index))
                    {
                        // The command uses a 1-based frame number; example: the third child, index
                        // 2, is sent as 3.
                        Controller.RunMapBasicCommand(string.Format("Set Designer Frame Id {0} From Window {1} ", index + 1,
                            Controller.MapBasicWindowIdFromWindow(uintWin)));
                        success = true;
                    }
                }
            }
            return success;
        }

        public bool AddLegend(LegendControl legendControl, double x, double y,
            WpfBrush backgroundBrush, WpfPen borderPen, int zIndex, string frameName, int frameIndex)
        {
            if (Controller == null)
            {
                return false;
            }
            try
            {
                LayoutFrameProperties layoutFrameProperties = new LayoutFrameProperties(MinCoordInches)
                                                              {
                                                                  X1 = x,
                                                                  Y1 = y,
                                                                  Width = WpfHelper.WpfPixelsToInches(legendControl.Width),
                                                                  Height = WpfHelper.WpfPixelsToInches(legendControl.Height),
                                                                  BackgroundBrush = backgroundBrush,
                                                                  BorderPen = borderPen,
                                                                  ZIndex = zIndex,
                                                                  Name = frameName
                                                              };
                DesignerItem designerItem = AddFrameEx(legendControl, layoutFrameProperties, frameIndex: frameIndex);
                if (designerItem != null)
                {
                    // Container sizes requested by the legend are applied only when positive.
                    if (legendControl.ContainerWidthRequested > 0)
                    {
                        designerItem.SetContainerWidth(legendControl.ContainerWidthRequested);
                    }
                    if (legendControl.ContainerHeightRequested > 0)
                    {
                        designerItem.SetContainerHeight(legendControl.ContainerHeightRequested);
                    }
                    // Must come after list is accurate.
                    Controller.NotifyFrameAdded(legendControl);
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
            return false;
        }

        #region DrawPolyLine

        private void InitPolyline()
        {
            if (LayoutCanvas == null)
            {
                return;
            }

            // Without a controller a bare polyline shape is used; BeginDrawing then marks the
            // shape ready for its first point.
            LayoutCanvas.CanvasShape = Controller == null ? new CanvasPolylineShape() : new CanvasPolylineShape(Controller, true) as CanvasShape;
            LayoutCanvas.CanvasShape.ShapeDrawOption = ShapeDrawOptions.BeginDrawing;
        }

        public void ExecutePolylineKeyOperations(object parameter)
        {
            // Keys reach the polyline only during a polyline draw operation, when CanvasShape is a
            // CanvasPolylineShape.
            if (parameter is Key && LayoutCanvas != null && LayoutCanvas.IsCanvasPolylineDrawOperation)
            {
                ((CanvasPolylineShape)LayoutCanvas.CanvasShape).HandleKeyOperationsOnShape((Key)parameter);
            }
        }
        #endregion

        #region DrawPolygon

        private void InitPolygon()
        {
            if (LayoutCanvas == null)
            {
                return;
            }

            // Same setup as InitPolyline with a polygon shape.
            LayoutCanvas.CanvasShape = Controller == null ? new CanvasPolygonShape() : new CanvasPolygonShape(Controller) as CanvasShape;
            LayoutCanvas.CanvasShape.ShapeDrawOption = ShapeDrawOptions.BeginDrawing;
        }

        #endregion

        /// <summary>
        /// Triggers when polyline/polygon shape is done being drawn.
        /// This generic event is supposed to abstract away the different drawn shape types.
        /// </summary>
        /// <param name="canvasShape">
        /// CanvasShape - the shape that was just drawn.
        /// </param>
        /// <param name="e">
        /// EventArgs - any arguments from the CanvasShape that was drawn.
        /// </param>
        private void LayoutCanvas_ShapeAdded(CanvasShape canvasShape, [SuppressMessage("ReSharper", "UnusedParameter.Local")] EventArgs e)
        {
            if (Controller == null)
            {
                return;
            }
            try
            {
                // The drawn bounds are in WPF pixels and become inches for the frame properties.
                double x = WpfHelper.WpfPixelsToInches(canvasShape.DrawnFrameBounds.Left);
                double y = WpfHelper.WpfPixelsToInches(canvasShape.DrawnFrameBounds.Top);
                double width = WpfHelper.WpfPixelsToInches(canvasShape.DrawnFrameBounds.Width);
                double height = WpfHelper.WpfPixelsToInches(canvasShape.DrawnFrameBounds.Height);

                LayoutFrameProperties layoutFrameProperties = new LayoutFrameProperties(MinCoordInches)
                                                              {
                                                                  X1 = x,
                                                                  Y1 = y,
                                                                  Width = width,
                                                                  Height = height
                                                              };

                ShapeFrameControl shapeFrameControl = new ShapeFrameControl(Controller, canvasShape);
                DesignerItem frame = AddFrameEx(shapeFrameControl, layoutFrameProperties);

                if (frame != null)
                {
                    // The undo entry and the controller notice are issued only for a frame that
                    // was added.
                    LayoutControl?.AddFrameToUndoRedoStack(Resource.Layout_Action_AddShapeFrame, -1);

                    Controller.NotifyFrameAdded(shapeFrameControl);
                    shapeFrameControl.SetShapeMinimums();
                    // After the frame is added, the selection is cleared and a fresh shape of the
                    // same kind is installed, so the next drag draws another shape without
                    // choosing the tool again.
                    DeselectAll();
                    LayoutCanvas.CanvasShape = canvasShape.CreateInstance(Controller);
                    TurnDrawModeOn();
                }
            }
            catch (Exception)
            {
            }
        }

        private IFrame AddShapeFrame(ShapeFrameControl shapeFrameControl, LayoutFrameProperties layoutFrameProperties, int frameIndex)
        {
            if (shapeFrameControl == null)
            {
                return null;
            }
            if (Controller == null)
            {
                return null;
            }
            if (layoutFrameProperties == null)
            {
                return null;
            }

            try
            {
                // Only position, size, name and z index are passed on, through the AddFrameEx
                // overload that builds new properties.
                if (AddFrameEx(shapeFrameControl, layoutFrameProperties.X1, layoutFrameProperties.Y1, layoutFrameProperties.Width, layoutFrameProperties.Height, layoutFrameProperties.Name, layoutFrameProperties.ZIndex, frameIndex: frameIndex) == null)
                {
                    return null;
                }
                shapeFrameControl.SetShapeMinimums();
                // A programmatic shape add ends draw mode, while LayoutCanvas_ShapeAdded turns it
                // back on after a drawn shape.
                TurnDrawModeOff();
                return shapeFrameControl;
            }
            catch (Exception) { }
            return null;
        }

        /// <summary>
        /// Add an ellipse frame to the page
        /// </summary>
        /// <param name="layoutFrameProperties">
        /// LayoutFrameProperties -  gives frame parameters when known.
        /// </param>
        /// <param name="frameIndex">
        /// Frame index, -1 if unknown.
        /// </param>
        /// <returns>
        /// The new shape frame if success, otherwise null.
        /// </returns>
        public IFrame AddEllipseFrame(LayoutFrameProperties layoutFrameProperties, int frameIndex = -1)
        {
            IFrame shapeFrame = null;
            try
            {
                // Errors from the factory and from the add both give null.
                ShapeFrameControl shapeFrameControl = ShapeFrameControl.CreateEllipseFrame(Controller, layoutFrameProperties);
                shapeFrame = AddShapeFrame(shapeFrameControl, layoutFrameProperties, frameIndex);
            }
            catch (Exception) { }
            return shapeFrame;
        }

        /// <summary>
        /// Add a rectangle frame to the page.
        /// </summary>
        /// <param name="layoutFrameProperties">
        /// LayoutFrameProperties -  gives frame parameters when known.
        /// </param>
        /// <param name="frameIndex">
        /// Frame index, -1 if unknown.
        /// </param>
        /// <returns>
        /// The new shape frame if success, otherwise null.
        /// </returns>
        public IFrame AddRectangleFrame(LayoutFrameProperties layoutFrameProperties, int frameIndex = -1)
        {
            IFrame shapeFrame = null;
            try
            {
                ShapeFrameControl shapeFrameControl = ShapeFrameControl.CreateRectangleFrame(Controller, layoutFrameProperties);
                shapeFrame = AddShapeFrame(shapeFrameControl, layoutFrameProperties, frameIndex);
            }
            catch (Exception) { }
            return shapeFrame;
        }

        /// <summary>
        /// Add a polyline frame to the page.
        /// </summary>
        /// <param name="layoutFrameProperties">
        /// LayoutFrameProperties -  gives frame parameters when known.
        /// </param>
        /// <param name="points">
        /// List of points containing the line. Every set of 2 points (a pair) describes a line.
        /// </param>
        /// <param name="frameIndex">
        /// Frame index, -1 if unknown.
        /// </param>
        /// <returns>
        /// The new shape frame if success, otherwise null.
        /// </returns>
        public IFrame AddPolylineFrame(LayoutFrameProperties layoutFrameProperties, List<Point> points, int frameIndex = -1)
        {
            IFrame shapeFrame = null;
            try
            {
                ShapeFrameControl shapeFrameControl = ShapeFrameControl.CreatePolylineFrame(Controller, layoutFrameProperties, points);
                shapeFrame = AddShapeFrame(shapeFrameControl, layoutFrameProperties, frameIndex);
            }
            catch (Exception) { }
            return shapeFrame;
        }

        /// <summary>
        /// Add a polygon frame to the page.
        /// </summary>
        /// <param name="layoutFrameProperties">
        /// LayoutFrameProperties -  gives frame parameters when known.
        /// </param>
        /// <param name="points">
        /// List of points containing the polygon. Every set of 2 points (a pair) describes a line.
        /// </param>
        /// <param name="frameIndex">
        /// Frame index, -1 if unknown.
        /// </param>
        /// <returns>
        /// The new shape frame if success, otherwise null.
        /// </returns>
        public IFrame AddPolygonFrame(LayoutFrameProperties layoutFrameProperties, List<Point> points, int frameIndex = -1)
        {
            IFrame shapeFrame = null;
            try
            {
                ShapeFrameControl shapeFrameControl = ShapeFrameControl.CreatePolygonFrame(Controller, layoutFrameProperties, points);
                shapeFrame = AddShapeFrame(shapeFrameControl, layoutFrameProperties, frameIndex);
            }
            catch (Exception) { }
            return shapeFrame;
        }

        /// <summary>
        /// Add a rounded rect frame to the page.
        /// </summary>
        /// <param name="radiusX">The width of each corner</param>
        /// <param name="radiusY">The height of each corner</param>
        /// <param name="layoutFrameProperties">
        /// LayoutFrameProperties -  gives frame parameters when known.
        /// </param>
        /// <param name="frameIndex">
        /// Frame index, -1 if unknown.
        /// </param>
        /// <returns>
        /// The new shape frame if success, otherwise null.
        /// </returns>
        public IFrame AddRoundedRectangleFrame(double radiusX, double radiusY, LayoutFrameProperties layoutFrameProperties, int frameIndex = -1)
        {
            IFrame shapeFrame = null;
            try
            {
                ShapeFrameControl shapeFrameControl = ShapeFrameControl.CreateRoundedRectangleFrame(radiusX, radiusY, Controller, layoutFrameProperties);
                shapeFrame = AddShapeFrame(shapeFrameControl, layoutFrameProperties, frameIndex);
            }
            catch (Exception) { }
            return shapeFrame;
        }

        /// <summary>
        /// Add a line frame to the page.
        /// </summary>
        /// <param name="x1">x coordinate of first point on line.</param>
        /// <param name="y1">y coordinate of first point on line.</param>
        /// <param name="x2">x coordinate of second point on line.</param>
        /// <param name="y2">y coordinate of second point on line.</param>
        /// <param name="layoutFrameProperties">
        /// LayoutFrameProperties -  gives frame parameters when known.
        /// </param>
        /// <param name="frameIndex">
        /// Frame index, -1 if unknown.
        /// </param>
        /// <returns>
        /// The new shape frame if success, otherwise null.
        /// </returns>
        public IFrame AddLineFrame(double x1, double y1, double x2, double y2, LayoutFrameProperties layoutFrameProperties, int frameIndex = -1)
        {
            IFrame shapeFrame = null;
            try
            {
                ShapeFrameControl shapeFrameControl = ShapeFrameControl.CreateLineFrame(Controller, layoutFrameProperties, x1, y1, x2, y2);
                shapeFrame = AddShapeFrame(shapeFrameControl, layoutFrameProperties, frameIndex);
            }
            catch (Exception) { }
            return shapeFrame;
        }

        public bool AddSymbolFrame(ISymbolFrameControl symbolFrame, LayoutFrameProperties layoutFrameProperties, int frameIndex = -1)
        {
            if (Controller == null)
            {
                return false;
            }
            if (layoutFrameProperties == null)
            {
                return false;
            }
            bool success = false;
            try
            {
                UserControl userControl = symbolFrame as UserControl;
                if (userControl == null)
                {
                    return false;
                }
                DesignerItem item = AddFrameEx(userControl, layoutFrameProperties, frameIndex: frameIndex);
                if (item != null)
                {
                    // Symbol frames may shrink down to 1 x 1 px.
                    item.MinHeight = 1;
                    item.MinWidth = 1;
                }
                success = item != null;
            }
            catch (Exception) { }
            return success;
        }

        /// <summary>
        /// Resumes ellipse draw mode after first execution
        /// </summary>
        public void ShapesDrawEllipseClick(object sender, RoutedEventArgs e)
        {
            if (LayoutCanvas == null)
            {
                return;
            }
            // Each draw click installs a new shape of that kind; without a controller a
            // default-constructed shape is used.
            LayoutCanvas.CanvasShape = Controller == null ? new EllipseCanvasShape() : new EllipseCanvasShape(Controller, 1, 1) as CanvasShape;
            TurnDrawModeOn();
        }

        /// <summary>
        /// Resumes rectangle draw mode after first execution
        /// </summary>
        public void ShapesDrawRectangleClick(object sender, RoutedEventArgs e)
        {
            if (LayoutCanvas == null)
            {
                return;
            }
            LayoutCanvas.CanvasShape = Controller == null ? new RectangleCanvasShape() : new RectangleCanvasShape(Controller, 1, 1) as CanvasShape;
            TurnDrawModeOn();
        }

        /// <summary>
        /// Resumes rounded rect draw mode after first execution
        /// </summary>
        public void ShapesDrawRoundedRectClick(object sender, RoutedEventArgs e)
        {
            if (LayoutCanvas == null)
            {
                return;
            }
            LayoutCanvas.CanvasShape = Controller == null ? new RoundedRectangleCanvasShape() : new RoundedRectangleCanvasShape(Controller, 0.25, 0.25, 1, 1) as CanvasShape;
            TurnDrawModeOn();
        }

        /// <summary>
        /// Resumes line draw mode after first execution
        /// </summary>
        public void ShapesDrawLineClick(object sender, RoutedEventArgs e)
        {
            if (LayoutCanvas == null)
            {
                return;
            }
            LayoutCanvas.CanvasShape = Controller == null ? new CanvasLineShape() : new CanvasLineShape(Controller) as CanvasShape;
            TurnDrawModeOn();
        }

        /// <summary>
        /// Turns draw mode on for ITool drawing.
        /// </summary>
        public void DrawSymbolClick(object sender, RoutedEventArgs e)
        {
            if (LayoutCanvas == null)
            {
                return;
            }

            // SymbolMode plus the cross cursor set by TurnDrawModeOn is what
            // HandlePreviewMouseLeftButtonDown looks for; turning draw mode off first clears any
            // shape option and preview polyline.
            LayoutCanvas.SymbolMode = true;
            TurnDrawModeOff();
            TurnDrawModeOn();
        }

        /// <summary>
        /// Turns draw mode on for polyline drawing.
        /// </summary>
        public void ShapesDrawPolylineClick(object sender, RoutedEventArgs e)
        {
            // InitPolyline installs a shape in BeginDrawing state before draw mode turns on.
            InitPolyline();
            TurnDrawModeOn();
        }

        /// <summary>
        /// Turns draw mode on for polygon drawing.
        /// </summary>
        public void ShapesDrawPolygonClick(object sender, RoutedEventArgs e)
        {
            InitPolygon();
            TurnDrawModeOn();
        }

        public void EnhancedRenderingChanged()
        {
            if (LayoutCanvas != null)
            {
                foreach (object obj in LayoutCanvas.Children)
                {
                    DesignerItem designerItem = obj as DesignerItem;
                    if (designerItem != null)
                    {
                        // Each item gets the controller's current edge mode, and each frame is
                        // told that rendering changed.
                        designerItem.OnEdgeModeChanged(Controller.GetLayoutEdgeMode());
                        (designerItem.Content as IFrame)?.OnEnhancedRenderingChanged();
                    }
                }
            }
        }

        /// <summary>
        /// Add a CustomFrameControl that represent an InternalAddInCustomFrame created within Teltatro Pro without an
        /// external add-in loaded. The added CustomFrameControl just shows the XPS document user defined via InternalAddInCustomFrame
        /// </summary>
        private bool AddNoAddinCustomFrameControl(IInternalAddInCustomFrame customFrame, IDocumentPaginatorSource inactiveContent)
        {
            if (customFrame == null)
            {
                return false;
            }
            // The page scale is pushed to the frame before its control is built.
            customFrame.LayoutPageScale = Scale;

            CustomFrameControl customFrameControl = new CustomFrameControl(Controller, customFrame, customFrame.FrameWidth,
                customFrame.FrameHeight);
            // Only NoAddInCustomFrame is handled; other kinds return false without adding
            // anything.
            NoAddInCustomFrame noAddInCustomFrame = customFrame as NoAddInCustomFrame;
            if (noAddInCustomFrame != null)
            {
                customFrameControl.SeriliazedFileName = noAddInCustomFrame.SeriliazedFileName;
                customFrameControl.XpsFileName = noAddInCustomFrame.XpsDocumentPath;
                customFrameControl.InactiveContent = inactiveContent;
                AddCustomFrame(customFrameControl, customFrame);
                customFrameControl.IsNoAddin = true;
                // Success is read from HostingDesignerItem, which AddCustomFrame sets from the add
                // result; IsNoAddin is set after the add.
                return customFrameControl.HostingDesignerItem != null;
            }
            return false;
        }

        private void AddCustomFrame(ICustomFrameControl newFrame, IInternalAddInCustomFrame customFrame)
        {
            try
            {
                LayoutFrameProperties properties = new LayoutFrameProperties(MinCoordInches)
                                                   {
                                                       X1 = customFrame.XCoord,
                                                       Y1 = customFrame.YCoord,
                                                       Width = customFrame.FrameWidth,
                                                       Height = customFrame.FrameHeight
                                                   };
                // Brush and pen clause strings are turned into WPF objects by the controller;
                // empty clauses leave the defaults.
                if (!string.IsNullOrEmpty(customFrame.BrushClause))
                {
                    properties.BackgroundBrush = Controller.GetWpfBrushFromMbBrushString(customFrame.BrushClause);
                }
                if (!string.IsNullOrEmpty(customFrame.PenBorderClause))
                {
                    properties.BorderPen = Controller.GetWpfPenFromMbPenString(customFrame.PenBorderClause);
                }
                properties.ZIndex = customFrame.ZIndex;
                // A null or empty frame name becomes an empty string.
                properties.Name = string.IsNullOrEmpty(customFrame.FrameName) ? String.Empty : customFrame.FrameName;

                //if x1 or y1 are NaN then update coordinates to upper left of visible canvas.
                if (double.IsNaN(properties.X1) || double.IsNaN(properties.Y1))
                {
                    double x;
                    double y;
                    UpdateNextNewFrameCoordinates(out x, out y);
                    properties.X1 = x;
                    properties.Y1 = y;
                }

                // The custom frame's PreserveAspect decides whether the aspect ratio is fixed.
                newFrame.HostingDesignerItem = AddFrameEx((UserControl)newFrame, properties, customFrame.PreserveAspect);
                if (newFrame.HostingDesignerItem != null)
                {
                    // Tools reset and the controller is notified only on success.
                    ResetToolDefaults();
                    Controller.NotifyFrameAdded(newFrame);
                }
            }
            catch (Exception) { }
        }

        public ICustomFrameControl AddCustomFrameControl(IInternalAddInCustomFrame customFrame)
        {
            // The control is returned even when adding failed; its HostingDesignerItem is then
            // null.
            CustomFrameControl newFrame = new CustomFrameControl(Controller, customFrame, customFrame.FrameWidth, customFrame.FrameHeight);
            newFrame.LayoutPageScale = Scale;
            AddCustomFrame(newFrame, customFrame);
            return newFrame;
        }

        public IActivatableCustomFrameControl AddActivatableCustomFrameControl(IInternalAddInCustomFrame customFrame)
        {
            ActivatableCustomFrameControl newFrame = new ActivatableCustomFrameControl(Controller, customFrame, customFrame.FrameWidth, customFrame.FrameHeight);
            newFrame.LayoutPageScale = Scale;
            AddCustomFrame(newFrame, customFrame);
            return newFrame;
        }

        public bool AddNoAddinCustomFrame(string addinMbxFileName, string serializedFileName, string xpsFileName, LayoutFrameProperties layoutFrameProperties)
        {
            // All three file names and the properties are required.
            if (string.IsNullOrEmpty(addinMbxFileName) || string.IsNullOrEmpty(serializedFileName) || string.IsNullOrEmpty(xpsFileName) || layoutFrameProperties == null)
            {
                return false;
            }
            NoAddInCustomFrame noAddInCustomFrame = new NoAddInCustomFrame
                                                    {
                                                        AddinMBXFileName = addinMbxFileName,
                                                        SeriliazedFileName = serializedFileName,
                                                        XpsDocumentPath = xpsFileName,
                                                        XCoord = layoutFrameProperties.X1,
                                                        YCoord = layoutFrameProperties.Y1,
                                                        FrameWidth = layoutFrameProperties.Width,
                                                        FrameHeight = layoutFrameProperties.Height,
                                                        FrameName = layoutFrameProperties.Name
                                                    };

            // Brush and pen are turned into clause strings and stored only when non-empty.
            string brushClause = layoutFrameProperties.BackgroundBrush?.ToMapBasicBrush();
            if (!string.IsNullOrEmpty(brushClause))
            {
                noAddInCustomFrame.BrushClause = brushClause;
            }

            string penClause = layoutFrameProperties.BorderPen?.ToMapBasicPen();
            if (!string.IsNullOrEmpty(penClause))
            {
                noAddInCustomFrame.PenBorderClause = penClause;
            }

            noAddInCustomFrame.ZIndex = layoutFrameProperties.ZIndex;
            // The inactive content is fetched before the control is built and is handed to it for
            // display.
            IDocumentPaginatorSource inactiveContent = noAddInCustomFrame.GetInactiveContent();
            return AddNoAddinCustomFrameControl(noAddInCustomFrame, inactiveContent);
        }
    }
}
