/*
 * Builds the workspace command text for a layout frame with no content, and supplies a binding
 * converter that wraps a non-empty name in angle brackets for display. GetMbString first checks
 * the frame size. It then turns the origin plus width and height into two corner points and adds
 * optional pen and brush clauses. Next come a one-based z priority from the controller and a name
 * clause from OptionalNameClause. The name clause is left out while the frame still carries the
 * default name from resources.
 */
using System;
using System.Text;
using System.Windows.Data;
using TeltaTro.MelsaNex.Base;
using TeltaTro.MelsaNex.Controllers;

namespace TeltaTro.MelsaNex.Controls.Layout
{
    /// <summary>
    /// Interaction logic for EmptyFrameControl.xaml
    /// </summary>
    public partial class EmptyFrameControl : BasicFrameControl, IFrame
    {
        /// <summary>
        /// OptionalNameClause compares frame names to this value ignoring case, so a frame still
        /// named "default" in any casing writes no Name clause.
        /// </summary>
        private readonly string _defaultFrameName = miui.Properties.Resources.Layout_EmptyFrame_DefaultText;

        public ILayoutController Controller { get; protected set; }

        public EmptyFrameControl(ILayoutController controller)
        {
            Controller = controller;
            InitializeComponent();
        }

        public override string GetMbString(LayoutFrameProperties layoutFrameProperties)
        {
            // A zero or negative width or height is rejected before any text is built.
            if (layoutFrameProperties.Width <= 0 || layoutFrameProperties.Height <= 0)
                throw new ArgumentException("One or more parameters are invalid");
            var sb = new StringBuilder("");
            var x1 = layoutFrameProperties.X1;
            var y1 = layoutFrameProperties.Y1;
            // The far corner is derived from origin plus size, so X1 2 with Width 3 gives x2 5.
            var x2 = layoutFrameProperties.X1 + layoutFrameProperties.Width;
            var y2 = layoutFrameProperties.Y1 + layoutFrameProperties.Height;

            // We save just the frame Bounds, size, Border and Background
            sb.Append("Create Frame");
            sb.AppendFormat(" ({0},{1}) ({2},{3})", x1.DoubleToMbString(), y1.DoubleToMbString(), x2.DoubleToMbString(), y2.DoubleToMbString());

            // A null pen or brush formats as empty text, leaving only the surrounding spaces.
            sb.AppendFormat(" {0} ", layoutFrameProperties.BorderPen?.ToMapBasicPen());
            sb.AppendFormat(" {0} ", layoutFrameProperties.BackgroundBrush?.ToMapBasicBrush());
            IFrame frame = this;
            // The controller's z priority is shifted by one, so a priority of 0 is written as
            // Priority 1.
            sb.AppendFormat(" Priority {0}", Controller.GetFrameZPriority(frame) + 1);
            sb.Append(OptionalNameClause(Controller, layoutFrameProperties));
            
            return sb.ToString();
        }

        private string OptionalNameClause(ILayoutController controller, LayoutFrameProperties layoutFrameProperties)
        {
            string name = "";

            if (layoutFrameProperties == null)
            {
                return name;
            }

            if (!string.Equals(layoutFrameProperties.Name, _defaultFrameName, StringComparison.CurrentCultureIgnoreCase))
            {
                // A controller, when present, converts the name for the workspace; otherwise the
                // raw name is quoted.
                name = " Name \"" + (controller != null ? controller.ConvertNameForWorkspace(layoutFrameProperties.Name) : layoutFrameProperties.Name) + "\"";
            }

            return name;
        }

        /// <summary>
        /// Gets a value indicating whether the frame is Empty.
        /// </summary>
        public override bool IsEmpty
        {
            get { return true; }
        }
    }

    public class EmptyFrameNameConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var str = value as string;
            if (!string.IsNullOrEmpty(str))
            {
                // A value of "Map" is shown as "< Map >"; null or empty input is returned
                // unchanged.
                return "< " + str + " >";
            }

            return str;
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
