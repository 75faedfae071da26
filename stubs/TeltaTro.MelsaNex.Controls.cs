// Stand-in for the host program's designer canvas framework (TeltaTro.MelsaNex.Controls), not the
// real host: only the members the layout library uses, with plain bodies.
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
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
    }

    /// <summary>Item of the designer canvas that hosts one frame control as its content.</summary>
    public class DesignerItem : ContentControl
    {
        public bool IsDragHidden { get; set; }
    }

    /// <summary>Canvas of the designer that holds the designer items.</summary>
    public class DesignerCanvas : Canvas
    {
    }

    public enum ClipboardOperation { Cut, Copy, Paste }

    /// <summary>Pen of a frame's border or line.</summary>
    public class WpfPen
    {
        public static WpfPen TransparentPen => new WpfPen();
        public short PenWidth { get; set; }
        public int PenPattern { get; set; }
    }

    /// <summary>Brush of a frame's background.</summary>
    public class WpfBrush
    {
        public static WpfBrush TransparentBrush => new WpfBrush();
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
        void SetBitmapScalingMode(System.Windows.Media.BitmapScalingMode mode);
    }

    public class SwatchDrawing : ISwatchDrawing
    {
        public System.Windows.Media.BitmapScalingMode BitmapScalingMode { get; private set; }
        public void SetBitmapScalingMode(System.Windows.Media.BitmapScalingMode mode) { BitmapScalingMode = mode; }
    }
}
