using TeltaTro.MelsaNex.Base;
using TeltaTro.MelsaNex.Controllers;
using TeltaTro.MelsaNex.Dialogs;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace TeltaTro.MelsaNex.Controls.Layout
{
    /// <summary>
    /// A <see cref="DesignerCanvas"/> that looks like a page.
    /// </summary>
    public class LayoutCanvas : DesignerCanvas, INotifyPropertyChanged, IScrollInfo, ILayoutCanvas
    {
        /// <summary>
        /// Min coordinate for WPF. Used where we need to specify a very large negative number
        /// for the coordinates of our virtual canvas.
        /// </summary>
        public const double MinCoordWpf = -9600;

        private double _pageWidth;
        private double _pageHeight;
        private Thickness _pageMargin;

        private readonly SolidColorBrush _paperBrush = new SolidColorBrush(Colors.White);
        private readonly Pen _marginsPen = new Pen(new SolidColorBrush(Colors.LightSlateGray), 1) { DashStyle = DashStyles.Dot };

        private ILayoutController _controller;
        private bool _disposedLayoutCanvas;

        // Flags set by other UI (mainly the toolbar and the menu)
        private bool _addingNewEmptyFrame;

        private Size _extent = new Size(0, 0);
        private Size _viewport = new Size(0, 0);
        private Point _offset;

        private const int MouseWheelInc = 20;
        private const int ScrollBtnInc = 10;

        private Cursor _savedOverrideCursor;

        /// <summary>
        /// Create a new Layout canvas around the specified controller.
        /// </summary>
        /// <param name="controller">ILayoutController instance</param>
        public LayoutCanvas(ILayoutController controller)
        {
            Controller = controller;

            // Default to letter page.
            PageWidth = WpfHelper.InchesToWpfPixels(8.5);
            PageHeight = WpfHelper.InchesToWpfPixels(11);
            // The margin is set after the width and height because its setter clamps against them;
            // with the page size still 0, any positive margin would be reset to 0.
            PageMargin = new Thickness(WpfHelper.InchesToWpfPixels(0.25));

            RequestBringIntoView += OnRequestBringIntoView;
            SetMinCanvasCoord();
        }

        /// <summary>
        /// Updates the value for the MinCanvasCoord
        /// </summary>
        private void SetMinCanvasCoord()
        {
            MinCanvasCoord = new Point(MinCoordWpf, MinCoordWpf);
        }

        /// <inheritdoc/>
        public ILayoutController Controller
        {
            get
            {
                return _controller;
            }
            set
            {
                if (value == _controller)
                {
                    return;
                }

                if (_controller != null)
                {
                    // The controller can be set only once. Setting the same instance again does
                    // nothing, and any other value throws once one is held. Dispose clears the
                    // field directly and bypasses this check.
                    throw new ArgumentException("Can't change Controller");
                }

                _controller = value;
                SetMinCanvasCoord();
            }
        }

        /// <summary>
        /// Dispose of this instance.
        /// </summary>
        /// <param name="disposing">True, perform Dispose operation. False finalize only</param>
        protected override void Dispose(bool disposing)
        {
            // This guard makes Dispose idempotent, so the base Dispose runs only once.
            if (!_disposedLayoutCanvas)
            {
                if (disposing)
                {
                    // Managed references and the event subscription are released only on an
                    // explicit Dispose, not from the finalizer.
                    _controller = null;
                    RequestBringIntoView -= OnRequestBringIntoView;
                }

                _disposedLayoutCanvas = true;
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// Destroy this instance.
        /// </summary>
        ~LayoutCanvas()
        {
            Dispose(false);
        }

        /// <summary>
        /// Event handler when a control requests that it be visible on the screen.
        /// </summary>
        /// <param name="sender">Sender of message.</param>
        /// <param name="requestBringIntoViewEventArgs">Args containing request details.</param>
        private void OnRequestBringIntoView(object sender, RequestBringIntoViewEventArgs requestBringIntoViewEventArgs)
        {
            if (requestBringIntoViewEventArgs.TargetObject is Visual visual)
            {
                if (!requestBringIntoViewEventArgs.TargetRect.IsEmpty)
                {
                    // Empty target rectangles are ignored. The adjusted rectangle that MakeVisible
                    // returns is not needed here.
                    _ = MakeVisible(visual, requestBringIntoViewEventArgs.TargetRect);
                }
            }
        }

        #region PagePanel

        /// <summary>
        /// Get/set the width of the page in screen pixels.
        /// </summary>
        public double PageWidth
        {
            get
            {
                return _pageWidth;
            }

            set
            {
                // The equality test runs before the range check, so assigning the current value
                // returns without validation or notification. While the field is still 0,
                // assigning 0 is accepted silently.
                if (WpfHelper.DoublesEqual(_pageWidth, value, double.Epsilon))
                {
                    return;
                }

                if (value <= 0.0)
                {
                    throw new ArgumentOutOfRangeException("value", "Page width must be greater than 0");
                }

                _pageWidth = value;
                NotifyPropertyChanged("PageWidth");
            }
        }

        /// <summary>
        /// Get/set the height of the page in screen pixels.
        /// </summary>
        public double PageHeight
        {
            get
            {
                return _pageHeight;
            }

            set
            {
                if (WpfHelper.DoublesEqual(_pageHeight, value, double.Epsilon))
                {
                    return;
                }

                if (value <= 0.0)
                {
                    throw new ArgumentOutOfRangeException("value", "Page height must be greater than 0");
                }

                _pageHeight = value;
                NotifyPropertyChanged("PageHeight");
            }
        }

        /// <summary>
        /// Get/set the margin of the nominal page (+ any bleed) inside of the printable area.
        /// </summary>
        public Thickness PageMargin
        {
            get
            {
                return _pageMargin;
            }

            set
            {
                if (_pageMargin == value)
                {
                    return;
                }

                _pageMargin = value;

                // Each side is clamped on its own: a negative value, or one larger than the page
                // dimension on that axis, becomes 0. Clamping happens only here; a later change to
                // PageWidth or PageHeight does not revisit the margin.
                if ((_pageMargin.Left < 0.0) || (_pageMargin.Left > PageWidth))
                {
                    _pageMargin.Left = 0.0;
                }

                if ((_pageMargin.Top < 0.0) || (_pageMargin.Top > PageHeight))
                {
                    _pageMargin.Top = 0.0;
                }

                if ((_pageMargin.Right < 0.0) || (_pageMargin.Right > PageWidth))
                {
                    _pageMargin.Right = 0.0;
                }

                if ((_pageMargin.Bottom < 0.0) || (_pageMargin.Bottom > PageHeight))
                {
                    _pageMargin.Bottom = 0.0;
                }

                // Each side was checked on its own above, so opposite sides can still overlap. For
                // example, on a page 800 wide, Left 500 and Right 400 each pass, but 900 >= 800,
                // so both become 0. After this step UsablePageWidth and UsablePageHeight are
                // always positive, which drawing, guides and distribution depend on.
                if ((_pageMargin.Left + _pageMargin.Right) >= PageWidth)
                {
                    _pageMargin.Left = _pageMargin.Right = 0.0;
                }

                if ((_pageMargin.Top + _pageMargin.Bottom) >= PageHeight)
                {
                    _pageMargin.Top = _pageMargin.Bottom = 0.0;
                }

                // The snap origin follows the top-left of the usable area, so snapped positions
                // line up with the grid that DrawGrid anchors at the same point.
                SnapEngine.Origin = new Point(_pageMargin.Left, _pageMargin.Top);

                NotifyPropertyChanged("PageMargin");
            }
        }

        /// <summary>
        /// Get the usable page width - excluding left and right margins.
        /// </summary>
        private double UsablePageWidth => PageWidth - PageMargin.Left - PageMargin.Right;

        /// <summary>
        /// Get the usable page height - excluding top and bottom margins.
        /// </summary>
        private double UsablePageHeight => PageHeight - PageMargin.Top - PageMargin.Bottom;

        /// <summary>
        /// Mouse position when mouse pressed down to create new frame.
        /// </summary>
        private Point? EmptyFrameStartPoint { get; set; }

        /// <summary>
        /// True when in Adding New Empty Frame mode
        /// </summary>
        public bool AddingNewEmptyFrame
        {
            get
            {
                return _addingNewEmptyFrame;
            }

            set
            {
                _addingNewEmptyFrame = value;

                if (_addingNewEmptyFrame)
                {
                    OverrideCursor = Cursors.Cross;
                }
                else
                {
                    ResetDefaultCursor();
                    // Clearing the start point stops a later mouse-up from creating a frame from a
                    // stale press.
                    EmptyFrameStartPoint = null; // clear the mouse down position
                }
            }
        }

        /// <inheritdoc/>
        protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            // If focus is on a TextBox, it's doing inline editing and we should not bother to do anything else.
            if (Keyboard.FocusedElement is TextBox)
            {
                // Returning before the base call skips the base handling as well as frame
                // completion while a TextBox has focus.
                return;
            }

            base.OnPreviewMouseLeftButtonUp(e);

            // Frame completion only runs when nothing in the base handling consumed the release.
            if (!e.Handled && AddingNewEmptyFrame)
            {
                CompleteNewEmptyFrame(e.GetPosition(this));
            }
        }

        /// <inheritdoc/>
        public override void ClearDesignerItemSelection(bool bForceDeselectAll = false)
        {
            if (SelectedItems.Count == 0)
            {
                return; // do nothing
            }

            // Without a controller, single-click deactivation is assumed, so any selection is
            // always cleared.
            bool singleClickDeactivation = Controller?.GetManagedPrefsEnableSingleClickDeactivation() ?? true;

            // must clear selection on alt + mouse down otherwise all frame became deselected.
            if (singleClickDeactivation
                || bForceDeselectAll
                || (!singleClickDeactivation && InputUtility.IsAltPressed)
                || (!singleClickDeactivation && !HasActiveFrame))
            {
                foreach (var item in SelectedItems)
                {
                    item.IsSelected = false;
                }

                // The collection is cleared after the loop, not inside it, so it is not modified
                // while it is being enumerated.
                SelectedItems.Clear();
            }
        }

        /// <inheritdoc/>
        public bool HasActiveFrame
        {
            get
            {
                var retVal = false;
                // Children are scanned from the top of the z-order down, and the scan stops at the
                // first active frame. The result is true when any activatable frame is active.
                if (Children.Count >= 1)
                {
                    for (int i = Children.Count - 1; i >= 0; i--)
                    {
                        if (Children[i] is DesignerItem item && item.Content is IActivatableFrame frame)
                        {
                            retVal = frame.Active;
                            if (retVal)
                            {
                                break; // only care if there is at least one active
                            }
                        }
                    }
                }

                return retVal;
            }
        }

        /// <summary>
        /// Complete the creation of a new, empty frame now the mouse has been released.
        /// </summary>
        /// <param name="endPoint">Last mouse position.</param>
        public void CompleteNewEmptyFrame(Point? endPoint)
        {
            // The start point is null if no press was recorded in this mode, or if a move with the
            // button up cleared it. In that case no frame is made, but the mode still ends.
            AddNewEmptyFrame(EmptyFrameStartPoint, endPoint);

            AddingNewEmptyFrame = false;
        }

        /// <summary>
        /// Prompt for a new frame to be added when the mouse has been moved after the mouse down.
        /// </summary>
        /// <param name="startPoint">Mouse position at mouse down.</param>
        /// <param name="endPoint">Current mouse position.</param>
        private void AddNewEmptyFrame(Point? startPoint, Point? endPoint)
        {
            // Sanity checks
            if (Controller == null || !startPoint.HasValue || !endPoint.HasValue)
            {
                return;
            }

            // Just adding an empty fram. Default size to 1 pixel.
            var defaultSize = WpfHelper.GetWpfDeviceIndPixel;
            // Building the Rect from two points normalizes it, so a drag in any direction gives a
            // positive width and height.
            var emptyFrameRect = new Rect(startPoint.Value, endPoint.Value);
            // A click without a drag gets a one device-independent pixel dimension. Any real drag
            // is raised to at least 5, so a drag 3 wide becomes 5.
            emptyFrameRect.Width = WpfHelper.PixelsEqual(emptyFrameRect.Width, 0) ? defaultSize : Math.Max(5, emptyFrameRect.Width);
            emptyFrameRect.Height = WpfHelper.PixelsEqual(emptyFrameRect.Height, 0) ? defaultSize : Math.Max(5, emptyFrameRect.Height);
            
            // For reasons unknown, the MapBasic commands won't take Wpf pixels. They want inches, so
            // scale accordingly.

            string mbString = string.Format("Set Coordsys Layout Units \"in\" Create Frame ({0},{1}) ({2}, {3}) Name \"{4}\" ",
                        WpfHelper.DoubleToMbString(WpfHelper.WpfPixelsToInches(emptyFrameRect.Left), 4),
                        WpfHelper.DoubleToMbString(WpfHelper.WpfPixelsToInches(emptyFrameRect.Top), 4),
                        WpfHelper.DoubleToMbString(WpfHelper.WpfPixelsToInches(emptyFrameRect.Right), 4),
                        WpfHelper.DoubleToMbString(WpfHelper.WpfPixelsToInches(emptyFrameRect.Bottom), 4),
                        miui.Properties.Resources.Layout_EmptyFrame_DefaultText);
            Controller.RunMapBasicCommand(mbString);
            // The new frame is selected by taking the last item on the current page, which relies
            // on the command above appending it there.
            Controller.SelectLastNItems(1, Controller.GetCurrentPageIndex());
        }

        #region Pan

        /// <inheritdoc/>
        protected override void OnPreviewMouseMove(MouseEventArgs e)
        {
            base.OnPreviewMouseMove(e);

            if (!e.Handled)
            {
                // If user released mouse button, stop any selection
                if (e.LeftButton != MouseButtonState.Pressed)
                {
                    // A pending frame start only lives while the left button stays down.
                    EmptyFrameStartPoint = null;
                }

                if (AddingNewEmptyFrame)
                {
                    // NewFrameAdorner requires a start point, which we get in OnPreviewMouseLeftButtonDown
                    if (EmptyFrameStartPoint != null)
                    {
                        AdornerLayer adornerLayer = AdornerLayer.GetAdornerLayer(this);
                        if (adornerLayer != null)
                        {
                            // The adorner needs the recorded start point. The move is marked
                            // handled only when an adorner layer exists to show it.
                            adornerLayer.Add(new NewFrameAdorner(this, EmptyFrameStartPoint));
                            e.Handled = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets indication whether the left button mouse was pressed or not in this component
        /// </summary>
        protected bool UserMouseDown { get; set; }

        /// <inheritdoc />
        protected override void OnPreviewMouseUp(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseUp(e);
            // A release with no press recorded on this canvas is swallowed, so it never reaches
            // the children.
            if (!UserMouseDown)
            {
                e.Handled = true;
                return;
            }

            UserMouseDown = false;
        }

        /// <summary>
        /// The mouse was pressed down on the canvas
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseDown(e);
            this.UserMouseDown = true;

            // The e.Source may be a child of the frame, so check that we look "up" the logical tree to be certain.
            DesignerItem designerItem = MiVisualTreeHelper.FindParent<DesignerItem>(e.OriginalSource as Visual);
            bool isCtrlKeyPressed = (Keyboard.Modifiers & ModifierKeys.Control) > 0;

            if (designerItem != null && !designerItem.IsDragDisabled)
            {
                // Ctrl makes all frames inactive even in zoom or pan mode, because && binds
                // tighter than ||.
                if (!IsZoomMode && !IsPanMode || isCtrlKeyPressed)
                {
                    Controller.MakeAllInactive();
                }
            }

            // ctrl + mouse down with item selected shows properties
            if (e.LeftButton == MouseButtonState.Pressed && isCtrlKeyPressed && designerItem != null)
            {
                Controller.RunMapBasicCommand("run menu command 3204", true, false);
            }

            // An I-beam override cursor marks text-adding mode. The text frame is placed at the
            // click point converted to inches.
            if ((e.LeftButton == MouseButtonState.Pressed) && this.OverrideCursor == Cursors.IBeam)
            {
                Point p = e.GetPosition(this);
                if (VisualTreeHelper.HitTest(this, p) != null)
                {
                    // Start a group event to ensure it's deleted (and any other important stuff).
                    Controller?.BeginFrameChangeGroup(DesignerCanvasPropertyChangingType.ShapeDefaults);
                    var layoutPoint = new Point(WpfHelper.WpfPixelsToInches(p.X), WpfHelper.WpfPixelsToInches(p.Y));
                    var textFrameControl = Controller?.AddTextFrame(UIntPtr.Zero, layoutPoint.X, layoutPoint.Y);
                    if (textFrameControl != null)
                    {
                        textFrameControl.IsAdding = true; // allows escape to cancel the add
                        textFrameControl.IsInEditMode = true; // ensures edit mode
                        e.Handled = true;

                        // Reset default cursor
                        ResetDefaultCursor();
                    }
                    // The group is closed whether or not a text frame was created. The cursor is
                    // reset only on success, so a failed add leaves text mode armed.
                    Controller?.EndFrameChangeGroup(cancelGroupEvent: false);
                }
                // No else as we are allowing the event to pass through in that case
            }

            // We need SoftHit followup to the hit testing.
            // This is needed in case the mouse is released when clicked on something which has a hole in it (like a polyline).
            // If this is raised via OnPreviewMouseLeftButtonDown, we never got connected to the appropriate subscription.
            // The event already occurred before we even got here.
            if ((e.LeftButton == MouseButtonState.Pressed) && designerItem != null)
            {
                if (designerItem.Content is IFrame frame)
                {
                    Controller?.NotifyFrameMouseDown(frame);
                }
            }
        }
        #endregion

        #region PagePanel Helpers

        /// <inheritdoc/>
        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonDown(e);

            if (!e.Handled)
            {
                // Only a press whose routed Source is the DesignerItem itself is forwarded to the
                // frame. OnPreviewMouseDown walks up the tree instead.
                var designerItem = e.Source as DesignerItem;
                if (designerItem != null)
                {
                    (designerItem.Content as IFrame)?.OnFrameControlPreviewMouseLeftButtonDown(e);
                }

                if (!e.Handled)
                {
                    // Were we asked to create a new empty frame?
                    if (AddingNewEmptyFrame)
                    {
                        // The press is consumed here; the frame is created on release in
                        // OnPreviewMouseLeftButtonUp.
                        EmptyFrameStartPoint = e.GetPosition(this);
                        e.Handled = true;
                    }
                }
            }
        }

        #endregion PagePanel Helpers

        #region Drawing

        /// <summary>
        /// Draw the layout "paper" i.e. the paper itself with the margins.
        /// </summary>
        /// <param name="dc">Drawing context to use for drawing.</param>
        private void DrawPaper(DrawingContext dc)
        {
            Rect r = new Rect(0.0, 0.0, PageWidth, PageHeight);
            dc.DrawRectangle(_paperBrush, null, r);

            Rect margins = new Rect(PageMargin.Left, PageMargin.Top, UsablePageWidth, UsablePageHeight);
            // The dotted rectangle outlines the usable area inside the margins.
            dc.DrawRectangle(null, _marginsPen, margins);
        }

        /// <summary>
        /// Draw the grid/ruler
        /// </summary>
        /// <param name="dc">The drawing context to use for drawing.</param>
        private void DrawGrid(DrawingContext dc)
        {
            if (SnapEngine == null || !GridDisplay || !VerifyGridBrush())
            {
                return;
            }

            // Grid is drawn within page margins. I tried drawing it to edges but the outer grid line was always at least half drawn and
            // sometimes off the page.
            Rect marginDrawingRect = new Rect(PageMargin.Left, PageMargin.Top, UsablePageWidth, UsablePageHeight);
            if (GridLinesBrush is DrawingBrush dBrush)
            {
                // Each brush tile is one snap increment square and starts at the margin corner, so
                // the drawn lines coincide with the snap origin set in PageMargin.
                dBrush.Viewport = new Rect(PageMargin.Left, PageMargin.Top, SnapEngine.Increment, SnapEngine.Increment); // restore grid lines in margins now margins are snapped
                dc.DrawRectangle(dBrush, null, marginDrawingRect);
            }
        }

        /// <summary>
        /// Ensure we have a valid grid brush. CanvasGridMode changes to DrawingBrush backgrounds so cache the result.
        /// </summary>
        /// <returns>True if all good. False otherwise.</returns>
        private bool VerifyGridBrush()
        {
            if (GridLinesBrush == null)
            {
                LayoutControl layoutControl = MiVisualTreeHelper.FindParent<LayoutControl>(this);
                if (layoutControl == null)
                {
                    return false;
                }

                // The brush is looked up once and cached. Until the canvas sits inside a
                // LayoutControl with a GridBrush resource, this returns false and the lookup is
                // retried on each render.
                GridLinesBrush = layoutControl.Resources["GridBrush"] as DrawingBrush;
                if (GridLinesBrush == null)
                {
                    return false;
                }
            }

            return true;
        }

        /// <inheritdoc/>
        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);

            // Only care about showing the grid itself in Layout i.e. just the grid background. Won't be doing
            // smart guides so no other area of the grid is interesting.
            DrawPaper(dc);
            // The grid is drawn after the paper; the other way round, the opaque paper would cover
            // it.
            DrawGrid(dc);
        }

        /// <inheritdoc/>
        public override void ShowGrid(bool show, bool? snap)
        {
            GridDisplay = show;
            if (snap != null)
            {
                // A null snap leaves the snapping setting unchanged.
                SnapToGridEnabled = snap.GetValueOrDefault();
            }

            InvalidateVisual();
            UpdateLayout();
        }

        /// <inheritdoc/>
        public override bool ShowGuidelineRuler => false;

        #endregion

        #endregion

        #region INotifyPropertyChanged Members

        /// <inheritdoc/>
        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        #region IScrollInfo Members

        /// <inheritdoc/>
        public ScrollViewer ScrollOwner { get; set; }

        /// <inheritdoc/>
        public bool CanVerticallyScroll { get; set; }

        /// <inheritdoc/>
        public bool CanHorizontallyScroll { get; set; }

        /// <inheritdoc/>
        public double HorizontalOffset => _offset.X;

        /// <inheritdoc/>
        public double VerticalOffset => _offset.Y;

        /// <inheritdoc/>
        public double ExtentWidth => _extent.Width;

        /// <inheritdoc/>
        public double ExtentHeight => _extent.Height;

        /// <inheritdoc/>
        public double ViewportWidth => _viewport.Width;

        /// <inheritdoc/>
        public double ViewportHeight => _viewport.Height;

        /// <inheritdoc/>
        protected override Size MeasureOverride(Size constraint)
        {
            Size size = base.MeasureOverride(constraint);

            // Make sure measurement is "at least" as big as the page.
            size.Width = Math.Max(size.Width, PageWidth);
            size.Height = Math.Max(size.Height, PageHeight);

            // Set the scroller extents.
            bool dirty = false;

            if (size != _extent)
            {
                _extent = size;
                dirty = true;
            }

            if (constraint != _viewport)
            {
                _viewport = constraint;
                dirty = true;
            }

            if (dirty)
            {
                ScrollOwner?.InvalidateScrollInfo();
            }

            // The returned size is never smaller than the page, so the scroll range always covers
            // the whole sheet. The scroll owner is only invalidated when the extent or viewport
            // actually changed.
            return _extent;
        }

        /// <summary>
        /// Hook method to enable adding extra smart guides
        /// </summary>
        /// <param name="horizontalGuides"></param>
        /// <param name="verticalGuides"></param>
        /// <param name="bSort">whether the resulting vertical and horizontal guides need to be sorted</param>
        /// <remarks>The derived class calls this parent hook </remarks>
        protected override void AddSmartGuidesHook(List<double> horizontalGuides, List<double> verticalGuides, bool bSort)
        {
            // With either list null, nothing is added and nothing is sorted.
            if (horizontalGuides is null || verticalGuides is null) { return; }
            // Guides are added at both margin edges; Top + UsablePageHeight equals PageHeight -
            // Bottom.
            horizontalGuides.Add(PageMargin.Top);
            horizontalGuides.Add(PageMargin.Top + UsablePageHeight);

            verticalGuides.Add(PageMargin.Left);
            verticalGuides.Add(PageMargin.Left + UsablePageWidth);

            if (bSort)
            {
                // make sure the OnEligibleGuides API results in consistent intersections
                horizontalGuides.Sort();
                verticalGuides.Sort();
            }
        }

        /// <inheritdoc/>
        public void LineUp()
        {
            // Line scrolling moves by 10 units.
            SetVerticalOffset(this.VerticalOffset - 10);
        }

        /// <inheritdoc/>
        public void LineDown()
        {
            SetVerticalOffset(this.VerticalOffset + 10);
        }

        /// <inheritdoc/>
        public void LineLeft()
        {
            SetHorizontalOffset(this.HorizontalOffset - 10);
        }

        /// <inheritdoc/>
        public void LineRight()
        {
            SetHorizontalOffset(this.HorizontalOffset + 10);
        }

        /// <inheritdoc/>
        public void PageUp()
        {
            // Page scrolling moves by a full page dimension, not by the viewport size.
            SetVerticalOffset(this.VerticalOffset - this.PageHeight);
        }

        /// <inheritdoc/>
        public void PageDown()
        {
            SetVerticalOffset(this.VerticalOffset + this.PageHeight);
        }

        /// <inheritdoc/>
        public void PageLeft()
        {
            SetHorizontalOffset(this.HorizontalOffset - this.PageWidth);
        }

        /// <inheritdoc/>
        public void PageRight()
        {
            SetHorizontalOffset(this.HorizontalOffset + this.PageWidth);
        }

        /// <inheritdoc/>
        public void MouseWheelUp()
        {
            SetVerticalOffset(VerticalOffset - MouseWheelInc);
        }

        /// <inheritdoc/>
        public void MouseWheelDown()
        {
            SetVerticalOffset(VerticalOffset + MouseWheelInc);
        }

        /// <inheritdoc/>
        public void MouseWheelLeft()
        {
            SetHorizontalOffset(HorizontalOffset - MouseWheelInc);
        }

        /// <inheritdoc/>
        public void MouseWheelRight()
        {
            SetHorizontalOffset(HorizontalOffset + MouseWheelInc);
        }

        /// <inheritdoc/>
        public void SetHorizontalOffset(double offset)
        {
            // A negative offset, or content that fits inside the viewport, resets the offset to 0.
            if (offset < 0 || ScrollOwner.ViewportWidth >= ScrollOwner.ExtentWidth)
            {
                offset = 0;
            }
            _offset.X = offset;
            ScrollOwner.ScrollToHorizontalOffset(offset);
            ScrollOwner?.InvalidateScrollInfo();
        }

        /// <inheritdoc/>
        public void SetVerticalOffset(double offset)
        {
            if (offset < 0 || ScrollOwner.ViewportHeight >= ScrollOwner.ExtentHeight)
            {
                offset = 0;
            }
            _offset.Y = offset;
            ScrollOwner.ScrollToVerticalOffset(offset);
            ScrollOwner?.InvalidateScrollInfo();
        }

        /// <inheritdoc/>
        public Rect MakeVisible(Visual visual, Rect rectangle)
        {
            if (rectangle.IsEmpty || visual == null || visual == this)
            {
                return Rect.Empty;
            }

            var viewport = new Rect(this.ScrollOwner.HorizontalOffset, this.ScrollOwner.VerticalOffset, this.ScrollOwner.ViewportWidth, this.ScrollOwner.ViewportHeight);
            // The target comes in the visual's own space; the viewport is in zoomed canvas pixels.
            rectangle = LayoutTransform.TransformBounds(visual.TransformToAncestor(this).TransformBounds(rectangle));
            // The target grows by 5 on every side, so it does not end up flush with the viewport
            // edge. The inflated rectangle is what gets returned.
            rectangle.Inflate(5, 5);

            // Scrolling only happens on an axis where the inflated target is smaller than the
            // viewport.
            if (rectangle.Width < viewport.Width)
            {
                if (rectangle.Left < viewport.Left)
                {
                    this.SetHorizontalOffset(rectangle.Left);
                }
                else if (rectangle.Right > viewport.Right)
                {
                    this.SetHorizontalOffset(rectangle.Right - viewport.Width);
                }
            }

            if (rectangle.Height < viewport.Height)
            {
                if (rectangle.Top < viewport.Top)
                {
                    this.SetVerticalOffset(rectangle.Top);
                }
                else if (rectangle.Bottom > viewport.Bottom)
                {
                    this.SetVerticalOffset(rectangle.Bottom - viewport.Height);
                }
            }

            return rectangle;
        }
        #endregion

        #region IControlFrameHost Members

        /// <summary>
        /// Remove all selected items from the collection
        /// </summary>
        /// <returns>True if the collection was deleted; otherwise false</returns>
        public bool RemoveSelectedItems()
        {
            return RemoveAllItems(onlySelectedItems: true);
        }

        /// <summary>
        /// Remove all items from the collection.
        /// </summary>
        /// <returns>True if the collection was deleted; otherwise false</returns>
        public bool RemoveAllItems()
        {
            return RemoveAllItems(onlySelectedItems: false);
        }

        /// <summary>
        /// Remove items specified by the flag on the collection
        /// </summary>
        /// <param name="onlySelectedItems">true: only remove selected item; false: remove all items</param>
        /// <returns>True if the collection was deleted; otherwise false</returns>
        public bool RemoveAllItems(bool onlySelectedItems)
        {
            bool bItemDeleted = false;

            var itemsToRemove = new List<DesignerItem>();
            // Items are collected first and removed afterwards, because RemoveItem changes
            // Children. The backward walk takes the topmost items first.
            for (int i = Children.Count - 1; i >= 0; i--)
            {
                if (Children[i] is DesignerItem item)
                {
                    if (!onlySelectedItems || item.IsSelected)
                    {
                        itemsToRemove.Add(item);
                    }
                }
            }

            foreach (var itemToRemove in itemsToRemove)
            {
                RemoveItem(itemToRemove, dispose: true);
                bItemDeleted = true;
            }

            // Returns true when at least one item was removed.
            return bItemDeleted;
        }

        /// <inheritdoc/>
        public override void AddDesignerItem(DesignerItem newItem, Point position, int itemIndex = -1)
        {
            base.AddDesignerItem(newItem, position, itemIndex);

            if (newItem != null)
            {
                // This subscription is what raises FrameAngleChanged. RemoveItem detaches it
                // again.
                newItem.PropertyChanged += DesignerItemPropertyChanged;
            }

            if (!(newItem?.Content is IFrame content))
            {
                return;
            }

            // An IFrame gets a back-reference to the DesignerItem hosting it.
            content.HostingDesignerItem = newItem;
        }

        /// <summary>
        /// Remove the specified item from the page.
        /// </summary>
        /// <param name="item">Item to remove.</param>
        /// <param name="dispose"><c>True</c> to dispose of the item after removing it.</param>
        public void RemoveItem(DesignerItem item, bool dispose)
        {
            if (item != null)
            {
                // The handler is detached before removal. A null item is still passed on to
                // RemoveDesignerItem.
                item.PropertyChanged -= DesignerItemPropertyChanged;
            }

            RemoveDesignerItem(item);

            if (dispose && item != null)
            {
                item.Destroy();
                item = null;
            }
        }

        #endregion

        #region PagePanelHelpers

        /// <summary>
        /// Handles the SelectAll event by selecting all children
        /// </summary>
        public void SelectAll()
        {
            foreach (var designerItem in Children.OfType<DesignerItem>())
            {
                AddDesignerItemToSelection(designerItem);
            }
        }

        /// <inheritdoc/>
        public double FindAlignmentLineForPage(SnapDirection direction)
        {
            // Any direction not listed below yields NaN.
            double position = double.NaN;
            switch (direction)
            {
                case SnapDirection.Left:
                    position = PageMargin.Left;
                    break;

                case SnapDirection.Right:
                    position = PageWidth - PageMargin.Right;
                    break;

                case SnapDirection.Top:
                    position = PageMargin.Top;
                    break;

                case SnapDirection.Bottom:
                    position = PageHeight - PageMargin.Bottom;
                    break;

                case SnapDirection.PageCenter:
                    // This is the centre of the usable area, not of the paper. Width 800 with
                    // margins 40 and 20 gives 40 + 740 / 2 = 410, against a paper centre of 400.
                    position = PageMargin.Left + (UsablePageWidth / 2.0);
                    break;

                case SnapDirection.PageMiddle:
                    position = PageMargin.Top + (UsablePageHeight / 2.0);
                    break;
            }

            return position;
        }

        /// <summary>
        /// Snap the selected items to the Left page margin
        /// </summary>
        public void SnapToLeftPageMargin()
        {
            SnapToPage(this.SetItemLeft, this.AlignLeftItemXPosition, SnapDirection.Left);
        }

        /// <summary>
        /// Snap the selected items to the Top page margin
        /// </summary>
        public void SnapToTopPageMargin()
        {
            SnapToPage(this.SetItemTop, this.AlignTopItemYPosition, SnapDirection.Top);
        }

        /// <summary>
        /// Snap the selected items to the Right page margin
        /// </summary>
        public void SnapToRightPageMargin()
        {
            SnapToPage(this.SetItemLeft, this.AlignRightItemXPosition, SnapDirection.Right);
        }

        /// <summary>
        /// Snap the selected items to the Bottom page margin
        /// </summary>
        public void SnapToBottomPageMargin()
        {
            SnapToPage(this.SetItemTop, this.AlignBottomItemYPosition, SnapDirection.Bottom);
        }

        /// <summary>
        /// Snap the selected items to the center of the Page
        /// </summary>
        public void SnapToPageCenter()
        {
            SnapToPage(this.SetItemLeft, this.AlignCenterItemXPosition, SnapDirection.PageCenter);
        }

        /// <summary>
        /// Snap the selected items to the middle of the Page
        /// </summary>
        public void SnapToPageMiddle()
        {
            SnapToPage(this.SetItemTop, this.AlignMiddleItemYPosition, SnapDirection.PageMiddle);
        }

        /// <summary>
        /// Snap the selected items to the page
        /// </summary>
        /// <param name="setItemDirectionFn">The function used to set the item's left or top position</param>
        /// <param name="posFn">The function used to get the position to move the selected item's</param>
        /// <param name="direction">Specifies what we should align to.</param>
        private void SnapToPage(Action<DesignerItem, double> setItemDirectionFn, Func<DesignerItem, double, double> posFn, SnapDirection direction)
        {
            double alignment = FindAlignmentLineForPage(direction);
            // The changing events are raised once, before any item moves, so listeners still see
            // the old positions.
            _ = RaisePropertyChangingEventsForSelection(DesignerCanvasPropertyChangingType.Position);
            foreach (var item in SelectedItems)
            {
                // Selected entries that do not resolve to a DesignerItem are skipped.
                var designerItem = FindDesignerItem(item as DependencyObject);
                if (designerItem != null)
                {
                    setItemDirectionFn(designerItem, posFn(designerItem, alignment));
                }
            }
        }

        /// <summary>
        /// Compare the positions of two DesignerItems by the position of their centers.
        /// </summary>
        /// <param name="item1">First item to compare.</param>
        /// <param name="item2">Second item to compare.</param>
        /// <param name="distributeHow">Compare horizontal or vertical.</param>
        /// <returns>0: At same position. +1: item1 after item2. -1: item1 before item2.</returns>
        private int CompareDesignerItemsByCenter(DesignerItem item1, DesignerItem item2, DistributeHow distributeHow)
        {
            // Null items sort before non-null ones, and two nulls compare equal.
            if (item1 == null)
            {
                if (item2 == null)
                {
                    return 0; // equal to each other
                }
                else
                {
                    return -1; // item1 before item2
                }
            }
            else if (item2 == null)
            {
                return 1; // item1 after item2
            }

            // Get item top left.
            GetItemPosition(item1, out double item1x, out double item1y);
            GetItemPosition(item2, out double item2x, out double item2y);

            // Calculate center point.
            double item1Position;
            double item2Position;
            if (distributeHow == DistributeHow.Horizontal)
            {
                // The centres use the unrotated ActualWidth and ActualHeight.
                item1Position = item1x + (item1.ActualWidth / 2.0);
                item2Position = item2x + (item2.ActualWidth / 2.0);
            }
            else
            {
                item1Position = item1y + (item1.ActualHeight / 2.0);
                item2Position = item2y + (item2.ActualHeight / 2.0);
            }

            return item1Position.CompareTo(item2Position);
        }

        /// <summary>
        /// Compare the horizontal position of two DesignerItems by the position of their centers.
        /// </summary>
        /// <param name="item1">First item to compare.</param>
        /// <param name="item2">Second item to compare.</param>
        /// <returns>0: At same position. +1: item1 after item2. -1: item1 before item2.</returns>
        private int CompareDesignerItemsByCenterX(DesignerItem item1, DesignerItem item2)
        {
            return CompareDesignerItemsByCenter(item1, item2, DistributeHow.Horizontal);
        }

        /// <summary>
        /// Compare the vertical position of two DesignerItems by the position of their centers.
        /// </summary>
        /// <param name="item1">First item to compare.</param>
        /// <param name="item2">Second item to compare.</param>
        /// <returns>0: At same position. +1: item1 after item2. -1: item1 before item2.</returns>
        private int CompareDesignerItemsByCenterY(DesignerItem item1, DesignerItem item2)
        {
            return CompareDesignerItemsByCenter(item1, item2, DistributeHow.Vertical);
        }

        /// <summary>
        /// Add up the total of the item sizes (not spacing between). Does NOT consider any rotation of the items.
        /// </summary>
        /// <returns>Horizontal and vertical size.</returns>
        private Size GetSelectionSize()
        {
            Size selSize = new Size();

            foreach (var item in SelectedItems)
            {
                if (item is DependencyObject dObject)
                {
                    DesignerItem designerItem = FindDesignerItem(dObject);
                    if (designerItem != null && GetDesignerItemMBR(designerItem, out Rect itemRect))
                    {
                        selSize.Width += itemRect.Width;
                        selSize.Height += itemRect.Height;
                    }
                }
            }

            return selSize;
        }

        /// <summary>
        /// Evenly distribute items either across the page (if distributeTo specifies some kind of page) or
        /// within the bounding box of the current selection.
        /// </summary>
        /// <param name="distributeHow">Distribute horizontally or vertically.</param>
        /// <param name="distributeTo">Full page or only within selection.</param>
        public void DistributeSelectedItems(DistributeHow distributeHow, DistibuteTo distributeTo)
        {
            if (SelectedItems.Count <= 1)
            {
                return; // nothing to do
            }

            // The changing events are raised for the whole selection before any of the early
            // returns below, so they fire even when nothing ends up moving.
            RaisePropertyChangingEventsForSelection(DesignerCanvasPropertyChangingType.Position);

            // Create a bounding rect of the area in which distribution should occur:
            //    X/Y is left/top of start first frame.
            //    Width/Height is from left/top of first to left/top of last.
            //    Distance to distribute across is Width/Height minus the total width/height of all frames
            Rect distRect;
            if (distributeTo == DistibuteTo.Page)
            {
                // Distribute across entire page.
                distRect = new Rect(PageMargin.Left, PageMargin.Top, UsablePageWidth, UsablePageHeight);
            }
            else
            {
                // Distribute to extent of selection.
                distRect = GetSelectionBoundingRect() ?? default;
            }

            if (distRect.IsEmpty)
            {
                return; // nothing to do
            }

            // Get total size of all the selected items.
            Size totalSize = GetSelectionSize();
            // The total only counts selected items that resolve to a DesignerItem with an MBR.
            if (totalSize.IsEmpty)
            {
                return; // no way to do this!
            }

            // Order the designer items for distribution
            var items = SelectedItems.Cast<DesignerItem>().OrderBy(x => Children.IndexOf(x)).ToList();
            if (items.Count <= 1)
            {
                return; // more nothing to do
            }

            // Current distribution positiion and gap between item i and item i+1
            Point currentPoint = default;
            // The selection is ordered by item centre, not by z-order. Each item is placed at
            // currentPoint, which then moves on by that item's size plus one gap.
            Point delta = default;

            // Set up start position and delta depending on distribution method
            if (distributeHow == DistributeHow.Horizontal)
            {
                // Start at left of designer canvas.
                items.Sort(CompareDesignerItemsByCenterX);
                currentPoint.X = distRect.X;

                // Calculate initial horizontal gap between items. Make sure we're not using deltaX to spread
                // frames out across the bounding box and it isn't big enough.
                delta.X = distRect.Width - totalSize.Width;

                // In selection mode the outer items keep their places and only the inner gaps
                // change. Example: a 700 wide selection holding three items 100 wide leaves 400
                // free, giving gaps of 400 / 2 = 200 and lefts at x, x+300 and x+600. With two
                // items the free space is not divided, so the second item lands back at its own
                // left.
                if (distributeTo == DistibuteTo.Page)
                {
                    // In page mode there is also a gap before the first and after the last item.
                    // Example: usable width 700 with three items 100 wide leaves 400 free, 400 / 4
                    // = 100, so the lefts are margin+100, margin+300 and margin+500.
                    delta.X /= (items.Count + 1); // page edge/first item, item/item, last item/page edge
                    currentPoint.X += delta.X; // nothing to move at left edge
                }
                else if (items.Count > 2)
                {
                    // Distribute across extent of selection. There is no change for 2 items as first and last are unchanged.
                    // Adjust gap calculation.
                    delta.X /= (items.Count - 1); // first item/item, item/item, item/last item
                }
            }
            else
            {
                // Assume vertical.
                Debug.Assert(distributeHow == DistributeHow.Vertical);

                // Start at top of designer canvas.
                items.Sort(CompareDesignerItemsByCenterY);
                currentPoint.Y = distRect.Y;

                // Calculate initial vertical gap between items. Make sure we're not using deltaY to spread
                // frames out across the bounding box and it isn't big enough.
                delta.Y = distRect.Height - totalSize.Height;

                if (distributeTo == DistibuteTo.Page)
                {
                    delta.Y /= (items.Count + 1);
                    currentPoint.Y += delta.Y; // nothing to move at top edge
                }
                else if (items.Count > 2)
                {
                    delta.Y /= (items.Count - 1);
                }
            }

            // Move each selected item
            foreach (var di in items)
            {
                // An item without an MBR is not moved and does not advance currentPoint, so the
                // items after it close up.
                if (GetDesignerItemMBR(di, out Rect itemRect))
                {
                    // The offset is worked out from the MBR edge but applied to the item position.
                    // This keeps whatever distance separates the MBR from the position, for
                    // instance for a rotated item.
                    GetItemPosition(di, out double oldX, out double oldY);

                    if (distributeHow == DistributeHow.Horizontal)
                    {
                        // Set horizontal position
                        double deltaX = currentPoint.X - itemRect.X; // movement from current position
                        currentPoint.X += itemRect.Width + delta.X; // current on to the next frame
                        SetItemPosition(di, oldX + deltaX, oldY);
                    }
                    else
                    {
                        // Set vertical position
                        double deltaY = currentPoint.Y - itemRect.Y; // movement from current position
                        currentPoint.Y += itemRect.Height + delta.Y; // current on to the next frame
                        SetItemPosition(di, oldX, oldY + deltaY);
                    }
                }
            }
        }
        #endregion PagePanelHelpers

        #region Cursor

        private void RestoreOverrideCursor()
        {
            // A null saved cursor leaves the current override in place.
            if (_savedOverrideCursor != null)
            {
                OverrideCursor = _savedOverrideCursor;
            }
        }

        /// <inheritdoc/>
        public Cursor OverrideCursor
        {
            // This reads the global Mouse.OverrideCursor, which anything else in the process may
            // have set.
            get
            {
                return Mouse.OverrideCursor;
            }

            // The global override cursor is only changed while the pointer is over the canvas.
            // Otherwise the value is kept for OnMouseEnter to apply.
            set
            {
                if (IsMouseOver)
                {
                    Mouse.OverrideCursor = value;
                }
                else
                {
                    _savedOverrideCursor = value;
                }
            }
        }

        /// <summary>
        /// Save the override cursor.
        /// </summary>
        public void SaveOverrideCursor()
        {
            // The global cursor is cleared only once the pointer has left, so the canvas cursor
            // does not follow the mouse outside.
            if (OverrideCursor != null)
            {
                _savedOverrideCursor = OverrideCursor;
                if (IsMouseOver == false)
                {
                    Mouse.OverrideCursor = null;
                }
            }
        }

        /// <inheritdoc/>
        public void ResetDefaultCursor()
        {
            // Both the global and the saved cursor are cleared, so a leave and re-enter cannot
            // bring the old cursor back.
            Mouse.OverrideCursor = null;
            _savedOverrideCursor = null; // added as part of fix 6705
        }

        /// <summary>
        /// Save the current override cursor, and reset the default cursor.
        /// </summary>
        /// <param name="e">Mouse event params.</param>
        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            SaveOverrideCursor();
        }

        /// <summary>
        /// Restore the previously saved override cursor.
        /// </summary>
        /// <param name="e">Params for mouse event.</param>
        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);
            RestoreOverrideCursor();
        }

        #endregion Cursor

        /// <summary>
        /// Recreate a guideline at the position held by the specified guideline adorner.
        /// </summary>
        /// <param name="adorner">Adorner describing the guideline.</param>
        public void RecreateGuideline(Adorner adorner)
        {
            // Adorners other than GuidelineAdorner are ignored. The unused coordinate is passed as
            // 0.
            if (adorner is GuidelineAdorner guidelineAdorner)
            {
                if (guidelineAdorner.Orientation == GuidelineOrientation.Horizontal)
                {
                    AddHorizontalGuideline(new Point(0, guidelineAdorner.ReferencePosition));
                }
                else
                {
                    AddVerticalGuideline(new Point(guidelineAdorner.ReferencePosition, 0));
                }
            }
        }

        /// <summary>
        /// Determine if the PropertyChanged message pertains to an IFrame designer item.
        /// </summary>
        /// <param name="sender">DesignerItem.</param>
        /// <param name="e">Property changed information.</param>
        private void DesignerItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // FrameAngleChanged is raised only for a rotation of an IFrame that reports CanRotate.
            if (e.PropertyName == "RotationAngle")
            {
                if (sender is DesignerItem node && node.Content is IFrame frame && frame.CanRotate)
                {
                    // Can rotate the map.
                    OnFrameAngleChanged(node);
                }
            }
        }

        /// <summary>
        /// Notify of changes to the frame angle for IFrame designer items.
        /// </summary>
        public event EventHandler<DesignerItem> FrameAngleChanged;

        /// <summary>
        /// Raise the FrameAngleChanged event.
        /// </summary>
        /// <param name="item">DesignerItem the change pertains to.</param>
        protected virtual void OnFrameAngleChanged(DesignerItem item)
        {
            FrameAngleChanged?.Invoke(this, item);
        }

        /// <summary>
        /// Raise the DesignerCanvasChanged event using Save
        /// </summary>
        public void RaiseCoreChanged()
        {
            RaiseDesignerCanvasChangedEvent(DesignerCanvasEventType.Save, this);
        }

        #region Clipboard operations

        /// <summary>
        /// Method to router the Cancel event to any iFrames that may be in edit mode
        /// </summary>
        public void CancelEdits()
        {
            // Only text frames are taken out of edit mode; other content is left alone.
            foreach (var tf in Children.OfType<DesignerItem>().Select(designerItem => designerItem.Content).OfType<TextFrameControl>())
            {
                tf.IsInEditMode = false;
            }
        }

        /// <summary>
        /// Notification that the layout is about to print or export. This is preventive medicine
        /// against scenarios where printing and exporting will be corrupted if operations are in
        /// a "broken" state. (For example, shape drawing has started but not ended properly.)
        /// </summary>
        public void OnLayoutPrintingOrExporting()
        {
            // Only interested in drawing canvas pass through here to fix 6681
            if (CanvasShape?.HandleInterruptedShapeDrawOperation(this) == true)
            {
                // The shape draw is ended only when the canvas shape reports an interrupted draw.
                // With no CanvasShape, nothing happens.
                CanvasShape.EndShapeDraw(this);
            }
        }

        /// <summary>
        /// Gets the position of a designer item.
        /// </summary>
        /// <param name="designerItem">Item whose position should be fetched.</param>
        /// <param name="x">X position of item.</param>
        /// <param name="y">Y position of item.</param>
        /// <inheritdoc/>
        public bool GetDesignerItemPosition(DesignerItem designerItem, out double x, out double y)
        {
            x = 0;
            y = 0;
            bool success = false;

            if (designerItem != null)
            {
                GetItemPosition(designerItem, out x, out y);
                // The position is returned in inches. With a null item the result is false and the
                // coordinates are 0.
                x = WpfHelper.WpfPixelsToInches(x);
                y = WpfHelper.WpfPixelsToInches(y);
                success = true;
            }

            return success;
        }

        #endregion
    }
}
