namespace TeltaTro.MelsaNex.Controls.Layout
{
    using System.Windows;
    using System.Windows.Documents;
    using System.Windows.Input;
    using System.Windows.Media;

    /// <summary>
    /// Add a new empty rubber-banded frame to the layout design canvas.
    /// Preceeds the bind of a map later - see <see cref="LayoutCanvas.CompleteNewEmptyFrame"/>.
    /// </summary>
    public class NewFrameAdorner : Adorner
    {
        #region members

        /// <summary>
        /// The canvas where the activity will take place
        /// </summary>
        private readonly LayoutCanvas _canvas;

        /// <summary>
        /// Pen used by <see cref="OnRender"/> function
        /// </summary>
        private readonly Pen _rubberbandPen;

        /// <summary>
        /// End point used when dragging the mouse
        /// </summary>
        private Point? _endPoint;

        /// <summary>
        /// Start point used when dragging the mouse
        /// </summary>
        private Point? _startPoint;

        #endregion

        #region constructor
        /// <summary>
        /// Initializes a new instance of the NewFrameAdorner class
        /// </summary>
        /// <param name="canvas">The canvas where the activity will take place</param>
        /// <param name="dragStartPoint">Initial Point where the dragging rectangle starts</param>
        public NewFrameAdorner(LayoutCanvas canvas, Point? dragStartPoint)
            : base(canvas)
        {
            // The adorner is created over this canvas; the end point on mouse-up is measured
            // against it.
            _canvas = canvas;
            // The start point may be null; then no rectangle is drawn, but mouse-up still
            // completes the frame.
            _startPoint = dragStartPoint;
            // Dash lengths are in units of pen thickness, so with thickness 1 the dashes and gaps
            // are 2 pixels each, offset by 1.
            _rubberbandPen = new Pen(Brushes.Gray, 1) { DashStyle = new DashStyle(new double[] { 2 }, 1) };
        }

        #endregion
        #region Mouse event handling and rendering.

        /// <summary>
        /// Updates the end point of the rubber band while the mouse is dragged.
        /// </summary>
        /// <param name="e">The mouse state information and event data associated with a routed event.</param>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            // update the end point while the user drags the rectangle
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // Capture keeps move events coming when the pointer leaves the adorner during the
                // drag.
                if (!this.IsMouseCaptured)
                {
                    this.CaptureMouse();
                }

                _endPoint = e.GetPosition(this);
                this.InvalidateVisual();
            }
            else
            {
                // Moving without the button means the drag ended elsewhere; capture is released,
                // but the frame is completed only on mouse-up.
                if (this.IsMouseCaptured)
                {
                    this.ReleaseMouseCapture();
                }
            }

            e.Handled = true;
        }

        /// <summary>
        /// Implements any custom behavior that happens when the user releases the mouse button.
        /// </summary>
        /// <param name="e">The mouse state information and event data associated with a routed event.</param>
        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            if (this.IsMouseCaptured)
            {
                this.ReleaseMouseCapture();
            }

            // The adorner removes itself before completing the frame, so it is gone whatever
            // CompleteNewEmptyFrame does.
            AdornerLayer layer = AdornerLayer.GetAdornerLayer(_canvas);
            if (layer != null)
            {
                layer.Remove(this);
            }

            e.Handled = true;

            if (_canvas != null)
            {
                _canvas.CompleteNewEmptyFrame(e.GetPosition(_canvas));
            }
        }

        /// <summary>
        /// Renders the Adorner
        /// </summary>
        /// <param name="dc">The drawing instructions for a specific element.</param>
        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);

            // without a background the OnMouseMove event would not be fired!
            dc.DrawRectangle(Brushes.Transparent, null, new Rect(this.RenderSize));

            if (_startPoint.HasValue && _endPoint.HasValue)
            {
                // Rect from two points normalizes, so dragging up or left still gives a positive
                // size.
                dc.DrawRectangle(Brushes.Transparent, _rubberbandPen, new Rect(_startPoint.Value, _endPoint.Value));
            }
        }

        #endregion
    }
}
