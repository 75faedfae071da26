// Stand-in for the host program's designer canvas framework (TeltaTro.MelsaNex.Controls), not the
// real host: only the members the layout library uses, with plain bodies.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using TeltaTro.MelsaNex.Base;
using TeltaTro.MelsaNex.Controllers;
using TeltaTro.MelsaNex.Controls.Layout;

namespace TeltaTro.MelsaNex.Controls
{
    using Geometry = System.Windows.Media.Geometry;

    public enum RotationAxisType { Center, TopLeft }

    public enum FrameContentChangedEventType { Normal, Clear }

    public class FrameContentChangedEventArgs : EventArgs
    {
        public FrameContentChangedEventArgs(FrameContentChangedEventType type) { Type = type; }
        public FrameContentChangedEventType Type { get; }
    }

    public delegate void FrameContentChangedEventHandler(object sender, FrameContentChangedEventArgs e);

    public enum DesignerCanvasPropertyChangingType { None, Position, Size, Content, Style, Rotation, StartRotate, ZIndex, ZIndexBringToFront, ZIndexSendToBack, BeginMoveToFront, BeginMoveToBack, TextStyle, Typing, AddTextFrame, RemoveContent, FillEmptyFrame, ReplaceContent, ReplaceFrameContent, ShapeDefaults, PropertyChanged }

    /// <summary>A frame on the designer canvas.</summary>
    public interface IFrame
    {
        string UniqueFrameId { get; }
        int NormalZIndex { get; set; }
        DesignerItem HostingDesignerItem { get; set; }
        bool CanRotate { get; }
        RotationAxisType RotationAxis { get; }
        bool CanRemoveContent { get; }
        string GetMbString(LayoutFrameProperties layoutFrameProperties);
        void Resize(double width, double height);
        bool Refresh();
        bool ClearContent();
        void NotifyContentRemoved();
        void UpdateWorkspaceVersion(LayoutFrameProperties layoutFrameProperties);
        void OnEnhancedRenderingChanged();
        void OnFrameControlPreviewMouseLeftButtonDown(MouseButtonEventArgs e);
    }

    /// <summary>A frame that shows a live window while active.</summary>
    public interface IActivatableFrame : IFrame
    {
        bool Active { get; set; }
        IntPtr FrameWin { get; }
        event FrameActivatingEventHandler Activating;
        event EventHandler Activated;
        void OnFrameControlPreviewMouseWheel(MouseWheelEventArgs e);
    }

    public interface ITextFrameControl : IFrame
    {
        string Text { get; set; }
        bool IsInEditMode { get; set; }
        TextAlignment TextAlignment { get; set; }
        LineSpacing LineSpacing { get; set; }
        double DefaultMinSize { get; }
        TextFrameAttributes GetTextStyle();
        void SetTextStyle(TextFrameAttributes textAttribs, bool fireEvent = false, int frameId = -1);
        double GetTextWidth();
    }

    public interface ISymbolFrameControl : IFrame
    {
        SymbolProperties Properties { get; set; }
        double SymbolWidth { get; set; }
        double SymbolHeight { get; set; }
        ISwatchDrawing SymbolDrawing { get; set; }
    }

    public interface IShapeFrameControl : IFrame
    {
        WpfPen GetShapeLineStyle();
        WpfBrush GetShapeBackgroundBrush();
    }

    /// <summary>A frame that an add-in draws.</summary>
    public interface IInternalAddInCustomFrame
    {
        double LayoutPageScale { get; set; }
        double XCoord { get; set; }
        double YCoord { get; set; }
        double FrameWidth { get; set; }
        double FrameHeight { get; set; }
        string BrushClause { get; set; }
        string PenBorderClause { get; set; }
        string FrameName { get; set; }
        int ZIndex { get; set; }
        bool PreserveAspect { get; set; }
    }

    /// <summary>A custom frame kept from a workspace whose add-in is not loaded: it shows its saved XPS drawing.</summary>
    public class NoAddInCustomFrame : IInternalAddInCustomFrame
    {
        public double LayoutPageScale { get; set; } = 1;
        public double XCoord { get; set; }
        public double YCoord { get; set; }
        public double FrameWidth { get; set; }
        public double FrameHeight { get; set; }
        public string BrushClause { get; set; }
        public string PenBorderClause { get; set; }
        public string FrameName { get; set; }
        public int ZIndex { get; set; }
        public bool PreserveAspect { get; set; }
        public string AddinMBXFileName { get; set; }
        public string SeriliazedFileName { get; set; }
        public string XpsDocumentPath { get; set; }

        /// <summary>The saved drawing; its document stays open while the frame shows it.</summary>
        private System.Windows.Xps.Packaging.XpsDocument _document;

        public System.Windows.Documents.IDocumentPaginatorSource GetInactiveContent()
        {
            if (!System.IO.File.Exists(XpsDocumentPath)) return null;
            _document?.Close();
            _document = new System.Windows.Xps.Packaging.XpsDocument(XpsDocumentPath, System.IO.FileAccess.Read);
            return _document.GetFixedDocumentSequence();
        }
    }

    public interface ICustomFrameControl : IFrame
    {
        double LayoutPageScale { get; set; }
        IInternalAddInCustomFrame InternalAddInFrame { get; }
    }

    public interface IActivatableCustomFrameControl : ICustomFrameControl
    {
    }

    /// <summary>Frame that hosts an add-in's custom frame.</summary>
    public class CustomFrameControl : BasicFrameControl, ICustomFrameControl
    {
        public CustomFrameControl(ILayoutController controller, IInternalAddInCustomFrame customFrame, double width, double height)
        {
            Controller = controller;
            InternalAddInFrame = customFrame;
            Width = WpfHelper.InchesToWpfPixels(width);
            Height = WpfHelper.InchesToWpfPixels(height);
        }

        public ILayoutController Controller { get; }
        public IInternalAddInCustomFrame InternalAddInFrame { get; }
        public double LayoutPageScale { get => InternalAddInFrame.LayoutPageScale; set => InternalAddInFrame.LayoutPageScale = value; }
        public string SeriliazedFileName { get; set; }
        public string XpsFileName { get; set; }
        public bool IsNoAddin { get; set; }

        public System.Windows.Documents.IDocumentPaginatorSource InactiveContent
        {
            get => Content as System.Windows.Documents.IDocumentPaginatorSource;
            set => Content = value == null ? null : new DocumentViewer { Document = value };
        }
    }

    public class ActivatableCustomFrameControl : CustomFrameControl, IActivatableCustomFrameControl
    {
        public ActivatableCustomFrameControl(ILayoutController controller, IInternalAddInCustomFrame customFrame, double width, double height)
            : base(controller, customFrame, width, height) { }
    }

    public class FrameActivatingEventArgs : CancelEventArgs
    {
        public FrameActivatingEventArgs(bool activating) { Activating = activating; }
        public bool Activating { get; }
    }

    public delegate void FrameActivatingEventHandler(object sender, FrameActivatingEventArgs e);

    /// <summary>Content control of a frame on the designer canvas.</summary>
    public class BasicFrameControl : UserControl, IFrame, INotifyPropertyChanged
    {
        public string UniqueFrameId { get; } = Guid.NewGuid().ToString();
        public int NormalZIndex { get; set; }
        public DesignerItem HostingDesignerItem { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        public virtual void NotifyContentRemoved() { }
        public virtual bool CanPerformUndoRedo() => false;
        public virtual void PerformUndo() { }
        public virtual void PerformRedo() { }
        public virtual bool CanRotate => false;
        public virtual bool IsEmpty => false;
        public virtual RotationAxisType RotationAxis => RotationAxisType.Center;
        public virtual bool Refresh() => true;
        public virtual bool ClearContent() => false;
        public virtual bool CanRemoveContent => true;
        public virtual void OnFrameControlPreviewMouseLeftButtonDown(MouseButtonEventArgs e) { }
        public virtual void OnFrameControlPreviewMouseWheel(MouseWheelEventArgs e) { }
        public virtual string GetMbString(LayoutFrameProperties layoutFrameProperties) => string.Empty;
        public virtual void Resize(double width, double height) { Width = width; Height = height; }
        public virtual void UpdateWorkspaceVersion(LayoutFrameProperties layoutFrameProperties) { }
        public virtual void OnEnhancedRenderingChanged() { }
    }

    public enum DesignerCanvasEventType
    {
        None, Save, ItemMoved, ItemResized, ItemDoubleClick, ItemSelected, SelectionChanged, InitLayouts, AddEmptyFrame, CloseContextMenu, ZoomApplied, LayoutThumbnailChanged,
        MoveStarted, MoveEnded, EndMove, PositionChangeStarted, PositionChangeEnded, SizeChanging, SizeChangeEnded, EndResize, EndRotate,
        LegendHeightChanging, LegendHeightChangeEnded, PropertiesChanging, PropertiesChanged, PropertiesChangeEnded, PropertiesChangeCancelled,
        MouseMoveEvent, SelectArea, SelectPoint, ShapePointMove, ShapePointInsert
    }

    public class DesignerCanvasEventArgs : RoutedEventArgs
    {
        public DesignerCanvasEventArgs(RoutedEvent routedEvent, object source, DesignerCanvasEventType eventType) : base(routedEvent, source) { EventType = eventType; }
        public DesignerCanvasEventType EventType { get; }
        public DesignerCanvasPropertyChangingType PropertyChangingType { get; set; }
        public Point ClickedPoint { get; set; }
        public Rect ZoomRect { get; set; }
    }

    public class DesignerItemResizedEventArgs : DesignerCanvasEventArgs
    {
        public DesignerItemResizedEventArgs(RoutedEvent routedEvent, DesignerItem item, Size newSize) : base(routedEvent, item, DesignerCanvasEventType.ItemResized)
        {
            Item = item;
            NewSize = newSize;
        }

        public DesignerItem Item { get; }
        public Size NewSize { get; }
    }

    /// <summary>Item of the designer canvas that hosts one frame control as its content.</summary>
    public class DesignerItem : ContentControl, ISelectable, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        public bool IsDragDisabled { get; set; }
        public void SaveCurrentSize() { PreResizeSize = new Size(ActualWidth, ActualHeight); }
        public void Reset() { RotationAngle = 0; }
        public void Destroy() { Content = null; }
        public void ShowBorder(bool show) { BorderThickness = new Thickness(show ? 1 : 0); }
        public void OnEdgeModeChanged(EdgeMode edgeMode) { FrameStyleEdgeMode = edgeMode; RenderOptions.SetEdgeMode(this, edgeMode); }
        public void SetContainerHeight(double height) { Height = height; }
        public void SetContainerWidth(double width) { Width = width; }
        public bool GetBorderPen(out WpfPen wpfPen) { wpfPen = BorderPen; return wpfPen != null; }

        /// <summary>The item's size in inches.</summary>
        public bool GetDesignerItemSize(out double width, out double height)
        {
            GetItemPixelSize(out width, out height);
            width = width.WpfPixelsToInches();
            height = height.WpfPixelsToInches();
            return true;
        }

        /// <summary>The item's size in WPF pixels.</summary>
        public bool GetItemPixelSize(out double width, out double height)
        {
            width = double.IsNaN(Width) ? ActualWidth : Width;
            height = double.IsNaN(Height) ? ActualHeight : Height;
            return true;
        }

        public static readonly RoutedEvent DesignerItemChangedEvent =
            EventManager.RegisterRoutedEvent("DesignerItemChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(DesignerItem));

        public bool IsDragHidden { get; set; }
        public bool IsSelected { get; set; }
        public static readonly DependencyProperty ItemNameProperty = DependencyProperty.Register("ItemName", typeof(string), typeof(DesignerItem));
        public string ItemName { get => (string)GetValue(ItemNameProperty); set => SetValue(ItemNameProperty, value); }
        public Dictionary<string, string> Metadata { get; set; } = new Dictionary<string, string>();
        private double _rotationAngle;
        public double RotationAngle
        {
            get => _rotationAngle;
            set { _rotationAngle = value; RenderTransformOrigin = new Point(0.5, 0.5); RenderTransform = new RotateTransform(value); OnPropertyChanged("RotationAngle"); }
        }
        public bool EnableResizing { get; set; }
        public bool CanDisableDrag { get; set; }
        public EdgeMode FrameStyleEdgeMode { get; set; }
        public WpfBrush BackgroundBrush { get; set; }
        public WpfPen BorderPen { get; set; }

        /// <summary>Height over width kept while resizing; null lets them vary independently.</summary>
        public double? AspectRatio { get; set; }

        /// <summary>Size before the resize in progress.</summary>
        public Size PreResizeSize { get; set; }

        public void RaiseResizeEvent() => RaiseEvent(new DesignerItemResizedEventArgs(DesignerItemChangedEvent, this, new Size(Width, Height)));
    }

    /// <summary>Something the designer canvas can select.</summary>
    public interface ISelectable
    {
        bool IsSelected { get; set; }
    }

    public enum GuidelineOrientation { Horizontal, Vertical }

    /// <summary>Adorner that draws one guideline at a position across the canvas.</summary>
    public class GuidelineAdorner : System.Windows.Documents.Adorner
    {
        public GuidelineAdorner(UIElement canvas, GuidelineOrientation orientation, double referencePosition) : base(canvas)
        {
            Orientation = orientation;
            ReferencePosition = referencePosition;
        }

        public GuidelineOrientation Orientation { get; }
        public double ReferencePosition { get; }

        protected override void OnRender(DrawingContext drawingContext)
        {
            var size = AdornedElement.RenderSize;
            var pen = new Pen(new SolidColorBrush((AdornedElement as DesignerCanvas)?.GuidelineColor ?? Colors.Blue), 1);
            if (Orientation == GuidelineOrientation.Horizontal)
                drawingContext.DrawLine(pen, new Point(0, ReferencePosition), new Point(size.Width, ReferencePosition));
            else
                drawingContext.DrawLine(pen, new Point(ReferencePosition, 0), new Point(ReferencePosition, size.Height));
        }
    }

    /// <summary>The guidelines of a canvas: positions in WPF pixels.</summary>
    public class GuidelineSet
    {
        public List<double> Horizontal { get; } = new List<double>();
        public List<double> Vertical { get; } = new List<double>();
        public bool HasHorizontalGuidelines => Horizontal.Count > 0;
        public bool HasVerticalGuidelines => Vertical.Count > 0;
        public bool IsEmpty => !HasHorizontalGuidelines && !HasVerticalGuidelines;
    }

    /// <summary>Snapping of positions to a grid that starts at Origin.</summary>
    public class SnapEngine
    {
        public Point Origin { get; set; }
        public double Increment { get; set; } = 12;
    }

    public static class InputUtility
    {
        public static bool IsAltPressed => (Keyboard.Modifiers & ModifierKeys.Alt) != 0;
    }

    public delegate void ShapeAddedEventHandler(CanvasShape canvasShape, EventArgs e);

    /// <summary>Canvas of the designer that holds the designer items.</summary>
    public class DesignerCanvas : Canvas, IDisposable
    {
        public enum Tool { None, Select, Pan, ZoomIn, ZoomOut }

        public DesignerCanvas()
        {
            AddHorizontalGuideLineCommand = new RelayCommand(o => AddHorizontalGuideline(o as Point? ?? _menuPoint));
            AddVerticalGuideLineCommand = new RelayCommand(o => AddVerticalGuideline(o as Point? ?? _menuPoint));
            RemoveAllGuideLinesCommand = new RelayCommand(RemoveAllGuideLines);
            ShowOrHideGuideLinesCommand = new RelayCommand(o => ShowHideGuideLines(o as bool? ?? !GuidelinesAreVisible));
            // Changes that the items raise reach the canvas's listeners.
            AddHandler(DesignerItem.DesignerItemChangedEvent, new RoutedEventHandler((s, e) => DesignerCanvasChanged?.Invoke(this, (DesignerCanvasEventArgs)e)));
        }

        /// <summary>Where the button went down for a drag in progress (a drawn shape, a zoom marquee, a pan, or a move or resize of items).</summary>
        private Point? _pressPoint;

        /// <summary>The last right-click, where the canvas's menu opens; a guideline added without a point goes there.</summary>
        private Point _menuPoint;

        /// <summary>The item pressed for a move or resize; the selected items' bounds once the drag has started.</summary>
        private DesignerItem _dragItem;
        private Dictionary<DesignerItem, Rect> _dragStart;
        private bool _resizing;
        private readonly List<double> _horizontalGuides = new List<double>(), _verticalGuides = new List<double>();

        /// <summary>Size of the corner that resizes an item, and distance at which a position snaps to a smart guide, in WPF pixels.</summary>
        private const double ResizeCornerSize = 8, SmartGuideSnapDistance = 5;

        /// <summary>A press takes keyboard focus when focus is outside the canvas or on an element of it that is not under the mouse; the right button marks the menu point; the middle button starts a pan.</summary>
        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseDown(e);
            if (!IsKeyboardFocusWithin || !(Keyboard.FocusedElement is UIElement focused && focused.IsMouseOver)) Focus();
            if (e.ChangedButton == MouseButton.Right) _menuPoint = e.GetPosition(this);
            if (e.ChangedButton != MouseButton.Middle || !IsPanMode) return;
            PanStartPoint = e.GetPosition(this);
            _pressPoint = PanStartPoint;
            CaptureMouse();
        }

        protected override void OnPreviewMouseUp(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseUp(e);
            if (e.ChangedButton != MouseButton.Middle || _pressPoint == null) return;
            _pressPoint = null;
            ReleaseMouseCapture();
        }

        /// <summary>
        /// In draw mode a press starts the armed shape (polylines and polygons take a point per click and end on a double click);
        /// the zoom and pan tools start a click or drag. Otherwise a click selects the item under the mouse (Ctrl adds or removes it),
        /// a double click raises ItemDoubleClick, and a click on the page clears the selection; a press on a selected item that may be
        /// dragged starts a move (not while a text is edited), or a resize from its bottom-right corner.
        /// </summary>
        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonDown(e);
            var point = e.GetPosition(this);
            if (DrawModeOn && !SymbolMode && CanvasShape?.HasShape == true)
            {
                e.Handled = true;
                if (CanvasShape is CanvasPolylineShape polyline && !(polyline is CanvasLineShape))
                {
                    polyline.DrawingCanvas = this;
                    if (e.ClickCount == 2) polyline.HandleKeyOperationsOnShape(Key.Enter);
                    else { polyline.Points.Add(point); polyline.ShapeDrawOption = ShapeDrawOptions.Drawing; }
                    return;
                }
                IsDrawing = true;
                CanvasShape.ShapeDrawOption = ShapeDrawOptions.Drawing;
            }
            else if (IsZoomMode || IsPanMode)
            {
                if (IsPanMode) PanStartPoint = point;
            }
            else
            {
                _pressPoint = null;
                _dragItem = null;
                _dragStart = null;
                var item = FindDesignerItem(e.OriginalSource as DependencyObject) ?? SelectedItems.OfType<DesignerItem>().FirstOrDefault(i => ItemBounds(i).Contains(point));
                if (item == null) ClearDesignerItemSelection();
                else if ((Keyboard.Modifiers & ModifierKeys.Control) != 0)
                {
                    if (item.IsSelected) RemoveDesignerItemFromSelection(item);
                    else AddDesignerItemToSelection(item);
                }
                else if (!item.IsSelected) SetDesignerItemSelection(item);
                if (item != null && e.ClickCount == 2) RaiseDesignerCanvasChangedEvent(DesignerCanvasEventType.ItemDoubleClick, item);
                if (item == null || e.ClickCount != 1 || !item.IsSelected || item.IsDragDisabled || Keyboard.FocusedElement is TextBox) return;
                var bounds = ItemBounds(item);
                _dragItem = item;
                _resizing = item.EnableResizing && point.X >= bounds.Right - ResizeCornerSize && point.Y >= bounds.Bottom - ResizeCornerSize;
                _pressPoint = point;
                return;
            }
            _pressPoint = point;
            CaptureMouse();
        }

        /// <summary>While pressed, a pan raises MouseMoveEvent, a drawn shape follows the mouse, and pressed items move or resize.</summary>
        protected override void OnPreviewMouseMove(MouseEventArgs e)
        {
            base.OnPreviewMouseMove(e);
            if (_pressPoint == null || (e.LeftButton != MouseButtonState.Pressed && e.MiddleButton != MouseButtonState.Pressed)) return;
            var point = e.GetPosition(this);
            if (IsDrawing) DrawShapeTo(point);
            else if (IsPanMode) RaiseCanvasEvent(DesignerCanvasEventType.MouseMoveEvent, this, clickedPoint: point);
            else if (_dragItem != null) DragItemTo(point);
        }

        /// <summary>
        /// Past the drag distance, the change group opens (one undo entry per drag). A resize sets the pressed item's size (keeping
        /// its aspect ratio) and raises ItemResized; a move shifts every selected item, the pressed one's left and top snapped to
        /// the grid and to the smart guides, and raises ItemMoved.
        /// </summary>
        private void DragItemTo(Point point)
        {
            var delta = point - _pressPoint.Value;
            if (_dragStart == null)
            {
                if (Math.Abs(delta.X) < SystemParameters.MinimumHorizontalDragDistance && Math.Abs(delta.Y) < SystemParameters.MinimumVerticalDragDistance) return;
                RaisePropertyChangingEventsForSelection(_resizing ? DesignerCanvasPropertyChangingType.Size : DesignerCanvasPropertyChangingType.Position);
                _dragStart = SelectedItems.OfType<DesignerItem>().ToDictionary(i => i, ItemBounds);
                _horizontalGuides.Clear();
                _verticalGuides.Clear();
                if (SmartGuidesEnabled) AddSmartGuidesHook(_horizontalGuides, _verticalGuides, true);
                Mouse.Capture(this, CaptureMode.SubTree);
            }
            if (!_dragStart.TryGetValue(_dragItem, out var start)) return;
            if (_resizing)
            {
                var width = Math.Max(1, start.Width + delta.X);
                _dragItem.SaveCurrentSize();
                _dragItem.Width = width;
                _dragItem.Height = _dragItem.AspectRatio.HasValue ? width * _dragItem.AspectRatio.Value : Math.Max(1, start.Height + delta.Y);
                _dragItem.UpdateLayout();
                _dragItem.RaiseResizeEvent();
                return;
            }
            var dx = Snap(start.Left + delta.X, SnapEngine.Origin.X, _verticalGuides) - start.Left;
            var dy = Snap(start.Top + delta.Y, SnapEngine.Origin.Y, _horizontalGuides) - start.Top;
            foreach (var pair in _dragStart) SetItemPosition(pair.Key, pair.Value.Left + dx, pair.Value.Top + dy);
            RaiseDesignerCanvasChangedEvent(DesignerCanvasEventType.ItemMoved, _dragItem);
        }

        /// <summary>A position on the grid (when snapping to it), then on the nearest smart guide within reach.</summary>
        private double Snap(double position, double origin, List<double> guides)
        {
            if (SnapToGridEnabled && SnapEngine.Increment > 0) position = origin + Math.Round((position - origin) / SnapEngine.Increment) * SnapEngine.Increment;
            var near = guides.Where(g => Math.Abs(g - position) <= SmartGuideSnapDistance).OrderBy(g => Math.Abs(g - position));
            return near.Any() ? near.First() : position;
        }

        /// <summary>Position and size of an item on the canvas, without rotation.</summary>
        private Rect ItemBounds(DesignerItem item)
        {
            GetItemPosition(item, out var x, out var y);
            item.GetItemPixelSize(out var width, out var height);
            return new Rect(x, y, width, height);
        }

        /// <summary>The release ends a drawn shape, gives a zoom tool its point (a click) or its rectangle (a drag), or ends a move or resize.</summary>
        protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonUp(e);
            if (_pressPoint == null) return;
            var start = _pressPoint.Value;
            var point = e.GetPosition(this);
            _pressPoint = null;
            ReleaseMouseCapture();
            if (IsDrawing)
            {
                DrawShapeTo(point);
                EndShape(CanvasShape);
            }
            else if (IsZoomMode)
            {
                if (Math.Abs(point.X - start.X) < SystemParameters.MinimumHorizontalDragDistance && Math.Abs(point.Y - start.Y) < SystemParameters.MinimumVerticalDragDistance)
                    RaiseCanvasEvent(DesignerCanvasEventType.SelectPoint, this, clickedPoint: point);
                else
                    RaiseCanvasEvent(DesignerCanvasEventType.SelectArea, this, zoomRect: new Rect(start, point));
            }
            else if (_dragStart != null) RaiseDesignerCanvasChangedEvent(_resizing ? DesignerCanvasEventType.EndResize : DesignerCanvasEventType.EndMove, _dragItem);
            _dragItem = null;
            _dragStart = null;
        }

        /// <summary>A line runs from the press to the point; other shapes fill the rectangle between them.</summary>
        private void DrawShapeTo(Point point)
        {
            if (CanvasShape is CanvasLineShape line)
            {
                line.Points.Clear();
                line.Points.Add(_pressPoint ?? point);
                line.Points.Add(point);
            }
            else
            {
                var bounds = new Rect(_pressPoint ?? point, point);
                CanvasShape.UpdateShapeBoundsWithStrokeThickness(bounds.X, bounds.Y, bounds.Width, bounds.Height);
            }
        }

        /// <summary>The drawn shape takes its bounds, and ShapeAdded hands it on.</summary>
        internal void EndShape(CanvasShape shape)
        {
            IsDrawing = false;
            shape.InitVisualBounds();
            shape.ShapeDrawOption = ShapeDrawOptions.EndDrawing;
            ShapeAdded?.Invoke(shape, EventArgs.Empty);
        }

        public Point MinCanvasCoord { get; set; }
        public Tool CurrentTool { get; set; } = Tool.None;
        public bool IsZoomMode => CurrentTool == Tool.ZoomIn || CurrentTool == Tool.ZoomOut;
        public bool IsPanMode => CurrentTool == Tool.Pan;
        public Point PanStartPoint { get; set; }
        public double Scale { get => LayoutTransform is ScaleTransform scale ? scale.ScaleX : 1.0; set => LayoutTransform = new ScaleTransform(value, value); }
        public Cursor ZoomInCursor { get; set; }
        public Cursor ZoomOutCursor { get; set; }
        public Cursor PanCursor { get; set; }

        public bool DrawModeOn { get; set; }
        public bool SymbolMode { get; set; }
        public bool IsDrawing { get; set; }
        public CanvasShape CanvasShape { get; set; }
        public bool IsCanvasPolylineDrawOperation => DrawModeOn && CanvasShape is CanvasPolylineShape;
        public event ShapeAddedEventHandler ShapeAdded;
        public event EventHandler<bool> MarqueeSelectTool;
        /// <summary>Ends drawing and symbol placing, dropping a shape in progress.</summary>
        public void CancelDrawing()
        {
            IsDrawing = false;
            DrawModeOn = false;
            SymbolMode = false;
            _pressPoint = null;
            ReleaseMouseCapture();
            CanvasShape?.HandleInterruptedShapeDrawOperation(this);
        }

        public void RemovePolylineShapeBeingDrawn()
        {
            if (!(CanvasShape is CanvasPolylineShape polyline)) return;
            polyline.Points?.Clear();
            polyline.ShapeDrawOption = ShapeDrawOptions.Unknown;
        }

        public SnapEngine SnapEngine { get; } = new SnapEngine();
        public bool GridDisplay { get; set; }
        public bool SnapToGridEnabled { get; set; }
        public double GridSize { get => SnapEngine.Increment; set => SnapEngine.Increment = value; }
        public Brush GridLinesBrush { get; set; }
        public bool SmartGuidesEnabled { get; set; }
        public virtual void ShowGrid(bool show, bool? snap) { GridDisplay = show; if (snap != null) SnapToGridEnabled = snap.Value; }

        public GuidelineSet GuidelineSet { get; } = new GuidelineSet();
        public bool GuidelinesAreVisible { get; private set; } = true;
        public Color GuidelineColor { get; set; }
        public bool SuppressGuidelineEvents { get; set; }
        public virtual bool ShowGuidelineRuler => true;
        public ICommand AddHorizontalGuideLineCommand { get; }
        public ICommand AddVerticalGuideLineCommand { get; }
        public ICommand RemoveAllGuideLinesCommand { get; }
        public ICommand ShowOrHideGuideLinesCommand { get; }
        public void AddHorizontalGuideline(Point point) { GuidelineSet.Horizontal.Add(point.Y); AddGuidelineAdorner(GuidelineOrientation.Horizontal, point.Y); }
        public void AddVerticalGuideline(Point point) { GuidelineSet.Vertical.Add(point.X); AddGuidelineAdorner(GuidelineOrientation.Vertical, point.X); }

        public void RemoveAllGuideLines(object o)
        {
            GuidelineSet.Horizontal.Clear();
            GuidelineSet.Vertical.Clear();
            foreach (var adorner in GetGuidelineAdorners()) System.Windows.Documents.AdornerLayer.GetAdornerLayer(this).Remove(adorner);
        }

        public void ShowHideGuideLines(bool show)
        {
            GuidelinesAreVisible = show;
            foreach (var adorner in GetGuidelineAdorners()) adorner.Visibility = show ? Visibility.Visible : Visibility.Hidden;
        }

        /// <summary>Each guideline is drawn by an adorner on the canvas's adorner layer, once the canvas has one.</summary>
        private void AddGuidelineAdorner(GuidelineOrientation orientation, double position) =>
            System.Windows.Documents.AdornerLayer.GetAdornerLayer(this)?.Add(new GuidelineAdorner(this, orientation, position) { Visibility = GuidelinesAreVisible ? Visibility.Visible : Visibility.Hidden });

        private List<GuidelineAdorner> GetGuidelineAdorners() =>
            System.Windows.Documents.AdornerLayer.GetAdornerLayer(this)?.GetAdorners(this)?.OfType<GuidelineAdorner>().ToList() ?? new List<GuidelineAdorner>();
        public bool CanSnapToVertGuideline(object o) => GuidelinesAreVisible && GuidelineSet.HasVerticalGuidelines && SelectedItems.Count > 0;
        public bool CanSnapToHorizGuideline(object o) => GuidelinesAreVisible && GuidelineSet.HasHorizontalGuidelines && SelectedItems.Count > 0;
        public void SnapToLeftGuideline() => SnapToGuideline(GuidelineSet.Vertical, SetItemLeft, AlignLeftItemXPosition, r => r.Left);
        public void SnapToRightGuideline() => SnapToGuideline(GuidelineSet.Vertical, SetItemLeft, AlignRightItemXPosition, r => r.Right);
        public void SnapToTopGuideline() => SnapToGuideline(GuidelineSet.Horizontal, SetItemTop, AlignTopItemYPosition, r => r.Top);
        public void SnapToBottomGuideline() => SnapToGuideline(GuidelineSet.Horizontal, SetItemTop, AlignBottomItemYPosition, r => r.Bottom);
        protected virtual void AddSmartGuidesHook(List<double> horizontalGuides, List<double> verticalGuides, bool bSort) { }

        /// <summary>Moves each selected item to the guideline nearest to its edge.</summary>
        private void SnapToGuideline(List<double> guides, Action<DesignerItem, double> set, Func<DesignerItem, double, double> position, Func<Rect, double> edge)
        {
            if (guides.Count == 0) return;
            RaisePropertyChangingEventsForSelection(DesignerCanvasPropertyChangingType.Position);
            foreach (var item in SelectedItems.OfType<DesignerItem>())
            {
                if (!GetDesignerItemMBR(item, out var rect)) continue;
                var guide = guides.OrderBy(g => Math.Abs(g - edge(rect))).First();
                set(item, position(item, guide));
            }
        }

        public System.Collections.ObjectModel.ObservableCollection<ISelectable> SelectedItems { get; } = new System.Collections.ObjectModel.ObservableCollection<ISelectable>();
        public DesignerItem FindDesignerItem(DependencyObject element)
        {
            while (element != null && !(element is DesignerItem)) element = element is Visual ? VisualTreeHelper.GetParent(element) : LogicalTreeHelper.GetParent(element);
            return element as DesignerItem;
        }
        public List<DesignerItem> GetItems(Func<DesignerItem, bool> predicate) => Children.OfType<DesignerItem>().Where(predicate ?? (i => true)).ToList();
        public List<DesignerItem> GetSelectedItems(Func<DesignerItem, bool> predicate) => SelectedItems.OfType<DesignerItem>().Where(predicate ?? (i => true)).ToList();
        public bool ValidItemInsertionIndex(int index) => index >= 0 && index <= Children.Count;

        public virtual void AddDesignerItem(DesignerItem newItem, Point position, int itemIndex = -1)
        {
            SetLeft(newItem, position.X);
            SetTop(newItem, position.Y);
            if (itemIndex < 0 || itemIndex > Children.Count) Children.Add(newItem);
            else Children.Insert(itemIndex, newItem);
        }

        public void RemoveDesignerItem(DesignerItem item)
        {
            if (item == null) return;
            RemoveDesignerItemFromSelection(item);
            Children.Remove(item);
        }

        public void SetInitialPosition(DesignerItem item, Point position) { SetItemPosition(item, position.X, position.Y); }

        public void AddDesignerItemToSelection(DesignerItem item)
        {
            if (item == null || SelectedItems.Contains(item)) return;
            item.IsSelected = true;
            SelectedItems.Add(item);
            RaiseDesignerCanvasChangedEvent(DesignerCanvasEventType.SelectionChanged, item);
        }

        public void RemoveDesignerItemFromSelection(DesignerItem item)
        {
            if (item == null || !SelectedItems.Remove(item)) return;
            item.IsSelected = false;
            RaiseDesignerCanvasChangedEvent(DesignerCanvasEventType.SelectionChanged, item);
        }

        public void SetDesignerItemSelection(DesignerItem item)
        {
            ClearDesignerItemSelection(true);
            AddDesignerItemToSelection(item);
        }

        public virtual void ClearDesignerItemSelection(bool bForceDeselectAll = false)
        {
            foreach (var item in SelectedItems) item.IsSelected = false;
            SelectedItems.Clear();
        }

        public void GetItemPosition(DesignerItem item, out double x, out double y)
        {
            x = GetLeft(item);
            y = GetTop(item);
            if (double.IsNaN(x)) x = 0;
            if (double.IsNaN(y)) y = 0;
        }

        public void SetItemPosition(DesignerItem item, double x, double y)
        {
            SetLeft(item, x);
            SetTop(item, y);
        }

        public void SetItemLeft(DesignerItem item, double x) => SetLeft(item, x);
        public void SetItemTop(DesignerItem item, double y) => SetTop(item, y);
        public double AlignLeftItemXPosition(DesignerItem item, double line) => line;
        public double AlignRightItemXPosition(DesignerItem item, double line) => line - item.ActualWidth;
        public double AlignCenterItemXPosition(DesignerItem item, double line) => line - item.ActualWidth / 2;
        public double AlignTopItemYPosition(DesignerItem item, double line) => line;
        public double AlignBottomItemYPosition(DesignerItem item, double line) => line - item.ActualHeight;
        public double AlignMiddleItemYPosition(DesignerItem item, double line) => line - item.ActualHeight / 2;

        /// <summary>Bounds of an item on the canvas, rotation included.</summary>
        public bool GetDesignerItemMBR(DesignerItem item, out Rect rect)
        {
            rect = Rect.Empty;
            if (item == null) return false;
            rect = ItemBounds(item);
            if (item.RotationAngle != 0)
                rect = new RotateTransform(item.RotationAngle, rect.X + rect.Width / 2, rect.Y + rect.Height / 2).TransformBounds(rect);
            return true;
        }

        public Rect? GetSelectionBoundingRect()
        {
            Rect? bounds = null;
            foreach (var item in SelectedItems.OfType<DesignerItem>())
                if (GetDesignerItemMBR(item, out var rect)) bounds = bounds.HasValue ? Rect.Union(bounds.Value, rect) : rect;
            return bounds;
        }

        public void GetCanvasVisibleArea(ref Point topLeft, ref Point bottomRight)
        {
            var viewer = Parent as ScrollViewer;
            var scale = Scale;
            topLeft = new Point((viewer?.HorizontalOffset ?? 0) / scale, (viewer?.VerticalOffset ?? 0) / scale);
            bottomRight = new Point(topLeft.X + (viewer?.ViewportWidth ?? ActualWidth) / scale, topLeft.Y + (viewer?.ViewportHeight ?? ActualHeight) / scale);
        }

        /// <summary>Moves the selection by the arrow key held down; true when something moved.</summary>
        public bool MoveSelectedDesignerItems()
        {
            double dx = 0, dy = 0;
            if (Keyboard.IsKeyDown(Key.Left)) dx = -1;
            if (Keyboard.IsKeyDown(Key.Right)) dx = 1;
            if (Keyboard.IsKeyDown(Key.Up)) dy = -1;
            if (Keyboard.IsKeyDown(Key.Down)) dy = 1;
            if ((dx == 0 && dy == 0) || SelectedItems.Count == 0) return false;
            RaisePropertyChangingEventsForSelection(DesignerCanvasPropertyChangingType.Position);
            foreach (var item in SelectedItems.OfType<DesignerItem>())
            {
                GetItemPosition(item, out var x, out var y);
                SetItemPosition(item, x + dx, y + dy);
            }
            RaiseDesignerCanvasChangedEvent(DesignerCanvasEventType.EndMove, SelectedItems.OfType<DesignerItem>().FirstOrDefault());
            return true;
        }

        public void CenterAlongVertical() => AlignSelection(SetItemLeft, AlignCenterItemXPosition, r => r.Left + r.Width / 2);
        public void CenterAlongMiddle() => AlignSelection(SetItemTop, AlignMiddleItemYPosition, r => r.Top + r.Height / 2);
        public void SnapToLeftDesignerItem() => AlignSelection(SetItemLeft, AlignLeftItemXPosition, r => r.Left);
        public void SnapToRightDesignerItem() => AlignSelection(SetItemLeft, AlignRightItemXPosition, r => r.Right);
        public void SnapToTopDesignerItem() => AlignSelection(SetItemTop, AlignTopItemYPosition, r => r.Top);
        public void SnapToBottomDesignerItem() => AlignSelection(SetItemTop, AlignBottomItemYPosition, r => r.Bottom);

        /// <summary>Aligns the selected items to the line of the first selected item.</summary>
        private void AlignSelection(Action<DesignerItem, double> set, Func<DesignerItem, double, double> position, Func<Rect, double> line)
        {
            var items = SelectedItems.OfType<DesignerItem>().ToList();
            if (items.Count < 2 || !GetDesignerItemMBR(items[0], out var first)) return;
            RaisePropertyChangingEventsForSelection(DesignerCanvasPropertyChangingType.Position);
            foreach (var item in items.Skip(1)) set(item, position(item, line(first)));
        }

        public event EventHandler<DesignerCanvasEventArgs> DesignerCanvasChanged;

        public void RaiseDesignerCanvasChangedEvent(DesignerCanvasEventType eventType, object source) => RaiseCanvasEvent(eventType, source);

        private DesignerCanvasEventArgs RaiseCanvasEvent(DesignerCanvasEventType eventType, object source, DesignerCanvasPropertyChangingType changingType = DesignerCanvasPropertyChangingType.None, Point clickedPoint = default, Rect zoomRect = default)
        {
            var args = new DesignerCanvasEventArgs(DesignerItem.DesignerItemChangedEvent, source, eventType) { PropertyChangingType = changingType, ClickedPoint = clickedPoint, ZoomRect = zoomRect };
            DesignerCanvasChanged?.Invoke(this, args);
            return args;
        }

        /// <summary>Before the selection changes: PropertiesChanging, PropertiesChanged for each selected item (its state before the change), then PropertiesChangeEnded.</summary>
        public DesignerCanvasEventArgs RaisePropertyChangingEventsForSelection(DesignerCanvasPropertyChangingType changingType, object source = null, bool changing = true)
        {
            var args = RaiseCanvasEvent(DesignerCanvasEventType.PropertiesChanging, source ?? this, changingType);
            foreach (var item in SelectedItems.OfType<DesignerItem>().ToList())
                RaiseCanvasEvent(DesignerCanvasEventType.PropertiesChanged, item, changingType);
            RaiseCanvasEvent(DesignerCanvasEventType.PropertiesChangeEnded, source ?? this, changingType);
            return args;
        }

        public void Dispose() { Dispose(true); GC.SuppressFinalize(this); }
        protected virtual void Dispose(bool disposing) { }
    }

    public enum DistributeHow { Horizontal, Vertical }

    public enum DistibuteTo { Selected, Page }

    public enum SnapDirection { Left, Right, Top, Bottom, PageCenter, PageMiddle }

    /// <summary>The canvas of a layout page, as the host sees it.</summary>
    public interface ILayoutCanvas
    {
    }

    /// <summary>The layout window's view, as the host calls it.</summary>
    public interface ILayoutView
    {
        ILayoutController Controller { get; }
        int PageIndex { get; }
        UndoRedo.UndoStack UndoRedoStack { get; }
        void SetCurrentPage(int pageNum);
        void RemoveItem(int id, int layoutPageIndex, bool dispose);
        bool GetItemIsSelected(int itemNum, int layoutPageIndex, out bool bIsSelected);
        bool SetItemIsSelected(int itemNum, int layoutPageIndex, bool bSelected);
        bool GetItemProperties(int itemNum, int layoutPageIndex, out LayoutFrameProperties layoutFrameProperties);
        bool GetItemSymbolProperties(int itemNum, int layoutPageIndex, out SymbolProperties symbolProperties);
        LayoutCanvas GetLayoutCanvasForPage(int layoutPageIndex);
        bool SetItemPosition(int itemNum, int layoutPageIndex, double x, double y);
        bool UpdateSymbolItem(int itemNum, int layoutPageIndex, SymbolProperties oldSymbolProperties, SymbolProperties newSymbolProperties, string name, double centerX, double centerY, bool createUndo);
        bool SetItemProperties(int itemNum, int layoutPageIndex, LayoutFrameProperties layoutFrameProperties, bool createUndo);
    }

    /// <summary>Commands of the layout window, as the host calls them.</summary>
    public interface ILayoutCommand
    {
    }

    /// <summary>Frame movement of the layout window, as the host calls it.</summary>
    public interface IFrameMovement
    {
    }

    /// <summary>A designer control of the host.</summary>
    public interface IDesignerControl
    {
    }

    /// <summary>The view that shows legends, as the legend designer calls it.</summary>
    public interface ILegendDesignerView
    {
        ILegendDesignerController Controller { get; set; }
    }

    /// <summary>Controller of the legend designer.</summary>
    public interface ILegendDesignerController
    {
        IntPtr GetLegendMapWindow();
        void OnFramePropertiesDialog(LegendControl legendControl);
        bool IsThemeFrame(int legendFrameId);
        void OnModifyThematics(int legendFrameId);
        void RefreshStyles();
        void QuickRefresh();
        void UpdateThemeColumnsNumber(LegendControl legend);
    }

    /// <summary>A legend frame of the legend designer.</summary>
    public class LegendControl : BasicFrameControl
    {
        public ILegendDesignerController LegendDesignerController { get; set; }
        public int LegendFrameId { get; set; }
        public IntPtr LegendDesignerWindow { get; set; }
        public double ContainerHeightRequested { get; set; }
        public double ContainerWidthRequested { get; set; }
        public bool WidthChanged { get; set; }
        public int ColumnsNumber { get; set; }
        public int ColumnsRequested { get; set; }
        public bool DisplayAsColorBar { get; set; }
        public Order LabelOrder { get; set; }

        public Size MeasureDesiredSize()
        {
            Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            return DesiredSize;
        }

        public bool SetRowDisplayIndex(int rowIndex, int displayIndex) => rowIndex >= 0 && displayIndex >= 0;
        public void UpdateControl(bool updateRowDisplay) { InvalidateMeasure(); }
        public void AutoArrangeColumns() { ColumnsRequested = 0; InvalidateMeasure(); }
    }

    public enum Order { Ascending, Descending, Custom }


    /// <summary>Command that runs a delegate.</summary>
    public class RelayCommand : ICommand
    {
        private readonly Action<object> _execute;
        private readonly Predicate<object> _canExecute;

        public RelayCommand(Action<object> execute, Predicate<object> canExecute = null)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public void RaiseCanExecuteChanged() { CommandManager.InvalidateRequerySuggested(); }
        public bool CanExecute(object parameter) => _canExecute == null || _canExecute(parameter);
        public void Execute(object parameter) { _execute(parameter); }
    }

    /// <summary>Zoom level box of the layout window.</summary>
    public class ZoomControl : Control
    {
        public static readonly DependencyProperty ZoomLevelProperty = DependencyProperty.Register("ZoomLevel", typeof(double), typeof(ZoomControl), new FrameworkPropertyMetadata(1.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public double ZoomLevel { get => (double)GetValue(ZoomLevelProperty); set => SetValue(ZoomLevelProperty, value); }
        public void RefreshControls() { }
    }

    /// <summary>Grid sizes offered for each unit, in WPF pixels.</summary>
    public static class GridSizeHelper
    {
        public enum GridUnit { Inches, Centimeters, Millimeters, Points }

        private static readonly Dictionary<GridUnit, double[]> Sizes = new Dictionary<GridUnit, double[]>
        {
            { GridUnit.Inches, new[] { 0.0625, 0.125, 0.25, 0.5, 1.0 } },
            { GridUnit.Centimeters, new[] { 0.1, 0.25, 0.5, 1.0, 2.0 } },
            { GridUnit.Millimeters, new[] { 1.0, 2.5, 5.0, 10.0, 20.0 } },
            { GridUnit.Points, new[] { 6.0, 9.0, 18.0, 36.0, 72.0 } },
        };

        private static double PixelsPerUnit(GridUnit unit) =>
            WpfHelper.InchesToWpfPixels(TeltaTro.MiPlan.Base.UnitConversion.ConvertUnits(1, (TeltaTro.MiPlan.Base.PaperUnits)unit, TeltaTro.MiPlan.Base.PaperUnits.MI_UNIT_INCHES));

        public static int GetGridSizeCount(GridUnit unit) => Sizes[unit].Length;
        public static double GetGridSize(GridUnit unit, int index) => Sizes[unit][index] * PixelsPerUnit(unit);
        public static double GetGridSizeInPaperUnit(GridUnit unit, int index) => Sizes[unit][index];
        public static string GetGridSizeString(GridUnit unit, int index, string unitDisplayName) => Sizes[unit][index].ToString(CultureInfo.CurrentCulture) + " " + unitDisplayName;

        public static int GetClosestGridSizeIndex(double sizeWpf, GridUnit unit)
        {
            var best = 0;
            for (var i = 1; i < GetGridSizeCount(unit); i++)
                if (Math.Abs(GetGridSize(unit, i) - sizeWpf) < Math.Abs(GetGridSize(unit, best) - sizeWpf)) best = i;
            return best;
        }
    }

    /// <summary>Shows the items of a bar by priority while the width allows.</summary>
    public class PrioritizedVisibilityController
    {
        private readonly List<PrioritizedVisibilityItem> _items = new List<PrioritizedVisibilityItem>();
        public void Add(PrioritizedVisibilityItem item) { _items.Add(item); }

        public void Apply(double width)
        {
            var used = 0.0;
            foreach (var item in _items)
            {
                used += item.Width;
                item.SetVisible(used <= width);
            }
        }
    }

    public abstract class PrioritizedVisibilityItem
    {
        public abstract double Width { get; }
        public abstract void SetVisible(bool visible);

        public class Element : PrioritizedVisibilityItem
        {
            private readonly FrameworkElement _element;
            public Element(FrameworkElement element) { _element = element; }
            public override double Width => _element == null ? 0 : _element.ActualWidth + _element.Margin.Left + _element.Margin.Right;
            public override void SetVisible(bool visible) { if (_element != null) _element.Visibility = visible ? Visibility.Visible : Visibility.Collapsed; }
        }

        public class Group : PrioritizedVisibilityItem
        {
            private readonly PrioritizedVisibilityItem[] _items;
            public Group(params PrioritizedVisibilityItem[] items) { _items = items; }
            public override double Width => _items.Sum(i => i.Width);
            public override void SetVisible(bool visible) { foreach (var item in _items) item.SetVisible(visible); }
        }
    }

    public enum ClipboardOperation { Cut, Copy, Paste }

    /// <summary>Pen of a frame's border or line: a MapBasic width, pattern and colour.</summary>
    public class WpfPen
    {
        public static WpfPen TransparentPen => new WpfPen { PenPattern = 1 };
        public short PenWidth { get; set; } = 1;
        public int PenPattern { get; set; } = 2;
        public Color Color { get; set; } = Colors.Black;

        /// <summary>The WPF pens that draw this pen; pattern 1 (hollow) draws nothing.</summary>
        public List<Pen> WpfPenPasses => new List<Pen> { new Pen(PenPattern == 1 ? Brushes.Transparent : new SolidColorBrush(Color), ToWpfPixels(PenWidth, WpfHelper.WpfPixelsPerInch, out _)) };

        /// <summary>A MapBasic pen width in WPF pixels: widths up to 10 are pixels at the dpi; above, 10 + ten times the width in points.</summary>
        public static double ToWpfPixels(short penWidth, double dpi, out bool isPixels)
        {
            isPixels = penWidth <= 10;
            return isPixels ? penWidth * WpfHelper.WpfPixelsPerInch / dpi : WpfHelper.PointsToWpfPixels((penWidth - 10) / 10.0);
        }

        /// <summary>Widest stroke of the passes, in WPF pixels.</summary>
        public double LargestThickness => WpfPenPasses.Max(p => p.Thickness);

        public string ToMapBasicPen() => string.Format(CultureInfo.InvariantCulture, "Pen ({0},{1},{2})", PenWidth, PenPattern, Color.ToMapBasicColor());

        public override bool Equals(object obj) => obj is WpfPen pen && pen.PenWidth == PenWidth && pen.PenPattern == PenPattern && pen.Color == Color;
        public override int GetHashCode() => PenWidth ^ PenPattern ^ Color.GetHashCode();
    }

    /// <summary>Brush of a frame's background: a MapBasic pattern, foreground and background colour.</summary>
    public class WpfBrush
    {
        public static WpfBrush TransparentBrush => new WpfBrush { Pattern = 1 };
        public int Pattern { get; set; } = 2;
        public Color ForeColor { get; set; } = Colors.White;
        public Color? BackColor { get; set; }

        /// <summary>The WPF brush that fills with this brush; pattern 1 (none) is transparent.</summary>
        public Brush Brush => Pattern == 1 ? (Brush)Brushes.Transparent : new SolidColorBrush(ForeColor);

        public string ToMapBasicBrush() => BackColor.HasValue
            ? string.Format(CultureInfo.InvariantCulture, "Brush ({0},{1},{2})", Pattern, ForeColor.ToMapBasicColor(), BackColor.Value.ToMapBasicColor())
            : string.Format(CultureInfo.InvariantCulture, "Brush ({0},{1})", Pattern, ForeColor.ToMapBasicColor());

        public override bool Equals(object obj) => obj is WpfBrush brush && brush.Pattern == Pattern && brush.ForeColor == ForeColor && brush.BackColor == BackColor;
        public override int GetHashCode() => Pattern ^ ForeColor.GetHashCode();
    }

    /// <summary>Style of a symbol: its kind, shape code, colour, size in points and angle in degrees.</summary>
    public class SymbolProperties : ICloneable
    {
        public enum SymbolType { Font, Picture, Vector }
        public SymbolType Type { get; set; }
        public int Code { get; set; }
        public Color Color { get; set; } = Colors.Black;
        public double Size { get; set; } = 12;
        public double Angle { get; set; }
        public object Clone() => MemberwiseClone();

        public override bool Equals(object obj) => obj is SymbolProperties other && other.GetType() == GetType() && other.Type == Type && other.Code == Code && other.Color == Color && other.Size == Size && other.Angle == Angle;
        public override int GetHashCode() => Code ^ Color.GetHashCode() ^ Size.GetHashCode() ^ Angle.GetHashCode();
    }

    /// <summary>Style of a TrueType font symbol.</summary>
    public class TTFSymbolProperties : SymbolProperties
    {
        public TTFSymbolProperties() { Type = SymbolType.Font; }
    }

    /// <summary>Drawing of a symbol swatch.</summary>
    public interface ISwatchDrawing
    {
        DrawingGroup Drawing { get; }
        void SetBitmapScalingMode(BitmapScalingMode mode);
        void Freeze();
    }

    public class SwatchDrawing : ISwatchDrawing
    {
        public DrawingGroup Drawing { get; } = new DrawingGroup();
        public void SetBitmapScalingMode(BitmapScalingMode mode) { if (!Drawing.IsFrozen) RenderOptions.SetBitmapScalingMode(Drawing, mode); }
        public void Freeze() { Drawing.Freeze(); }
    }

    /// <summary>Hosts the live window of a map frame.</summary>
    public class ControlHost : FrameworkElement, IDisposable
    {
        private readonly ILayoutController _controller;

        public ControlHost(ILayoutController controller, IntPtr srcWinId, double width, double height)
        {
            _controller = controller;
            FrameWin = controller?.CreateFrameWindow(IntPtr.Zero, srcWinId, (int)width, (int)height, true) ?? IntPtr.Zero;
        }

        public IntPtr FrameWin { get; private set; }

        public void ResizeWindow(double width, double height) { _controller?.ResizeFrameWindow(FrameWin, width, height); }

        public bool RemoveFrameWindow(IntPtr frameWin)
        {
            if (frameWin != FrameWin) return false;
            _controller?.CloseFrameWindow(frameWin);
            FrameWin = IntPtr.Zero;
            return true;
        }

        public void Dispose() { FrameWin = IntPtr.Zero; }
    }

    /// <summary>State of a shape drawing on the canvas.</summary>
    public class ShapeDrawOptions
    {
        public static readonly ShapeDrawOptions Unknown = new ShapeDrawOptions();
        public static readonly ShapeDrawOptions BeginDrawing = new ShapeDrawOptions();
        public static readonly ShapeDrawOptions Drawing = new ShapeDrawOptions();
        public static readonly ShapeDrawOptions EndDrawing = new ShapeDrawOptions();
    }

    public enum WorkspaceVersionType { WS_VER_115_30, WS_VER_120_31, MELSANEX_LAYOUT, Teltatro15_2_0B1520 }

    /// <summary>A shape drawn on the designer canvas, in WPF pixels; Left/Top/Width/Height include the stroke.</summary>
    public abstract class CanvasShape
    {
        protected CanvasShape(Shape shape) { Shape = shape; }

        public Shape Shape { get; protected set; }
        public bool HasShape => Shape != null;
        public virtual bool IsLinear => false;
        public virtual bool IsPolygon => false;
        public int PenPattern { get; set; }
        public ShapeDrawOptions ShapeDrawOption { get; set; }
        public bool IsDrawInProgress => ShapeDrawOption == ShapeDrawOptions.Drawing;
        public WpfPen StrokePen { get; private set; }
        public WpfBrush BackgroundBrush { get; private set; }
        public double Left { get; set; }
        public double Top { get; set; }
        public double Width => HasShape && !double.IsNaN(Shape.Width) ? Shape.Width : 0;
        public double Height => HasShape && !double.IsNaN(Shape.Height) ? Shape.Height : 0;
        public Rect DrawnFrameBounds => new Rect(Left, Top, Width, Height);
        public double LargestThickness => StrokePen?.LargestThickness ?? Shape?.StrokeThickness ?? 0;
        public Transform ScaleTransform { get; private set; } = new ScaleTransform(1, 1);
        public Transform ScaleTranslateTransform => new TransformGroup { Children = { ScaleTransform, new TranslateTransform(Left, Top) } };
        public Transform AdditionalTranslateTransform { get; } = Transform.Identity;

        public static CanvasShape Create(Shape shape, double left, double top, double width, double height, bool isRounded, int penPattern)
        {
            CanvasShape canvasShape;
            if (shape is Ellipse) canvasShape = new EllipseCanvasShape(shape);
            else if (isRounded) canvasShape = new RoundedRectangleCanvasShape(shape);
            else if (shape is System.Windows.Shapes.Rectangle) canvasShape = new RectangleCanvasShape(shape);
            else return null;
            shape.Width = width;
            shape.Height = height;
            canvasShape.Left = left;
            canvasShape.Top = top;
            canvasShape.PenPattern = penPattern;
            return canvasShape;
        }

        /// <summary>A new, empty shape of the same kind, for the next drawing.</summary>
        public abstract CanvasShape CreateInstance(ILayoutController controller);

        /// <summary>A shape drawn with a controller takes its current border pen and background brush.</summary>
        protected void TakeCurrentStyle(ILayoutController controller)
        {
            CacheStrokePen(controller?.GetCurrentBorderWpfPen());
            CacheBackgroundBrush(controller?.GetCurrentBackgroundBrush(), true);
        }

        /// <summary>The shape's outline without stroke, scaled by ScaleTransform.</summary>
        public Geometry GetScaledGeometry()
        {
            var geometry = GetGeometry();
            if (geometry == null) return null;
            geometry = geometry.Clone();
            geometry.Transform = ScaleTransform;
            return geometry;
        }

        /// <summary>The shape's outline without stroke and before ScaleTransform, which Shape's size already includes.</summary>
        protected virtual Geometry GetGeometry()
        {
            var half = LargestThickness / 2;
            var scale = ScaleTransform as ScaleTransform;
            var scaleX = scale?.ScaleX ?? 1;
            var scaleY = scale?.ScaleY ?? 1;
            var rect = new Rect(half / scaleX, half / scaleY, Math.Max(0, Width - 2 * half) / scaleX, Math.Max(0, Height - 2 * half) / scaleY);
            return new RectangleGeometry(rect);
        }

        public void SetScaleTransform(double scaleX, double scaleY) { ScaleTransform = new ScaleTransform(scaleX, scaleY); }

        public virtual void InitTransforms() { }
        public virtual void InitVisualBounds() { ForceUpdate(Shape); }

        /// <summary>Gives a shape with no size the size of its geometry and stroke.</summary>
        public virtual void ForceUpdate(Shape shape)
        {
            if (shape == null) return;
            var bounds = GetGeometry()?.Bounds ?? Rect.Empty;
            if (bounds.IsEmpty) return;
            if (double.IsNaN(shape.Width) || shape.Width <= 0) shape.Width = bounds.Width + LargestThickness;
            if (double.IsNaN(shape.Height) || shape.Height <= 0) shape.Height = bounds.Height + LargestThickness;
        }

        public void CacheStrokePen(WpfPen wpfPen)
        {
            StrokePen = wpfPen;
            if (Shape == null || wpfPen == null) return;
            var pen = wpfPen.WpfPenPasses[0];
            Shape.Stroke = pen.Brush;
            Shape.StrokeThickness = pen.Thickness;
        }

        public void CacheBackgroundBrush(WpfBrush wpfBrush, bool apply)
        {
            BackgroundBrush = wpfBrush;
            if (Shape != null && !IsLinear) Shape.Fill = wpfBrush?.Brush;
        }

        /// <summary>Sets the bounds from the inner rectangle (stroke centre line) and the stroke thickness.</summary>
        public void UpdateShapeBoundsWithStrokeThickness(double left, double top, double width, double height)
        {
            var thickness = LargestThickness;
            Left = left - thickness / 2;
            Top = top - thickness / 2;
            if (Shape == null) return;
            Shape.Width = Math.Max(0, width) + thickness;
            Shape.Height = Math.Max(0, height) + thickness;
        }

        /// <summary>Ends a drawing that was interrupted; true when one was in progress.</summary>
        public bool HandleInterruptedShapeDrawOperation(DesignerCanvas canvas)
        {
            var wasDrawing = IsDrawInProgress;
            ShapeDrawOption = ShapeDrawOptions.Unknown;
            return wasDrawing;
        }

        public void EndShapeDraw(DesignerCanvas canvas) { ShapeDrawOption = ShapeDrawOptions.EndDrawing; }
    }

    public class EllipseCanvasShape : CanvasShape
    {
        public EllipseCanvasShape() : base(null) { }
        public EllipseCanvasShape(Shape shape) : base(shape) { }
        public EllipseCanvasShape(ILayoutController controller, double width, double height) : base(new Ellipse { Width = width, Height = height }) { TakeCurrentStyle(controller); }
        public override CanvasShape CreateInstance(ILayoutController controller) => controller == null ? new EllipseCanvasShape() : new EllipseCanvasShape(controller, 1, 1);

        public static Shape CreateNewEllipseShape(WpfBrush brush, WpfPen pen, double penWidth, double width, double height) =>
            new Ellipse { Fill = brush?.Brush, Stroke = pen?.WpfPenPasses[0].Brush, StrokeThickness = penWidth, Width = width, Height = height };

        protected override Geometry GetGeometry() => new EllipseGeometry(((RectangleGeometry)base.GetGeometry()).Rect);
    }

    public class RectangleCanvasShape : CanvasShape
    {
        public RectangleCanvasShape() : base(null) { }
        public RectangleCanvasShape(Shape shape) : base(shape) { }
        public RectangleCanvasShape(ILayoutController controller, double width, double height) : base(new System.Windows.Shapes.Rectangle { Width = width, Height = height }) { TakeCurrentStyle(controller); }
        public override CanvasShape CreateInstance(ILayoutController controller) => controller == null ? new RectangleCanvasShape() : new RectangleCanvasShape(controller, 1, 1);

        public static Shape CreateNewRectangleShape(WpfBrush brush, WpfPen pen, double penWidth, double width, double height) =>
            new System.Windows.Shapes.Rectangle { Fill = brush?.Brush, Stroke = pen?.WpfPenPasses[0].Brush, StrokeThickness = penWidth, Width = width, Height = height };
    }

    public class RoundedRectangleCanvasShape : CanvasShape
    {
        public RoundedRectangleCanvasShape() : base(null) { }
        public RoundedRectangleCanvasShape(Shape shape) : base(shape) { }
        public RoundedRectangleCanvasShape(ILayoutController controller, double radiusX, double radiusY, double width, double height)
            : base(new System.Windows.Shapes.Rectangle { Width = width, Height = height, RadiusX = WpfHelper.InchesToWpfPixels(radiusX), RadiusY = WpfHelper.InchesToWpfPixels(radiusY) }) { TakeCurrentStyle(controller); }
        public override CanvasShape CreateInstance(ILayoutController controller) => controller == null ? new RoundedRectangleCanvasShape() : new RoundedRectangleCanvasShape(controller, 0.25, 0.25, 1, 1);

        public static Shape CreateNewRoundedRectangleShape(WpfBrush brush, WpfPen pen, double penWidth, double width, double height, double radiusX, double radiusY) =>
            new System.Windows.Shapes.Rectangle { Fill = brush?.Brush, Stroke = pen?.WpfPenPasses[0].Brush, StrokeThickness = penWidth, Width = width, Height = height, RadiusX = radiusX, RadiusY = radiusY };

        protected override Geometry GetGeometry()
        {
            var rectangle = Shape as System.Windows.Shapes.Rectangle;
            var geometry = (RectangleGeometry)base.GetGeometry();
            geometry.RadiusX = rectangle?.RadiusX ?? 0;
            geometry.RadiusY = rectangle?.RadiusY ?? 0;
            return geometry;
        }
    }

    /// <summary>An open shape through points; its points are moved so the bounds start at (0,0).</summary>
    public class CanvasPolylineShape : CanvasShape
    {
        public CanvasPolylineShape() : base(null) { }
        public CanvasPolylineShape(Shape shape) : base(shape) { }
        public CanvasPolylineShape(ILayoutController controller, bool isOpen) : base(new Polyline()) { TakeCurrentStyle(controller); }
        public override CanvasShape CreateInstance(ILayoutController controller) => controller == null ? new CanvasPolylineShape() : new CanvasPolylineShape(controller, true);

        public override bool IsLinear => true;

        protected internal virtual PointCollection Points => (Shape as Polyline)?.Points ?? (Shape as Polygon)?.Points;

        /// <summary>The canvas the shape is being drawn on.</summary>
        internal DesignerCanvas DrawingCanvas { get; set; }

        public static Polyline CreateNewPolylineShape(Pen pen, double penWidth) => new Polyline { Stroke = pen?.Brush, StrokeThickness = penWidth };

        /// <summary>The shape's points on the canvas: scaled and moved by the transform, then offset by left/top.</summary>
        public static PointCollection GetPointCollectionFromShape(Shape shape, double left, double top, Transform transform)
        {
            var points = (shape as Polyline)?.Points ?? (shape as Polygon)?.Points;
            if (points == null) return null;
            var scale = (transform as TransformGroup)?.Children.OfType<ScaleTransform>().FirstOrDefault() ?? transform as ScaleTransform;
            return new PointCollection(points.Select(p => new Point(left + p.X * (scale?.ScaleX ?? 1), top + p.Y * (scale?.ScaleY ?? 1))));
        }

        protected override Geometry GetGeometry()
        {
            var points = Points;
            if (points == null || points.Count == 0) return null;
            var figure = new PathFigure { StartPoint = points[0], IsClosed = IsPolygon, IsFilled = IsPolygon };
            figure.Segments.Add(new PolyLineSegment(points.Skip(1), true));
            return new PathGeometry(new[] { figure });
        }

        /// <summary>Moves the points so that they start at (0,0); Left/Top keep the canvas position of the stroke's outer edge.</summary>
        public override void InitTransforms()
        {
            var points = Points;
            if (points == null || points.Count == 0) return;
            var minX = points.Min(p => p.X);
            var minY = points.Min(p => p.Y);
            if (minX == 0 && minY == 0) return;
            Left += minX - LargestThickness / 2;
            Top += minY - LargestThickness / 2;
            for (var i = 0; i < points.Count; i++) points[i] = new Point(points[i].X - minX, points[i].Y - minY);
        }

        public override void InitVisualBounds()
        {
            InitTransforms();
            base.InitVisualBounds();
        }

        /// <summary>Enter ends the shape (the canvas hands it on), Escape drops its points, Back removes the last point.</summary>
        public void HandleKeyOperationsOnShape(Key key)
        {
            var points = Points;
            if (points == null) return;
            if (key == Key.Enter && points.Count >= (IsPolygon ? 3 : 2)) DrawingCanvas?.EndShape(this);
            else if (key == Key.Escape) { points.Clear(); ShapeDrawOption = ShapeDrawOptions.BeginDrawing; }
            else if (key == Key.Back && points.Count > 0) points.RemoveAt(points.Count - 1);
        }
    }

    public class CanvasPolygonShape : CanvasPolylineShape
    {
        public CanvasPolygonShape() { }
        public CanvasPolygonShape(Shape shape) : base(shape) { }
        public CanvasPolygonShape(ILayoutController controller) : base(new Polygon()) { TakeCurrentStyle(controller); }
        public override CanvasShape CreateInstance(ILayoutController controller) => controller == null ? new CanvasPolygonShape() : new CanvasPolygonShape(controller);

        public override bool IsLinear => false;
        public override bool IsPolygon => true;

        public static Polygon CreateNewPolygonShape(WpfBrush brush, WpfPen pen, double penWidth) =>
            new Polygon { Fill = brush?.Brush, Stroke = pen?.WpfPenPasses[0].Brush, StrokeThickness = penWidth };
    }

    public class CanvasLineShape : CanvasPolylineShape
    {
        public CanvasLineShape() { }
        public CanvasLineShape(Shape shape) : base(shape) { }
        public CanvasLineShape(ILayoutController controller) : base(new Polyline()) { TakeCurrentStyle(controller); }
        public override CanvasShape CreateInstance(ILayoutController controller) => controller == null ? new CanvasLineShape() : new CanvasLineShape(controller);

        public Point MousePoint1 { get; set; }
        public Point MousePoint2 { get; set; }

        /// <summary>Bounds of the line's geometry, moved by x, y.</summary>
        public Rect GetGeometryMbr(double x, double y)
        {
            var bounds = GetGeometry()?.Bounds ?? Rect.Empty;
            if (!bounds.IsEmpty) bounds.Offset(x, y);
            return bounds;
        }
    }

    /// <summary>Element that shows one visual.</summary>
    public class VisualHost : FrameworkElement
    {
        private Visual _visual;

        public Visual Visual
        {
            get => _visual;
            set { if (_visual != null) RemoveVisualChild(_visual); _visual = value; if (value != null) AddVisualChild(value); }
        }

        protected override int VisualChildrenCount => _visual == null ? 0 : 1;
        protected override Visual GetVisualChild(int index) => _visual;
    }

    public static class WpfPenHelper
    {
        /// <summary>Draws a geometry with a pen's passes and a brush, with the given edge and bitmap modes.</summary>
        public static DrawingGroup BuildDrawingGroupForGeometry(Geometry geometry, WpfPen wpfPen, WpfBrush wpfBrush, EdgeMode edgeMode, BitmapScalingMode bitmapScalingMode)
        {
            var drawingGroup = new DrawingGroup();
            RenderOptions.SetEdgeMode(drawingGroup, edgeMode);
            RenderOptions.SetBitmapScalingMode(drawingGroup, bitmapScalingMode);
            var passes = wpfPen?.WpfPenPasses ?? new List<Pen>();
            drawingGroup.Children.Add(new GeometryDrawing(wpfBrush?.Brush, passes.FirstOrDefault(), geometry));
            foreach (var pen in passes.Skip(1)) drawingGroup.Children.Add(new GeometryDrawing(null, pen, geometry));
            return drawingGroup;
        }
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

        public static T FindChild<T>(DependencyObject parent) where T : DependencyObject
        {
            if (parent == null) return null;
            for (var i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                var found = child as T ?? FindChild<T>(child);
                if (found != null) return found;
            }
            return null;
        }
    }

    /// <summary>Font of a label, as the host's label style reads it.</summary>
    public class LabelFontDefinition
    {
        public int FontSize { get; set; }
        public FontFamily FontFamily { get; set; }
        public Color FontColor { get; set; }
        public bool IsBold { get; set; }
        public bool IsItalics { get; set; }
    }

    /// <summary>Shape, colour and size of a symbol chosen in the host's symbol picker.</summary>
    public class SymbolPatternInfo
    {
        public int Code { get; set; }
        public Color Color { get; set; }
        public double Size { get; set; }
    }
}
