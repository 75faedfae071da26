using TeltaTro.MelsaNex.Controls;
using System;
using System.Windows.Media;
using System.Collections.Generic;
using System.IO;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows;
using TeltaTro.MelsaNex.Controls.Layout;
using TeltaTro.MelsaNex.Base;
using TeltaTro.MelsaNex.Interop;

namespace TeltaTro.MelsaNex.Controllers
{
    /// <summary>
    /// Services the layout host provides to frames and the canvas. Frames are addressed by Int32 id
    /// or by IFrame, and windows by IntPtr handle. Pen widths cross two units: WPF uses 1/96 inch
    /// and the TeltaTro pen width 1/72 inch, so 3 units of 1/72 inch cover the same length as 4 WPF
    /// units. The isPixels overloads report whether a width is in pixels rather than points.
    /// </summary>
    public interface ILayoutController
    {
        /// <summary>
        /// Notfies controller there was a change in the contents of layout window
        /// </summary>
        void NotifyWinContentsChanged();

        /// <summary>
        /// Notfies controller there was a KeyEvent in the System.Windows.Forms.Panel
        /// </summary>
        /// <param name="e">Event arguments</param>
        void NotifyKeyDown(KeyEventArgs e);

        /// <summary>
        /// Notifies the controller that a frame has been added
        /// at specified frame index
        /// <param name="frameId">frame id of added frame </param>
        /// </summary>
        void NotifyFrameAdded(Int32 frameId);

        /// <summary>
        /// Notifies the controller that a frame has been added
        /// </summary>
        /// <param name="frame">Frame which is added</param>
        void NotifyFrameAdded(IFrame frame);

        /// <summary>
        /// Notifies the controller that a frame has been removed
        /// from specified frame id
        /// <param name="frameId">Frame Id of removed frame</param>
        /// <param name="pageIndex">Index of the page that held the frame</param>
        /// <param name="uniqueFrameId">Unique id of the removed frame</param>
        /// </summary>
        void NotifyFrameRemoved(Int32 frameId, int pageIndex, string uniqueFrameId);

        /// <summary>
        /// Notifies the controller that a frame has been modified
        /// </summary>
        /// <param name="frameId">Index of modified frame</param>
        void NotifyFrameChanged(Int32 frameId);

        /// <summary>
        /// Notifies the controller that a frame has been modified
        /// </summary>
        /// <param name="frame">Frame which is modified</param>
        void NotifyFrameChanged(IFrame frame);

        /// <summary>
        /// Notifies the Controller that the text in a text frame has changed its font
        /// </summary>
        /// <param name="frameId">Index of modified frame</param>
        /// <param name="pageIndex">Index of the page holding the frame</param>
        /// <param name="uniqueFrameId">Unique id of the frame</param>
        void NotifyTextFrameFontChanged(Int32 frameId, int pageIndex, string uniqueFrameId);

        /// <summary>
        /// Notifies the controller that the selection has changed.
        /// </summary>
        void NotifySelectionChanged();
        
        /// <summary>
        /// Suspends/resumes the selection changed event
        /// </summary>
        /// <param name="bSuspend"></param>
        void SuspendSelectionChanged(bool bSuspend);

        /// <summary>
        /// Runs specified MapBasic command
        /// </summary>
        /// <param name="mbCommand">MapBasic command</param>
        /// <returns></returns>
        bool RunMapBasicCommand(string mbCommand);

        /// <summary>
        /// Overload of RunMapBasicCommand(string) that also passes bReportErrors and bNoPost to the
        /// host.
        /// </summary>
        bool RunMapBasicCommand(string mbCommand, bool bReportErrors, bool bNoPost);

        /// <summary>
        /// Adds a bitmap to the current selected frame, where mbWin is the source window, with the specified properties
        /// </summary>
        /// <param name="srcWinId">Id of MapBasicWindow</param>
        /// <param name="clone">if true copy otherwise move</param>
        /// <param name="frameProperties">Source Window Frame Properties</param>
        /// <returns></returns>
        bool AddFrame(IntPtr srcWinId, bool clone, LayoutFrameProperties frameProperties);

        /// <summary>
        /// Adds a UserControl as a new frame, placed and styled from layoutFrameProperties, the
        /// same properties type the window-based AddFrame takes.
        /// </summary>
        bool AddFrame(UserControl userControl, LayoutFrameProperties layoutFrameProperties);
        
        /// <summary>
        /// Adds a shape to the current selected frame
        /// </summary>
        /// <param name="hShapeFrameSpec"></param>
        /// <returns></returns>
        bool AddShape(System.UIntPtr hShapeFrameSpec);

        /// <summary>
        /// Get the current background bitmap fill color
        /// </summary>
        Brush GetCurrentForegroundBrush();

        /// <summary>
        /// Get the current frame border pen brush color
        /// </summary>
        Brush GetCurrentBorderBrush();

        /// <summary>
        /// Get the current line brush color
        /// </summary>
        Brush GetCurrentLineBrush();

        /// <summary>
        /// Get the Current Frame Border Pen Width
        /// </summary>
        /// <param name="dpi">The display resolution</param>
        /// <returns>Border Pen Width</returns>
        double GetCurrentBorderWidth(double dpi);

        /// <summary>
        /// Get the Current Frame Line Pen Width
        /// </summary>
        /// <param name="dpi">The display resolution</param>
        /// <returns>Line Pen Width</returns>
        double GetCurrentLineWidth(double dpi);

        /// <summary>
        /// Helper to convert pen width from TeltaTro units to WPF pixels
        /// </summary>
        /// <param name="penWidth">The Pen Width value in TeltaTro units</param>
        /// <param name="dpi">The display resolution</param>
        /// <returns>Width in WPF pixels</returns>
        double PenWidthToWpfPixels(short penWidth, double dpi = 96.0);

        /// <summary>
        /// Helper to convert pen width from WPF (1/96ths of an inch) to TeltaTro (1/72th of an inch) units
        /// </summary>
        /// <param name="penWidth">Pen Width in WPF 1/96th inch units</param>
        /// <param name="dpi">Display resolution to use for conversion</param>
        /// <returns>Pen Width to use with TeltaTro</returns>
        double WpfPixelsToPenWidth(double penWidth, double dpi);

        /// <summary>
        /// Get the Current Frame Border Pen Width
        /// </summary>
        /// <param name="dpi">The display resolution</param>
        /// <param name="isPixels">Indicates the value is specified in pixels otherwise points</param>
        /// <returns>Border Pen Width</returns>
        double GetCurrentBorderWidth(double dpi, out bool isPixels);

        /// <summary>
        /// Get the Current Frame Line Pen Width
        /// </summary>
        /// <param name="dpi">The display resolution</param>
        /// <param name="isPixels">Indicates the value is specified in pixels otherwise points</param>
        /// <returns>Line Pen Width</returns>
        double GetCurrentLineWidth(double dpi, out bool isPixels);

        /// <summary>
        /// Helper to convert pen width from TeltaTro units to WPF pixels
        /// </summary>
        /// <param name="penWidth">The Pen Width value</param>
        /// <param name="dpi">The display resolution</param>
        /// <param name="isPixels">Indicates the value is specified in pixels otherwise points</param>
        /// <returns>Width in WPF pixels</returns>
        double PenWidthToWpfPixels(short penWidth, double dpi, out bool isPixels);

        /// <summary>
        /// Helper to convert pen width from WPF (1/96ths of an inch) to TeltaTro units
        /// </summary>
        /// <param name="penWidth">Pen Width in WPF 1/96th inch units</param>
        /// <param name="dpi">Display resolution to use for conversion</param>
        /// <param name="isPixels">Indicates the value is specified in pixels otherwise points</param>
        /// <returns>Pen Width to use with TeltaTro</returns>
        double WpfPixelsToPenWidth(double penWidth, double dpi, bool isPixels);

        /// <summary>
        /// Generates a unique layout window variable
        /// </summary>
        /// <returns>unique layout window variable</returns>
        String GetUniqueLayoutWinVar();

        /// <summary>
        /// Retrieves the nums of mappable tables
        /// </summary>
        /// <returns></returns>
        Int32 GetMappableTableCount();

        /// <summary>
        /// Retrieves the number of browse tables
        /// </summary>
        /// <returns></returns>
        Int32 GetBrowseableTableCount();

        /// <summary>
        /// Takes a frame window handle and returns an Int32 for it.
        /// </summary>
        Int32 GetFrameItemNum(IntPtr winFrame);


        /// <summary>
        /// Creates and adds a mapbasic Text Frame to the layout
        /// </summary>
        /// <param name="hFrameSpec">Frame spec returned by CreateFrameForWindow()</param>
        /// <param name="x">The X offset</param>
        /// <param name="y">The Y offset</param>
        /// <returns>The TextFrameControl that was added</returns>
        TextFrameControl AddTextFrame(UIntPtr hFrameSpec, double x, double y);

        /// <summary>
        /// Returns true when the host judges the text in textFrame too long.
        /// </summary>
        bool IsTextTooLong(TextFrameControl textFrame);

        /// <summary>
        /// Closes the frame window
        /// </summary>
        /// <param name="frameWinId">TeltaTro Pro layout frame window pointer</param>
        void CloseFrameWindow(IntPtr frameWinId);

        /// <summary>
        /// Creates a layout frame window in the specified destination window with the specified
        /// source window contents.
        /// </summary>
        /// <param name="destHwnd">Id of destination window in which layout frame window is to be created.</param>
        /// <param name="srcWinId">Id of source window </param>
        /// <param name="width">width of source window </param>
        /// <param name="height">height of source window</param>
        /// <param name="show">True if the window should be shown</param>
        /// <returns>Handle of created frame window</returns>
        IntPtr CreateFrameWindow(IntPtr destHwnd, IntPtr srcWinId, Int32 width, Int32 height, bool show);

        /// <summary>
        /// Creates a layout frame to hold a window.
        /// </summary>
        /// <param name="winId">The window contained in the frame</param>
        /// <param name="x">TeltaTro Pro frame bounds x1</param>
        /// <param name="y">TeltaTro Pro frame bounds y1</param>
        /// <param name="bPosition">A boolean which specifies whether or not the frame should be positioned.</param>
        bool CreateFrameForWindow(IntPtr winId, double x, double y, bool bPosition);

        /// <summary>
        /// Creates a raster representation of a frame window
        /// </summary>
        /// <param name="winSrcId">Window handle of a frame</param>
        /// <param name="width">The width in pixels for the raster</param>
        /// <param name="height">The height in pixels for the raster</param>
        /// <returns>A bitmap containing the contents of the window</returns>
        System.Drawing.Bitmap CreateRasterFrameWindow(IntPtr winSrcId, double width, double height);

        /// <summary>
        /// Retrieves the window handle of the TeltaTro Pro layout 
        /// </summary>
        IntPtr GetLayoutHwnd();

        /// <summary>
        /// Makes all the selection frames INACTIVE except
        /// the specified input first parameter
        /// </summary>
        /// <param name="except">Frame which is to be left out for inactivating</param>
        void MakeAllInactive(IActivatableFrame except = null);

        /// <summary>
        /// Activates/Deactivates the specified source window
        /// </summary>
        /// <param name="frameWin">Frame window which should be active</param>
        /// <param name="activate">True if the window should be activated, false if it should not</param>
        void ActivateFrame(IntPtr frameWin, bool activate);

        /// <summary>
        /// Resizes the indicated frame window to the specified size
        /// </summary>
        /// <param name="frameWin">Frame window which is to be resized.</param>
        /// <param name="width">New frame width in inches</param>
        /// <param name="height">New frame height in inches</param>
        void ResizeFrameWindow(IntPtr frameWin, double width, double height);

        /// <summary>
        /// Invalidates the frame window sizing to force a repaint of the frame window
        /// </summary>
        /// <param name="frameWin">Frame window which is to be repainted.</param>
        void InvalidateContent(IntPtr frameWin);

        /// <summary>
        /// Sets the specified frame to be the active window for the layout, makes
        /// sure the layout window is on top of TeltaTro Pro z-order and notifies the controller
        /// of the layout frame which has been activated
        /// <param name="frame">Frame which is to be set as front window</param>
        /// <param name="active">True if the window should be activated, false if it should not</param>
        /// </summary>
        /// <param name="fireEvent">Should or should not fire event windowactivate</param>
        void SetFrontWindow(IActivatableFrame frame, bool active, bool fireEvent = true);

        /// <summary>
        /// Will make a layout window the foreground window
        /// </summary>
        void MakeLayoutFront();

        /// <summary>
        /// Prints layout canvas using destination print hdc or file name or copies it to clipboard
        /// </summary>
        /// <param name="designerCanvas">Layout canvas which is to be printed</param>
        /// <param name="printwin"> Destination print hdc</param>
        /// <param name="rectUpdate">rectanle being printed</param>
        /// <param name="resX">Resolution in X</param>
        /// <param name="resY">Resolution in Y</param>
        /// <returns>True if printing/copying contents to clipboard was successful.</returns>
        bool Print(DesignerCanvas designerCanvas, IntPtr printwin, System.Drawing.Rectangle rectUpdate, Int32 resX, Int32 resY);

        /// <summary>
        /// Exports the layout window.
        /// </summary>
        /// <param name="designerCanvas">The designer canvas.</param>
        /// <param name="printwin">The printwin.</param>
        /// <param name="rectUpdate">The rect update.</param>
        /// <param name="resX">The res X.</param>
        /// <param name="resY">The res Y.</param>
        /// <returns>True if export was successful</returns>
        bool Export(DesignerCanvas designerCanvas, IntPtr printwin, System.Drawing.Rectangle rectUpdate, Int32 resX, Int32 resY);

        /// <summary>
        /// Gets a list of framable windows(Browser windows, Info windows, cosmetic windows)
        /// </summary>
        /// <param name="windowNames">List of framable window names to be filled</param>
        /// <param name="windowIds">List of framable window ids to be filled</param>
        /// <param name="bGetFrames">Flag indicating whether to include "Add New Text Frame" and "Add New Bitmap" strings or not</param>
        /// <param name="winType">Type of the window</param>
        void GetFramableWindows(List<String> windowNames, List<String> windowIds, bool bGetFrames, Int32 winType);

        /// <summary>
        /// Should move the specified frame to the top of the z-ordering
        /// </summary>
        /// <param name="iFrame">Frame whose Z-order is to be brought to top</param>
        /// <returns>True if frame can be moved to ZOrder top, false otherwise</returns>
        bool MoveFrameToZTop(IFrame iFrame);

        /// <summary>
        /// Should move the specified frame to the bottom of the z-ordering
        /// </summary>
        /// <param name="iFrame">Frame whose Z-Order is to be send to the bottom</param>
        /// <returns>True if frame can be moved to ZOrder bottom, false otherwise</returns>
        bool MoveFrameToZBottom(IFrame iFrame);

        /// <summary>
        /// Gets the Z-order of specified frame in relation to other frames
        /// </summary>
        /// <param name="iFrame">Input input object</param>
        /// <returns>Z-order of specified frame</returns>
        int GetFrameZPriority(IFrame iFrame);

        /// <summary>
        /// Updates the menu items based on the current frame selections.
        /// </summary>
        void UpdateMenuItems();

        /// <summary>
        /// Gets the color used to represent transparency in a bitmap
        /// </summary>
        /// <returns>Color representation of "no color"</returns>
        System.Drawing.Color GetTransparentBitmapColor();

        /// <summary>
        /// Runs the specified command
        /// </summary>
        /// <param name="menuItemId">Command which is to be executed</param>
        /// <param name="bDeactivateFirst">True if we want to mimic a LAYOUT CONTROL CHECK where window is deactivated and then reactivated.</param>
        void RunMenuCommand(Int32 menuItemId, Boolean bDeactivateFirst);

        /// <summary>
        /// These three dialog calls return nothing, so callers get no result back from them.
        /// </summary>
        void ShowPrintDialog();
        void ShowPageSetupDialog();
        void ShowTextStyleDialog();
        
        /// <summary>
        /// This returns the zoom for the TeltaTro Document.
        /// </summary>
        /// <param name="zoom">Zoom in percent - 100.0 not zoomed, 200.0 = 2x, 50.0 = .5x, etc.</param>
        /// <returns>True if there is a document, false otherwise.</returns>
        bool GetZoom(ref double zoom);
        /// <summary>
        /// Called after the zoom changes. GetZoom reads the current percentage, where 100 means
        /// unzoomed.
        /// </summary>
        void NotifyZoomChanged();
        /// <summary>
        /// Sizes go in as inches and come out as whole pixels, so the result cannot keep a fraction
        /// of a pixel.
        /// </summary>
        void CalculateZoomedPixelSize(double inchWidth, double inchHeight, out int pixelWidth, out int pixelHeight);
        void SetContainerZoom(IntPtr frameWin);
        
        /// <summary>
        /// Return the partial path relative to the workspace location, if the file is located in the workspace directory
        /// </summary>
        /// <param name="fileName"> file name</param>
        /// <returns></returns>
        string GetPartialPathRelativeToWor(string fileName);

        /// <summary>
        /// Should show the properties dialog for the specified frame
        /// </summary>
        /// <param name="iFrame">frame whose properties are to be shown</param>
        /// <returns></returns>
        bool ShowFramePropertiesDialog(IFrame iFrame);

        /// <summary>
        /// Brings up the Line/Border Properties dialog for the selected Frames
        /// </summary>
        /// <param name="designerItems">The selected frames</param>
        /// <param name="isLinear">True for line frames, which have no fill</param>
        void ShowFrameStyleDialog(List<DesignerItem> designerItems, bool isLinear);

        /// <summary>
        /// Adds legends to newly added map frames or existing map frames without legends
        /// after getting user choice
        /// </summary>
        /// <param name="frameWin">Map window frame to which legend frame should be added</param>
        void ShowAddLegendsDialog(IntPtr frameWin);

        /// <summary>
        /// Checks whether a map has any legends or not
        /// </summary>
        /// <param name="mapWin">Map Window </param>
        /// <returns>True if map has legends, false if no legends</returns>
        bool HasMapLegends(IntPtr mapWin);

        /// <summary>
        /// Method to refresh legend for a specified map window
        /// </summary>
        /// <param name="mapWin">Map window whose legend frames are to be refreshed</param>
        void RefreshLegends(IntPtr mapWin);
        
        /// <summary>
        /// Deletes a layout frame with the specified frame id
        /// </summary>
        void RemoveFrame(Int32 id);

        /// <summary>
        /// Removes the selected frames (except for primitives) from the layout.
        /// </summary>
        void RemoveSelectedFrames();

        /// <summary>
        /// Add a frame in TeltaTro Pro from a TeltaTro object (grid, map, browse, chart) or MB file.
        /// </summary>
        /// <param name="x">x position</param>
        /// <param name="y">y position</param>
        /// <param name="dragSource">Drag and drop source</param>
        /// <param name="teltatroWorMb">teltatro ID or MB ID or grid name</param>
        /// <returns>True if successful.</returns>
        bool AddFrameByDragDrop(double x, double y, LayoutDragSource dragSource, string teltatroWorMb);

        /// <summary>
        /// Sets the text aligment of selected the text frames
        /// </summary>
        /// <param name="alignment">The selected text alignment</param>
        void SetSelectedTextFramesAlignment(TextAlignment alignment);

        /// <summary>
        ///  Sets the text line spacing of selected the text frames
        /// </summary>
        /// <param name="spacing">Selected spacing</param>
        void SetSelectedTextFramesLineSpacing(LineSpacing spacing);

        /// <summary>
        /// Host limit on the size of an embedded window, as an int.
        /// </summary>
        int GetMaxSizeOfEmbeddedWindow();

        /// <summary>
        /// Host limit on the position of an embedded window, as an int.
        /// </summary>
        int GetMaxPositionOfEmbeddedWindow();

        /// <summary>
        /// This allows FrameWindow to call TeltaTro Pro commands with enums
        /// </summary>
        /// <param name="command"></param>
        bool OnCommand(RoutedCommand command);

        /// <summary>
        /// Gets the Hwnd for the window passed in.
        /// </summary>
        /// <param name="win">Window to pass.</param>
        IntPtr GetHwnd(IntPtr win);

        /// <summary>
        /// Updates the enabled/disabled/checked state for all context menu items.
        /// </summary>
        void UpdateContextMenuItemState();

        /// <summary>
        /// Callers can both read and set this flag through the controller.
        /// </summary>
        bool LayoutIsConvertedFromClassic { get; set; }
        
        /// <summary>
        /// Deselects all of the frames in the layout.
        /// </summary>
        void DeselectAll();

        /// <summary>
        /// Counterpart of DeselectAll. Callers changing many selections can bracket the work with
        /// SuspendSelectionChanged(true) and SuspendSelectionChanged(false).
        /// </summary>
        void SelectAll();

        /// <summary>
        /// bSelect true selects the frame with this id and false deselects it. The result comes
        /// back as a bool.
        /// </summary>
        bool SelectFrame(int frameId, bool bSelect);

        /// <summary>
        /// Fills the existing frame frameId from srcWinId at the given width and height, whereas
        /// AddFrame creates a new frame.
        /// </summary>
        bool FillFrameWithWindow(int frameId, IntPtr srcWinId, double width, double height);

        /// <summary>
        /// Places a clone of winId in an existing frame, whereas AddFrame with clone false moves
        /// the window instead.
        /// </summary>
        bool CloneWindowIntoFrame(int frameId, IntPtr winId);

        /// <summary>
        /// Acts on an existing frame by id, whereas RemoveFrame deletes the frame itself.
        /// </summary>
        bool ClearFrame(int frameId);

        /// <summary>
        /// Puts userControl into the existing frame frameId, whereas AddFrame(UserControl, ...)
        /// creates a new frame.
        /// </summary>
        bool ReplaceFrame(int frameId, UserControl userControl);
        
        /// <summary>
        /// Gets the converted name to the current workspace if applicable
        /// </summary>
        /// <param name="strName">File name</param>
        /// <returns>Converted file name according to the workspace directory</returns>
        string ConvertNameForWorkspace(string strName);

        /// <summary>
        /// Evaluates a MapBasic expression and returns its value as text.
        /// </summary>
        string EvalMapBasicCommand(string mbExpression, bool bReportErrors, bool bNoPost = false);

        /// <summary>
        /// Path of the user's smart text alias file.
        /// </summary>
        string SmartTextUserAliasFile { get; }

        /// <summary>
        /// Shows a notification message for the given number of milliseconds.
        /// </summary>
        void ShowNotification(string message, int milliseconds, bool isWarning);

        /// <summary>
        /// Makes the frame the context of smart text evaluation.
        /// </summary>
        void SetFrameContext(IFrame frame);

        /// <summary>
        /// Clears the smart text evaluation context set by SetFrameContext.
        /// </summary>
        void ClearFrameContext();

        /// <summary>
        /// Opens an undo group for a frame change of the given type.
        /// </summary>
        void BeginFrameChangeGroup(DesignerCanvasPropertyChangingType changeType);

        /// <summary>
        /// Closes the undo group opened by BeginFrameChangeGroup; cancelGroupEvent drops it when nothing changed.
        /// </summary>
        void EndFrameChangeGroup(bool cancelGroupEvent);

        /// <summary>
        /// Registers a text frame in the open undo group.
        /// </summary>
        void AddTextFrameToUndoGroup(TextFrameControl textFrame, DesignerCanvasPropertyChangingType changeType);

        /// <summary>
        /// Updates the enabled state of the host's undo and redo commands.
        /// </summary>
        void UpdateUndoRedoEnabledState();

        /// <summary>
        /// Index of the current layout page.
        /// </summary>
        int GetCurrentPageIndex();

        /// <summary>
        /// Whether the host may change the undo buttons' state.
        /// </summary>
        bool UpdateUndoButtons { get; set; }

        /// <summary>
        /// Whether a workspace is being loaded.
        /// </summary>
        bool WorkspaceLoading { get; }

        /// <summary>
        /// Licence check of a host command; false when the command is not licensed.
        /// </summary>
        bool IsCommandLicensed(int commandId);

        /// <summary>
        /// Licence check of a feature; false when the feature is not licensed.
        /// </summary>
        bool IsFeatureLicensed(string featureName);

        /// <summary>
        /// Licence check of a UI control; false when the control is not licensed.
        /// </summary>
        bool IsUIControlLicensed(string controlName);

        /// <summary>
        /// MapBasic window id of the layout window.
        /// </summary>
        int LayoutWindow();

        /// <summary>
        /// Controller of the layout options dialog.
        /// </summary>
        IDialogController LayoutOptionsDialogController { get; }

        /// <summary>
        /// Handle of the window that owns the host's dialogs.
        /// </summary>
        IntPtr GetDialogOwner();

        /// <summary>
        /// Smoothing of lines and borders in the layout.
        /// </summary>
        EdgeMode GetLayoutEdgeMode();

        /// <summary>
        /// Smoothing of images in the layout.
        /// </summary>
        BitmapScalingMode GetLayoutBitmapScalingMode();

        /// <summary>
        /// Serializes the frame at itemIndex of page pageIndex into blob.
        /// </summary>
        void CreateLayoutFramesBlob(int itemIndex, int pageIndex, LayoutFramesBlobWrapper blob);

        /// <summary>
        /// Restores the frames serialized in blob; true on success.
        /// </summary>
        bool DeserializeLayoutFramesBlob(LayoutFramesBlobWrapper blob);

        /// <summary>
        /// Notifies the controller that a frame has been moved.
        /// </summary>
        void NotifyFrameMoved(IFrame frame);

        /// <summary>
        /// Notifies the controller that a frame has been resized.
        /// </summary>
        void NotifyFrameResized(IFrame frame);

        /// <summary>
        /// Notifies the controller of a mouse button press on a frame.
        /// </summary>
        void NotifyFrameMouseDown(IFrame frame);

        /// <summary>
        /// Notifies the controller of a mouse button release on a frame.
        /// </summary>
        void NotifyFrameMouseUp(IFrame frame);

        /// <summary>
        /// Notifies the controller of a double click on a frame.
        /// </summary>
        void NotifyFrameMouseDoubleClicked(IFrame frame);

        /// <summary>
        /// Notifies the controller of a key press on a frame.
        /// </summary>
        void NotifyFrameKeyDown(IFrame frame, KeyEventArgs e);

        /// <summary>
        /// Notifies the controller of a key release on a frame.
        /// </summary>
        void NotifyFrameKeyUp(IFrame frame, KeyEventArgs e);

        /// <summary>
        /// Notifies the controller that the contents of a frame are removed; isUndoable tells whether the removal can be undone.
        /// </summary>
        void NotifyFrameContentsRemove(int itemNum, int pageIndex, string uniqueFrameId, bool isUndoable);

        /// <summary>
        /// Notifies the controller that the properties of a symbol frame have changed.
        /// </summary>
        void NotifySymbolFramePropertiesChanged(ISymbolFrameControl symbolFrame);

        /// <summary>
        /// Adds a symbol frame with the current symbol at x, y (inches); null when none is added.
        /// </summary>
        DesignerItem AddCurrentSymbol(double x, double y, int index);

        /// <summary>
        /// The current symbol style.
        /// </summary>
        SymbolProperties GetCurrentSymbolProperties();

        /// <summary>
        /// Sets the current symbol style.
        /// </summary>
        void SetCurrentSymbol(SymbolProperties symbolProperties);

        /// <summary>
        /// Shows the symbol style dialog for a symbol; true when the user accepts it.
        /// </summary>
        bool ShowSymbolDialog(ref object symbolProperties, bool isEdit);

        /// <summary>
        /// Shows the symbol style dialog for the given symbol frames.
        /// </summary>
        void ShowSymbolDialog(List<DesignerItem> symbolItems);

        /// <summary>
        /// Draws a symbol into swatchDrawing with its size; true on success.
        /// </summary>
        bool GetSymbolDrawing(SymbolProperties symbolProperties, ref SwatchDrawing swatchDrawing, ref int width, ref int height);

        /// <summary>
        /// Rotates the symbol of a symbol frame to the given angle; true on success.
        /// </summary>
        bool SetSymbolAngle(DesignerItem designerItem, double angle);

        /// <summary>
        /// The current background brush for new closed shapes.
        /// </summary>
        WpfBrush GetCurrentBackgroundBrush();

        /// <summary>
        /// The current border pen for new shapes.
        /// </summary>
        WpfPen GetCurrentBorderWpfPen();

        /// <summary>
        /// Brush of a MapBasic brush clause.
        /// </summary>
        WpfBrush GetWpfBrushFromMbBrushString(string brushClause);

        /// <summary>
        /// Pen of a MapBasic pen clause.
        /// </summary>
        WpfPen GetWpfPenFromMbPenString(string penClause);

        /// <summary>
        /// Whether removing the frame at frameId of page pageIndex can be undone.
        /// </summary>
        bool CanUndoFrameRemoval(int frameId, int pageIndex);

        /// <summary>
        /// Whether adding a map or browser frame at frameIndex of page pageIndex can be undone.
        /// </summary>
        bool CanUndoMapOrBrowserFrame(int frameIndex, int pageIndex);

        /// <summary>
        /// Runs a clipboard operation on the layout.
        /// </summary>
        void ExecuteClipboardOperation(ClipboardOperation operation);

        /// <summary>
        /// The layout page number of a frame window; null when unknown.
        /// </summary>
        int? GetPageNumberForWindow(IntPtr frameWin);

        /// <summary>
        /// Gets the item number of the selected empty frame; false when none is selected.
        /// </summary>
        bool GetSelectedEmptyFrame(ref int itemNum);

        /// <summary>
        /// MapBasic window id of a window.
        /// </summary>
        int MapBasicWindowIdFromWindow(IntPtr win);

        /// <summary>
        /// Selects the last count items of page pageIndex.
        /// </summary>
        void SelectLastNItems(int count, int pageIndex);

        /// <summary>
        /// Removes the legend frame at itemNum of page pageIndex.
        /// </summary>
        void RemoveLegendFrame(int itemNum, int pageIndex);

        /// <summary>
        /// Whether a single click deactivates an active frame.
        /// </summary>
        bool GetManagedPrefsEnableSingleClickDeactivation();

        /// <summary>
        /// Suspends or resumes the workspace dirty events.
        /// </summary>
        void SuspendWorkspaceDirtyEvents(bool suspend);

        /// <summary>
        /// Redraws the layout without recomputing its contents.
        /// </summary>
        void QuickRefresh();
    }
}
