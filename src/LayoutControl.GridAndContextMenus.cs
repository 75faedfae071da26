/*
 * Supplies the layout control's grid, zoom, frame-selection, text-format and context-menu
 * behaviour, and reports each change through INotifyPropertyChanged. Every ICommand property
 * creates a RelayCommand on first read and caches it. Command handlers either call the current
 * LayoutPage directly or build a MapBasic statement and send it through
 * Controller.RunMapBasicCommand. Grid size is kept in three places that must agree: the page's
 * CanvasGridSize in WPF pixels, the PaperGridSizes menu list, and _gridSizeIndex. The slot just
 * past the standard sizes for the unit holds an optional custom size. SetGridSize and
 * UpdateGridSizeMenu clear _echoGridSizeMapBasic while they work, so that setting GridSizeIndex
 * changes the canvas directly instead of issuing a MapBasic statement.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Xps.Serialization;
using TeltaTro.MiPlan.Base;
using TeltaTro.MelsaNex.Base;
using TeltaTro.MelsaNex.Controls;

using GridUnit = TeltaTro.MelsaNex.Controls.GridSizeHelper.GridUnit;

namespace TeltaTro.MelsaNex.Controls.Layout
{
    /// <summary>
    /// Interaction logic for LayoutControl.xaml
    /// Provides implementations of Grid, zooming, bound command implementations
    /// </summary>
    public partial class LayoutControl : INotifyPropertyChanged
    {
        #region Implementation - Enable Clipboard Paste 

        /// <summary>
        /// Raises a notification only when the value actually changes. The setter is private, so
        /// outside code changes it through EnablePasteCommand.
        /// </summary>
        public bool EnableClipboardPaste
        {
            get { return _enablePaste; }
            private set
            {
                if (value == _enablePaste)
                    return;

                _enablePaste = value;
                OnPropertyChanged("EnableClipboardPaste");
            }
        }

        /// <summary>
        /// Public entry point for the private setter; passing the current value raises no
        /// notification.
        /// </summary>
        public void EnablePasteCommand(bool bEnable)
        {
            EnableClipboardPaste = bEnable;
        }

        #endregion Implementation - Enable Clipboard Paste 

        #region Implementation - Text Formatting

        /// <summary>
        /// Refreshes TextLineSpacing from the selected text frames. When IsTextFrameSelected is
        /// false it returns without touching the property, so the previous value stays.
        /// </summary>
        private void UpdateTextLineSpacing()
        {
            if (!IsTextFrameSelected)
                return;

            short lsSingle;
            short lsDouble;
            short lsOnePointFive;

            CurrentPage.GetSelectedTextFramesLineSpacing(out lsSingle, out lsOnePointFive, out lsDouble);

            // The three outputs are counts. Only when their sum is exactly 1 is a single state
            // reported. No selection or mixed spacings clear the property to null.
            if (1 == (lsSingle + lsDouble + lsOnePointFive))
            {
                // Example: lsSingle 0, lsDouble 0, lsOnePointFive 1 pass the sum test and fall
                // through both checks to OnePointFive. lsSingle 1, lsDouble 1 sum to 2 and take
                // the null branch.
                if (1 == lsSingle)
                    TextLineSpacing = LineSpacing.Single;
                else if (1 == lsDouble)
                    TextLineSpacing = LineSpacing.Double;
                else
                    TextLineSpacing = LineSpacing.OnePointFive;
            }
            else
            {
                TextLineSpacing = null;
            }
        }

        /// <summary>
        /// Applies the same counting rule as UpdateTextLineSpacing to left, center and right
        /// alignment. It returns early, leaving TextFrameAlignment unchanged, when no text frame is
        /// selected.
        /// </summary>
        private void UpdateTextAlignment()
        {
            if (!IsTextFrameSelected)
                return;

            short alignedLeft;
            short alignedCenter;
            short alignedRight;

            CurrentPage.GetSelectedTextFramesAlignment(out alignedLeft, out alignedCenter, out alignedRight);

            // Example: alignedLeft 0, alignedCenter 1, alignedRight 0 give Center. Counts 0,0,0
            // (sum 0) or 1,0,1 (sum 2) set the property to null.
            if (1 == (alignedLeft + alignedCenter + alignedRight))
            {
                if (1 == alignedLeft)
                    TextFrameAlignment = TextAlignment.Left;
                else if (1 == alignedCenter)
                    TextFrameAlignment = TextAlignment.Center;
                else
                    TextFrameAlignment = TextAlignment.Right;
            }
            else
            {
                TextFrameAlignment = null;
            }
        }

        #endregion Implementation - Text Formatting

        #region Implementation - Document Windows

        /// <summary>
        /// Appends to the caller's list the windows without frames first, then those that already
        /// have frames, so consumers see that order. The frame type is passed to the controller as
        /// its int value.
        /// </summary>
        public void GetLayoutItems(List<Tuple<string, string, string, bool>> items, FrameType frameType,
            string menuItemNamePrefix)
        {
            items.AddRange(GetFramableWindows(false, (int) frameType, menuItemNamePrefix));
            items.AddRange(GetFramableWindows(true, (int) frameType, menuItemNamePrefix));
        }

        private IEnumerable<Tuple<string, string, string, bool>> GetFramableWindows(bool hasFrames, int winType,
            string menuItemNamePrefix)
        {
            // Returns an empty list when no Controller is attached.
            var windows = new List<Tuple<string, string, string, bool>>();

            if (Controller != null)
            {
                var names = new List<string>();
                var winIds = new List<string>();
                // The controller fills two parallel lists. winIds[i] is read for each caption's
                // position, so both lists are expected to have the same length.
                Controller.GetFramableWindows(names, winIds, hasFrames, winType);
                // Each item name is the prefix plus "Window" plus the caption's position; for
                // example, prefix "Ctx" and the third caption give "CtxWindow2".
                windows.AddRange(names.Select((caption, i) => ConstructItem(caption, winIds[i],
                    menuItemNamePrefix + "Window" + i, hasFrames)));
            }
            return windows;
        }

        /// <summary>
        /// Reorders the arguments: the tuple is (name, caption, windowId, hasFrames), which is the
        /// shape GetLayoutItems hands to callers.
        /// </summary>
        private static Tuple<string, string, string, bool> ConstructItem(string caption, string windowId, string name,
            bool hasFrames)
        {
            return Tuple.Create(name, caption, windowId, hasFrames);
        }

        /// <summary>
        /// Entry point for a chosen window item; a null id or a missing Controller does nothing.
        /// </summary>
        public void ExecuteCommand(object windowId)
        {
            if (windowId != null && Controller != null)
                AddDocumentWindow(windowId);
        }

        /// <summary>
        /// Receives the chosen window Id from the LayoutController and creates a new DocumentFrame
        /// or selects the existing DocumentFrame if one exists
        /// </summary>
        /// <param name="windowId">The handle to the window to add; may represent a map or a browser</param>
        private void AddDocumentWindow(object windowId)
        {
            // A window id that is not numeric (FormatException) or too large for the pointer width
            // (OverflowException) is swallowed and no frame is added. An example of the second
            // case is a value above Int32.MaxValue in a 32-bit process.
            try
            {
                // Clears any active drawing tool before a frame is added or selected.
                ResetToolDefaults();

                var sysId = IntPtr.Zero;
                // Converts the id to an integer of the process's pointer width: Int32 when
                // IntPtr.Size is 4, Int64 when it is 8. For any other size, sysId stays
                // IntPtr.Zero.
                switch (IntPtr.Size)
                {
                    case (4):
                        sysId = (IntPtr)Convert.ToInt32(windowId);
                        break;
                    case (8):
                        sysId = (IntPtr)Convert.ToInt64(windowId);
                        break;
                }

                // True means an existing frame for this window was selected, so no new frame is
                // created.
                var addedExisting = CurrentPage.AddDocumentFromWindow(sysId);
                if (!addedExisting)
                {
                    double xloc;
                    double yloc;
                    // Only on the new-frame path does the page supply a position; the controller
                    // then builds the frame at those coordinates.
                    CurrentPage.UpdateNextNewFrameCoordinates(out xloc, out yloc);

                    Controller.CreateFrameForWindow(sysId, xloc, yloc, false);
                }
            }
            catch (FormatException)
            {
                // Handle Format exceptions thrown by converting the window handle to a pointer
            }
            catch (OverflowException)
            {
                // Handle Overflow exceptions thrown by converting the window handle to a pointer
            }
        }

        #endregion

        #region Implementation - Grid and Zoom

        /// <summary>
        ///     Native Grid Unit display name
        /// </summary>
        public string GridUnitDisplayName
        {
            // Returns the custom unit's name only while a custom size exists and the selected
            // index is its slot. That slot equals the count of standard sizes for the layout unit;
            // with 8 standard sizes, it is index 8.
            get
            {
                if (_hasCustomGridSize && GridSizeIndex == GridSizeHelper.GetGridSizeCount(_gridUnit))
                    return _customGridUnitDisplayName;
                return _gridUnitDisplayName;
            }
            // The setter writes only the standard name; the custom names are written by
            // SetGridSize.
            set { _gridUnitDisplayName = value; }
        }

        /// <summary>
        ///     Native Grid Display Map Basic string
        /// </summary>
        public string GridUnitMapBasicName
        {
            // Uses the same custom-slot test as GridUnitDisplayName. The standard value is the
            // unit name that the GridSizeIndex setter puts into MapBasic Grid Size statements.
            get
            {
                if (_hasCustomGridSize && GridSizeIndex == GridSizeHelper.GetGridSizeCount(_gridUnit))
                    return _customGridUnitMapBasicName;
                return _gridUnitMapBasicName;
            }
            set { _gridUnitMapBasicName = value; }
        }

        /// <summary>
        ///     Layout grid unit.
        /// </summary>
        public GridUnit GridUnit
        {
            get { return _gridUnit; }
            set { _gridUnit = value; }
        }

        /// <summary>
        /// Displayed grid unit (deals with custom state).
        /// </summary>
        public GridUnit DisplayedGridUnit
        {
            // Reports the custom unit only when the custom slot is selected. If a custom size
            // exists but another index is chosen, the layout unit is returned.
            get
            {
                if (GridSizeIndex == GridSizeHelper.GetGridSizeCount(_gridUnit) && _hasCustomGridSize)
                    return _customGridUnit;
                return _gridUnit;

            }
        }

        /// <summary>
        /// Default grid unit size.  
        /// </summary>
        public double DefaultGridSize
        {
            get
            {
                // _initialGridSize is snapped to the nearest standard size for the current unit
                // before conversion, so the default is one of the unit's standard sizes.
                int gridIndex = GridSizeHelper.GetClosestGridSizeIndex(_initialGridSize, GridUnit);
                return WpfHelper.WpfPixelsToInches(GridSizeHelper.GetGridSize(GridUnit, gridIndex));
            }
        }

        /// <summary>
        /// Gets the layout grid size.
        /// </summary>
        /// <value>The size of the layout grid, in inches.</value>
        public double GridSize
        {
            get
            {
                // Reads the live canvas size and converts it to inches; with no current page the
                // result is 0.0.
                double result = 0.0;
                {
                    if (CurrentPage != null)
                    {
                        result = WpfHelper.WpfPixelsToInches(CurrentPage.CanvasGridSize);
                    }
                }

                return result;
            }
        }
        /// <summary>
        /// Sets the grid size.
        /// </summary>
        /// <param name="value">The value.</param>
        public void SetGridSize(double value, GridSizeHelper.GridUnit gridUnit, string unitDisplayName, string unitMapBasicName)
        {
            // The unit enum's numeric value selects the matching paper unit. The value is
            // converted from that unit to inches and then to canvas pixels.
            PaperUnits units = OnScreenUnit.FindUnitTypeByCoreEnumValue((short) gridUnit);
            double canvasGridSizeToSet = WpfHelper.InchesToWpfPixels(UnitConversion.ConvertUnits(value, units,
                PaperUnits.MI_UNIT_INCHES));

            // Does nothing when there is no page, when the value is zero or negative, or when the
            // new size is within 0.01 pixel of the current canvas size.
            if (CurrentPage != null && (value > 0.0 && !WpfHelper.DoublesEqual(CurrentPage.CanvasGridSize, canvasGridSizeToSet, 0.01)))
            {
                CurrentPage.CanvasGridSize = canvasGridSizeToSet;
                // Reads the size back from the page and uses that value from here on, both for the
                // custom entry and for the reverse conversion.
                canvasGridSizeToSet = CurrentPage.CanvasGridSize;

                // Converts the stored canvas size back into the caller's unit. This is the number
                // shown in a custom menu entry and later sent in its MapBasic statement.
                var newGridUnitSize = UnitConversion.ConvertUnits(
                    WpfHelper.WpfPixelsToInches(canvasGridSizeToSet),
                            PaperUnits.MI_UNIT_INCHES,
                            units);
                // Looks for a standard entry, or an existing custom entry, that matches the new
                // canvas size.
                _gridSizeIndex = FindGridSizeIndex();
                // grid size does not exist in the menu, so add it as a custom grid size
                if (_gridSizeIndex < 0)
                {
                    //set the custom menu one beyond the normal list
                    int customMenuIndex = GridSizeHelper.GetGridSizeCount(GridUnit);

                    // Menu text is the number, formatted in the current culture, followed by the
                    // unit name; for example, 0.3 and "in" give "0.3 in".
                    var menuItem = new StringBuilder(newGridUnitSize.ToString());
                    menuItem.Append(" ");
                    menuItem.Append(unitDisplayName);
                    _customGridMenuItem = menuItem.ToString();

                    // Check for case where custom size may match up with a menu item from another unit
                    if (gridUnit != GridUnit)
                    {
                        // When the size was given in a unit other than the layout's, a standard
                        // size of that unit matching within 0.01 pixel supplies its standard menu
                        // text instead.
                        int index = GridSizeHelper.GetClosestGridSizeIndex(canvasGridSizeToSet, gridUnit);
                        if (WpfHelper.DoublesEqual(GridSizeHelper.GetGridSize(gridUnit, index), canvasGridSizeToSet, 0.01))
                        {
                            _customGridMenuItem = GridSizeHelper.GetGridSizeString(gridUnit, index, unitDisplayName);
                        }
                    }

                    // All custom fields are written together. The getters, FindGridSizeIndex and
                    // the GridSizeIndex setter treat them as valid whenever _hasCustomGridSize is
                    // true.
                    _hasCustomGridSize = true;
                    _customGridSize = canvasGridSizeToSet;
                    _customGridUnit = gridUnit;
                    _customGridUnitDisplayName = unitDisplayName;
                    _customGridUnitMapBasicName = unitMapBasicName;
                    _customGridUnitSize = newGridUnitSize;
                    // set the index
                    _gridSizeIndex = customMenuIndex;
                    // update menu
                    UpdateGridSizeMenu();
                }

                // Echo is turned off around the notification, so a binding that writes
                // GridSizeIndex back sets the canvas directly instead of sending a MapBasic
                // statement. The earlier flag value is restored afterwards.
                var oldValue = _echoGridSizeMapBasic;
                _echoGridSizeMapBasic = false;
                Invalidate();
                OnPropertyChanged("GridSizeIndex");
                _echoGridSizeMapBasic = oldValue;
            }
        }

        /// <summary>
        /// Returns the first menu index whose size is within 0.01 of the canvas size, or -1 if none
        /// matches. Indexes below the standard count use the standard sizes, and the slot at the
        /// count uses the custom size if one exists. Any other index keeps -1, which cannot match a
        /// positive canvas size. Expects CurrentPage to be set; SetGridSize checks it before
        /// calling.
        /// </summary>
        private int FindGridSizeIndex()
        {
            int findIndex = -1;
            for (int i = 0; i < PaperGridSizes.Count; i++)
            {
                var gridSizePerIndex = -1d;
                // if this is the custom index, and there is a custom index, 
                // use the custom menu item and size
                if (i == GridSizeHelper.GetGridSizeCount(GridUnit) && _hasCustomGridSize)
                {
                    gridSizePerIndex = _customGridSize;
                }
                else if (i < GridSizeHelper.GetGridSizeCount(GridUnit))
                {
                    gridSizePerIndex = GridSizeHelper.GetGridSize(GridUnit, i);
                }
                if (WpfHelper.DoublesEqual(gridSizePerIndex, CurrentPage.CanvasGridSize, 0.01))
                {
                    findIndex = i; break;
                }
            }

            return findIndex;
        }

        /// <summary>
        /// Brings PaperGridSizes in line with the custom state by adding, replacing or removing the
        /// entry one past the standard sizes. Echo is off throughout, so the index assignments
        /// below set the canvas directly.
        /// </summary>
        public void UpdateGridSizeMenu()
        {
            bool oldValue = _echoGridSizeMapBasic;
            _echoGridSizeMapBasic = false;

            // set the index to something invalid so it will trigger an event.
            int oldIndex = _gridSizeIndex;
            // The temporary value always differs from the saved one: a positive index becomes 0,
            // and 0 or -1 becomes 1. The final assignment back to the saved index is therefore a
            // change of value.
            GridSizeIndex = _gridSizeIndex > 0 ? 0 : 1;

            // make sure the menu is correct size and update the menu item at the end 
            int menuSize = PaperGridSizes.Count;
            int size = GridSizeHelper.GetGridSizeCount(GridUnit);

            // An empty menu, or one shorter than the standard list for the current unit, is left
            // as it is; the index and the echo flag are still restored.
            if (menuSize == 0 || menuSize < size)
            {
                GridSizeIndex = oldIndex;
                _echoGridSizeMapBasic = oldValue;
                return;
            }

            if (_hasCustomGridSize)
            {
                // Example with 8 standard sizes: a 9-entry menu has its last entry replaced with
                // the current custom text, while an 8-entry menu gets the custom text appended as
                // entry 8.
                if (size < menuSize)
                {
                    // set the grid size and update the menu item
                    PaperGridSizes[menuSize - 1] = _customGridMenuItem;
                }
                else if (size == menuSize)
                {
                    // add the custom menu item
                    PaperGridSizes.Add(_customGridMenuItem);
                }
            }
            else
            {
                // Without a custom size, an entry past the standard list is removed. Only the last
                // entry is removed per call.
                if (GridSizeHelper.GetGridSizeCount(GridUnit) < menuSize)
                {
                    // remove the menu item
                    PaperGridSizes.RemoveAt(menuSize - 1);
                }
            }

            GridSizeIndex = oldIndex;
            _echoGridSizeMapBasic = oldValue;

        }

        /// <summary>
        /// Gets or sets the index of the grid size menu item chosen by the user.  If valid
        /// will update the CanvasGridSize on the LayoutCanvas.Page
        /// </summary>
        /// <value>The index of the grid size.</value>
        public int GridSizeIndex
        {
            get 
            { 
                return _gridSizeIndex; 
            }
            set
            {
                // A negative index, or no page, is ignored entirely, including the stored index.
                if (CurrentPage != null && value >= 0)
                {
                    // The index is stored before the size checks, so it changes even when the
                    // canvas size does not.
                    _gridSizeIndex = value;
                    double canvasGridSizeToSet;

                    // is this the custom index?
                    if (value == GridSizeHelper.GetGridSizeCount(GridUnit) && _hasCustomGridSize)
                    {
                        canvasGridSizeToSet = _customGridSize;
                    }
                    else
                    {
                        canvasGridSizeToSet = GridSizeHelper.GetGridSize(GridUnit, value);
                    }

                    //Do not allow users to set the grid size to zero since it breaks the 
                    //smart guide functionality
                    if (canvasGridSizeToSet > 1.0 && !WpfHelper.DoublesEqual(CurrentPage.CanvasGridSize, canvasGridSizeToSet, 0.01))
                    {
                        // With echo on and a Controller present, the change is sent as a MapBasic
                        // Set Layout Window statement formatted with the invariant culture.
                        // Otherwise the canvas size is set directly.
                        if (_echoGridSizeMapBasic && Controller != null)
                        {
                            //Custom grid size must be handled specially since doesn't have Canvas 
                            //of the size passed in the Map Basic command
                            if (value == GridSizeHelper.GetGridSizeCount(GridUnit) && _hasCustomGridSize)
                            {
                                // The custom slot sends the size and MapBasic unit name captured
                                // by SetGridSize, not the layout unit's values.
                                Controller.RunMapBasicCommand(string.Format(CultureInfo.InvariantCulture, "Set Layout Window {0} Grid Size {1} Units \"{2}\"",
                                    Controller.LayoutWindow(), _customGridUnitSize, _customGridUnitMapBasicName));

                            }
                            else
                            {
                                // A standard slot sends its size expressed in the layout unit; for
                                // example, index 2 sends GetGridSizeInPaperUnit(GridUnit, 2) with
                                // GridUnitMapBasicName as the unit.
                                Controller.RunMapBasicCommand(string.Format(CultureInfo.InvariantCulture, "Set Layout Window {0} Grid Size {1} Units \"{2}\"",
                                    Controller.LayoutWindow(), GridSizeHelper.GetGridSizeInPaperUnit(GridUnit, value), GridUnitMapBasicName));
                            }
                        }
                        else
                        {
                            CurrentPage.CanvasGridSize = canvasGridSizeToSet;
                        }

                        // Repaints and notifies on both paths, including when only a MapBasic
                        // statement was sent.
                        Invalidate();
                        OnPropertyChanged("GridSizeIndex");
                    }
                }
            }
        }

        #endregion Implementation - Grid and Zoom

        #region Implementation - Visibility/Snap

        /// <summary>
        /// Are grid lines on layout canvas visible.
        /// </summary>
        /// <value><c>true</c> if grid lines are visible; otherwise, <c>false</c>.</value>
        public bool GridLinesVisible
        {
            // False whenever there is no current page. The setter writes through to the page and
            // notifies only on a real change.
            get { return CurrentPage != null && CurrentPage.GridLinesVisible; }
            set
            {
                if (CurrentPage != null && value != CurrentPage.GridLinesVisible)
                {
                    CurrentPage.GridLinesVisible = value;
                    OnPropertyChanged("GridLinesVisible");
                }
            }
        }

        /// <summary>
        /// Whether to snap to grid on layout canvas.
        /// </summary>
        /// <value><c>true</c> if should snap to grid; otherwise, <c>false</c>.</value>
        public bool SnapToGrid
        {
            // Same pattern as GridLinesVisible, applied to the page's snap-to-grid flag.
            get { return CurrentPage != null && CurrentPage.SnapToGrid; }
            set
            {
                if (CurrentPage != null && value != CurrentPage.SnapToGrid)
                {
                    CurrentPage.SnapToGrid = value;
                    OnPropertyChanged("SnapToGrid");
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance can use snap to horizontal guideline.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance can use snap to horizontal guideline; otherwise, <c>false</c>.
        /// </value>
        public bool CanSnapToHorizGuideline
        {
            // A cached value that the guideline commands refresh after they change the page; it is
            // not read from the page on each get.
            get
            {
                return _canSnapToHorizGuideline;
            }
            private set
            {
                if (_canSnapToHorizGuideline == value)
                    return;

                _canSnapToHorizGuideline = value;
                OnPropertyChanged("CanSnapToHorizGuideline");
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance can use snap to vertical guideline.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance can use snap to vertical guideline; otherwise, <c>false</c>.
        /// </value>
        public bool CanSnapToVertGuideline
        {
            get
            {
                return _canSnapToVertGuideline;
            }
            private set
            {
                if (_canSnapToVertGuideline == value)
                    return;

                _canSnapToVertGuideline = value;
                OnPropertyChanged("CanSnapToVertGuideline");
            }
        }

        #endregion Implementation - Visibility/Snap

        #region Implementation - Frame Selection

        /// <summary>
        /// The selection flags below share one pattern: store the value, then notify only when it
        /// changes. IsSymbolFrameSelected, IsTextFrameSelected and IsOnlyRotatableFramesSelected
        /// have public setters; the others are set only inside the control.
        /// </summary>
        public bool IsSymbolFrameSelected
        {
            get
            {
                return _isSymbolFrameSelected;
            }
            set
            {
                if (_isSymbolFrameSelected == value)
                    return;

                _isSymbolFrameSelected = value;
                OnPropertyChanged("IsSymbolFrameSelected");
            }
        }

        /// <summary>
        /// UpdateTextLineSpacing and UpdateTextAlignment read this flag and do nothing while it is
        /// false.
        /// </summary>
        public bool IsTextFrameSelected
        {
            get
            {
                return _isTextFrameSelected;
            }
            set
            {
                if (_isTextFrameSelected == value)
                    return;

                _isTextFrameSelected = value;
                OnPropertyChanged("IsTextFrameSelected");
            }
        }

        public bool IsOnlyRotatableFramesSelected
        {
            get
            {
                return _isOnlyRotatableFramesSelected;
            }
            set
            {
                if (_isOnlyRotatableFramesSelected == value)
                    return;

                _isOnlyRotatableFramesSelected = value;
                OnPropertyChanged("IsOnlyRotatableFramesSelected");
            }
        }

        public bool IsMapFrameSelected
        {
            get
            {
                return _isMapFrameSelected;
            }
            private set
            {
                if (_isMapFrameSelected == value)
                    return;

                _isMapFrameSelected = value;
                OnPropertyChanged("IsMapFrameSelected");
            }
        }

        public bool IsLineFrameSelected
        {
            get
            {
                return _isLineFrameSelected;
            }
            private set
            {
                if (_isLineFrameSelected == value)
                    return;

                _isLineFrameSelected = value;
                OnPropertyChanged("IsLineFrameSelected");
            }
        }

        public bool IsShapeFrameSelected
        {
            get
            {
                return _isShapeFrameSelected;
            }
            private set
            {
                if (_isShapeFrameSelected == value)
                    return;

                _isShapeFrameSelected = value;
                OnPropertyChanged("IsShapeFrameSelected");
            }
        }

        public bool IsFrameFrameSelected
        {
            get
            {
                return _isFrameFrameSelected;
            }
            private set
            {
                if (_isFrameFrameSelected == value)
                    return;

                _isFrameFrameSelected = value;
                OnPropertyChanged("IsFrameFrameSelected");
            }
        }

        public bool IsAnyFrameSelected
        {
            get
            {
                return _isAnyFrameSelected;
            }
            private set
            {
                if (_isAnyFrameSelected == value)
                    return;

                _isAnyFrameSelected = value;

                // The controller refreshes its context menu state after the field is updated but
                // before listeners are notified, so it already sees the new value.
                if (Controller != null)
                    Controller.UpdateContextMenuItemState();

                OnPropertyChanged("IsAnyFrameSelected");
            }
        }

        #endregion Implementation - Frame Selection

        #region Smart Guides

        /// <summary>
        /// Created on first read and cached, so every binding gets the same command instance.
        /// </summary>
        public ICommand ToggleSmartGuidesCommand
        {
            get
            {
                return _toggleSmartGuidesCommand ??
                    (_toggleSmartGuidesCommand = new RelayCommand(ExecuteSmartGuides));
            }
        }

        private void ExecuteSmartGuides(object o)
        {
            const string on = "On";
            const string off = "Off";
            // Sends the opposite of the current EnableSmartGuides state. This method does not
            // change the property itself.
            string status = EnableSmartGuides ? off : on;
            Controller.RunMapBasicCommand(string.Format("Set Layout Window {0} Smart Guides {1}",
                Controller.LayoutWindow(), status));
        }

        #endregion Smart Guides

        #region Edit Line

        /// <summary>
        /// Cached like the other commands; no enable condition is supplied here.
        /// </summary>
        public ICommand PolylineKeyOperationsCommand
        {
            get
            {
                return _polylineKeyOperationsCommand ??
                    (_polylineKeyOperationsCommand = new RelayCommand(ExecutePolylineKeyOperations));
            }
        }

        #endregion Edit Line

        #region Implementation - Zoom to Fit/100

        public ICommand FitLayoutInWindowCommand
        {
            get
            {
                return _fitLayoutInWindowCommand ??
                    (_fitLayoutInWindowCommand = new RelayCommand(ExecuteFitLayoutInWindow));
            }
        }

        private void ExecuteFitLayoutInWindow(object o)
        {
            // The command parameter is ignored.
            FitLayoutInWindow();
        }

        public void FitLayoutInWindow()
        {
            // Passes MinimumScale to the page; does nothing without a page.
            if (CurrentPage != null)
                CurrentPage.FitLayoutInWindow(MinimumScale);
        }

        public ICommand ZoomLayoutToHundredPercentCommand
        {
            get
            {
                return _zoomLayoutToHundredPercentCommand ??
                       (_zoomLayoutToHundredPercentCommand = new RelayCommand(ExecuteZoomLayoutToHundredPercent));
            }
        }

        private void ExecuteZoomLayoutToHundredPercent(object o)
        {
            // Sets the zoom to 100 percent.
            SetZoom(100.0);
        }

        #endregion Implementation - Zoom to Fit/100

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged with the given name when a handler is attached. Names are plain
        /// strings, so a renamed property must be updated at each call.
        /// </summary>
        internal void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

        #endregion INotifyPropertyChanged Members

        /// <summary>
        /// Observe collection changed notifications.
        /// </summary>
        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only a Remove with at least one old item does anything; Add, Replace, Move and Reset
            // are ignored.
            if (e == null)
                return;

            {
                var action = e.Action;
                if (action != NotifyCollectionChangedAction.Add)
                {
                    if ((action == NotifyCollectionChangedAction.Remove) && (e.OldItems != null) && (e.OldItems.Count > 0))
                    {
                        // Remove the old pages
                        foreach (object o in e.OldItems)
                        {
                            // Every removed item must be a LayoutPage, or this cast throws
                            // InvalidCastException. Each page's frames are cleaned up before
                            // PageRemoved runs, once per removed page.
                            LayoutPage page = (LayoutPage)o;

                            page.CleanupFramesOnPage(this);

                            PageRemoved();
                        }
                    }
                }
            }
        }
        #region Context menus

        public ICommand InsertImageCommand
        {
            get
            {
                return _insertImageCommand ??
                    (_insertImageCommand = new RelayCommand(ExecuteInsertImage));
            }
        }

        private void ExecuteInsertImage(object o)
        {
            // Clears the current tool before the image frame is added.
            ResetToolDefaults();
            AddImageFrame();
        }

        public ICommand RemoveSelectedItemsCommand
        {
            get
            {
                return _removeSelectedItemsCommand ??
                    (_removeSelectedItemsCommand = new RelayCommand(ExecuteRemoveSelectedItems, CanExecuteOnSelectedItems));
            }
        }

        private void ExecuteRemoveSelectedItems(object o)
        {
            // Enabled only while IsAnyFrameSelected is true, through CanExecuteOnSelectedItems.
            // Removal goes through the controller rather than the page.
            Controller.RemoveSelectedFrames();
        }

        private bool CanExecuteOnSelectedItems(object o)
        {
            return IsAnyFrameSelected;
        }

        public ICommand NewEmptyFrameCommand
        {
            get
            {
                return _newEmptyFrameCommand ??
                    (_newEmptyFrameCommand = new RelayCommand(ExecuteNewEmptyFrame, CanExecuteNewEmptyFrame));
            }
        }

        private void ExecuteNewEmptyFrame(object o)
        {
            if (CurrentPage != null)
            {
                // Switches the page to the empty-frame tool.
                CurrentPage.SetEmptyFrameTool();
            }
        }

        private bool CanExecuteNewEmptyFrame(object o)
        {
            // Enabled only when both a controller and a page exist.
            return Controller != null && CurrentPage != null;
        }

        public ICommand RemoveSelectedFramesContentCommand
        {
            get
            {
                return _removeSelectedFramesContentCommand ??
                       (_removeSelectedFramesContentCommand = new RelayCommand(ExecuteRemoveSelectedFramesContent, CanExecuteOnSelectedItems));
            }
        }

        private void ExecuteRemoveSelectedFramesContent(object o)
        {
            if (CurrentPage == null)
                return;

            // Stops when ConfirmFrameRemoval returns false, before any undo state is saved.
            if (!ConfirmFrameRemoval())
                return;

            // Undo state is captured from the full selection before any frame is cleared, so it
            // records content as it was before clearing.
            var items = CurrentPage.GetAllSelectedItems();

            // Save the state for undo and redo
            SaveUndoStateForRemoveFrameContent(items);

            // Process frames containing maps first because records are removed from their cloned maps.  
            // As such, the original records in the model cannot be found with the ClearFrame method.
            foreach (var item in items.Where(item => item.Content is MapFrameControl))
            {
                // This will ensure records are not selected on the map.
                ClearFrame(CurrentPage.IndexOfItem(item), PageIndex);
            }

            // The selection is read again for the second pass instead of reusing the earlier list,
            // so it reflects the page after the map frames were cleared. Map frames are visited a
            // second time here. ClearFrame receives each item's index on the page and the current
            // PageIndex.
            items = CurrentPage.GetAllSelectedItems();
            foreach (var item in items)
            {
                // This removes records from all frames types.
                ClearFrame(CurrentPage.IndexOfItem(item), PageIndex);
            }
        }

        /// <summary>
        /// Saves the state for undo/redo when doing remove frame content.
        /// </summary>
        /// <param name="items">the items that was removed.</param>
        private void SaveUndoStateForRemoveFrameContent(IReadOnlyCollection<DesignerItem> items)
        {
            // Returns before opening an undo group when given null, so the Begin and End group
            // calls below stay paired.
            if (items == null)
                return;

            bool noUndoStateAdded = true;
            BeginFramePropertiesChangeGroup(DesignerCanvasPropertyChangingType.ReplaceContent);

            foreach (var item in items)
            {
                // Null items and contents that are not IFrame yield a null frame, which is still
                // passed to CanUndoFrameReplaceContent.
                var selectedFrame = item?.Content as IFrame;
                if (!CanUndoFrameReplaceContent(selectedFrame))
                    continue;

                noUndoStateAdded = false;
                AddFrameChangeActionToUndoRedoStack(selectedFrame, DesignerCanvasPropertyChangingType.ReplaceContent);
            }

            // If no frame was added, the empty group is discarded when it is closed.
            bool discardGroupAction = noUndoStateAdded;
            EndFramePropertiesChangeGroup(discardGroupAction);
        }

        public ICommand ToggleGridLinesCommand
        {
            get
            {
                return _toggleGridLinesCommand ??
                    (_toggleGridLinesCommand = new RelayCommand(ExecuteToggleGridLines));
            }
        }

        private void ExecuteToggleGridLines(object o)
        {
            const string vis = "On";
            const string notVis = "Off";
            // Sends the opposite of the page's current grid-line visibility as a MapBasic
            // statement rather than setting GridLinesVisible; CurrentPage is read without a null
            // check.
            var status = CurrentPage.GridLinesVisible ? notVis : vis;

            Controller.RunMapBasicCommand(string.Format("Set Layout Window {0} Grid Visibility {1}",
                Controller.LayoutWindow(), status));
        }

        public ICommand AddVerticalGuidelineCommand
        {
            get
            {
                return _addVerticalGuidelineCommand ??
                    (_addVerticalGuidelineCommand = new RelayCommand(ExecuteAddVerticalGuideline, CanExecuteAddVerticalGuideline));
            }
        }

        private void ExecuteAddVerticalGuideline(object o)
        {
            if (CurrentPage != null)
            {
                // After the guideline is added, the vertical snap flag is re-read from the page so
                // bound controls reflect it.
                CurrentPage.AddVerticalGuideline(o);
                CanSnapToVertGuideline = CurrentPage.CanSnapToVertGuideline(o);
            }
        }

        private bool CanExecuteAddVerticalGuideline(object o)
        {
            // Guidelines can be added only while they are visible.
            return CurrentPage != null && CurrentPage.GuidelinesAreVisible;
        }

        public ICommand AddHorizontalGuidelineCommand
        {
            get
            {
                return _addHorizontalGuidelineCommand ??
                    (_addHorizontalGuidelineCommand = new RelayCommand(ExecuteAddHorizontalGuideline, CanExecuteAddHorizontalGuideline));
            }
        }

        private void ExecuteAddHorizontalGuideline(object o)
        {
            if (CurrentPage != null)
            {
                // Mirrors the vertical case for a horizontal guideline and its snap flag.
                CurrentPage.AddHorizontalGuideline(o);
                CanSnapToHorizGuideline = CurrentPage.CanSnapToHorizGuideline(o);
            }
        }

        private bool CanExecuteAddHorizontalGuideline(object o)
        {
            return CurrentPage != null && CurrentPage.GuidelinesAreVisible;
        }

        public ICommand DisableGuidelinesCommand
        {
            get
            {
                return _disableGuidelinesCommand ??
                    (_disableGuidelinesCommand = new RelayCommand(ExecuteDisableGuidelines));
            }
        }

        private void ExecuteDisableGuidelines(object o)
        {
            if (CurrentPage != null)
            {
                // Flips guideline visibility each time it runs, then re-reads both snap flags from
                // the page.
                CurrentPage.ShowHideGuideLines(!CurrentPage.GuidelinesAreVisible);
                CanSnapToVertGuideline = CurrentPage != null && CurrentPage.CanSnapToVertGuideline(o);
                CanSnapToHorizGuideline = CurrentPage != null && CurrentPage.CanSnapToHorizGuideline(o);
            }
        }

        public ICommand RemoveGuidelinesCommand
        {
            get
            {
                return _removeGuidelinesCommand ??
                    (_removeGuidelinesCommand = new RelayCommand(ExecuteRemoveGuidelines, CanExecuteRemoveGuidelines));
            }
        }

        private void ExecuteRemoveGuidelines(object o)
        {
            if (CurrentPage != null)
            {
                // Removes every guideline, then makes guidelines visible again, which re-enables
                // the add commands. The snap flags are refreshed last.
                CurrentPage.RemoveAllGuideLines(o);
                CurrentPage.ShowHideGuideLines(true);
                CanSnapToVertGuideline = CurrentPage != null && CurrentPage.CanSnapToVertGuideline(o);
                CanSnapToHorizGuideline = CurrentPage != null && CurrentPage.CanSnapToHorizGuideline(o);
            }
        }

        private bool CanExecuteRemoveGuidelines(object o)
        {
            // Enabled only when the page reports guidelines it can remove.
            return CurrentPage != null && CurrentPage.CanRemoveGuidelines();
        }

        public ICommand SnapToGridCommand
        {
            get
            {
                return _snapToGridCommand ??
                    (_snapToGridCommand = new RelayCommand(ExecuteSnapToGrid));
            }
        }

        private void ExecuteSnapToGrid(object o)
        {
            const string vis = "On";
            const string notVis = "Off";
            // Sends the opposite of the page's current snap state as a MapBasic statement.
            var status = CurrentPage.SnapToGrid ? notVis : vis;

            Controller.RunMapBasicCommand(string.Format("Set Layout Window {0} Grid Snap {1}",
                Controller.LayoutWindow(), status));
        }

        public ICommand SnapToLeftCommand
        {
            get
            {
                return _snapToLeftCommand ??
                    (_snapToLeftCommand = new RelayCommand(ExecuteSnapToLeft, CanExecuteSnapToDirection));
            }
        }

        /// <summary>
        /// Each snap and align handler moves the selection on the page, then asks the controller to
        /// refresh its context menu state. All four handlers share CanExecuteSnapToDirection.
        /// </summary>
        private void ExecuteSnapToLeft(object o)
        {
            CurrentPage.SnapToLeft();
            Controller.UpdateContextMenuItemState();
        }

        public ICommand SnapToRightCommand
        {
            get
            {
                return _snapToRightCommand ??
                    (_snapToRightCommand = new RelayCommand(ExecuteSnapToRight, CanExecuteSnapToDirection));
            }
        }

        private void ExecuteSnapToRight(object o)
        {
            CurrentPage.SnapToRight();
            Controller.UpdateContextMenuItemState();
        }

        public ICommand AlignHorizontalCenterCommand
        {
            get
            {
                return _alignHorizontalCenterCommand ??
                    (_alignHorizontalCenterCommand = new RelayCommand(ExecuteAlignHorizontalCenter, CanExecuteSnapToDirection));
            }
        }

        private void ExecuteAlignHorizontalCenter(object o)
        {
            CurrentPage.AlignHorizontalCenter();
            Controller.UpdateContextMenuItemState();
        }

        public ICommand AlignVerticalCenterCommand
        {
            get
            {
                return _alignVerticalCenterCommand ??
                    (_alignVerticalCenterCommand = new RelayCommand(ExecuteAlignVerticalCenter, CanExecuteSnapToDirection));
            }
        }

        private void ExecuteAlignVerticalCenter(object o)
        {
            CurrentPage.AlignVerticalCenter();
            Controller.UpdateContextMenuItemState();
        }

        /// <summary>
        /// Provides a horizontal distribute option
        /// </summary>
        public ICommand DistributeHorizontallyCommand
        {
            get
            {
                return _distHorizontallyCommand ??
                       (_distHorizontallyCommand = new RelayCommand(ExecuteDistributeHorizontally,
                           CanExecuteDistributeCommands));
            }
        }

        /// <summary>
        /// The parameter is compared by its string form with strPage. A parameter whose text equals
        /// strPage distributes relative to the page; null or any other text distributes within the
        /// selection.
        /// </summary>
        private void ExecuteDistributeHorizontally(object o)
        {
            // Providing a default value of DistibuteTo (Selected).
            var to = DistibuteTo.Selected;

            // If the parameter names the page
            if (o != null && o.ToString() == strPage)
            {
                // Distribute relative to the page.
                to = DistibuteTo.Page;
            }

            // Distribute the selected items.
            CurrentPage.DistributeSelectedItem(DistributeHow.Horizontal, to);
        }

        /// <summary>
        /// Needs at least two selected items; a null page, canvas or selection counts as disabled.
        /// For example, a single selected item gives Count 1 and returns false.
        /// </summary>
        private bool CanExecuteDistributeCommands(object o)
        {
            // Not enabled if Currentpage or LayoutCanvas is null or if SelectedItems has fewer than two items
            return !(CurrentPage?.LayoutCanvas?.SelectedItems == null || CurrentPage.LayoutCanvas.SelectedItems.Count <= 1);
        }

        /// <summary>
        /// Provides a vertical distribute option
        /// </summary>
        public ICommand DistributeVerticallyCommand
        {
            get
            {
                return _distVerticallyCommand ??
                       (_distVerticallyCommand = new RelayCommand(ExecuteDistributeVertically,
                           CanExecuteDistributeCommands));
            }
        }

        /// <summary>
        /// Same parameter rule as ExecuteDistributeHorizontally, applied along the vertical axis.
        /// </summary>
        private void ExecuteDistributeVertically(object o)
        {
            // Providing a default value of DistibuteTo (Selected).
            var to = DistibuteTo.Selected;

            // If the parameter names the page
            if (o != null && o.ToString() == strPage)
            {
                // Distribute relative to the page.
                to = DistibuteTo.Page;
            }

            // Distribute the selected items.
            CurrentPage.DistributeSelectedItem(DistributeHow.Vertical, to);
        }
        #endregion Context menus

        #region Layout Options

        /// <summary>
        /// Cached like the other commands; its enabled state comes from CanExecuteLayoutOptions.
        /// </summary>
        public ICommand LayoutOptionsCommand
        {
            get
            {
                return _layoutOptionsCommand ??
                       (_layoutOptionsCommand = new RelayCommand(ExecuteLayoutOptions, CanExecuteLayoutOptions));
            }
        }


        #endregion
    }
}
