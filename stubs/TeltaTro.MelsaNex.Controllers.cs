// Stand-in for the host program's layout controller, not the real host: it implements
// ILayoutController as the host would, each member plain. MapBasic commands are recorded in
// MapBasicCommands and answered as not run, notifications do nothing (Enter and Escape go on to the
// polyline key command, deactivation back to the layout), removing the selected frames goes to the
// layout, and queries return what the layout itself holds or a default. Licence checks always answer false.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using TeltaTro.MelsaNex.Base;
using TeltaTro.MelsaNex.Controls;
using TeltaTro.MelsaNex.Controls.Layout;
using TeltaTro.MelsaNex.Interop;

namespace TeltaTro.MelsaNex.Controllers
{
    public class HostLayoutController : ILayoutController
    {
        /// <summary>The layout window this controller serves.</summary>
        public LayoutControl Layout { get; set; }

        /// <summary>The MapBasic commands and expressions the layout sent, in order.</summary>
        public List<string> MapBasicCommands { get; } = new List<string>();

        private SymbolProperties CurrentSymbol { get; set; } = new SymbolProperties();

        private static int[] ClauseValues(string clause)
        {
            var open = clause?.IndexOf('(') ?? -1;
            var close = clause?.IndexOf(')') ?? -1;
            if (open < 0 || close < open) return new int[0];
            return clause.Substring(open + 1, close - open - 1).Split(',').Select(v => int.Parse(v.Trim(), CultureInfo.InvariantCulture)).ToArray();
        }

        private static Color FromMapBasicColor(int value) => Color.FromRgb((byte)(value >> 16), (byte)(value >> 8), (byte)value);

        public void NotifyWinContentsChanged() { }
        /// <summary>Enter ends and Escape cancels a polyline or polygon being drawn.</summary>
        public void NotifyKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Enter || e.Key == Key.Escape) Layout?.PolylineKeyOperationsCommand.Execute(e.Key);
        }
        public void NotifyFrameAdded(Int32 frameId) { }
        public void NotifyFrameAdded(IFrame frame) { }
        public void NotifyFrameRemoved(Int32 frameId, int pageIndex, string uniqueFrameId) { }
        public void NotifyFrameChanged(Int32 frameId) { }
        public void NotifyFrameChanged(IFrame frame) { }
        public void NotifyTextFrameFontChanged(Int32 frameId, int pageIndex, string uniqueFrameId) { }
        public void NotifySelectionChanged() { }
        public void SuspendSelectionChanged(bool bSuspend) { }
        public bool RunMapBasicCommand(string mbCommand) { MapBasicCommands.Add(mbCommand); return false; }
        public bool RunMapBasicCommand(string mbCommand, bool bReportErrors, bool bNoPost) => RunMapBasicCommand(mbCommand);
        public bool AddFrame(IntPtr srcWinId, bool clone, LayoutFrameProperties frameProperties) => default;
        public bool AddFrame(UserControl userControl, LayoutFrameProperties layoutFrameProperties) => default;
        public bool AddShape(System.UIntPtr hShapeFrameSpec) => default;
        public Brush GetCurrentForegroundBrush() => Brushes.White;
        public Brush GetCurrentBorderBrush() => Brushes.Black;
        public Brush GetCurrentLineBrush() => Brushes.Black;
        public double GetCurrentBorderWidth(double dpi) => PenWidthToWpfPixels(1, dpi);
        public double GetCurrentLineWidth(double dpi) => PenWidthToWpfPixels(1, dpi);
        public double PenWidthToWpfPixels(short penWidth, double dpi = 96.0) => PenWidthToWpfPixels(penWidth, dpi, out _);
        public double WpfPixelsToPenWidth(double penWidth, double dpi) => WpfPixelsToPenWidth(penWidth, dpi, false);
        public double GetCurrentBorderWidth(double dpi, out bool isPixels) => PenWidthToWpfPixels(1, dpi, out isPixels);
        public double GetCurrentLineWidth(double dpi, out bool isPixels) => PenWidthToWpfPixels(1, dpi, out isPixels);
        public double PenWidthToWpfPixels(short penWidth, double dpi, out bool isPixels) => WpfPen.ToWpfPixels(penWidth, dpi, out isPixels);
        public double WpfPixelsToPenWidth(double penWidth, double dpi, bool isPixels) => isPixels ? penWidth * dpi / WpfHelper.WpfPixelsPerInch : 10 + 10 * penWidth.WpfPixelsToPoints();
        public String GetUniqueLayoutWinVar() => "Layout" + LayoutWindow();
        public Int32 GetMappableTableCount() => default;
        public Int32 GetBrowseableTableCount() => default;
        public Int32 GetFrameItemNum(IntPtr winFrame) => default;
        public TextFrameControl AddTextFrame(UIntPtr hFrameSpec, double x, double y) => default;
        public bool IsTextTooLong(TextFrameControl textFrame) => default;
        public void CloseFrameWindow(IntPtr frameWinId) { }
        public IntPtr CreateFrameWindow(IntPtr destHwnd, IntPtr srcWinId, Int32 width, Int32 height, bool show) => default;
        public bool CreateFrameForWindow(IntPtr winId, double x, double y, bool bPosition) => default;
        /// <summary>The host renders the map window here; the stand-in gives a blank bitmap of the frame's zoomed size.</summary>
        public System.Drawing.Bitmap CreateRasterFrameWindow(IntPtr winSrcId, double width, double height)
        {
            CalculateZoomedPixelSize(width, height, out var pixelWidth, out var pixelHeight);
            return pixelWidth > 0 && pixelHeight > 0 ? new System.Drawing.Bitmap(pixelWidth, pixelHeight) : null;
        }
        public IntPtr GetLayoutHwnd() => default;
        public void MakeAllInactive(IActivatableFrame except = null) { Layout?.MakeAllInactive(except); }
        public void ActivateFrame(IntPtr frameWin, bool activate) { }
        public void ResizeFrameWindow(IntPtr frameWin, double width, double height) { }
        public void InvalidateContent(IntPtr frameWin) { }
        public void SetFrontWindow(IActivatableFrame frame, bool active, bool fireEvent = true) { }
        public void MakeLayoutFront() { }
        public bool Print(DesignerCanvas designerCanvas, IntPtr printwin, System.Drawing.Rectangle rectUpdate, Int32 resX, Int32 resY) => default;
        public bool Export(DesignerCanvas designerCanvas, IntPtr printwin, System.Drawing.Rectangle rectUpdate, Int32 resX, Int32 resY) => default;
        public void GetFramableWindows(List<String> windowNames, List<String> windowIds, bool bGetFrames, Int32 winType) { }
        public bool MoveFrameToZTop(IFrame iFrame) => default;
        public bool MoveFrameToZBottom(IFrame iFrame) => default;
        public int GetFrameZPriority(IFrame iFrame) => Layout?.GetFrameZPriority(iFrame) ?? default;
        public void UpdateMenuItems() { }
        public System.Drawing.Color GetTransparentBitmapColor() => System.Drawing.Color.Transparent;
        public void RunMenuCommand(Int32 menuItemId, Boolean bDeactivateFirst) { }
        public void ShowPrintDialog() { }
        public void ShowPageSetupDialog() { }
        public void ShowTextStyleDialog() { }
        public bool GetZoom(ref double zoom)
        {
            if (Layout == null) return false;
            Layout.GetZoom(out zoom);
            return true;
        }
        public void NotifyZoomChanged() { }
        public void CalculateZoomedPixelSize(double inchWidth, double inchHeight, out int pixelWidth, out int pixelHeight)
        {
            var zoom = Layout?.Scale ?? 1.0;
            pixelWidth = (int)(WpfHelper.InchesToWpfPixels(inchWidth) * zoom);
            pixelHeight = (int)(WpfHelper.InchesToWpfPixels(inchHeight) * zoom);
        }
        public void SetContainerZoom(IntPtr frameWin) { }
        public string GetPartialPathRelativeToWor(string fileName) => fileName;
        public bool ShowFramePropertiesDialog(IFrame iFrame) => default;
        public void ShowFrameStyleDialog(List<DesignerItem> designerItems, bool isLinear) { }
        public void ShowAddLegendsDialog(IntPtr frameWin) { }
        public bool HasMapLegends(IntPtr mapWin) => default;
        public void RefreshLegends(IntPtr mapWin) { }
        public void RemoveFrame(Int32 id) { }
        public void RemoveSelectedFrames() { Layout?.RemoveSelectedItems(); }
        public bool AddFrameByDragDrop(double x, double y, LayoutDragSource dragSource, string teltatroWorMb) => default;
        public void SetSelectedTextFramesAlignment(TextAlignment alignment) { }
        public void SetSelectedTextFramesLineSpacing(LineSpacing spacing) { }
        public int GetMaxSizeOfEmbeddedWindow() => 32767;
        public int GetMaxPositionOfEmbeddedWindow() => 32767;
        public bool OnCommand(RoutedCommand command) => default;
        public IntPtr GetHwnd(IntPtr win) => default;
        public void UpdateContextMenuItemState() { }
        public bool LayoutIsConvertedFromClassic { get; set; }
        public void DeselectAll() { }
        public void SelectAll() { }
        public bool SelectFrame(int frameId, bool bSelect) => default;
        public bool FillFrameWithWindow(int frameId, IntPtr srcWinId, double width, double height) => default;
        public bool CloneWindowIntoFrame(int frameId, IntPtr winId) => default;
        public bool ClearFrame(int frameId) => default;
        public bool ReplaceFrame(int frameId, UserControl userControl) => default;
        public string ConvertNameForWorkspace(string strName) => strName;
        public string EvalMapBasicCommand(string mbExpression, bool bReportErrors, bool bNoPost = false) { MapBasicCommands.Add(mbExpression); return string.Empty; }
        public string SmartTextUserAliasFile => Path.Combine(Path.GetTempPath(), "MI_SmartText_Aliases.xml");
        public void ShowNotification(string message, int milliseconds, bool isWarning) { }
        public void SetFrameContext(IFrame frame) { }
        public void ClearFrameContext() { }
        public void BeginFrameChangeGroup(DesignerCanvasPropertyChangingType changeType) { }
        public void EndFrameChangeGroup(bool cancelGroupEvent) { }
        public void AddTextFrameToUndoGroup(TextFrameControl textFrame, DesignerCanvasPropertyChangingType changeType) { }
        public void UpdateUndoRedoEnabledState() { }
        public int GetCurrentPageIndex() => Layout?.PageIndex ?? 0;
        public bool UpdateUndoButtons { get; set; } = true;
        public bool WorkspaceLoading => false;
        public bool IsCommandLicensed(int commandId) => false;
        public bool IsFeatureLicensed(string featureName) => false;
        public bool IsUIControlLicensed(string controlName) => false;
        public int LayoutWindow() => 1;
        public IDialogController LayoutOptionsDialogController => null;
        public IntPtr GetDialogOwner() => default;
        public EdgeMode GetLayoutEdgeMode() => EdgeMode.Unspecified;
        public BitmapScalingMode GetLayoutBitmapScalingMode() => BitmapScalingMode.HighQuality;
        public void CreateLayoutFramesBlob(int itemIndex, int pageIndex, LayoutFramesBlobWrapper blob) { }
        public bool DeserializeLayoutFramesBlob(LayoutFramesBlobWrapper blob) => default;
        public void NotifyFrameMoved(IFrame frame) { }
        public void NotifyFrameResized(IFrame frame) { }
        public void NotifyFrameMouseDown(IFrame frame) { }
        public void NotifyFrameMouseUp(IFrame frame) { }
        public void NotifyFrameMouseDoubleClicked(IFrame frame) { }
        public void NotifyFrameKeyDown(IFrame frame, KeyEventArgs e) { }
        public void NotifyFrameKeyUp(IFrame frame, KeyEventArgs e) { }
        public void NotifyFrameContentsRemove(int itemNum, int pageIndex, string uniqueFrameId, bool isUndoable) { }
        public void NotifySymbolFramePropertiesChanged(ISymbolFrameControl symbolFrame) { }
        public DesignerItem AddCurrentSymbol(double x, double y, int index) => default;
        public SymbolProperties GetCurrentSymbolProperties() => CurrentSymbol;
        public void SetCurrentSymbol(SymbolProperties symbolProperties) { CurrentSymbol = symbolProperties; }
        public bool ShowSymbolDialog(ref object symbolProperties, bool isEdit) => default;
        public void ShowSymbolDialog(List<DesignerItem> symbolItems) { }
        public bool GetSymbolDrawing(SymbolProperties symbolProperties, ref SwatchDrawing swatchDrawing, ref int width, ref int height) => default;
        public bool SetSymbolAngle(DesignerItem designerItem, double angle) => default;
        public WpfBrush GetCurrentBackgroundBrush() => new WpfBrush();
        public WpfPen GetCurrentBorderWpfPen() => new WpfPen();
        public WpfBrush GetWpfBrushFromMbBrushString(string brushClause)
        {
            var values = ClauseValues(brushClause);
            if (values.Length < 2) return null;
            return new WpfBrush { Pattern = values[0], ForeColor = FromMapBasicColor(values[1]), BackColor = values.Length > 2 ? FromMapBasicColor(values[2]) : (Color?)null };
        }
        public WpfPen GetWpfPenFromMbPenString(string penClause)
        {
            var values = ClauseValues(penClause);
            if (values.Length < 3) return null;
            return new WpfPen { PenWidth = (short)values[0], PenPattern = values[1], Color = FromMapBasicColor(values[2]) };
        }
        public bool CanUndoFrameRemoval(int frameId, int pageIndex) => default;
        public bool CanUndoMapOrBrowserFrame(int frameIndex, int pageIndex) => default;
        public void ExecuteClipboardOperation(ClipboardOperation operation) { }
        public int? GetPageNumberForWindow(IntPtr frameWin) => default;
        public bool GetSelectedEmptyFrame(ref int itemNum) => default;
        public int MapBasicWindowIdFromWindow(IntPtr win) => default;
        public void SelectLastNItems(int count, int pageIndex) { }
        public void RemoveLegendFrame(int itemNum, int pageIndex) { }
        public bool GetManagedPrefsEnableSingleClickDeactivation() => true;
        public void SuspendWorkspaceDirtyEvents(bool suspend) { }
        public void QuickRefresh() { }
    }
}
