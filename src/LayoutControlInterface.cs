/*
 * Routes item-number and page-index requests from callers to the DesignerItem containers held on
 * the layout pages, and turns their answers into plain return values. Width and height setters
 * check the value against GetItemSizeMinMax, save the old size for undo, convert inches to WPF
 * units, resize any hosted IFrame and then raise NotifyLayoutCanvasChanged. Frame properties go
 * both ways through LayoutFrameProperties: GetItemProperties fills a snapshot, and
 * SetItemProperties compares the new values against that snapshot, applies style, rotation, name,
 * z-order, size and position, and reports whether anything counted as changed. The legend members
 * find a legend's container with LayoutPages.GetDesignerItemForLegendControl and scale between
 * caller units and WPF units with WpfHelper factors. Most lookups that miss return a default such
 * as an empty string, false, 0, -1, ItemIdNotExist or IntPtr.Zero, and do not throw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows;
using System.Windows.Media;

using TeltaTro.MelsaNex.Interop;
using TeltaTro.MelsaNex.Controls;
using TeltaTro.MelsaNex.Controllers;
using System.Windows.Shapes;
using Color = System.Windows.Media.Color;
using ColorConverter = System.Windows.Media.ColorConverter;
using Brush = System.Windows.Media.Brush;
using Brushes = System.Windows.Media.Brushes;
using Pen = System.Windows.Media.Pen;
using Image = System.Windows.Controls.Image;
using Size = System.Windows.Size;
using Point = System.Windows.Point;
using Rectangle = System.Windows.Shapes.Rectangle;
using Window = System.Windows.Window;

using TeltaTro.MelsaNex.Base;

using System.Windows.Input;

namespace TeltaTro.MelsaNex.Controls.Layout
{
    public partial class LayoutControl : UserControl, ILayoutView, IFrameMovement, ILegendDesignerView, ILayoutCommand
    {
        /// <summary>
        /// Set the item width if it lies within the allowable size
        /// </summary>
        /// <param name="designerItem">Designer Item to set the size for</param>
        /// <param name="width">Item width to set (in inches)</param>
        private bool SetDesignerItemWidth(DesignerItem designerItem, double width)
        {
            // A null item returns false and changes nothing, so callers can pass a failed lookup
            // straight in.
            if (designerItem != null)
            {
                // Get allowable values
                double minW, maxW, minH, maxH;

                // The out arguments come in the order min width, min height, max width, max
                // height, which differs from the order of the local declarations above; keep that
                // order if the call is edited.
                GetItemSizeMinMax(designerItem, out minW, out minH, out maxW, out maxH);

                // Both limits are inclusive: with minW 1.0 and maxW 8.5, widths of 1.0 and 8.5 are
                // accepted, while 8.6 returns false and leaves the item as it was.
                if (WpfHelper.DoublesGtEq(width, minW) &&  WpfHelper.DoublesLtEq(width, maxW))
                {
                    // Width allowed
                    // Save the current size prior to setting anything so the sized item can be undone
                    designerItem.SaveCurrentSize();

                    // The limits and the argument are in inches, but DesignerItem.Width is in WPF
                    // units, so the value is converted before it is assigned and before it is
                    // handed to the frame.
                    var widthInWpfPixels = WpfHelper.InchesToWpfPixels(width);
                    designerItem.Width = widthInWpfPixels;

                    // Only width changes set the legend's WidthChanged flag; the height setter
                    // below does not touch it.
                    if(designerItem.Content is LegendControl legendControl)
                    {
                        legendControl.WidthChanged = true;
                    }

                    // The frame gets the new width together with the container's current Height,
                    // which this call leaves unchanged.
                    if (designerItem.Content is IFrame frameControl)
                    {
                        frameControl.Resize(widthInWpfPixels, designerItem.Height);
                    }

                    // Listeners are told about the change only when the size was accepted; a
                    // rejected width returns false without notifying.
                    NotifyLayoutCanvasChanged();

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Set the item height if it lies within the allowable size
        /// </summary>
        /// <param name="designerItem">Designer Item to set the size for</param>
        /// <param name="height">Item height to set (in inches)</param>
        private bool SetDesignerItemHeight(DesignerItem designerItem, double height)
        {
            // Mirrors SetDesignerItemWidth for the vertical axis: it uses the same limit lookup,
            // undo snapshot and conversion, but checks against minH and maxH.
            if (designerItem != null)
            {
                // Get allowable values
                double minW, maxW, minH, maxH;

                GetItemSizeMinMax(designerItem, out minW, out minH, out maxW, out maxH);

                // Inclusive on both ends, in inches, in the same way as the width check.
                if (WpfHelper.DoublesGtEq(height, minH) && WpfHelper.DoublesLtEq(height, maxH))
                {
                    // Height allowed

                    // Save the current size prior to setting anything so the sized item can be undone
                    designerItem.SaveCurrentSize();

                    var heightInWpfPixels = WpfHelper.InchesToWpfPixels(height);
                    designerItem.Height = heightInWpfPixels;

                    // The frame is resized with the container's existing Width, which is already
                    // in WPF units, and the newly converted height.
                    if (designerItem.Content is IFrame frameControl)
                    {
                        frameControl.Resize(designerItem.Width, heightInWpfPixels);
                    }

                    NotifyLayoutCanvasChanged();

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Forces a layout pass on the hosted UserControl and then copies its Width and Height onto
        /// the container, so the container matches the size the content set for itself. If the
        /// content never set a size, those values are NaN and the container becomes auto-sized as
        /// well.
        /// </summary>
        public void ResizeItem(int itemNum, int layoutPageIndex)
        {
            var designerItem = GetDesignerItem(itemNum, layoutPageIndex);

            // A missing item, or content that is not a UserControl, leaves everything as it was.
            if (designerItem?.Content is UserControl uc)
            {
                uc.UpdateLayout();
                designerItem.Width = uc.Width;
                designerItem.Height = uc.Height;
                designerItem.UpdateLayout();
            }
        }

        public bool ItemIsAutoSized(int itemNum, int layoutPageIndex)
        {
            // Starts as true, so an item number or page that cannot be found reports as
            // auto-sized.
            bool itemIsAutoSized = true;
            var designerItem = GetDesignerItem(itemNum, layoutPageIndex);

            if (designerItem != null)
            {
                // Both dimensions must be NaN. A container with only its width set to NaN, as
                // ReplaceWithLegend does for plain legends, reports false.
                itemIsAutoSized = double.IsNaN(designerItem.Width) && double.IsNaN(designerItem.Height);
            } // if

            return itemIsAutoSized;
        }

        /// <summary>
        /// These page-forwarding getters return an empty string when layoutPageIndex does not
        /// resolve to a page; otherwise the page decides what a missing item returns.
        /// </summary>
        public string GetItemFrameName(int itemNum, int layoutPageIndex)
        {
            var frameName = "";
            var page = GetPage(layoutPageIndex);
            if (page != null)
            {
                frameName = page.GetItemFrameName(itemNum);
            }
            return frameName;
        }

        public string GetItemMetadataValue(int itemNum, int layoutPageIndex, string key)
        {
            var itemMetadataValue = "";
            var page = GetPage(layoutPageIndex);
            if (page != null)
            {
                itemMetadataValue = page.GetItemMetadataValue(itemNum, key);
            }
            return itemMetadataValue;
        }

        public string GetItemUniqueId(int itemNum, int layoutPageIndex)
        {
            var uniqueId = "";
            var page = GetPage(layoutPageIndex);
            if (page != null)
            {
                uniqueId = page.GetItemUniqueId(itemNum);
            }

            return uniqueId;
        }

        public bool SetItemMetadata(int itemNum, int layoutPageIndex, string key, string value)
        {
            // The property pattern both checks for null and binds the page, so a missing page
            // returns false.
            if (GetPage(layoutPageIndex) is { } layoutPage)
            {
                return layoutPage.SetItemMetadataValue(itemNum, key, value);
            }

            return false;
        }

        public bool SetItemFrameName(int itemNum, int layoutPageIndex, string name)
        {
            var retVal = false;

            var page = GetPage(layoutPageIndex);
            if (page != null)
            {
                retVal = page.SetItemFrameName(itemNum, name);
            }

            return retVal;
        }

        public double GetItemFrameAngle(int itemNum, int layoutPageIndex)
        {
            // A missing page yields 0.0, which the caller cannot tell apart from an unrotated
            // frame.
            var angle = 0.0;

            var page = GetPage(layoutPageIndex);
            if (page != null)
            {
                angle = page.GetItemFrameAngle(itemNum);
            }

            return angle;
        }

        public bool SetItemFrameAngle(int itemNum, int layoutPageIndex, double angle)
        {
            var retVal = false;

            var page = GetPage(layoutPageIndex);
            if (page != null)
            {
                retVal = page.SetItemFrameAngle(itemNum, angle);
            }

            return retVal;
        }

        public int GetItemNum(IFrame iFrame, int layoutPageIndex)
        {
            // Starts at ItemIdNotExist so that a missing page gives the same sentinel the page
            // uses for an unknown frame.
            var iItemNum = ItemIdNotExist;

            var page = GetPage(layoutPageIndex);
            if (page != null)
            {
                iItemNum = page.GetItemNum(iFrame);
            }
            return iItemNum;
        }

        public int GetItemNumAndPageIndex(IFrame iFrame, out int layoutPageIndex)
        {
            // Unlike GetItemNum, this searches every page through LayoutPages and reports, through
            // layoutPageIndex, the page the frame was found on.
            return LayoutPages.GetItemNumAndPageIndex(iFrame, out layoutPageIndex);
        }

        public double? GetItemAspectRatio(int itemNum, int layoutPageIndex)
        {
            var page = GetPage(layoutPageIndex);
            // Returns null when the page is missing; otherwise whatever the page reports for the
            // item.
            return page?.GetItemAspectRatio(itemNum);
        }

        public bool GetItemVisibleRect(int itemNum, int layoutPageIndex, out Rect visibleRect)
        {
            var page = GetPage(layoutPageIndex);
            if (page != null)
            {
                return page.GetItemVisibleRect(itemNum, out visibleRect);
            }

            // The out value must be assigned on every path, so a zero-sized rect at the origin
            // comes back alongside false.
            visibleRect = new Rect(0.0, 0.0, 0.0, 0.0);
            return false;
        }

        /// <summary>
        /// Get item properties.
        /// </summary>
        /// <param name="itemNum">Item number in this LayoutCanvas.Children array.</param>
        /// <param name="layoutFrameProperties">On exit, if the item is found, this structure will
        /// be filled with the frame's properties.</param>
        /// <returns>False if the item's properties can't be found.</returns>
        public bool GetItemProperties(int itemNum, int layoutPageIndex, out LayoutFrameProperties layoutFrameProperties)
        {
            // A failed lookup passes null on, and the overload then returns false.
            var item = GetDesignerItem(itemNum, layoutPageIndex);

            return GetItemProperties(item, out layoutFrameProperties);
        }

        /// <summary>
        /// Get item properties.
        /// Get the properties of the frame contained within a designeritem.
        /// </summary>
        /// <param name="designerItem">The designeritem to get the frame properties from.</param>
        /// <param name="layoutFrameProperties">On exit, if the item is found, this structure will
        /// be filled with the frame's properties.</param>
        /// <returns>False if the item's properties can't be found.</returns>
        public bool GetItemProperties(DesignerItem designerItem, out LayoutFrameProperties layoutFrameProperties)
        {
            // The properties object is created before any check, so the out value is never null,
            // even when false is returned. CurrentPage is read here, outside the try, so a current
            // page must exist.
            layoutFrameProperties = new LayoutFrameProperties(CurrentPage.MinCoordInches);

            try
            {
                if (designerItem == null)
                {
                    return false;
                }

                // Shape frames keep their own fill and outline and copy them in through
                // SetupStyleProperties; every other item uses the container's brush and pen.
                if (!(designerItem.Content is ShapeFrameControl))
                {
                    layoutFrameProperties.BackgroundBrush = designerItem.BackgroundBrush;                  
                    layoutFrameProperties.BorderPen = designerItem.BorderPen;
                }
                else
                {
                    ((ShapeFrameControl)designerItem.Content).SetupStyleProperties(layoutFrameProperties);
                }

                layoutFrameProperties.RotationAngle = designerItem.RotationAngle;

                // Lets the hosted frame, if any, write its workspace version data into the
                // properties before the geometry is filled in.
                SetWorkspaceVersion(designerItem, layoutFrameProperties);

                // Get the position & size of the window relative to the parent window
                double x, y;
                // Top-left position; the center is read separately below, so the two stay
                // consistent only if both helpers see the same layout state.
                GetDesignerItemPosition(designerItem, out x, out y);
                layoutFrameProperties.X1 = x;
                layoutFrameProperties.Y1 = y;

                // Get the latest position of the center.
                double cx, cy;
                GetDesignerItemCenterPosition(designerItem, out cx, out cy);
                layoutFrameProperties.CenterX = cx;
                layoutFrameProperties.CenterY = cy;

                double w, h;
                GetDesignerItemSize(designerItem, out w, out h);
                layoutFrameProperties.Width = w;
                layoutFrameProperties.Height = h;

                double minW, minH, maxW, maxH;
                // The limits are filled only when the lookup succeeds; otherwise they keep the
                // values the constructor gave them.
                if (GetItemSizeMinMax(designerItem, out minW, out minH, out maxW, out maxH))
                {
                    layoutFrameProperties.MinimumWidth = minW;
                    layoutFrameProperties.MinimumHeight = minH;
                    layoutFrameProperties.MaximumWidth = maxW;
                    layoutFrameProperties.MaximumHeight = maxH;
                }

                // X and Y receive the same maximum, taken from GetMaxPositionOfEmbeddedWindow and
                // converted from WPF units to inches.
                layoutFrameProperties.MaxCanvasXCord =
                    WpfHelper.WpfPixelsToInches(Controller.GetMaxPositionOfEmbeddedWindow());
                layoutFrameProperties.MaxCanvasYCord =
                    WpfHelper.WpfPixelsToInches(Controller.GetMaxPositionOfEmbeddedWindow());

                layoutFrameProperties.Name = designerItem.ItemName;

                // Only IFrame content has a z-index here; other content keeps the default from the
                // constructor.
                if (designerItem.Content is IFrame iFrame)
                {
                    layoutFrameProperties.ZIndex = GetFrameZIndex(iFrame);
                }

                return true;
            }
            catch (Exception)
            {
                // Any exception turns into false, but the partly filled properties object is still
                // handed back through the out parameter.
                return false;
            }
        }

        /// <summary>
        /// If the item number is for a Symbol, returns the symbolProperties of the Symbol.
        /// </summary>
        /// <param name="itemNum">Item number in this data-windows layout canvas
        /// children array.</param>
        /// <param name="layoutPageIndex">The container view.</param>
        /// <param name="symbolProperties">The properties.</param>
        /// <returns>False if the item's properties can't be found.</returns>
        public bool GetItemSymbolProperties(int itemNum, int layoutPageIndex, out SymbolProperties symbolProperties)
        {
            var item = GetDesignerItem(itemNum, layoutPageIndex);

            return GetItemSymbolProperties(item, out symbolProperties);
        }

        /// <summary>
        /// If the item is a symbol, returns the symbol's properties.
        /// </summary>
        /// <param name="designerItem">The designeritem</param>
        /// <param name="symbolProperties">SymbolProperties filled on exit</param>
        /// <returns>False if the item's properties can't be found.</returns>
        public bool GetItemSymbolProperties(DesignerItem designerItem,
            out SymbolProperties symbolProperties)
        {
            // Null is the result for both a missing item and an item that is not a symbol.
            symbolProperties = null;

            try
            {
                if (designerItem == null)
                {
                    return false;
                }

                var symbolFrameControl = designerItem.Content as ISymbolFrameControl;
                if (symbolFrameControl == null)
                {
                    // A non-symbol item returns true with null properties, so callers tell symbols
                    // apart by the null, not by the return value.
                    return true; // Not a symbol so no properties to get
                }

                symbolProperties = symbolFrameControl.Properties;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Static helper that does nothing for a null container or for content that is not an
        /// IFrame.
        /// </summary>
        private static void SetWorkspaceVersion(ContentControl designerItem, LayoutFrameProperties layoutFrameProperties)
        {
            if (designerItem?.Content is IFrame iFrame)
            {
                iFrame.UpdateWorkspaceVersion(layoutFrameProperties);
            }
        }

        /// <summary>
        /// Set item properties.
        /// </summary>
        /// <param name="itemNum">Item number in this page's LayoutCanvas.Children array.</param>
        /// <param name="layoutFrameProperties">If NOT empty (not null), this method will use these properties to set Item's properties.</param>        
        /// <returns>False if the item can't be found, layoutFrameProperties is null or nothing changed</returns>
        public bool SetItemProperties(int itemNum, int layoutPageIndex,
            LayoutFrameProperties layoutFrameProperties, bool addToUndoRedoStack)
        {
            var item = GetDesignerItem(itemNum, layoutPageIndex);

            // A null item from a failed lookup is caught by the overload's guard, which returns
            // false.
            return SetItemProperties(item, layoutFrameProperties, addToUndoRedoStack);
        }

        /// <summary>
        /// Set Item Properties for the given page.
        /// </summary>
        /// <param name="designerItem">The designeritem containing this item</param>
        /// <param name="layoutFrameProperties">If NOT empty (not null), this method will use these properties to set Item's properties.</param>        
        /// <returns>False if the item can't be found, layoutFrameProperties is null or nothing changed</returns>
        public bool SetItemProperties(DesignerItem designerItem, LayoutFrameProperties layoutFrameProperties,
            bool addToUndoRedoStack)
        {
            // Any missing input returns false before the undo stack or the item is touched.
            if (CurrentPage == null || layoutFrameProperties == null || designerItem == null)
            {
                return false;
            }

            var isLayoutItemChanged = false;

            LayoutFrameProperties oldLayoutFrameProps;
            // This snapshot serves two purposes: it is the undo record, and it is the baseline
            // that decides below whether size and position have changed.
            GetItemProperties(designerItem, out oldLayoutFrameProps);

            if (addToUndoRedoStack)
            {
                // The undo entry holds the old values and is pushed before anything is applied,
                // even if the call later turns out to change nothing.
                AddFramePropertiesActionToUndoRedoStack(designerItem,
                    DesignerCanvasPropertyChangingType.PropertyChanged,
                    oldLayoutFrameProps);
            }

            // background brush and border pen
            if (designerItem.Content is ShapeFrameControl)
            {
                // The shape frame compares the new style with the old one itself and reports
                // whether anything differed.
                isLayoutItemChanged = ((ShapeFrameControl) designerItem.Content).SetShapeStyle(layoutFrameProperties,
                    oldLayoutFrameProps);
            }
            else
            {
                // A null pen or brush means leave it as it is. Any non-null value counts as a
                // change, even when it equals the current one.
                if (layoutFrameProperties.BorderPen != null)
                {
                    designerItem.BorderPen = layoutFrameProperties.BorderPen;
                    isLayoutItemChanged = true;
                }
                if (layoutFrameProperties.BackgroundBrush != null)
                {
                    designerItem.BackgroundBrush = layoutFrameProperties.BackgroundBrush;
                    isLayoutItemChanged = true;
                }
            }

            // Rotation and name are always assigned but do not count toward the return value, so a
            // rename alone returns false and raises no notification.
            designerItem.RotationAngle = layoutFrameProperties.RotationAngle;

            designerItem.ItemName = layoutFrameProperties.Name;

            // Zindex should be set before setting position.
            if (designerItem.Content is IFrame iFrame)
            {
                // The z-order is applied on every call and, like rotation, does not affect the
                // return value.
                MoveFrameToZIndex(iFrame, layoutFrameProperties.ZIndex);
            }

            var sizeChanged = false;

            // A Double.Epsilon tolerance makes this an exact comparison, so 2.0 against 2.0000001
            // counts as a change. When either dimension differs, both are passed on, and the
            // result depends on whether SetDesignerItemSize accepts them.
            if (!WpfHelper.DoublesEqual(oldLayoutFrameProps.Width, layoutFrameProperties.Width, Double.Epsilon) ||
                !WpfHelper.DoublesEqual(oldLayoutFrameProps.Height, layoutFrameProperties.Height, Double.Epsilon))
            {
                sizeChanged = SetDesignerItemSize(designerItem, layoutFrameProperties.Width,
                    layoutFrameProperties.Height);
            }

            // Set position using Top-Left Coords
            var posChanged = false;
            // Position is applied only when X1 or Y1 differs from the snapshot; the page reports
            // whether the move actually happened.
            if (!WpfHelper.DoublesEqual(oldLayoutFrameProps.X1, layoutFrameProperties.X1, Double.Epsilon)
                || !WpfHelper.DoublesEqual(oldLayoutFrameProps.Y1, layoutFrameProperties.Y1, Double.Epsilon))
            {
                posChanged = CurrentPage.SetItemPosition(designerItem,
                    layoutFrameProperties.X1, layoutFrameProperties.Y1);
            }

            var sizeOrPosChanged = sizeChanged || posChanged;

            if (sizeOrPosChanged)
            {
                // Forces a synchronous layout pass so that code reading ActualWidth, ActualHeight
                // or the position right after this call sees the new geometry.
                designerItem.UpdateLayout();
            }

            // The style result is combined with the geometry result; this combined value is the
            // method's return value.
            isLayoutItemChanged = isLayoutItemChanged || sizeOrPosChanged;

            if (isLayoutItemChanged) // Also triggered by size and position changes
            {
                NotifyLayoutCanvasChanged();
            }

            return isLayoutItemChanged;
        }

        /// <summary>
        /// Return the item's window to caller
        /// </summary>
        /// <returns>The item's window, or IntPtr.Zero if the item's not found on this canvas</returns>
        public IntPtr GetItemWin(int itemNum, int layoutPageIndex)
        {
            // Only content that implements IActivatableFrame owns a window handle; every other
            // case returns zero.
            var iWnd = (IntPtr) 0;

            var activatableFrameControl = GetDesignerItem(itemNum, layoutPageIndex)?.Content as IActivatableFrame;

            if (activatableFrameControl != null)
            {
                iWnd = activatableFrameControl.FrameWin;
            }
            return iWnd;
        }

        /// <summary>
        /// Gets the item's content in this canvas' children array
        /// </summary>
        /// <param name="itemNum">Sequential number of item</param>
        /// <returns>The content if the item is found on this canvas</returns>
        public object GetItemContent(int itemNum, int layoutPageIndex)
        {
            // Null comes back both for a missing item and for an empty container.
            object itemContent = null;

            var designerItem = GetDesignerItem(itemNum, layoutPageIndex);
            if (designerItem != null)
            {
                itemContent = designerItem.Content;
            }

            return itemContent;
        }

        public string GetItemMbString(int itemNum, int layoutPageIndex)
        {
            string retVal = null;
            try
            {
                var designerItem = GetDesignerItem(itemNum, layoutPageIndex);
                // A string is built only when the content is an IFrame and its properties could be
                // read, because the frame formats the string from those properties.
                if (designerItem?.Content is IFrame frame
                    && GetItemProperties(designerItem, out LayoutFrameProperties layoutFrameProperties)
                    && layoutFrameProperties != null)
                {
                    retVal = frame.GetMbString(layoutFrameProperties);
                }
            }
            catch (Exception)
            {
                // Any failure while reading properties or formatting gives null, the same result
                // as for a non-frame item.
                retVal = null;
            }

            return retVal;
        }

        public bool GetItemIsActivated(int itemNum, int layoutPageIndex, out bool bIsActivated)
        {
            // The flag is cleared first, so a missing page returns false with a false flag; the
            // next two getters follow the same pattern.
            bIsActivated = false;

            var page = GetPage(layoutPageIndex);
            return page != null && page.GetItemIsActivated(itemNum, out bIsActivated);
        }

        public bool GetItemIsSelected(int itemNum, int layoutPageIndex, out bool bIsSelected)
        {
            bIsSelected = false;

            var page = GetPage(layoutPageIndex);
            return page != null && page.GetItemIsSelected(itemNum, out bIsSelected);
        }

        public bool GetItemIsEmpty(int itemNum, int layoutPageIndex, out bool isEmpty)
        {
            isEmpty = false;

            var page = GetPage(layoutPageIndex);
            return page != null && page.GetItemIsEmpty(itemNum, out isEmpty);
        }

        public bool GetItemMbr(int itemNum, int layoutPageIndex, out Rect itemMbr)
        {
            var page = GetPage(layoutPageIndex);
            if (page != null)
            {
                return page.GetItemMbr(itemNum, out itemMbr);
            }

            // new Rect() is a zero-sized rect at the origin, not Rect.Empty.
            itemMbr = new Rect();
            return false;
        }

        #region ILegendDesignerView

        #region ILegendDesignerView Members

        /// <summary>
        /// Explicit interface property, reachable only through an ILegendDesignerView reference and
        /// separate from the Controller used elsewhere in this class.
        /// </summary>
        ILegendDesignerController ILegendDesignerView.Controller { get; set; }

        public void NotifyLegendContentChanged()
        {
            // Legend content changes go through the same notification as any other frame content
            // change.
            this.NotifyFrameContentChanged();
        }

        public void GetDpiScaleFactors(out double dpiDx, out double dpiDy)
        {
            // Reports the DPI scale of this control as WpfHelper measures it.
            WpfHelper.GetDpiScaleFactors(this, out dpiDx, out dpiDy);
        }

        #endregion

        #region ILegendDesignerView Members

        /// <summary>
        /// Addlegend to the top-left corner of the layout canvas.
        /// </summary>
        /// <param name="legend"></param>
        /// <returns></returns>
        public bool AddLegend(LegendControl legend)
        {
            // Puts the legend at the top-left with the default z-index, no brush or pen, an empty
            // name and -1 as the frame index.
            return AddLegend(legend, 0, 0, null, null, DefaultZindex, "", -1);
        }

        public bool AddLegend(LegendControl legendControl, double x, double y)
        {
            return AddLegend(legendControl, x, y, null, null, DefaultZindex, "", -1);
        }

        public bool AddLegend(LegendControl legendControl, double x, double y, WpfBrush backgroundBrush, WpfPen borderPen, int zIndex, string frameName, int frameIndex)
        {
            // Every AddLegend overload ends here; the legend always goes onto CurrentPage, and the
            // result is false when there is no current page.
            return CurrentPage != null && CurrentPage.AddLegend(legendControl, x, y, backgroundBrush, borderPen, zIndex, frameName, frameIndex);
        }
        #endregion

        #region ILegendDesignerView Members

        /// <summary>
        /// Replaces the content of frameId on the page this control is showing with the legend. It
        /// needs a Controller, a valid frame id and an existing container, and it returns false if
        /// any of these is missing or the swap fails.
        /// </summary>
        public bool ReplaceWithLegend(int frameId, LegendControl legend)
        {
            if (CurrentPage == null || legend == null)
            {
                return false;
            }

            var retval = false;
            int pageIndex = this.PageIndex;

            if (Controller != null)
            {
                if (this.ValidFrameId(frameId, pageIndex))
                {
                    DesignerItem designerItem = GetDesignerItem(frameId, pageIndex);

                    if (designerItem != null)
                    {
                        retval = ReplaceFrameContent(frameId, pageIndex, legend);
                        
                        if (retval)
                        {
                            // A color bar or any column count lets both dimensions size
                            // themselves. Otherwise only the width is freed, and the height keeps
                            // its previous value.
                            if (legend.DisplayAsColorBar || legend.ColumnsRequested > 0 || legend.ColumnsNumber > 0)
                            {
                                designerItem.Width = double.NaN;
                                designerItem.Height = double.NaN;
                            }
                            else
                            {
                                designerItem.Width = double.NaN;
                            }
                            // The controller is notified only after a successful swap and the
                            // auto-size settings.
                            Controller.NotifyFrameChanged(legend);
                        }
                    }
                }
            }

            return retval;
        }

        /// <summary>
        /// Same as the full overload, with the position fixed at the top-left corner.
        /// </summary>
        public bool AddLegend(LegendControl legend, WpfBrush backgroundBrush, WpfPen borderPen, int zIndex, string frameName, int frameIndex)
        {
            return AddLegend(legend, 0, 0, backgroundBrush, borderPen, zIndex, frameName, frameIndex);
        }

        public void AutoArrange(bool bVerticalLayout, IEnumerable<LegendControl> legends, double x, double y)
        {
            // Without a current page, auto-arrange silently does nothing.
            if (CurrentPage != null)
            {
                CurrentPage.DoAutoArrange(bVerticalLayout, legends, x, y);
            }
        }

        public void AutoArrange(bool bVerticalLayout)
        {
        }
        public void AutoArrange(bool bVerticalLayout, int startIndex)
        {
        }

        public void RemoveLegend(LegendControl legendControl)
        {
            try
            {
                // Get the legend's parent/designeritem
                LayoutCanvas layoutCanvas;
                // The lookup covers every page and also returns the canvas that owns the
                // container, which is the canvas that has to remove it.
                DesignerItem designerItem = LayoutPages.GetDesignerItemForLegendControl(legendControl, out layoutCanvas);

                // A legend that belongs to no canvas is ignored.
                if (layoutCanvas == null)
                {
                    return;
                }

                if (designerItem != null)
                {
                    layoutCanvas.RemoveItem(designerItem, true);
                    NotifyLayoutCanvasChanged();
                }
            }
            catch (ApplicationException)
            {
            }
        }

        public void SetLegendVisibility(LegendControl legendControl, bool bVisible)
        {
            // Get the legend's designeritem
            LayoutCanvas layoutCanvas;
            // Searches all pages in the same way as RemoveLegend, so the legend need not be on the
            // current page.
            DesignerItem designerItem = LayoutPages.GetDesignerItemForLegendControl(legendControl, out layoutCanvas);

            if (layoutCanvas == null)
            {
                return;
            }

            if (designerItem != null)
            {
                // Acts only when the container actually hosts this legend instance.
                if (Equals(designerItem.Content, legendControl))
                {
                    // Hidden, not Collapsed, so a hidden legend keeps its place in the layout.
                    var v = bVisible ? Visibility.Visible : Visibility.Hidden;
                    if (v != designerItem.Visibility)
                    {
                        designerItem.Visibility = v;
                        if (!bVisible)
                        {
                            // A hidden legend is dropped from the selection, so selection commands
                            // no longer act on it.
                            layoutCanvas.RemoveDesignerItemFromSelection(designerItem);
                        }

                        // Notifies only when the visibility really changed; repeating the same
                        // state is a no-op.
                        NotifyLayoutCanvasChanged();
                    }
                }
            }
        }

        public bool IsLegendFrameSelected(LegendControl legendControl)
        {
            return CurrentPage != null && CurrentPage.IsLegendFrameSelected(legendControl);
        }

        #endregion

        #region Misc ILegendDesignerView stuff

        public void FrameProperties()
        {
        }

        public void ModifyTheme()
        {
            // Opens thematic modification with no sender, the same as the handler would do for a
            // null event source.
            ModifyThematic(null);
        }

        public void QuickRefresh()
        {
            OnQuickRefresh(null);
        }

        public bool SetLegendPosition(LegendControl legend, double x, double y)
        {
            // Caller coordinates are scaled into WPF units with GetWpfDeviceIndPixel;
            // GetLegendPosition scales them back with DeviceIndependentPixelValue.
            Point ptWpf = new Point(x * WpfHelper.GetWpfDeviceIndPixel, y * WpfHelper.GetWpfDeviceIndPixel);

            LayoutCanvas layoutCanvas;
            DesignerItem designerItem = LayoutPages.GetDesignerItemForLegendControl(legend, out layoutCanvas);

            if (layoutCanvas == null)
            {
                return false;
            }

            if (designerItem != null)
            {
                // Moves the container on the canvas that owns it; this method raises no
                // canvas-change notification.
                layoutCanvas.SetItemPosition(designerItem, ptWpf.X, ptWpf.Y);
                return true;
            }

            return false;
        }

        public bool GetLegendPosition(LegendControl legend, ref double x, ref double y)
        {
            LayoutCanvas layoutCanvas;
            // When the legend is not found, x and y keep the caller's values, because they are ref
            // parameters and are written only on success.
            DesignerItem designerItem = LayoutPages.GetDesignerItemForLegendControl(legend, out layoutCanvas);

            if (layoutCanvas == null)
            {
                return false;
            }

            if (designerItem != null)
            {
                layoutCanvas.GetItemPosition(designerItem, out x, out y);
                // Converts the canvas position into caller units with DeviceIndependentPixelValue,
                // the counterpart of the factor SetLegendPosition uses.
                x = x * WpfHelper.DeviceIndependentPixelValue;
                y = y * WpfHelper.DeviceIndependentPixelValue;
                return true;
            }

            return false;
        }

        public double GetLegendHeight(LegendControl legend)
        {
            DesignerItem designerItem = GetDesignerItemForLegendControl(legend);

            if (designerItem != null)
            {
                double d = designerItem.Height;
                // NaN means the container sizes itself, so the rendered ActualHeight is used
                // instead; a missing legend gives 0.0.
                if (Double.IsNaN(d))
                {
                    d = designerItem.ActualHeight;
                }
                return d * WpfHelper.DeviceIndependentPixelValue;
            }

            return 0.0;
        }

        public double GetLegendWidth(LegendControl legend)
        {
            DesignerItem designerItem = GetDesignerItemForLegendControl(legend);

            if (designerItem != null)
            {
                double d = designerItem.Width;
                // Same NaN fallback as GetLegendHeight, applied to the width.
                if (Double.IsNaN(d))
                {
                    d = designerItem.ActualWidth;
                }
                return d * WpfHelper.DeviceIndependentPixelValue;
            }

            return 0.0;
        }

        /// <summary>
        /// Get the legend's zIndex.
        /// </summary>
        /// <param name="legend">The legend whose zIndex to get</param>
        /// <returns>Return the zIndex of the given legend.</returns>
        public int GetLegendZPriority(LegendControl legend)
        {
            // Uses GetFrameZPriority, not GetFrameZIndex as GetItemProperties does, and returns -1
            // when the legend is not found or its content is not an IFrame.
            if (GetDesignerItemForLegendControl(legend)?.Content is IFrame frame)
            {
                return GetFrameZPriority(frame);
            }

            return -1;
        }

        public int GetLegendItemNum(LegendControl legend)
        {
            DesignerItem designerItem = this.GetDesignerItemForLegendControl(legend);

            if (designerItem != null)
            {
                // The item number is looked up across all pages, and the page index is discarded.
                return this.GetItemNumAndPageIndex(designerItem.Content as IFrame, out _);
            }

            return ItemIdNotExist;
        }

        public string GetLegendFrameName(LegendControl legend)
        {
            string sRetVal = "";
            DesignerItem designerItem = this.GetDesignerItemForLegendControl(legend);

            if (designerItem != null)
            {
                // Returns the container's ItemName, or an empty string when the legend is not
                // found.
                sRetVal = designerItem.ItemName;
            }

            return sRetVal;
        }

        public WpfBrush GetLegendBackgroundBrush(LegendControl legend)
        {
            DesignerItem designerItem = GetDesignerItemForLegendControl(legend);
            // Null when the legend has no container.
            return designerItem?.BackgroundBrush;
        }

        public WpfPen GetLegendBorderPen(LegendControl legend)
        {
            WpfPen borderPen = null;

            DesignerItem designerItem = GetDesignerItemForLegendControl(legend);
            // The pen comes from an out parameter, so it stays null when the container is missing.
            designerItem?.GetBorderPen(out borderPen);

            return borderPen;
        }

        public bool SetLegendHeight(LegendControl legend, double height)
        {
            if (legend != null)
            {
                // The requested height is converted to WPF units and stored on the legend first,
                // so the legend keeps the request even if it has no container.
                double heightToSet = height * WpfHelper.GetWpfDeviceIndPixel;
                legend.ContainerHeightRequested = heightToSet;

                DesignerItem designerItem = GetDesignerItemForLegendControl(legend);
                // The container gets the same converted height. The method returns false on every
                // path, whether or not the height was applied.
                designerItem?.SetContainerHeight(heightToSet);
            }

            return false;
        }

        public bool SetLegendWidth(LegendControl legend, double width)
        {
            if (legend != null)
            {
                double wpfWidth = width * WpfHelper.GetWpfDeviceIndPixel;
                legend.ContainerWidthRequested = wpfWidth;
                // Unlike the height setter, this also sets WidthChanged on the legend; like it,
                // the method returns false on every path.
                legend.WidthChanged = true;

                DesignerItem designerItem = GetDesignerItemForLegendControl(legend);
                designerItem?.SetContainerWidth(wpfWidth);
            }
            return false;
        }

        public void SetLegendColumns(LegendControl legend, int numColumns)
        {
            // Zero, negative or unchanged column counts are ignored.
            if (legend != null && numColumns > 0 && numColumns != legend.ColumnsNumber)
            {
                // The legend is measured after the request is set, so its desired size reflects
                // the new column count.
                legend.ColumnsRequested = numColumns;

                // Get size
                Size size = legend.MeasureDesiredSize();

                // Get the container
                DesignerItem designerItem = GetDesignerItemForLegendControl(legend);
                if (designerItem != null)
                {
                    // The container is given the measured size explicitly, so it is no longer
                    // auto-sized after this call.
                    designerItem.Height = size.Height;
                    designerItem.Width = size.Width;
                }
            }
        }

        public bool SetLegendOrder(LegendControl legend, Order orderType)
        {
            if (legend != null)
            {
                try
                {
                    // Only ApplicationException from the setter is turned into false; other
                    // exceptions propagate.
                    legend.LabelOrder = orderType;
                    return true;
                }
                catch (ApplicationException)
                {
                    return false;
                }
            }

            return false;
        }

        public bool SetLegendRowDisplayIndex(LegendControl legend, int rowIndexToChange, int newDisplayIndex)
        {
            // A null legend returns false; otherwise the legend decides whether the row move is
            // valid.
            return legend != null && legend.SetRowDisplayIndex(rowIndexToChange, newDisplayIndex);
        }

        public void UpdateControl(LegendControl legend, bool bUpdateRowDisplay)
        {
            // A null legend is ignored.
            legend?.UpdateControl(bUpdateRowDisplay);
        }

        public bool GetVisibleSize(ref double width, ref double height)
        {
            return false;
        }

        public void DisableLegendDesignerWindow()
        {
        }

        #endregion

        #endregion ILegendDesignerView

        #region IFrameMovement
        /// <summary>
        /// Bring the frame into view.
        /// </summary>
        /// <param name="userControl">
        /// The user control to bring into view.
        /// </param>
        public void BringIntoView(UserControl userControl)
        {
            // Only IFrame controls can be located, so anything else is ignored.
            if (!(userControl is IFrame))
            {
                return;
            }

            // The frame is looked up on the page this control is showing, so frames on other pages
            // are never scrolled to.
            var itemNum = this.GetItemNum((IFrame)userControl, this.PageIndex);
            if (itemNum >= 0)
            {
                double xInches;
                double yInches;
                // Both the position and the size lookups must succeed before anything scrolls.
                if (GetItemPosition(itemNum, this.PageIndex, out xInches, out yInches))
                {
                    double widthInches;
                    double heightInches;
                    if (GetItemSize(itemNum, this.PageIndex, out widthInches, out heightInches))
                    {
                        // The size is in inches, but BringIntoView needs a rectangle in WPF
                        // pixels, in the item's own space, so it starts at the item's origin.
                        this.GetDesignerItem(itemNum, this.PageIndex).BringIntoView(
                            new Rect(
                                0,
                                0,
                                WpfHelper.InchesToWpfPixels(widthInches),
                                WpfHelper.InchesToWpfPixels(heightInches)));
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Get the corresponding designer item for the given Frame.
        /// </summary>
        /// <param name="legend"></param>
        /// <returns>The Designer item holding the Legend Control. If not found, null is returned.
        /// </returns>
        /// <remarks>
        /// This method expects the Frame being passed in belongs
        /// to the designer Item's Content property.
        /// </remarks>
        private DesignerItem GetDesignerItemForLegendControl(LegendControl legend)
        {
            // Searches every page and discards the owning canvas, keeping only the container.
            return LayoutPages.GetDesignerItemForLegendControl(legend, out _);
        }

        /// <summary>
        /// Return the item's legend designer window to caller
        /// </summary>
        /// <returns>IntPtr.Zero if the item's not found on this canvas or the item
        /// is not a Legend Designer</returns>
        public IntPtr GetItemLegendDesignerWin(int itemNum, int layoutPageIndex)
        {
            var iWnd = IntPtr.Zero;

            // Content that is not a LegendControl, or a missing item, leaves IntPtr.Zero.
            var legendControl = GetDesignerItem(itemNum, layoutPageIndex)?.Content as LegendControl;

            if (legendControl != null)
            {
                iWnd = legendControl.LegendDesignerWindow;
            }

            return iWnd;
        }

        /// <summary>
        /// Get the item's legend's frame id. THE frame id belongs to the 
        /// frame that contains the legendControl. If the item is not a legend control
        /// -1 is returned which is an invalid legend frame id.
        /// </summary>
        /// <param name="itemNum">THe item num this canvas to look for.</param>
        /// <returns>The item's legend frame index.</returns>
        public int GetItemLegendFrameId(int itemNum, int layoutPageIndex)
        {
            // Starts at -1, which is returned for missing items and for content that is not a
            // legend.
            int legendFrameIndex = -1;

            var legendFrameControl = GetDesignerItem(itemNum, layoutPageIndex)?.Content as LegendControl;

            if (legendFrameControl != null)
            {
                legendFrameIndex = legendFrameControl.LegendFrameId;
            }

            return legendFrameIndex;
        }

        /// <summary>
        /// Handle the Legend Height Changing
        /// </summary>
        /// <param name="item">The item to check and adjust</param>
        /// <remarks>Causes re-arrangement of some or all of the legend columns.</remarks>
        private static bool HandleLegendHeightChanging(ContentControl item)
        {
            // A null item or non-legend content returns false. For a legend, the columns are
            // rearranged at once and true tells the caller that a layout arrange is needed.
            bool bRequiresArrange = false;
            var legendControl = item?.Content as LegendControl;
            if (legendControl != null)
            {
                legendControl.AutoArrangeColumns();
                bRequiresArrange = true;
            }

            return bRequiresArrange;
        }

        /// <summary>
        /// Handle the Legend being resized
        /// </summary>
        /// <param name="item">The item to check and adjust</param>
        /// <returns>True if the item holds a legend with a legend designer controller
        /// else false is returned</returns>
        /// <remarks>Causes re-arrangement of some or all of the legend columns.</remarks>
        private static bool HandleLegendResized(ContentControl item)
        {
            bool bRequiresArrange = false;

            // Unlike the height handler, this one reads item.Content directly, so item must not be
            // null.
            LegendControl legend = item.Content as LegendControl;
            // Only legends attached to a legend designer controller are adjusted: the theme's
            // column count is updated and the legend is flagged as having a changed width.
            if (legend?.LegendDesignerController != null)
            {
                legend.LegendDesignerController.UpdateThemeColumnsNumber(legend);
                legend.WidthChanged = true;
                bRequiresArrange = true;
            }

            return bRequiresArrange;
        }

        /// <summary>
        /// Launch the legend designer on double click of legend
        /// </summary>
        /// <param name="sender"></param>
        private void OnLegendMouseDoubleClick(object sender)
        {
            // Only a DesignerItem sender opens the legend properties; any other sender is ignored.
            var legendDesignerContainer = sender as DesignerItem;
            if (legendDesignerContainer != null)
            {
                LegendFrameProperties(legendDesignerContainer);
            }
        }

        public ICommand AddLegendsCommand
        {
            get
            {
                // Created on first access and cached in the backing field, so every later access
                // returns the same command; CanAddLegends decides when it is enabled.
                return _addLegendsCommand ??
                       (_addLegendsCommand = new RelayCommand(AddLegendFrames, CanAddLegends));
            }
        }

    }
}
