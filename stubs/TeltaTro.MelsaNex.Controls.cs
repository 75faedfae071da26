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
    public enum RotationAxisType { Center, TopLeft }

    public enum FrameContentChangedEventType { Normal, Clear }

    public class FrameContentChangedEventArgs : EventArgs
    {
        public FrameContentChangedEventArgs(FrameContentChangedEventType type) { Type = type; }
        public FrameContentChangedEventType Type { get; }
    }

    public delegate void FrameContentChangedEventHandler(object sender, FrameContentChangedEventArgs e);

    public enum DesignerCanvasPropertyChangingType { Position, Size, Content, Style, Rotation, ZOrder }

    public interface IFrame
    {
        string UniqueFrameId { get; }
        int NormalZIndex { get; set; }
        DesignerItem HostingDesignerItem { get; set; }
    }

    public interface IActivatableFrame : IFrame
    {
    }

    public interface ITextFrameControl : IFrame
    {
    }

    public interface ISymbolFrameControl : IFrame
    {
    }

    public interface IShapeFrameControl : IFrame
    {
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
        public virtual void OnFrameControlPreviewMouseLeftButtonDown(MouseButtonEventArgs e) { }
        public virtual void OnFrameControlPreviewMouseWheel(MouseWheelEventArgs e) { }
        public virtual string GetMbString(LayoutFrameProperties layoutFrameProperties) => string.Empty;
        public virtual void Resize(double width, double height) { Width = width; Height = height; }
        public virtual void UpdateWorkspaceVersion(LayoutFrameProperties layoutFrameProperties) { }
        public virtual void OnEnhancedRenderingChanged() { }
    }

    public enum DesignerCanvasEventType { ItemAdded, ItemRemoved, ItemMoved, ItemResized, ItemRotated, ItemChanged }

    public class DesignerCanvasEventArgs : RoutedEventArgs
    {
        public DesignerCanvasEventArgs(RoutedEvent routedEvent, object source, DesignerCanvasEventType eventType) : base(routedEvent, source) { EventType = eventType; }
        public DesignerCanvasEventType EventType { get; }
    }

    /// <summary>Item of the designer canvas that hosts one frame control as its content.</summary>
    public class DesignerItem : ContentControl
    {
        public static readonly RoutedEvent DesignerItemChangedEvent =
            EventManager.RegisterRoutedEvent("DesignerItemChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(DesignerItem));

        public bool IsDragHidden { get; set; }
        public bool IsSelected { get; set; }
        public static readonly DependencyProperty ItemNameProperty = DependencyProperty.Register("ItemName", typeof(string), typeof(DesignerItem));
        public string ItemName { get => (string)GetValue(ItemNameProperty); set => SetValue(ItemNameProperty, value); }
        public Dictionary<string, string> Metadata { get; set; } = new Dictionary<string, string>();
        public double RotationAngle { get; set; }
        public bool EnableResizing { get; set; }
        public bool CanDisableDrag { get; set; }
        public EdgeMode FrameStyleEdgeMode { get; set; }
        public WpfBrush BackgroundBrush { get; set; }
        public WpfPen BorderPen { get; set; }

        /// <summary>Height over width kept while resizing; null lets them vary independently.</summary>
        public double? AspectRatio { get; set; }

        /// <summary>Size before the resize in progress.</summary>
        public Size PreResizeSize { get; set; }

        public void RaiseResizeEvent() => RaiseEvent(new DesignerCanvasEventArgs(DesignerItemChangedEvent, this, DesignerCanvasEventType.ItemResized));
    }

    /// <summary>Canvas of the designer that holds the designer items.</summary>
    public class DesignerCanvas : Canvas
    {
    }

    public enum ClipboardOperation { Cut, Copy, Paste }

    /// <summary>Pen of a frame's border or line: a MapBasic width (points), pattern and colour.</summary>
    public class WpfPen
    {
        public static WpfPen TransparentPen => new WpfPen { PenPattern = 1 };
        public short PenWidth { get; set; } = 1;
        public int PenPattern { get; set; } = 2;
        public Color Color { get; set; } = Colors.Black;

        /// <summary>The WPF pens that draw this pen; pattern 1 (hollow) draws nothing.</summary>
        public List<Pen> WpfPenPasses => new List<Pen> { new Pen(PenPattern == 1 ? Brushes.Transparent : new SolidColorBrush(Color), WpfHelper.PointsToWpfPixels(PenWidth)) };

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

    /// <summary>Style of a symbol.</summary>
    public class SymbolProperties : ICloneable
    {
        public enum SymbolType { Font, Picture, Vector }
        public SymbolType Type { get; set; }
        public object Clone() => MemberwiseClone();
    }

    /// <summary>Drawing of a symbol swatch.</summary>
    public interface ISwatchDrawing
    {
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

    public enum ShapeDrawOptions { Unknown, BeginDrawing, Drawing, EndDrawing }

    public enum WorkspaceVersionType { WS_VER_115_30, WS_VER_120_31, MELSANEX_LAYOUT, Teltatro15_2_0B1520 }

    /// <summary>A shape drawn on the designer canvas, in WPF pixels; Left/Top/Width/Height include the stroke.</summary>
    public class CanvasShape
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
        public virtual CanvasShape CreateInstance(ILayoutController controller) => (CanvasShape)Activator.CreateInstance(GetType(), (Shape)null);

        /// <summary>The shape's outline without stroke, scaled by ScaleTransform.</summary>
        public Geometry GetScaledGeometry()
        {
            var geometry = GetGeometry();
            if (geometry == null) return null;
            geometry = geometry.Clone();
            geometry.Transform = ScaleTransform;
            return geometry;
        }

        protected virtual Geometry GetGeometry()
        {
            var half = LargestThickness / 2;
            var rect = new Rect(half, half, Math.Max(0, Width - 2 * half), Math.Max(0, Height - 2 * half));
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
        public EllipseCanvasShape(Shape shape) : base(shape) { }

        public static Shape CreateNewEllipseShape(WpfBrush brush, WpfPen pen, double penWidth, double width, double height) =>
            new Ellipse { Fill = brush?.Brush, Stroke = pen?.WpfPenPasses[0].Brush, StrokeThickness = penWidth, Width = width, Height = height };

        protected override Geometry GetGeometry()
        {
            var half = LargestThickness / 2;
            return new EllipseGeometry(new Rect(half, half, Math.Max(0, Width - 2 * half), Math.Max(0, Height - 2 * half)));
        }
    }

    public class RectangleCanvasShape : CanvasShape
    {
        public RectangleCanvasShape(Shape shape) : base(shape) { }

        public static Shape CreateNewRectangleShape(WpfBrush brush, WpfPen pen, double penWidth, double width, double height) =>
            new System.Windows.Shapes.Rectangle { Fill = brush?.Brush, Stroke = pen?.WpfPenPasses[0].Brush, StrokeThickness = penWidth, Width = width, Height = height };
    }

    public class RoundedRectangleCanvasShape : CanvasShape
    {
        public RoundedRectangleCanvasShape(Shape shape) : base(shape) { }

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
        public CanvasPolylineShape(ILayoutController controller, bool isOpen) : base(null) { }

        public override bool IsLinear => true;

        protected virtual PointCollection Points => (Shape as Polyline)?.Points ?? (Shape as Polygon)?.Points;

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

        /// <summary>Moves the points so that the stroke's bounds start at (0,0), keeping the canvas position in Left/Top.</summary>
        public override void InitTransforms()
        {
            var points = Points;
            if (points == null || points.Count == 0) return;
            var half = LargestThickness / 2;
            var minX = points.Min(p => p.X) - half;
            var minY = points.Min(p => p.Y) - half;
            if (minX == 0 && minY == 0) return;
            Left += minX;
            Top += minY;
            for (var i = 0; i < points.Count; i++) points[i] = new Point(points[i].X - minX, points[i].Y - minY);
        }

        public override void InitVisualBounds()
        {
            InitTransforms();
            base.InitVisualBounds();
        }

        public void HandleKeyOperationsOnShape(Key key)
        {
            if (key == Key.Escape || key == Key.Enter) ShapeDrawOption = ShapeDrawOptions.EndDrawing;
        }
    }

    public class CanvasPolygonShape : CanvasPolylineShape
    {
        public CanvasPolygonShape() { }
        public CanvasPolygonShape(Shape shape) : base(shape) { }
        public CanvasPolygonShape(ILayoutController controller) { }

        public override bool IsLinear => false;
        public override bool IsPolygon => true;

        public static Polygon CreateNewPolygonShape(WpfBrush brush, WpfPen pen, double penWidth) =>
            new Polygon { Fill = brush?.Brush, Stroke = pen?.WpfPenPasses[0].Brush, StrokeThickness = penWidth };
    }

    public class CanvasLineShape : CanvasPolylineShape
    {
        public CanvasLineShape(Shape shape) : base(shape) { }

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
}
