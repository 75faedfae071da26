/*
 * Shows one text frame on a layout canvas and lets the user edit it in place. The raw Text is
 * evaluated through SmartTextEvaluator, with the controller's frame context set, and then
 * upper-cased and expanded to give DisplayText. Entering and leaving edit mode opens and closes an
 * undo change group with the controller and checks the text length on exit. The PropertyChanged
 * handler cascades each change into the derived properties (DisplayText, HaloText, alignments,
 * LineHeight) and invalidates the visual so OnRender can redraw the opaque fill and the halo
 * outline. A boolean-to-visibility converter with an optional reversal sits alongside.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using TeltaTro.MelsaNex.Base;
using TeltaTro.MelsaNex.Controllers;
using TeltaTro.MelsaNex.Controls.Layout.Properties;

namespace TeltaTro.MelsaNex.Controls.Layout
{
    [SuppressMessage("ReSharper", "MemberCanBePrivate.Global")]
    public partial class TextFrameControl : BasicFrameControl, ITextFrameControl
    {
        #region constants

        /// <summary>
        /// Halo pen thickness is 1.0 + (FontSize - 10) * 0.01, then times 1.05 when bold. FontSize
        /// 30 gives 1.2, or 1.26 bold; FontSize 5 gives 0.95.
        /// </summary>
        private const double _baseSize = 10.0;
        private const double _thicknessBaseSize = 1.0;
        private const double _incrementPerPoint = 0.01;
        private const double _boldAdjustment = 1.05;
        /// <summary>
        /// Only read through DefaultMinSize.
        /// </summary>
        private const double _minSize = 2.0;

        #endregion

        #region relative properties

        public ILayoutController Controller { get; protected set; }

        #endregion

        #region constructor

        /// <summary>
        /// Controller is stored before InitializeComponent and the handler subscriptions; these
        /// handlers are detached again in NotifyContentRemoved. A null FocusVisualStyle removes
        /// WPF's dashed focus rectangle while Focusable still lets the frame take keyboard focus.
        /// </summary>
        public TextFrameControl(ILayoutController controller, bool isRightToLeft = false)
        {
            this.Controller = controller;

            InitializeComponent();

            Focusable = true;
            FocusVisualStyle = null;
            this.FlowDirection = isRightToLeft ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
            IsAdding = false;

            this.PropertyChanged += TextFrameControl_PropertyChanged;
            this.Loaded += TextFrameControl_Loaded;
        }

        #endregion
        public double DefaultMinSize => _minSize;

        #region clean up

        /// <summary>
        /// clean up
        /// </summary>
        public override void NotifyContentRemoved()
        {
            // Detaches this control's handlers after the base cleanup; removing a handler that was
            // never attached does nothing.
            base.NotifyContentRemoved();

            this.RequestBringIntoView -= TextFrameRequestBringIntoView;
            this.MouseDoubleClick -= TextFrameControl_MouseDoubleClick;
            this.PropertyChanged -= TextFrameControl_PropertyChanged;
            this.Loaded -= TextFrameControl_Loaded;
        }

        #endregion

        #region RoutedEvents

        /// <summary>
        /// Bubbles from this frame each time IsInEditMode actually changes value, after the undo
        /// group has been opened or closed.
        /// </summary>
        public static readonly RoutedEvent InEditChangeEvent =
            EventManager.RegisterRoutedEvent("InEditChange", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(TextFrameControl));

        public event RoutedEventHandler InEditChange
        {
            add { AddHandler(InEditChangeEvent, value); }
            remove { RemoveHandler(InEditChangeEvent, value); }
        }

        protected virtual void RaiseInEditChangeEvent()
        {
            var newEventArgs = new RoutedEventArgs(TextFrameControl.InEditChangeEvent, this);
            RaiseEvent(newEventArgs);
        }

        /// <summary>
        /// Bubbling routed event; RaiseOnFontStyleChangedEvent raises it with this frame as the
        /// source.
        /// </summary>
        public static readonly RoutedEvent OnFontStyleChangedEvent =
          EventManager.RegisterRoutedEvent("OnFontStyleChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(TextFrameControl));

        public event RoutedEventHandler OnFontStyleChanged
        {
            add { AddHandler(OnFontStyleChangedEvent, value); }
            remove { RemoveHandler(OnFontStyleChangedEvent, value); }
        }

        protected virtual void RaiseOnFontStyleChangedEvent()
        {
            var newEventArgs = new RoutedEventArgs(TextFrameControl.OnFontStyleChangedEvent, this);
            RaiseEvent(newEventArgs);
        }

        #endregion


        #region DependencyProperties

        /// <summary>
        /// Registered defaults: empty Text, editable, not editing, single spacing, left alignment,
        /// transparent BackColor, no underline or shadow. Only IsErrorInExpression has a change
        /// callback, and it updates the tooltip.
        /// </summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(String), typeof(TextFrameControl), new PropertyMetadata(""));
        public static readonly DependencyProperty IsTextTooLongProperty = DependencyProperty.Register("IsTextTooLong", typeof(Boolean), typeof(TextFrameControl), new PropertyMetadata(false));
        public static readonly DependencyProperty IsErrorInExpressionProperty = DependencyProperty.Register("IsErrorInExpression", typeof(Boolean), typeof(TextFrameControl), new PropertyMetadata(false, OnIsErrorInExpressionChanged));
        public static readonly DependencyProperty IsEditableProperty = DependencyProperty.Register("IsEditable", typeof(Boolean), typeof(TextFrameControl), new PropertyMetadata(true));
        public static readonly DependencyProperty IsInEditModeProperty = DependencyProperty.Register("IsInEditMode", typeof(Boolean), typeof(TextFrameControl), new PropertyMetadata(false));
        public static readonly DependencyProperty LineSpacingProperty = DependencyProperty.Register("LineSpacing", typeof(LineSpacing), typeof(TextFrameControl), new PropertyMetadata(LineSpacing.Single));
        public static readonly DependencyProperty TextAlignmentProperty = DependencyProperty.Register("TextAlignment", typeof(TextAlignment), typeof(TextFrameControl), new PropertyMetadata(TextAlignment.Left));
        public static readonly DependencyProperty AllCapsProperty = DependencyProperty.Register("AllCaps", typeof(Boolean), typeof(TextFrameControl), new PropertyMetadata(false));
        public static readonly DependencyProperty ExpandedProperty = DependencyProperty.Register("Expanded", typeof(Boolean), typeof(TextFrameControl), new PropertyMetadata(false));
        public static readonly DependencyProperty UnderlineProperty = DependencyProperty.Register("Underline", typeof(TextDecorationCollection), typeof(TextFrameControl), new PropertyMetadata(null));
        public static readonly DependencyProperty ShadowProperty = DependencyProperty.Register("Shadow", typeof(System.Windows.Media.Effects.Effect), typeof(TextFrameControl), new PropertyMetadata(null));
        public static readonly DependencyProperty BackColorProperty = DependencyProperty.Register("BackColor", typeof(System.Windows.Media.Color), typeof(TextFrameControl), new PropertyMetadata(System.Windows.Media.Colors.Transparent));
        public static readonly DependencyProperty HaloProperty = DependencyProperty.Register("Halo", typeof(System.Boolean), typeof(TextFrameControl), new PropertyMetadata(false));
        public static readonly DependencyProperty OpaqueProperty = DependencyProperty.Register("Opaque", typeof(System.Boolean), typeof(TextFrameControl), new PropertyMetadata(false));

        #endregion

        #region attributes

        /// <summary>
        /// Snapshot of Text taken when edit mode starts. It is compared on exit to tell the
        /// controller whether anything changed, and reset to null afterwards.
        /// </summary>
        private string _textBeforeEdit { get; set; }

        /// <summary>
        /// Changes made straight through SetValue, as WPF bindings do, skip this setter and its
        /// notifications. Raising "Text" lets the PropertyChanged handler refresh DisplayText.
        /// NotifyFrameContentChanged calls Controller without a null check, so Controller must be
        /// set.
        /// </summary>
        public string Text
        {
            get { return (String)GetValue(TextProperty); }
            set
            {
                SetValue(TextProperty, value);
                NotifyPropertyChanged("Text");
                NotifyFrameContentChanged(FrameContentChangedEventType.Normal);
            }
        }

        public bool IsTextTooLong
        {
            get
            {
                return (bool)GetValue(IsTextTooLongProperty);
            }
            set
            {
                // Equal values return early, so no dependency property write happens.
                if (value == IsTextTooLong) return;

                SetValue(IsTextTooLongProperty, value);
            }
        }

        public bool IsErrorInExpression
        {
            get
            {
                return (bool)GetValue(IsErrorInExpressionProperty);
            }
            set
            {
                // The guard means OnIsErrorInExpressionChanged runs only on a real flip between
                // true and false.
                if (value == IsErrorInExpression) return;

                SetValue(IsErrorInExpressionProperty, value);
            }
        }

        public string ExpressionErrorDetail { get; set; }

        /// <summary>
        /// Each read re-evaluates and resets the error state. ExpressionErrorDetail is written
        /// before IsErrorInExpression is set to true, so the change callback puts the new detail
        /// into the tooltip. The finally block clears the controller's frame context whether
        /// evaluation succeeds or throws. Exceptions other than SmartTextException propagate to the
        /// caller.
        /// </summary>
        public string SmartText
        {
            get
            {
                ExpressionErrorDetail = null;
                IsErrorInExpression = false;
                try
                {
                    Controller.SetFrameContext(this);
                    return SmartTextEvaluator.Instance.EvaluateSmartText(Text, Controller);
                }
                catch (SmartTextEvaluator.SmartTextException ex)
                {
                    ExpressionErrorDetail = ex.Message;
                    IsErrorInExpression = true;
                    return ex.AbbreviatedMessage;
                }
                finally
                {
                    Controller.ClearFrameContext();
                }
            }
        }

        public Boolean IsEditable
        {
            get { return (Boolean)GetValue(IsEditableProperty); }
            set { SetValue(IsEditableProperty, value); }
        }

        public Boolean IsAdding { get; set; }

        /// <summary>
        /// Reads true only when the frame is editable, and writes are ignored while IsEditable is
        /// false. Entering edit mode hides drag handling, opens a Content change group unless
        /// IsAdding, adds this frame to the undo group and snapshots Text. Leaving closes the
        /// group, passing whether the text is unchanged. While IsAdding, no group is begun or ended
        /// here, but the frame is still added to the current one.
        /// </summary>
        public Boolean IsInEditMode
        {
            get => IsEditable && (Boolean)GetValue(IsInEditModeProperty);
            set
            {
                if (!IsEditable) return;
                if (IsInEditMode == value) return;

                SetValue(IsInEditModeProperty, value);
                if (HostingDesignerItem != null)
                {
                    HostingDesignerItem.IsDragHidden = value;
                }

                // Re-reads the property just written; because IsEditable was checked above, it
                // equals value.
                if (IsInEditMode)
                {
                    if (!IsAdding) Controller?.BeginFrameChangeGroup(DesignerCanvasPropertyChangingType.Content);
                    Controller?.AddTextFrameToUndoGroup(this, DesignerCanvasPropertyChangingType.Content);
                    _textBeforeEdit = Text;
                }
                else
                {
                    if (!IsAdding)
                    {
                        var unchanged = Text == _textBeforeEdit;
                        Controller?.EndFrameChangeGroup(unchanged);
                    }

                    _textBeforeEdit = null;
                }

                if (value)
                {
                    EditTextBox.FlowDirection = FlowDirection;
                    EditTextBox.Focus();
                    Controller?.UpdateContextMenuItemState();
                }
                else
                {
                    // IsAdding lasts for exactly one edit session and is cleared on every exit.
                    IsAdding = false;
                }

                RaiseInEditChangeEvent();
                NotifyPropertyChanged("DisplayText");
                NotifyFrameContentChanged(FrameContentChangedEventType.Normal);

                // The length check below runs only on leaving edit mode. If Controller is null,
                // the previous IsTextTooLong value is kept and can still show the message.
                if (value)
                {
                    return;
                }

                if (Controller != null)
                {
                    IsTextTooLong = Controller.IsTextTooLong(this);
                }

                if (IsTextTooLong)
                {
                    MessageBox.Show(Resource.Layout_Text_Too_Long,
                        miui.Properties.Resources.Message_Caption, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }
            }
        }

        public LineSpacing LineSpacing
        {
            get { return (LineSpacing)GetValue(LineSpacingProperty); }
            set
            {
                SetValue(LineSpacingProperty, value);
                NotifyPropertyChanged("LineSpacing");
            }
        }

        /// <summary>
        /// Multiplies FontSize by the spacing factor and the font family's own line spacing. With
        /// FontSize 20 and family spacing 1.2, Single gives 24, OnePointFive gives 36, and every
        /// other value falls to the default branch, giving 48.
        /// </summary>
        public double LineHeight
        {
            get
            {
                switch (LineSpacing)
                {
                    case LineSpacing.Single:
                        return FontSize * FontFamily.LineSpacing;
                    case LineSpacing.OnePointFive:
                        return FontSize * 1.5 * FontFamily.LineSpacing;
                    default:
                        return FontSize * 2 * FontFamily.LineSpacing;
                }
            }
        }

        /// <summary>
        /// The setter stores Left in place of Justify, so Justify is never stored through this
        /// property.
        /// </summary>
        public new TextAlignment TextAlignment
        {
            get { return (TextAlignment)GetValue(TextAlignmentProperty); }
            set
            {
                SetValue(TextAlignmentProperty, value == TextAlignment.Justify ? TextAlignment.Left : value);
                NotifyPropertyChanged("TextAlignment");
            }
        }

        /// <summary>
        /// For right-to-left flow, Left and Right swap and every other value becomes Center. For
        /// example, Right in an RTL frame yields Left, which CreateFormattedText applies to the
        /// halo text.
        /// </summary>
        public TextAlignment NormalizedTextAlignment
        {
            get
            {
                if (FlowDirection == FlowDirection.LeftToRight)
                {
                    return TextAlignment;
                }

                switch (TextAlignment)
                {
                    case TextAlignment.Left:
                        return TextAlignment.Right;
                    case TextAlignment.Right:
                        return TextAlignment.Left;
                    default:
                        return TextAlignment.Center;
                }
            }
        }

        /// <summary>
        /// Same mapping as NormalizedTextAlignment, expressed as a HorizontalAlignment. Left text
        /// in a right-to-left frame aligns the frame content to the Right.
        /// </summary>
        public HorizontalAlignment FrameHorizontalAlignment
        {
            get
            {
                if (FlowDirection == FlowDirection.LeftToRight)
                {
                    switch (TextAlignment)
                    {
                        case TextAlignment.Left:
                            return HorizontalAlignment.Left;
                        case TextAlignment.Right:
                            return HorizontalAlignment.Right;
                        default:
                            return HorizontalAlignment.Center;
                    }
                }

                switch (TextAlignment)
                {
                    case TextAlignment.Left:
                        return HorizontalAlignment.Right;
                    case TextAlignment.Right:
                        return HorizontalAlignment.Left;
                    default:
                        return HorizontalAlignment.Center;
                }
            }
        }

        public bool AllCaps
        {
            get
            {
                return (bool)GetValue(AllCapsProperty);
            }
            set
            {
                SetValue(AllCapsProperty, value);
                NotifyPropertyChanged("AllCaps");
            }
        }

        public bool Expanded
        {
            get
            {
                return (bool)GetValue(ExpandedProperty);
            }
            set
            {
                SetValue(ExpandedProperty, value);
                NotifyPropertyChanged("Expanded");
            }
        }

        /// <summary>
        /// Null or empty Text returns at once without evaluation, so the expression error state is
        /// left as it was. Otherwise upper-casing (current culture) happens before Expand.
        /// </summary>
        public string DisplayText
        {
            get
            {
                if (string.IsNullOrEmpty(Text))
                {
                    return string.Empty;
                }

                var result = SmartText;
                if (AllCaps)
                {
                    result = result.ToUpper();
                }

                if (Expanded)
                {
                    result = result.Expand();
                }
                return result;
            }
        }

        public TextDecorationCollection Underline
        {
            get { return (TextDecorationCollection)GetValue(UnderlineProperty); }
            set
            {
                SetValue(UnderlineProperty, value);
                NotifyPropertyChanged("Underline");
            }
        }

        public System.Windows.Media.Effects.Effect Shadow
        {
            get { return (System.Windows.Media.Effects.Effect)GetValue(ShadowProperty); }
            set { SetValue(ShadowProperty, value); }
        }

        public Color BackColor
        {
            get { return (Color)GetValue(BackColorProperty); }
            set
            {
                SetValue(BackColorProperty, value);
                NotifyPropertyChanged("BackColor");
            }
        }

        public bool Halo
        {
            get { return (bool)GetValue(HaloProperty); }
            set
            {
                SetValue(HaloProperty, value);
                NotifyPropertyChanged("Halo");
            }
        }

        public bool Opaque
        {
            get { return (bool)GetValue(OpaqueProperty); }
            set
            {
                SetValue(OpaqueProperty, value);
                NotifyPropertyChanged("Opaque");
            }
        }

        #endregion

        #region event handlers

        /// <summary>
        /// A double click while already editing leaves the current selection alone. Otherwise it
        /// enters edit mode and puts the caret at the start with nothing selected.
        /// </summary>
        private void TextFrameControl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (IsInEditMode)
            {
                return;
            }
            IsInEditMode = true;
            EditTextBox.Select(0, 0);
        }

        /// <summary>
        /// Copies the frame's flow direction to the loaded TextBox, focuses it, and lets the
        /// controller refresh undo/redo, which CanPerformUndoRedo now allows.
        /// </summary>
        private void TextBox_Loaded(object sender, RoutedEventArgs e)
        {
            var textBox = sender as TextBox;
            if (textBox == null)
            {
                return;
            }

            textBox.FlowDirection = FlowDirection;
            textBox.Focus();
            Controller?.UpdateUndoRedoEnabledState();
        }

        /// <summary>
        /// Losing logical focus always ends editing, through the same IsInEditMode setter that
        /// closes the undo group.
        /// </summary>
        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            IsInEditMode = false;
        }

        /// <summary>
        /// Escape ends editing but keeps the typed text; the change group is closed with the result
        /// of the text comparison. Focus then moves to the hosting item's parent, if that parent is
        /// focusable, so keys stop going to the TextBox.
        /// </summary>
        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Escape)
            {
                return;
            }

            IsInEditMode = false;
            e.Handled = true;
            var parentUiElement = (HostingDesignerItem?.Parent) as UIElement;
            if (parentUiElement != null && parentUiElement.Focusable)
            {
                Keyboard.Focus(parentUiElement);
            }
        }

        /// <summary>
        /// Marking the request handled stops ancestors such as a ScrollViewer from scrolling the
        /// frame into view.
        /// </summary>
        private void TextFrameRequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Focus moving into a ContextMenu keeps editing active, so a right-click menu can act on
        /// the text. Any other keyboard focus change away from a TextBox ends editing.
        /// </summary>
        private void TextBox_OnLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (!IsInEditMode)
            {
                return;
            }

            if (!(sender is TextBox))
            {
                return;
            }

            if (e.NewFocus is ContextMenu)
            {
                return;
            }

            IsInEditMode = false;
        }

        /// <summary>
        /// Raises DisplayText once loaded; through the PropertyChanged handler this invalidates the
        /// visual and, with a halo, refreshes HaloText.
        /// </summary>
        private void TextFrameControl_Loaded(object sender, RoutedEventArgs e)
        {
            Refresh();
        }

        #endregion

        #region public methods

        /// <summary>
        /// Sizes are converted from points to WPF pixels. Each setter raises its own notification
        /// through the PropertyChanged handler. The halo notifications are sent only when a halo is
        /// shown outside edit mode, matching OnRender. With fireEvent, Controller must be non-null;
        /// frameId defaults to -1.
        /// </summary>
        public void SetTextStyle(TextFrameAttributes textAttribs, Boolean fireEvent = false, int frameId = -1)
        {
            FontFamily = new FontFamily(textAttribs.FontFamily);
            FontSize = WpfHelper.PointsToWpfPixels(textAttribs.Size);
            FontStyle = textAttribs.Italic ? FontStyles.Italic : FontStyles.Normal;
            FontWeight = textAttribs.Bold ? FontWeights.Bold : FontWeights.Normal;
            Foreground = new SolidColorBrush(textAttribs.ForegroundColor);
            BackColor = textAttribs.BackColor;
            TextAlignment = textAttribs.TextAlignment;
            LineSpacing = textAttribs.LineSpacing;
            Underline = textAttribs.Underline ? TextDecorations.Underline : null;
            AllCaps = textAttribs.AllCaps;
            Expanded = textAttribs.Expanded;
            Halo = textAttribs.Halo;
            Opaque = textAttribs.Opaque;
            Shadow = textAttribs.Shadow ? new System.Windows.Media.Effects.DropShadowEffect() : null;
            NotifyPropertyChanged("DisplayText");
            if (Halo && !IsInEditMode)
            {
                NotifyPropertyChanged("Foreground");
                NotifyPropertyChanged("HaloPen");
                NotifyPropertyChanged("HaloText");
            }

            if (fireEvent)
            {
                Controller.NotifyTextFrameFontChanged(frameId, Controller.GetCurrentPageIndex(), UniqueFrameId);
            }
        }

        /// <summary>
        /// Reverses SetTextStyle, but loses detail. A non-solid foreground comes back as Black, any
        /// weight other than Bold reads as not bold, and underline and shadow are reduced to
        /// whether they exist. For example, a DropShadowEffect with custom settings returns only
        /// Shadow = true.
        /// </summary>
        public TextFrameAttributes GetTextStyle()
        {
            var foregroundBrush = Foreground as SolidColorBrush;
            return new TextFrameAttributes
            {
                FontFamily = string.Copy(FontFamily.Source),
                Size = FontSize.WpfPixelsToPoints(),
                Italic = FontStyle == FontStyles.Italic,
                Bold = FontWeight == FontWeights.Bold,
                ForegroundColor = foregroundBrush != null ? foregroundBrush.Color : Colors.Black,
                BackColor = BackColor,
                TextAlignment = TextAlignment,
                LineSpacing = LineSpacing,
                Underline = Underline != null,
                AllCaps = AllCaps,
                Expanded = Expanded,
                Halo = Halo,
                Opaque = Opaque,
                Shadow = Shadow != null
            };
        }

        /// <summary>
        /// Undo and redo are routed to the focused TextBox, and only while editing.
        /// </summary>
        public override bool CanPerformUndoRedo()
        {
            return IsInEditMode;
        }

        public override void PerformUndo()
        {
            if (IsInEditMode)
            {
                (Keyboard.FocusedElement as TextBox)?.Undo();
            }
        }

        public override void PerformRedo()
        {
            if (IsInEditMode)
            {
                (Keyboard.FocusedElement as TextBox)?.Redo();
            }
        }

        public override bool CanRotate => true;

        /// <summary>
        /// Whitespace-only text counts as empty; the IsNullOrWhiteSpace test alone already covers
        /// null and "".
        /// </summary>
        public override bool IsEmpty => string.IsNullOrEmpty(Text) || string.IsNullOrWhiteSpace(Text);

        public override RotationAxisType RotationAxis => RotationAxisType.Center;

        #endregion

        /// <summary>
        /// Runs only if the base handler left the event unhandled. It ends editing on the frame
        /// that owns the focused TextBox only when the click lands on a DesignerItem whose content
        /// is a different TextFrameControl. Clicks elsewhere leave editing on.
        /// </summary>
        public override void OnFrameControlPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnFrameControlPreviewMouseLeftButtonDown(e);
            if (e.Handled)
            {
                return;
            }

            if (Keyboard.FocusedElement is TextBox textBox)
            {
                var textFrameParent = MiVisualTreeHelper.FindParent<TextFrameControl>(textBox);
                if (textFrameParent != null)
                {
                    if (textFrameParent.IsInEditMode)
                    {
                        if ((e.Source as DesignerItem)?.Content is TextFrameControl previousFrameContent &&
                            !previousFrameContent.Equals(textFrameParent))
                        {
                            textFrameParent.IsInEditMode = false;
                        }
                    }
                }
            }
        }

        public override bool Refresh()
        {
            NotifyPropertyChanged("DisplayText");
            return true;
        }

        /// <summary>
        /// Returns null for empty text. The black brush is irrelevant here, since callers use only
        /// the width and the geometry. With autoWidth there is no wrap width, so Width is the
        /// widest line broken only at explicit newlines; otherwise lines wrap at ActualWidth. There
        /// is no trimming or line limit.
        /// </summary>
        private FormattedText CreateFormattedText(string text, bool autoWidth)
        {
            if (string.IsNullOrEmpty(text))
            {
                return null;
            }

            FormattedText result = new FormattedText(text, CultureInfo.CurrentCulture, FlowDirection,
                        new Typeface(FontFamily, FontStyle, FontWeight, FontStretches.Normal), FontSize, Brushes.Black, WpfHelper.PixelsPerDensityIndependentPixel)
            {
                Trimming = TextTrimming.None,
            };
            result.SetTextDecorations(Underline);
            result.TextAlignment = NormalizedTextAlignment;
            result.MaxLineCount = int.MaxValue;
            result.LineHeight = LineHeight;
            if (!autoWidth)
            {
                result.MaxTextWidth = ActualWidth;
            }

            return result;
        }

        private FormattedText CreateHaloText(string text)
        {
            return CreateFormattedText(text, false);
        }

        /// <summary>
        /// Measures DisplayText with no wrapping and returns 0 for empty text. Reading DisplayText
        /// re-evaluates the smart text and can change the error state.
        /// </summary>
        public double GetTextWidth()
        {
            var textFormatted = CreateFormattedText(DisplayText, true);
            return textFormatted?.Width ?? 0;
        }

        /// <summary>
        /// Returns a new pen on each read, with the BackColor brush and round caps and joins so the
        /// outline corners stay smooth.
        /// </summary>
        public Pen HaloPen
        {
            get
            {
                double haloThickness = _thicknessBaseSize + (FontSize - _baseSize) * _incrementPerPoint;
                if (FontWeight == FontWeights.Bold)
                {
                    haloThickness *= _boldAdjustment;
                }
                return new Pen(new SolidColorBrush(BackColor), haloThickness)
                {
                    DashCap = PenLineCap.Round,
                    EndLineCap = PenLineCap.Round,
                    LineJoin = PenLineJoin.Round,
                    StartLineCap = PenLineCap.Round
                };
            }
        }

        /// <summary>
        /// The halo text wraps at ActualWidth, so a size change must rebuild it; that is skipped
        /// when no halo is drawn.
        /// </summary>
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            if (Halo && !IsInEditMode)
            {
                NotifyPropertyChanged("HaloText");
            }
        }

        /// <summary>
        /// Builds a new FormattedText from the current DisplayText on every read, wrapped to
        /// ActualWidth.
        /// </summary>
        public FormattedText HaloText
        {
            get
            {
                return CreateHaloText(DisplayText);
            }
        }

        /// <summary>
        /// Draws under the text: the BackColor fill of an opaque frame, then the halo outside
        /// edit mode.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            if (Opaque)
                drawingContext.DrawRectangle(new SolidColorBrush(BackColor), null, new Rect(RenderSize));
            // The halo is stroked only, with no fill, around the text geometry placed at the
            // control's origin.
            var haloText = Halo && !IsInEditMode ? HaloText : null;
            if (haloText != null)
                drawingContext.DrawGeometry(null, HaloPen, haloText.BuildGeometry(new Point()));
        }

        private void TextFrameControl_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // OnRender draws the fill and the halo from these.
            if (e.PropertyName == "HaloText" || e.PropertyName == "DisplayText" || e.PropertyName == "Halo" || e.PropertyName == "Opaque" || e.PropertyName == "BackColor")
                InvalidateVisual();
            // Derived properties are raised from here, and they re-enter this handler. Halo
            // notifications are skipped when there is no halo or the frame is editing, the same
            // rule OnRender uses to decide whether to draw one.
            switch (e.PropertyName)
            {
                case "TextAlignment":
                    NotifyPropertyChanged("NormalizedTextAlignment");
                    NotifyPropertyChanged("FrameHorizontalAlignment");
                    if (!Halo || IsInEditMode)
                        break;
                    NotifyPropertyChanged("HaloText");
                    break;
                case "LineSpacing":
                    NotifyPropertyChanged("LineHeight");
                    if (!Halo || IsInEditMode)
                        break;
                    NotifyPropertyChanged("HaloText");
                    break;
                case "Text":
                case "AllCaps":
                case "Expanded":
                    NotifyPropertyChanged("DisplayText");
                    if (!Halo || IsInEditMode)
                        break;
                    NotifyPropertyChanged("HaloText");
                    break;
                case "DisplayText":
                    if (Halo && !IsInEditMode)
                    {
                        NotifyPropertyChanged("HaloText");
                        break;
                    }
                    break;
            }
        }

        /// <summary>
        /// The tooltip shows ExpressionErrorDetail while there is an error and is cleared
        /// otherwise; SmartText sets that detail before flipping the flag.
        /// </summary>
        private static void OnIsErrorInExpressionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is TextFrameControl textFrame)) return;

            var isError = (bool)e.NewValue;
            textFrame.DisplayModeTextBlock.ToolTip = isError ? textFrame.ExpressionErrorDetail : null;
        }

        /// <summary>
        /// Raises a Normal content change through the Text setter, then a Clear change. Width and
        /// Height are pinned to the size measured before clearing.
        /// </summary>
        public override bool ClearContent()
        {
            // Store the current size to use later
            var currWidth = ActualWidth;
            var currHeight = ActualHeight;

            Text = "";

            // THIS MUST HAPPEN AFTER THE TEXT IS SET, or the size is reset to zero after we reset it here
            Width = currWidth;
            Height = currHeight;

            NotifyFrameContentChanged(FrameContentChangedEventType.Clear);

            return true;
        }

        public event FrameContentChangedEventHandler FrameContentChanged;

        /// <summary>
        /// Frame listeners are notified first, then the controller. Controller is dereferenced
        /// without a null check.
        /// </summary>
        private void NotifyFrameContentChanged(FrameContentChangedEventType type)
        {
            FrameContentChanged?.Invoke(this, new FrameContentChangedEventArgs(type));
            Controller.NotifyWinContentsChanged();
        }
    }

    /// <summary>
    /// Convert.ToBoolean turns null into false and parses "True"/"False" strings. With IsReversed,
    /// true becomes Collapsed rather than Hidden.
    /// </summary>
    public class BooleanToVisibilityConverter : System.Windows.Data.IValueConverter
    {
        public bool IsReversed { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool visibility = System.Convert.ToBoolean(value);
            if (IsReversed)
            {
                visibility = !visibility;
            }

            return visibility ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// One-way only; any attempt to convert back throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
