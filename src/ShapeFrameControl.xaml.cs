using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using TeltaTro.MelsaNex.Base;
using TeltaTro.MelsaNex.Controllers;
using WpfPoint = System.Windows.Point;
using System.Windows.Documents;

namespace TeltaTro.MelsaNex.Controls.Layout {
    /// <summary>
    /// Interaction logic for ShapeFrameControl.xaml
    /// </summary>
    public partial class ShapeFrameControl : BasicFrameControl, IShapeFrameControl, IFrame {
        /// <summary>
        /// True if this frame is a poly line
        /// </summary>
        public bool IsLinear {
            // A missing CanvasShape counts as not linear, so callers can test this before a shape
            // is attached without a null check of their own.
            get { return (CanvasShape != null && CanvasShape.IsLinear); }
        }

        /// <summary>
        /// True if this frame is a polygon
        /// </summary>
        public bool IsPolygon {
            // A missing CanvasShape counts as not a polygon, which makes the frame behave as a
            // closed shape in the style branches below.
            get { return (CanvasShape != null && CanvasShape.IsPolygon); }
        }

        /// <summary>
        /// is this a polyline or polygon?
        /// </summary>
        private bool _isLinearOrPolygon {
            // This covers open polylines and closed polygons. Only these two kinds carry a point
            // collection that GetPointCollection can return.
            get { return IsLinear || IsPolygon; }
        }

        /// <summary>
        /// The canvas shape instance represented by this frame
        /// </summary>
        public CanvasShape CanvasShape { get; set; }

        /// <summary>
        /// Constructor that takes a layout controller and a canvas shape
        /// </summary>
        /// <param name="controller">the layout frame controller</param>
        /// <param name="canvasShape">This frame's underlying canvas shape</param>
        public ShapeFrameControl(ILayoutController controller, CanvasShape canvasShape) {
            // The shape and the controller are assigned before InitializeComponent and the first
            // redraw, because the redraw reads the controller's edge mode and the shape's pen,
            // brush and geometry.
            CanvasShape = canvasShape;
            Controller = controller;

            InitializeComponent();

            // Fill stretches the canvas to the frame's full size on both axes, so the drawn shape
            // follows the frame's aspect ratio rather than keeping its own.
            if (ShapeViewbox != null) {
                ShapeViewbox.Stretch = Stretch.Fill;                
            }

            // translate the canvas shape so its upper left corner is at canvas coordinates (0,0)
            canvasShape.InitTransforms();            

            // add the DrawingVisual to the Canvas to display the visual image
            AddDrawingElementsToShapeCanvasInFrame(true);
        }        

        /// <summary>
        /// returns what size canvas should be based on canvas shape returned
        /// </summary>
        /// <param name="canvasShape">canvas shape</param>
        /// <returns>size for new canvas</returns>
        private static double GetRequiredCanvasWidth(CanvasShape canvasShape) {
            // The canvas takes the shape's full width, which includes the stroke, so the Viewbox
            // scales the stroke together with the geometry.
            return canvasShape.Width;
        }

        /// <summary>
        /// returns what size canvas should be based on canvas shape returned
        /// </summary>
        /// <param name="canvasShape">canvas shape</param>
        /// <returns>size for new canvas</returns>
        private static double GetRequiredCanvasHeight(CanvasShape canvasShape) {
            // The canvas takes the shape's full height, which includes the stroke, so the Viewbox
            // scales the stroke together with the geometry.
            return canvasShape.Height;
        }

        /// <summary>
        /// Add the drawing elements we will render into the shape canvas
        /// </summary>
        /// <param name="forceUpdate">force the shape dimensions</param>
        private void AddDrawingElementsToShapeCanvasInFrame(bool forceUpdate) {
            // Rebuilds the canvas contents from scratch. The old visual is cleared first so that
            // repeated redraws never stack copies of the shape.
            if (ShapeCanvas != null) {
                // BeginInit and EndInit batch the clear, the resize and the child add into one
                // update instead of one layout pass each.
                ShapeCanvas.BeginInit();

                ShapeCanvas.Children.Clear();

                // Without a shape the canvas is left empty but keeps its previous size.
                if (CanvasShape.HasShape) {
                    var shapeWidth = CanvasShape.Shape.Width;
                        var shapeHeight = CanvasShape.Shape.Height;

                        // A shape with no size yet is always refreshed, even when forceUpdate is
                        // false, so the canvas below is never sized from a zero or negative
                        // dimension.
                        if (forceUpdate || shapeWidth <= 0.0 || shapeHeight <= 0.0) {
                            CanvasShape.ForceUpdate((CanvasShape.Shape));
                        }

                        // The canvas is sized after ForceUpdate, because that call can change the
                        // shape's Width and Height.
                        ShapeCanvas.Width = GetRequiredCanvasWidth(CanvasShape);
                        ShapeCanvas.Height = GetRequiredCanvasHeight(CanvasShape);

                        // Drawing requires a stroke pen. A shape that has only a background brush
                        // and no pen leaves the canvas empty.
                        if (CanvasShape.StrokePen != null) {
                            AddShapesToDrawingGroupInFrame();
                        }
                    }

                ShapeCanvas.EndInit();
                // Stretch is set to Fill again after every redraw so the rebuilt canvas always
                // fills the frame.
                ShapeViewbox.Stretch = Stretch.Fill;
            }
        }

        /// <summary>
        /// returns the x/y scale factors used by the canvas shape, or 1 if it has no scale transform
        /// </summary>
        /// <param name="scaleX">x scale factor</param>
        /// <param name="scaleY">y scale factor</param>
        private void GetShapeScaleFactor(out double scaleX, out double scaleY) {
            // The defaults of 1 mean "unscaled" when the shape has no ScaleTransform, so the
            // Resize division by this factor stays defined.
            scaleX = 1.0;
            scaleY = 1.0;
            var scaleTransform = CanvasShape.ScaleTransform as ScaleTransform;
            if (scaleTransform != null)
            {
                scaleX = scaleTransform.ScaleX;
                scaleY = scaleTransform.ScaleY;
            }
        }

        /// <summary>
        /// Adds shapes inside to frame using a hosted dragging canvas and renders the visual using the VisualHost class.
        /// The CanvasShape visuals are added to the current DrawingContext drawing group transform,
        /// </summary>
        private void AddShapesToDrawingGroupInFrame() {

            // The same checks as the caller are repeated because this method reads Shape through
            // GetScaledGeometry and would fail on a frame without a shape.
            if (ShapeCanvas != null && CanvasShape != null && CanvasShape.HasShape) {
                var wpfPen = CanvasShape?.StrokePen;
                var wpfBrush = CanvasShape?.BackgroundBrush;

                // The geometry already includes the shape's scale, so the drawing needs only a
                // translation afterwards.
                var geometryNoTransform = CanvasShape.GetScaledGeometry();

                if (geometryNoTransform != null) {
                    var edgeMode = Controller.GetLayoutEdgeMode();
                    // NearestNeighbor scaling together with the controller's edge mode selects
                    // aliased or antialiased output. OnEnhancedRenderingChanged redraws so that a
                    // new edge mode takes effect.
                    var drawingGroup = WpfPenHelper.BuildDrawingGroupForGeometry(geometryNoTransform, wpfPen, wpfBrush, edgeMode, BitmapScalingMode.NearestNeighbor);

                    drawingGroup.Transform = CanvasShape.AdditionalTranslateTransform;

                    var drawingVisual = new DrawingVisual();
                    using (var drawingContext = drawingVisual.RenderOpen()) {
                        // move the geometry so its upper left corner, widened by half the stroke, sits at the canvas origin
                        var halfThickness = CanvasShape.LargestThickness / 2.0;
                        // Example: geometry bounds left 10 with a largest stroke of 4 gives an
                        // offset of 10 − 2 = 8. Translating by −8 puts the stroke's outer edge at
                        // x = 0, so the stroke is not clipped.
                        var offsetX = geometryNoTransform.Bounds.Left - halfThickness;
                        var offsetY = geometryNoTransform.Bounds.Top - halfThickness;
                        drawingGroup.Transform = new TranslateTransform(-offsetX, -offsetY);

                        drawingContext.DrawDrawing(drawingGroup);
                    }

                    // add the DrawingVisual to the Canvas to display the visual image
                    ShapeCanvas.Children.Add(new VisualHost { Visual = drawingVisual });
                }
            }
        }

        /// <summary>
        /// Gets the Controller for layouts.
        /// </summary>
        public ILayoutController Controller { get; protected set; }

        /// <summary>
        /// Resize the frame and resets the shape to fit the new frame.
        /// Called in Designer complete when user resizes selected item. overridden to rescale shape group
        /// </summary>
        public override void Resize(double widthWpf, double heightWpf) {
        
            // get the unscaled shapes dimensions. The CanvasShape gets scaled to fit the shape. We need to preserve the original dimensions
            var originalWidth = HostingDesignerItem?.PreResizeSize.Width ?? CanvasShape.Shape.Width;
            var originalHeight = HostingDesignerItem?.PreResizeSize.Height ?? CanvasShape.Shape.Height;

            // The stroke is taken out of both sizes because it grows the shape's bounds but does
            // not scale with the geometry.
            var shapeStrokeThickness = CanvasShape.LargestThickness;
            // record original width of shape, not including the stroke thickness so we scale it properly
            var originalShapeWidthMinusThickness = originalWidth -shapeStrokeThickness;
            var originalShapeHeightMinusThickness = originalHeight - shapeStrokeThickness;

            // get the original shape scale factor BEFORE any additional scale factor is applied
            double originalShapeScaleFactorX;
            double originalShapeScaleFactorY;
            // The scale has to be read before base.Resize, because the new scale below is derived
            // from it.
            GetShapeScaleFactor(out originalShapeScaleFactorX, out originalShapeScaleFactorY);

            // call the base class resize to update the frame and shape size
            base.Resize(widthWpf, heightWpf);

            // don't allow for less than the minimum shape width/height size for the new width and height
            var newShapeWidthWpf = Math.Max(CanvasShape.Shape.MinWidth, widthWpf);
            var newShapeHeightWpf = Math.Max(CanvasShape.Shape.MinHeight, heightWpf);

            CanvasShape.Shape.Width = newShapeWidthWpf;
            CanvasShape.Shape.Height = newShapeHeightWpf;

            // Example: a pre-resize width of 104 with a 4 px stroke gives 100. Resizing to 204
            // gives 200. With an existing scale of 1, the geometry scale becomes 200 / (100 / 1) =
            // 2. A stroke-free original size of zero falls back to a scale of 1 rather than
            // dividing by zero.
            var newShapeWidthMinusThickness = newShapeWidthWpf - shapeStrokeThickness;
            var newShapeHeightMinusThickness = newShapeHeightWpf - shapeStrokeThickness;

            // now, get the new scaling factor for the new width/height, but using the original shape width/height data, but this time not width/height
            // plus stroke thickness. This is because the geometry MBR is unchanged with the stroke thickness, but the new stroke thickness does affect the new
            // shape MBR (canvasShape.Shape.Width/Hieght) because it gets bigger with greater stroke thickness)
            var newShapeScaleFactorY = WpfHelper.DoublesEqual(originalShapeWidthMinusThickness, 0.0, double.Epsilon) ? 1 : newShapeWidthMinusThickness / (originalShapeWidthMinusThickness / originalShapeScaleFactorX);
            var newShapeScaleFactorX = WpfHelper.DoublesEqual(originalShapeHeightMinusThickness, 0.0, double.Epsilon) ? 1 : newShapeHeightMinusThickness / (originalShapeHeightMinusThickness / originalShapeScaleFactorY);

            // save the new scale factor
            CanvasShape.SetScaleTransform(newShapeScaleFactorY, newShapeScaleFactorX);

            // A forced redraw makes the shape rebuild its geometry with the new scale before the
            // canvas is resized.
            AddDrawingElementsToShapeCanvasInFrame(true);
        }

        /// <summary>
        /// Gets the PointCollection of an polyline shape
        /// </summary>
        /// <returns>a point collection in WPF pixel coordinates</returns>
        public PointCollection GetPointCollection() {
            // Rectangles, rounded rectangles and ellipses have no point list, so null is returned
            // for them.
            if (CanvasShape == null || !_isLinearOrPolygon) {
                return null;
            }

            // The frame's position on the designer canvas is where the points are placed in page
            // coordinates.
            var left = Canvas.GetLeft(HostingDesignerItem);
            var top = Canvas.GetTop(HostingDesignerItem);

            // we want to add half the thickness in because we want to save the original dimensions of the frame, not including thickness
            var halfThickness = CanvasShape.LargestThickness / 2.0;

            // Half the stroke is added back because the frame's bounds extend half a stroke beyond
            // the geometry. Example: a frame at left 10 with a 4 px stroke places the geometry's
            // left edge at 12.
            var pointCollection = CanvasPolylineShape.GetPointCollectionFromShape(CanvasShape.Shape, left + halfThickness, top + halfThickness, CanvasShape.ScaleTranslateTransform);

            return pointCollection;
        }

        /// <summary>
        /// Gets the CLR border pen in shape's style property
        /// </summary>
        public WpfPen GetShapeLineStyle() {
            return CanvasShape.StrokePen;
        }

        /// <summary>
        /// Sets the background brush for a shape's style property
        /// when Editing
        /// </summary>
        /// <param name="wpfBrush">a clr background brush</param>
        public void SetShapeBackgroundBrush(WpfBrush wpfBrush) {
            // The brush is cached for editing, and the shape is redrawn without a forced geometry
            // update because a fill change does not move the bounds.
            CanvasShape.CacheBackgroundBrush(wpfBrush, true);

            AddDrawingElementsToShapeCanvasInFrame(false);
        }
        /// <summary>
        /// Gets the CLR Background brush in shape's style property
        /// </summary>
        public WpfBrush GetShapeBackgroundBrush() {
            return CanvasShape.BackgroundBrush;
        }

        /// <summary>
        /// Sets the quality on and off to change the display qualtiy of the renders in layout.
        /// </summary>
        public override void OnEnhancedRenderingChanged() {
            // use bitmapscalemode NearestNeighbor to display aliased at low res
            AddDrawingElementsToShapeCanvasInFrame(true);
        }

        /// <summary>
        /// Sets the border pen for a shape's style property and is also used in editing
        /// </summary>
        /// <param name="wpfPen">a clr border line</param>
        public void SetShapeLineStyle(WpfPen wpfPen) {
            if (wpfPen != null) {
                // get the largest thickness
                double largestThickness = CanvasShape.LargestThickness;
                double borderWidthOffset = largestThickness / 2.0;

                // A null pen is ignored entirely, so the current stroke and bounds stay as they
                // are.
                CanvasShape.CacheStrokePen(wpfPen);

                // if not closed, don't worry about background brush. Worry about changing the location of the shape it there was a stroke edit inside the MBR
                if (HostingDesignerItem != null) {                    
                    // Example: an item at left 10 and width 24 with an old 4 px stroke gives
                    // geometry bounds at left 12 and width 20. The shape then adds the new
                    // stroke's area around those bounds.
                    var newLeft = Canvas.GetLeft(HostingDesignerItem) + borderWidthOffset;
                    var newTop = Canvas.GetTop(HostingDesignerItem) + borderWidthOffset;

                    // when a borded thickness has changed, we need to resize the frame and canvasShape.Shape to accomodate the changed MBR
                    // of the shape geometry plus additional area of that thickness (otherwise, at edges of the shape, the antialiased thickness
                    // would start cliping).
                    var newWidth = HostingDesignerItem.Width - largestThickness;
                    var newHeight = HostingDesignerItem.Height - largestThickness;

                    CanvasShape.UpdateShapeBoundsWithStrokeThickness(newLeft, newTop, newWidth, newHeight);

                    // now reset the Layout Designer item's position and location
                    HostingDesignerItem.Width = CanvasShape.Width;
                    HostingDesignerItem.Height = CanvasShape.Height;
                    Canvas.SetLeft(HostingDesignerItem, CanvasShape.Left);
                    Canvas.SetTop(HostingDesignerItem, CanvasShape.Top);
                }

                // redraw the shape canvas
                AddDrawingElementsToShapeCanvasInFrame(true);
            }
        }

        /// <summary>
        /// Set the border pen in style dialog
        /// </summary>
        /// <param name="layoutFrameProperties">Frame Properties</param>
        /// <param name="initialLayoutFrameProperties">Initial Frame Properties</param>
        /// <returns>true if any style property changed</returns>
        public bool SetShapeStyle(LayoutFrameProperties layoutFrameProperties, LayoutFrameProperties initialLayoutFrameProperties) {
            var frameChanged = false;

            // Open lines have no interior, so only the border pen is compared for them and the
            // background brush is ignored.
            if (IsLinear) {
                // A null pen in the edited properties means "unchanged". Only a pen that differs
                // from the initial one is applied.
                if (layoutFrameProperties.BorderPen != null &&
                    !layoutFrameProperties.BorderPen.Equals(initialLayoutFrameProperties.BorderPen)) {
                    SetShapeLineStyle(layoutFrameProperties.BorderPen);
                    frameChanged = true;
                }
            }
            else  // closed shapes
                {
                if (layoutFrameProperties.BorderPen != null &&
                    !layoutFrameProperties.BorderPen.Equals(initialLayoutFrameProperties.BorderPen)) {
                    SetShapeLineStyle(layoutFrameProperties.BorderPen);
                    frameChanged = true;
                }
                // A null brush is likewise treated as unchanged. A closed shape can change its
                // pen, its brush, or both in one call.
                if (layoutFrameProperties.BackgroundBrush != null &&
                    !layoutFrameProperties.BackgroundBrush.Equals(initialLayoutFrameProperties.BackgroundBrush)) {
                    SetShapeBackgroundBrush(layoutFrameProperties.BackgroundBrush);
                    frameChanged = true;
                }
            }

            // if frame changed 
            if (frameChanged) {
                // when a border/background/edge changes,
                // we need to resize the frame and shape to accomodate the changed MBR of shape.
                UpdateShapeBounds(CanvasShape, layoutFrameProperties);
            }

            // The result is false when nothing differed from the initial properties. In that case
            // no redraw or bounds update has happened.
            return frameChanged;
        }

        /// <summary>
        /// This sets the lowest workspace version that can create this object in layout
        /// </summary>
        public override void UpdateWorkspaceVersion(LayoutFrameProperties layoutFrameProperties) {
            // shortcut out to avoid having to test for null below
            if (layoutFrameProperties == null) {
                // This return happens before the base call, so the base class never sees null
                // properties either.
                return;
            }

            // call base class first so it can set its default setting
            base.UpdateWorkspaceVersion(layoutFrameProperties);

            // create polyline
            if (CanvasShape is CanvasPolylineShape) {
                // Polyline shapes override the base default with a later minimum workspace
                // version, which is why the base call must come first.
                layoutFrameProperties.WorkspaceVersion = WorkspaceVersionType.Teltatro15_2_0B1520;
            }
        }

        /// <summary>
        /// Updates the frame properties object to reflect the current state of the frame.
        /// </summary>
        /// <param name="layoutFrameProperties">LayoutFrameProperties object to update</param>
        /// <returns>true if updated, false otherwise</returns>        
        public bool SetupStyleProperties(LayoutFrameProperties layoutFrameProperties) {
            var success = false;

            if (layoutFrameProperties != null) {
                // init line type
                layoutFrameProperties.LineType = LayoutFrameProperties.BasicLineType.None;

                if (IsLinear) {
                    layoutFrameProperties.BorderPen = GetShapeLineStyle();
                    // Linear frames show the line picker. Closed frames export a brush and a pen
                    // instead.
                    layoutFrameProperties.ShowLinePicker = true;

                    var canvasLineShape = CanvasShape as CanvasLineShape;
                    if (canvasLineShape != null) {
                        var lineShape = canvasLineShape;

                        var geometryBbox = lineShape.GetGeometryMbr(0.0, 0.0);

                        // if we just added the shape, the visual and then geometry might not be accurate, so force an update if necessary
                        if (geometryBbox.IsEmpty) {
                            // A newly added line may not have been measured yet, which gives it an
                            // empty bounding box. A single UpdateLayout is tried before
                            // classifying the line.
                            UpdateLayout();
                            geometryBbox = lineShape.GetGeometryMbr(0.0, 0.0);
                        }

                        if (!geometryBbox.IsEmpty) {
                            // A tolerance of double.Epsilon makes the comparisons below true only
                            // for an extent of effectively exactly zero, so a line that is off by
                            // a fraction of a pixel counts as diagonal.
                            var tolerance = double.Epsilon;

                            if (WpfHelper.DoublesEqual(0.0, geometryBbox.Width, tolerance)) {
                                    layoutFrameProperties.LineType = LayoutFrameProperties.BasicLineType.Vertical;
                            } else if (WpfHelper.DoublesEqual(0.0, geometryBbox.Height, tolerance)) {
                                    layoutFrameProperties.LineType = LayoutFrameProperties.BasicLineType.Horizontal;
                            } else {
                                    layoutFrameProperties.LineType = LayoutFrameProperties.BasicLineType.Diagonal;
                                }
                            }
                        }
                    } else // closed shapes
                        {
                    layoutFrameProperties.BackgroundBrush = GetShapeBackgroundBrush();
                    layoutFrameProperties.BorderPen = GetShapeLineStyle();
                }

                // Success only means the properties object was non-null. An empty bounding box
                // still succeeds, with the line type left at None.
                success = true;
                }

            return success;
        }

        /// <summary>
        /// gets the minimum width and height in WPF pixels for object in the cases where that it may vary
        /// </summary>
        /// <param name="minWidthWpf">minimum width</param>
        /// <param name="minHeightWpf">minimum height</param>
        /// <returns>true for success, false otherwise</returns>
        public bool GetMinDimensions(out double minWidthWpf, out double minHeightWpf) {
            bool success = false;

            // Both outputs are zero whenever false is returned, that is, when no shape is
            // attached.
            minWidthWpf = 0;
            minHeightWpf = 0;

            // get minimum width height in wpf plus border
            if (CanvasShape != null) {
                // if shape is a line, allow width & height to be 0, so we can create perfectly vertical or horizontal
                // lines when using border pen
                if (CanvasShape is CanvasLineShape) {
                    // Lines may shrink to zero on one axis so that exact vertical and horizontal
                    // lines stay possible.
                    minWidthWpf = 0;
                    minHeightWpf = 0;
                } else {
                    // Other shapes report the hosting item's minimums, which SetShapeMinimums sets
                    // to 1.
                    minWidthWpf = HostingDesignerItem.MinWidth;
                    minHeightWpf = HostingDesignerItem.MinHeight;
                }

                success = true;
            }

            return success;
        }

        /// <summary>
        /// This function automatically shows the style dialog when the shape is selected
        /// it's conceivable that other frames would do the same (i.e. text)
        /// </summary>
        public void ShowStylePicker() {
            if (CanvasShape != null) {   
                // The style dialog opens only for a frame that actually holds a shape. IsLinear
                // tells the dialog whether to offer fill settings.
                if (CanvasShape.HasShape) {
                    List<DesignerItem> selectedItems = new List<DesignerItem> { HostingDesignerItem };

                    Controller.ShowFrameStyleDialog(selectedItems, IsLinear);
                }
            }
        }

        /// <summary>
        /// Called when a item is selected in the Designer Canvas. Used for polyline to prohibit resizing below 0
        /// </summary>
        public void SetShapeMinimums() {
            if (HostingDesignerItem != null) {
                // A minimum of 1 pixel on each axis keeps a selected frame from being resized to
                // zero or to a negative size.
                HostingDesignerItem.MinHeight = 1.0;
                HostingDesignerItem.MinWidth = 1.0;
            }
        }

        /// <summary>
        /// This function gets the pen width in Wpf pixels, given the inches of the pen width in the controller's coordinate space
        /// </summary>
        /// <param name="controller">this objects controller</param>
        /// <param name="layoutFrameProperties">this objects frame properties</param>
        /// <param name="penWidth">pen width of the pen measured in the coordinate space</param>
        /// <returns>this pen width</returns>
        private static double GetPenWidthAsWpf(ILayoutController controller, LayoutFrameProperties layoutFrameProperties, short penWidth) {
            // Missing inputs give a pen width of 0 instead of an exception. The properties
            // argument is only checked and is not read here.
            if (controller == null || layoutFrameProperties == null) {
                return 0.0;
            }

            // get border pen width
            double borderPenWidth = controller.PenWidthToWpfPixels(penWidth);

            return borderPenWidth;
        }

        /// <summary>
        /// Gets the width and height in WPF pixels for given controller and layout frame properties.
        /// A width or height that is zero or less becomes 1 WPF pixel.
        /// </summary>
        /// <param name="controller">this frame's controller</param>
        /// <param name="layoutFrameProperties">this frame's layout frame properties instance</param>
        /// <param name="penWidth">pen width of the pen measured in the coordinate space</param>
        /// <param name="width">inout parameter. will be initiated on exit from function</param>
        /// <param name="height">inout parameter. will be initiated on exit from function</param>
        /// <returns>the pen width in WPF pixels</returns>
        private static double GetWidthHeightPenWidth(ILayoutController controller, LayoutFrameProperties layoutFrameProperties, short penWidth, out double width, out double height) {
            // init inout
            width = 0.0;
            height = 0.0;

            // check input
            if (controller == null || layoutFrameProperties == null) {
                return 0.0;
            }

            // The pen width is converted first, so that a missing controller or missing properties
            // leave width, height and pen width all at 0.
            double penWidthWpf = GetPenWidthAsWpf(controller, layoutFrameProperties, penWidth);

            // convert the width and height to WPF pixels. Note: Width/Height ignored for lines
            width = layoutFrameProperties.Width <= 0.0 ? 1 : WpfHelper.InchesToWpfPixels(layoutFrameProperties.Width);
            height = layoutFrameProperties.Height <= 0.0 ? 1 : WpfHelper.InchesToWpfPixels(layoutFrameProperties.Height);

            return penWidthWpf;
        }

        /// <summary>
        /// Factory method to create an EllipseFrame. 
        /// </summary>
        /// <param name="controller">The layout</param>
        /// <param name="layoutFrameProperties">These properties hold the x, y, width and height values (these are in workspace co-ordinates). 
        /// In order to create the rectangle shape correctly, we need to convert the values to wpf Pixels. The workspace co-ordinate units are 
        /// also relative to layout or if selected, paper units</param>
        /// <returns>a new instance of this frame as a drag window</returns>
        public static ShapeFrameControl CreateEllipseFrame(ILayoutController controller, LayoutFrameProperties layoutFrameProperties) {
            ShapeFrameControl destinationWindow = null;
            double width;
            double height;

            // validate input
            if (controller == null || layoutFrameProperties == null) {
                // Null inputs return null before the try block. Every later failure also returns
                // null through the catch.
                return null;
            }

            // The styles are filled in before the try block. BorderPen is dereferenced inside it,
            // and a missing pen ends in the catch as a null frame.
            ValidateStyles(controller, layoutFrameProperties, true);

            try {
                // convert the width and height to WPF pixels
                double borderPenWidth = GetWidthHeightPenWidth(controller, layoutFrameProperties, layoutFrameProperties.BorderPen.PenWidth, out width, out height);

                // create the canvas shape
                var canvasShape = CanvasShape.Create(EllipseCanvasShape.CreateNewEllipseShape(layoutFrameProperties.BackgroundBrush, 
                                                                                              layoutFrameProperties.BorderPen, borderPenWidth, width, height), 
                                                                                              WpfHelper.InchesToWpfPixels(layoutFrameProperties.X1), 
                                                                                              WpfHelper.InchesToWpfPixels(layoutFrameProperties.Y1), 
                                                                                              width, height, false, layoutFrameProperties.BorderPen.PenPattern);

                if (canvasShape == null) {
                    // A null shape is turned into an exception so that it ends up on the same
                    // null-return path as any other creation failure.
                    throw new ArgumentNullException("canvasShape");
                }

                // finish creating the frame
                destinationWindow = FinishShapeFrame(controller, layoutFrameProperties, canvasShape);
            } catch (Exception) {
                // a frame that cannot be created is returned as null
            }

            return destinationWindow;
        }

        /// <summary>
        /// Either sets the style for this object or pulls the style(s) from the controller if not specified
        /// </summary>
        /// <param name="controller">this existing controller</param>
        /// <param name="layoutFrameProperties">the existing existing layoutframe properties</param>
        /// <param name="isClosed">true if shape is closed. This determines whether or not to go to the controller and get the background brush</param>
        private static void ValidateStyles(ILayoutController controller, LayoutFrameProperties layoutFrameProperties, bool isClosed = true) {
            // check input
            if (controller != null && layoutFrameProperties != null) {
                // if it's a closed shape, set a default if necessary
                if (isClosed) {
                    // A closed shape without a brush takes the controller's current brush, so a
                    // new closed shape gets the brush currently selected in the controller.
                    if (layoutFrameProperties.BackgroundBrush == null) {
                        layoutFrameProperties.BackgroundBrush = controller.GetCurrentBackgroundBrush();
                    }
                }

                // set a default for borderpen if it's null
                if (layoutFrameProperties.BorderPen == null) {
                    // Every shape kind needs a pen. The factories read BorderPen.PenWidth and
                    // PenPattern right after this call.
                    layoutFrameProperties.BorderPen = controller.GetCurrentBorderWpfPen();
                }
            }
        }

        /// <summary>
        /// Factory method to create an RectangleFrame. 
        /// </summary>
        /// <param name="controller">The layout</param>
        /// <param name="layoutFrameProperties">These properties hold the x, y, width and height values (these are in workspace co-ordinates). 
        /// In order to create the rectangle shape correctly, we need to convert the values to wpf Pixels. The workspace co-ordinate units are 
        /// also relative to layout or if selected, paper units</param>
        /// <returns>a new instance of this frame as a drag window</returns>
        public static ShapeFrameControl CreateRectangleFrame(ILayoutController controller, LayoutFrameProperties layoutFrameProperties) {
            ShapeFrameControl destinationWindow = null;
            double width;
            double height;

            // validate input
            if (controller == null || layoutFrameProperties == null) {
                return null;
            }

            // Rectangles follow the same steps as ellipses: default styles, conversion to pixels,
            // shape creation, then FinishShapeFrame.
            ValidateStyles(controller, layoutFrameProperties, true);

                try {
                // convert the width and height to WPF pixels
                double borderPenWidth = GetWidthHeightPenWidth(controller, layoutFrameProperties, layoutFrameProperties.BorderPen.PenWidth, out width, out height);

                // create the canvas shape
                    var canvasShape = CanvasShape.Create(RectangleCanvasShape.CreateNewRectangleShape(layoutFrameProperties.BackgroundBrush,
                                                                                                      layoutFrameProperties.BorderPen, borderPenWidth, width, height), 
                                                                                                      WpfHelper.InchesToWpfPixels(layoutFrameProperties.X1), 
                                                                                                      WpfHelper.InchesToWpfPixels(layoutFrameProperties.Y1), 
                                                                                                      width, height, false, layoutFrameProperties.BorderPen.PenPattern);

                if (canvasShape == null) {
                    throw new ArgumentNullException("canvasShape");
                }

                // finish creating the frame
                destinationWindow = FinishShapeFrame(controller, layoutFrameProperties, canvasShape);
            } catch (Exception) {
                // a frame that cannot be created is returned as null
            }

            return destinationWindow;
        }

        /// <summary>
        /// Factory method to create an RoundedRectangleFrame. 
        /// </summary>
        /// <param name="radiusX">radius in the x direction</param>
        /// <param name="radiusY">radius in the y direction</param>
        /// <param name="controller">The layout</param>
        /// <param name="layoutFrameProperties">These properties hold the x, y, width and height values (these are in workspace co-ordinates). 
        /// In order to create the rectangle shape correctly, we need to convert the values to wpf Pixels. The workspace co-ordinate units are 
        /// also relative to layout or if selected, paper units</param>
        /// <returns>a new instance of this frame as a drag window</returns>
        public static ShapeFrameControl CreateRoundedRectangleFrame(double radiusX, double radiusY, ILayoutController controller, LayoutFrameProperties layoutFrameProperties) {
            ShapeFrameControl destinationWindow = null;
            double width;
            double height;

            // validate input
            if (controller == null || layoutFrameProperties == null) {
                return null;
            }

            ValidateStyles(controller, layoutFrameProperties, true);

            try {
                // convert the width and height to WPF pixels
                double borderPenWidth = GetWidthHeightPenWidth(controller, layoutFrameProperties, layoutFrameProperties.BorderPen.PenWidth, out width, out height);
                // The corner radii are given in inches and are converted to pixels like the other
                // sizes.
                double radiusXInPixels = WpfHelper.InchesToWpfPixels(radiusX);
                double radiusYInPixels = WpfHelper.InchesToWpfPixels(radiusY);
                var canvasShape = CanvasShape.Create(RoundedRectangleCanvasShape.CreateNewRoundedRectangleShape(layoutFrameProperties.BackgroundBrush,
                                                                                                                  layoutFrameProperties.BorderPen, borderPenWidth, width, height, radiusXInPixels, radiusYInPixels), 
                                                                                                                  WpfHelper.InchesToWpfPixels(layoutFrameProperties.X1), 
                                                                                                                  WpfHelper.InchesToWpfPixels(layoutFrameProperties.Y1), 
                                                                                                                  width, height, true, layoutFrameProperties.BorderPen.PenPattern);

                if (canvasShape == null) {
                    throw new ArgumentNullException("canvasShape");
                }

                // finish creating the frame
                destinationWindow = FinishShapeFrame(controller, layoutFrameProperties, canvasShape);
            } catch (Exception) {
                // a frame that cannot be created is returned as null
            }

            return destinationWindow;
        }

        /// <summary>
        /// Factory method to create an PolyLineFrame. 
        /// </summary>
        /// <param name="controller">The layout</param>
        /// <param name="layoutFrameProperties">These barStyle values for this frame</param>
        /// <returns>a new instance of this frame as a dragging window</returns>
        public static ShapeFrameControl CreatePolylineFrame(ILayoutController controller, LayoutFrameProperties layoutFrameProperties, List<WpfPoint> points) {
            ShapeFrameControl destinationWindow = null;

            // validate input
            if (controller == null || layoutFrameProperties == null) {
                return null;
            }

            // Polylines are open, so no default background brush is filled in.
            ValidateStyles(controller, layoutFrameProperties, false);

            try {
                // convert the width and height to WPF pixels
                double borderPenWidth = GetPenWidthAsWpf(controller, layoutFrameProperties, layoutFrameProperties.BorderPen.PenWidth);

                // create new polyline
                var polyline = CanvasPolylineShape.CreateNewPolylineShape(layoutFrameProperties.BorderPen.WpfPenPasses[0], borderPenWidth);
                // A null polyline gives a null frame without raising an exception.
                if (polyline != null)
                {

                    if (points != null)
                {
                        foreach (var point in points) {
                            // work around for the design of CanvasPolyline
                            // CanvasPoyline scaled the polyline whenever any border line setting changed. We have not determined a need for scaling, and since they put it into the updatevisual, 
                            // there's no way to stop it from resetting the points inside of the shape. For now we have to call InchesToWpfPixels before adding the points to the polyline vs.
                            // scaling in the CanvasPolyline
                            polyline.Points.Add(new WpfPoint(WpfHelper.InchesToWpfPixels(point.X),
                                                                WpfHelper.InchesToWpfPixels(point.Y)));
                        }
                    }

                    // A zero margin keeps the polyline's bounds equal to its points, which the
                    // frame's size and position rely on.
                    polyline.Margin = new Thickness(0.0);
                    // create the canvas shape and additional properties
                    var canvasShape = new CanvasPolylineShape(polyline) { PenPattern = layoutFrameProperties.BorderPen.PenPattern };
                    destinationWindow = FinishShapeFrame(controller, layoutFrameProperties, canvasShape);

                }
            } catch (Exception) {
                    // a frame that cannot be created is returned as null
                }

            return destinationWindow;
        }

        /// <summary>
        /// Factory method to create an PolygonFrame. 
        /// </summary>
        /// <param name="controller">The layout</param>
        /// <param name="layoutFrameProperties">These barStyle values for this frame</param>
        /// <returns>a new instance of this frame as a dragging window</returns>
        public static ShapeFrameControl CreatePolygonFrame(ILayoutController controller, LayoutFrameProperties layoutFrameProperties, List<WpfPoint> points) {
            ShapeFrameControl destinationWindow = null;

            // validate input
            if (controller == null || layoutFrameProperties == null) {
                return null;
            }

            ValidateStyles(controller, layoutFrameProperties, true);

            try {
                // convert the width and height to WPF pixels
                double borderPenWidth = GetPenWidthAsWpf(controller, layoutFrameProperties, layoutFrameProperties.BorderPen.PenWidth);

                // create poly gone shape with border using line style
                // NOTE: The polygon gets scaled to fit in the canvas, so any editing
                // scaling must scale out this scaling factor automatically. It's a hidden transform in the shape
                var polygon = CanvasPolygonShape.CreateNewPolygonShape(layoutFrameProperties.BackgroundBrush,
                                                                          layoutFrameProperties.BorderPen, borderPenWidth);

                if (points != null)
                {
                    // The default point is only a placeholder. It is always replaced at index 0
                    // before it is compared.
                    WpfPoint initialPoint = new WpfPoint();
                    for (var i = 0; i < points.Count; i++)
                {
                        bool addPoint = true;

                        var point = points[i];
                    
                        // Index 0 is never skipped. A list with a single point keeps that point,
                        // because the last-index test is not reached for it.
                        if (i == 0)
                    {
                            // remember the first point so a closing duplicate at the end is skipped
                            initialPoint = point;
                        }
                        else if (i == points.Count - 1)
                        {
                            // Example: the points A, B, C, A keep A, B and C. The polygon closes
                            // on its own, so the repeated end point would give a zero-length edge.
                            if (point == initialPoint)
                            {
                                addPoint = false;
                        }
                    }

                        // The points are converted to pixels as they are added, for the same
                        // reason as in the polyline factory.
                        if (addPoint)
                    {
                        // work around for the design of CanvasPolyline
                        // CanvasPoyline scaled the polyline whenever any border line setting changed. We have not determined a need for scaling, and since they put it into the updatevisual, 
                        // there's no way to stop it from resetting the points inside of the shape. For now we have to call InchesToWpfPixels before addinig the points to the polyline vs.
                        // scaling in the CanvasPolyline
                        polygon.Points.Add(new WpfPoint(WpfHelper.InchesToWpfPixels(point.X),
                                                            WpfHelper.InchesToWpfPixels(point.Y)));
                }
                    }
                }

                // create the canvas shape and additional properties
                var canvasShape = new CanvasPolygonShape(polygon) { PenPattern = layoutFrameProperties.BorderPen.PenPattern};

                // finish creating the frame
                destinationWindow = FinishShapeFrame(controller, layoutFrameProperties, canvasShape);
            } catch (Exception) {
                // a frame that cannot be created is returned as null
            }

            return destinationWindow;
        }

        /// <summary>
        /// Factory method to create an LineFrame. 
        /// </summary>
        /// <param name="controller">The layout</param>
        /// <param name="layoutFrameProperties">These barStyle values for this frame</param>
        /// <param name="x1">x1 double</param>
        /// <param name="y1">y1 double</param>
        /// <param name="x2">x2 double</param>
        /// <param name="y2">y2 double</param>
        /// <returns>a new instance of this frame as a dragging window</returns>
        public static ShapeFrameControl CreateLineFrame(ILayoutController controller, LayoutFrameProperties layoutFrameProperties, double x1, double y1, double x2, double y2) {
            ShapeFrameControl destinationWindow = null;

            // validate input
            if (controller == null || layoutFrameProperties == null) {
                return null;
            }

            // Lines are open shapes, so they get no default background brush.
            ValidateStyles(controller, layoutFrameProperties, false);

            try {
                // convert points values to WPF units
                double xPoint1Wpf = WpfHelper.InchesToWpfPixels(x1);
                double yPoint1Wpf = WpfHelper.InchesToWpfPixels(y1);
                double xPoint2Wpf = WpfHelper.InchesToWpfPixels(x2);
                double yPoint2Wpf = WpfHelper.InchesToWpfPixels(y2);

                // convert the border pen width to WPF pixels.
                double borderPenWidth = GetPenWidthAsWpf(controller, layoutFrameProperties, layoutFrameProperties.BorderPen.PenWidth);

                // create new Polyline for line kind of shape.
                var polyline = CanvasPolylineShape.CreateNewPolylineShape(layoutFrameProperties.BorderPen.WpfPenPasses[0], borderPenWidth);
                // Exactly two points are added: the start point and then the end point. They are
                // stored as mouse points in the same order.
                polyline.Points.Add(new WpfPoint(xPoint1Wpf, yPoint1Wpf));
                polyline.Points.Add(new WpfPoint(xPoint2Wpf, yPoint2Wpf));

                // create line canvas shape and additional properties
                var canvasShape = new CanvasLineShape(polyline) {
                    MousePoint1 = new WpfPoint(xPoint1Wpf, yPoint1Wpf),
                    MousePoint2 = new WpfPoint(xPoint2Wpf, yPoint2Wpf),
                    PenPattern = layoutFrameProperties.BorderPen.PenPattern
                };

                // finish creating the frame
                destinationWindow = FinishShapeFrame(controller, layoutFrameProperties, canvasShape);
            } catch (Exception) {
                // a frame that cannot be created is returned as null
            }

            return destinationWindow;
        }

        /// <summary>
        /// Helper to complete the build of a generic polyline or polygon
        /// </summary>
        /// <param name="controller">This shape's controller</param>
        /// <param name="layoutFrameProperties">This frame's layout properties</param>
        /// <param name="canvasShape">The canvas shape instance</param>
        private static ShapeFrameControl FinishShapeFrame(ILayoutController controller, LayoutFrameProperties layoutFrameProperties, CanvasShape canvasShape) {
            // cache the background brush and border brush in clr formats for fast access
            canvasShape.CacheStrokePen(layoutFrameProperties.BorderPen);
            canvasShape.CacheBackgroundBrush(layoutFrameProperties.BackgroundBrush, false);

            // The bounds must be initialised before the constructor runs, since the constructor
            // draws using them.
            InitFrameBounds(layoutFrameProperties, canvasShape);
        
            // The canvas is sized again after construction from the same shape bounds, which pins
            // the canvas to the initialised size.
            var destinationWindow = new ShapeFrameControl(controller, canvasShape) {ShapeCanvas = { Width = GetRequiredCanvasWidth(canvasShape), Height = GetRequiredCanvasHeight(canvasShape) } };

            return destinationWindow;
        }

        /// <summary>
        /// initialize the canvas shape bounds and the frame bounds equally
        /// </summary>
        /// <param name="canvasShape">A shape</param>
        /// <param name="layoutFrameProperties">this frame's properties</param>
        private static void InitFrameBounds(LayoutFrameProperties layoutFrameProperties, CanvasShape canvasShape) {
            // The shape's bounds are computed first, and the properties are then overwritten from
            // them, so the shape is the source for the saved position and size.
            canvasShape.InitVisualBounds();

            // update the frame properties from the shape
            UpdateFramePropertiesBounds(layoutFrameProperties, canvasShape);

            // set the ZIndex. Zindex CANNOT be negative (argumentexception is thrown)
            Canvas.SetZIndex(canvasShape.Shape, layoutFrameProperties.ZIndex);
        }

        /// <summary>
        /// update the frame properties width,height and x1,y1 properties from the shapes visual bounds
        /// </summary>
        private static void UpdateFramePropertiesBounds(LayoutFrameProperties layoutFrameProperties, CanvasShape canvasShape) {
                // The shape's pixel bounds are written back in inches, so the saved properties
                // describe the bounds including the stroke.
                layoutFrameProperties.Width = WpfHelper.WpfPixelsToInches(canvasShape.Width);
                layoutFrameProperties.Height = WpfHelper.WpfPixelsToInches(canvasShape.Height);
                layoutFrameProperties.X1 = WpfHelper.WpfPixelsToInches(canvasShape.Left);
                layoutFrameProperties.Y1 = WpfHelper.WpfPixelsToInches(canvasShape.Top);
        }

        /// <summary>
        /// update the frame bounds from the frame properties width,height,X1, Y1 properties
        /// </summary>
        /// <param name="canvasShape">A shape</param>
        /// <param name="layoutFrameProperties">this frame's properties</param>
        private static void UpdateShapeBounds(CanvasShape canvasShape, LayoutFrameProperties layoutFrameProperties) {
                // This is the reverse conversion of UpdateFramePropertiesBounds: inches to pixels.
                // It sets the shape's size and position directly.
                canvasShape.Shape.Width = WpfHelper.InchesToWpfPixels(layoutFrameProperties.Width);
                canvasShape.Shape.Height = WpfHelper.InchesToWpfPixels(layoutFrameProperties.Height);
                canvasShape.Left = WpfHelper.InchesToWpfPixels(layoutFrameProperties.X1);
                canvasShape.Top = WpfHelper.InchesToWpfPixels(layoutFrameProperties.Y1);
        }
    }
}
