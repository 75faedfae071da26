/*
 * Holds the position, size, canvas limits, style and name of one layout frame, and raises
 * PropertyChanged for each property that changes. Most setters return early when the value equals
 * the stored one. The position and size setters also drop out-of-range values without any error,
 * so set MinCanvasXCord, MinCanvasYCord, MinimumWidth, MinimumHeight and ShowLinePicker before X1,
 * Y1, Width and Height. When ItemAspectRatio is set, changing Width or Height recomputes the
 * other. OptionalNameClause turns the name into a clause that can be added to a MapBasic command.
 */
using TeltaTro.MelsaNex.Base;
using TeltaTro.MelsaNex.Controllers;
using System;
using System.ComponentModel;
using System.Windows.Media;
namespace TeltaTro.MelsaNex.Controls
{
    /// <summary>
    /// Container class for all layout frame properties
    /// </summary>
    public class LayoutFrameProperties : INotifyPropertyChanged
    {
        public const String DefaultFrameName = "";
        /// <summary>
        /// Starts with a canvas minimum of 0, so X1 and Y1 reject negative values. It also starts
        /// with no aspect ratio and with ShowLinePicker off, so Width and Height reject zero or
        /// negative values.
        /// </summary>
        public LayoutFrameProperties()
        {
            _canvasMinimumX = 0;
            _canvasMinimumY = 0;
            _itemAspectRatio = null;
            _showLinePicker = false;
        }

        /// <summary>
        /// Assigns through the setters against the default limits of 0. A negative x or y, or a
        /// width or height of 0 or less, is dropped and that property stays 0. A null name throws
        /// from the Name setter.
        /// </summary>
        public LayoutFrameProperties(double x, double y, double width, double height, int zIndex = int.MaxValue, String name = "")
        {
            X1 = x;
            Y1 = y;
            Width = width;
            Height = height;
            ZIndex = zIndex;
            Name = name;

        }

        /// <summary>
        /// Properties of a frame on a page whose canvas starts at minCoordInches, so X1 and Y1 may
        /// go down to that minimum.
        /// </summary>
        public LayoutFrameProperties(System.Windows.Point minCoordInches) : this()
        {
            // Sets the fields directly, so no PropertyChanged is raised; no handler can be
            // attached while the constructor runs.
            _canvasMinimumX = minCoordInches.X;
            _canvasMinimumY = minCoordInches.Y;
        }

        #region PaperUnitType

        private short _paperUnitType;
        public short PaperUnitType
        {
            get
            {
                return _paperUnitType;
            }
            set
            {
                if (_paperUnitType == value)
                    return;

                _paperUnitType = value;
                NotifyPropertyChanged("PaperUnitType");
            }
        }

        #endregion

        #region UnitTypeStringValue

        private string _paperUnitTypeString;
        public string UnitTypeStringValue
        {
            get
            {
                return _paperUnitTypeString;
            }
            set
            {
                if (_paperUnitTypeString == value)
                    return;

                _paperUnitTypeString = value;
                NotifyPropertyChanged("UnitTypeStringValue");
            }
        }

        #endregion

        #region X1, Y1, Height, Width

        private double _boundsX1 = 0;
        public double X1
        {
            get
            {
                return _boundsX1;
            }

            set
            {
                // An equal value returns with no notification. A value below MinCanvasXCord is
                // dropped silently and the old X1 stays: with a minimum of -1, X1 = -0.5 is kept
                // and X1 = -2 is ignored.
                if (WpfHelper.DoublesEqual(_boundsX1, value))
                    return;

                // don't allow negative values, which won't be visible
                if (value < MinCanvasXCord)
                    return;

                _boundsX1 = value;
                NotifyPropertyChanged("X1");
            }
        }

        private double _boundsY1 = 0;
        public double Y1
        {
            get
            {
                return _boundsY1;
            }

            set
            {
                // Same rules as X1, checked against MinCanvasYCord.
                if (WpfHelper.DoublesEqual(_boundsY1, value))
                    return;

                // don't allow negative values, which won't be visible
                if (value < MinCanvasYCord)
                    return;

                _boundsY1 = value;
                NotifyPropertyChanged("Y1");
            }
        }

        private double _width = 0;
        public double Width
        {
            get
            {
                return _width;
            }

            set
            {
                // A width below MinimumWidth is dropped. A zero or negative width at or above that
                // minimum passes only while ShowLinePicker is true, so that flag has to be set
                // first.
                if (WpfHelper.DoublesEqual(_width, value) || value < MinimumWidth)
                    return;

                if (value <= 0 && !ShowLinePicker)
                    return;

                _width = value;

                // Height becomes ItemAspectRatio times Width, and Height's setter then recomputes
                // Width from it. With a ratio of 0.5 and Width set to 4, Height becomes 2 and
                // Width becomes 2 / 0.5 = 4, which the equality check stops. Height's
                // PropertyChanged fires before Width's. A computed height below MinimumHeight is
                // dropped and Height keeps its old value.
                if (ItemAspectRatio != null)
                    RecalculateHeightFromAspectRatio();

                NotifyPropertyChanged("Width");
            }
        }

        private double _height = 0;
        public double Height
        {
            get
            {
                return _height;
            }

            set
            {
                // Same limits as Width, checked against MinimumHeight and ShowLinePicker.
                if (WpfHelper.DoublesEqual(_height, value) || value < MinimumHeight)
                    return;

                if (value <= 0 && !ShowLinePicker)
                    return;

                _height = value;

                // Width becomes Height / ItemAspectRatio, the inverse of the Width setter, so the
                // ratio stands for height over width.
                if (ItemAspectRatio != null)
                    RecalculateWidthFromAspectRatio();

                NotifyPropertyChanged("Height");
            }
        }

        private double? _itemAspectRatio;
        public double? ItemAspectRatio
        {
            get
            {
                return _itemAspectRatio;
            }

            set
            {
                // There is no equality check and no recalculation here: the current Width and
                // Height stay as they are until one of them next changes.
                _itemAspectRatio = value;
                NotifyPropertyChanged("ItemAspectRatio");
            }
        }

        #endregion

        #region Canvas Dimension

        /// <summary>
        /// Lower bound that X1 is checked against; an X1 already stored is not checked again when
        /// this bound changes.
        /// </summary>
        private double _canvasMinimumX;
        public double MinCanvasXCord
        {
            get
            {
                return _canvasMinimumX;
            }
            set
            {
                if (WpfHelper.DoublesEqual(_canvasMinimumX, value))
                    return;

                _canvasMinimumX = value;
                NotifyPropertyChanged("MinCanvasXCord");
            }
        }

        private double _canvasMinimumY;
        public double MinCanvasYCord
        {
            get
            {
                return _canvasMinimumY;
            }

            set
            {
                if (WpfHelper.DoublesEqual(_canvasMinimumY, value))
                    return;

                _canvasMinimumY = value;
                NotifyPropertyChanged("MinCanvasYCord");
            }
        }

        /// <summary>
        /// MaxCanvasXCord and MaxCanvasYCord are stored and announced, but no setter in this class
        /// reads them.
        /// </summary>
        private double _canvasMaximumX;
        public double MaxCanvasXCord
        {
            get
            {
                return _canvasMaximumX;
            }
            set
            {
                if (WpfHelper.DoublesEqual(_canvasMaximumX, value))
                    return;

                _canvasMaximumX = value;
                NotifyPropertyChanged("MaxCanvasXCord");
            }
        }

        private double _canvasMaximumY;
        public double MaxCanvasYCord
        {
            get
            {
                return _canvasMaximumY;
            }
            set
            {
                if (WpfHelper.DoublesEqual(_canvasMaximumY, value))
                    return;

                _canvasMaximumY = value;
                NotifyPropertyChanged("MaxCanvasYCord");
            }
        }

        private double _minWidth = 0;
        public double MinimumWidth
        {
            get
            {
                return _minWidth;
            }
            set
            {
                if (WpfHelper.DoublesEqual(_minWidth, value))
                    return;

                // Rounds to three decimals by formatting with N3 and parsing back in the current
                // culture, so 0.12345 becomes 0.123. The Width setter compares against this
                // rounded value.
                _minWidth = Convert.ToDouble(value.ToString("N3"));
                NotifyPropertyChanged("MinimumWidth");
            }
        }

        private double _maxWidth = 0;
        public double MaximumWidth
        {
            get
            {
                return _maxWidth;
            }
            set
            {
                if (WpfHelper.DoublesEqual(_maxWidth, value))
                    return;

                // Rounded to three decimals in the same way as MinimumWidth.
                _maxWidth = Convert.ToDouble(value.ToString("N3"));
                NotifyPropertyChanged("MaximumWidth");
            }
        }

        private double _minHeight = 0;
        public double MinimumHeight
        {
            get
            {
                return _minHeight;
            }
            set
            {
                if (WpfHelper.DoublesEqual(_minHeight, value))
                    return;

                _minHeight = Convert.ToDouble(value.ToString("N3"));
                NotifyPropertyChanged("MinimumHeight");
            }
        }

        private double _maxHeight = 0;
        public double MaximumHeight
        {
            get
            {
                return _maxHeight;
            }
            set
            {
                if (WpfHelper.DoublesEqual(_maxHeight, value))
                    return;

                _maxHeight = Convert.ToDouble(value.ToString("N3"));
                NotifyPropertyChanged("MaximumHeight");
            }
        }

        private bool _showLinePicker;
        public bool ShowLinePicker
        {
            get
            {
                return _showLinePicker;
            }
            set
            {
                // There is no equality check, so every assignment notifies. Changing the flag does
                // not revisit a Width or Height that was already stored or rejected.
                _showLinePicker = value;
                NotifyPropertyChanged("ShowLinePicker");
            }
        }
        #endregion

        #region RotationAngle

        private double _rotationAngle = 0;
        public double RotationAngle
        {
            get
            {
                return _rotationAngle;
            }
            set
            {
                if (WpfHelper.DoublesEqual(_rotationAngle, value))
                    return;

                _rotationAngle = value;
                NotifyPropertyChanged("RotationAngle");
            }
        }

        #endregion

        #region Aspect ratio helpers
        /// <summary>
        /// Both helpers assign through the public setters, so each result passes the same range
        /// checks and triggers the opposite recalculation, which ends once the value matches.
        /// </summary>
        private void RecalculateHeightFromAspectRatio()
        {
            if (ItemAspectRatio != null)
                Height = ItemAspectRatio.Value * Width;
        }

        private void RecalculateWidthFromAspectRatio()
        {
            if (ItemAspectRatio != null)
                Width = Height / ItemAspectRatio.Value;
        }
        #endregion

        #region PenBrush Color

        private Brush _borderBrush;
        public Brush BorderColor
        {
            get
            {
                return _borderBrush;
            }
            set
            {
                // The early return needs a non-null stored brush that Equals the new one, so
                // assigning null twice notifies both times.
                if (_borderBrush != null && _borderBrush.Equals(value))
                    return;

                _borderBrush = value;

                NotifyPropertyChanged("BorderColor");
            }
        }
        #endregion

        #region PenBrush Width

        private short _borderPenWidth;
        public short BorderPenWidth
        {
            get
            {
                return _borderPenWidth;
            }
            set
            {
                if (_borderPenWidth == value)
                    return;

                _borderPenWidth = value;

                NotifyPropertyChanged("BorderPenWidth");
            }
        }

        #endregion

        #region FillBrush Color

        private Brush _backgroundColor;
        public Brush BackgroundColor
        {
            get
            {
                return _backgroundColor;
            }
            set
            {
                // Same null-aware equality check as BorderColor.
                if (_backgroundColor != null && _backgroundColor.Equals(value))
                    return;

                _backgroundColor = value;

                NotifyPropertyChanged("BackgroundColor");
            }
        }

        #endregion

        #region Foreground

        private Brush _foregroundColor;
        public Brush ForegroundColor
        {
            get
            {
                return _foregroundColor;
            }
            set
            {
                // Same null-aware equality check as BorderColor.
                if (_foregroundColor != null && _foregroundColor.Equals(value))
                    return;

                _foregroundColor = value;

                NotifyPropertyChanged("ForegroundColor");
            }
        }

        #endregion

        #region Z Index

        /// <summary>
        /// Starts at int.MaxValue, the same default as the constructor's zIndex parameter.
        /// </summary>
        private int _zIndex = int.MaxValue;

        public int ZIndex
        {
            get
            {
                return _zIndex;
            }
            set
            {
                if (_zIndex == value)
                    return;

                _zIndex = value;

                NotifyPropertyChanged("ZIndex");
            }
        }

        #endregion

        #region Name

        private string _name = "";

        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                // Null is refused with an exception rather than ignored, so _name is never null
                // and the null test below always passes.
                if (value == null)
                {
                    throw new System.ArgumentNullException("Name");
                }

                if (_name != null && _name.Equals(value))
                    return;

                _name = value;

                NotifyPropertyChanged("Name");
            } 
        }

        public bool NeedToPersistName
        {
            get
            {
                // An empty name is not written out, and OptionalNameClause then returns an empty
                // string.
                return (!String.IsNullOrEmpty(Name));
            }
        }

        public string OptionalNameClause(ILayoutController controller)
        {
            string result = "";
            if (NeedToPersistName)
            {
                // The leading space lets the clause be added directly to a command: a Name of Map1
                // with no controller gives ` Name "Map1"`. With a controller,
                // ConvertNameForWorkspace maps the name first.
                result = string.Format(" Name \"{0}\"",controller != null ? controller.ConvertNameForWorkspace(Name) : Name);
            }
            return result;
        }

        #endregion

        #region Center

        private double? _centerX;
        /// <summary>
        /// Centre of the frame; until it is set, computed from X1 and Width.
        /// </summary>
        public double CenterX
        {
            // Once a centre is set, it is kept even if X1 or Width later change, and nothing
            // resets it to null. With X1 = 1, Width = 4 and no centre set, CenterX is 3.
            get { return _centerX ?? X1 + Width / 2; }
            set { _centerX = value; NotifyPropertyChanged("CenterX"); }
        }

        private double? _centerY;
        /// <summary>
        /// Centre of the frame; until it is set, computed from Y1 and Height.
        /// </summary>
        public double CenterY
        {
            // Same rule as CenterX, using Y1 and Height.
            get { return _centerY ?? Y1 + Height / 2; }
            set { _centerY = value; NotifyPropertyChanged("CenterY"); }
        }

        #endregion

        #region Pen, Brush, LineType, WorkspaceVersion, Metadata

        private WpfPen _borderPen;
        public WpfPen BorderPen
        {
            get { return _borderPen; }
            // BorderPen and BackgroundBrush notify on every assignment; neither has an equality
            // check.
            set { _borderPen = value; NotifyPropertyChanged("BorderPen"); }
        }

        private WpfBrush _backgroundBrush;
        public WpfBrush BackgroundBrush
        {
            get { return _backgroundBrush; }
            set { _backgroundBrush = value; NotifyPropertyChanged("BackgroundBrush"); }
        }

        /// <summary>
        /// Direction of a straight line frame.
        /// </summary>
        public enum BasicLineType { None, Horizontal, Vertical, Diagonal }

        /// <summary>
        /// LineType, WorkspaceVersion and Metadata are plain auto-properties that raise no
        /// PropertyChanged.
        /// </summary>
        public BasicLineType LineType { get; set; }

        /// <summary>
        /// Oldest workspace version that can hold the frame.
        /// </summary>
        public WorkspaceVersionType WorkspaceVersion { get; set; }

        /// <summary>
        /// Key/value data kept with the frame's designer item.
        /// </summary>
        public System.Collections.Generic.Dictionary<string, string> Metadata { get; set; } = new System.Collections.Generic.Dictionary<string, string>();

        /// <summary>
        /// A name that matches the empty frame's default text in any letter case takes the default
        /// text's own spelling, which EmptyFrameControl then leaves out of the Name clause.
        /// </summary>
        public void CheckEmptyFrameDefaultName()
        {
            var defaultName = miui.Properties.Resources.Layout_EmptyFrame_DefaultText;
            // A name that already matches exactly raises no notification, because the Name setter
            // finds it equal.
            if (string.Equals(Name, defaultName, StringComparison.CurrentCultureIgnoreCase))
                Name = defaultName;
        }

        #endregion

        #region INotifyPropertyChanged members

        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(string propName)
        {
            // Property names are passed as string literals, so renaming a property means changing
            // its literal too, or bindings miss the update.
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }

        #endregion

    }
}
