using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using TeltaTro.MelsaNex.Base;
using TeltaTro.MelsaNex.Controls;
using TeltaTro.MelsaNex.Interop;
#if MELSANEX
using Miui = TeltaTro.Wpf.Miui;
#endif


namespace TeltaTro.MelsaNex.Controls.Layout
{
    /// <summary>
    /// Interaction logic for LayoutControl.xaml
    /// </summary>
    public partial class LayoutControl : UserControl,ILayoutView, IFrameMovement
    {
        #region Replacing Insert Window contents

        /// <summary>
        /// Clear the frame contents
        /// </summary>
        /// <param name="itemNum">item number</param>
        /// <param name="layoutPageIndex">page number</param>
        /// <returns>true on success, false on failure</returns>
        public bool ClearFrame(int itemNum, int layoutPageIndex)
        {
            bool bRet = false;
            try
            {
                var designerItem = GetDesignerItem(itemNum, layoutPageIndex);
                var iFrame = designerItem?.Content as IFrame;
                if (iFrame != null)
                {
                    var bClearingLastContent = !CanUndoFrameReplaceContent(iFrame);
                    Controller.NotifyFrameContentsRemove(itemNum, layoutPageIndex, iFrame.UniqueFrameId, false);
                    bRet = iFrame.ClearContent();
                    if (!bRet)
                    {
                        var newContent = new EmptyFrameControl(Controller);
                        bRet = ReplaceFrameContent(itemNum, layoutPageIndex, newContent);
                        if (bRet)
                        {
                            designerItem.Reset();
                        }
                    }
                    if (bRet)
                    {
                        Controller.NotifyFrameContentsRemove(itemNum, layoutPageIndex, iFrame.UniqueFrameId, true);
                    }
                    if (bClearingLastContent)
                    {
                        UndoRedoStack?.Clear();
                        Controller?.UpdateUndoRedoEnabledState();
                    }
                }
            }
            catch (Exception)
            {
                bRet = false;
            }
            return bRet;
        }

        /// <summary>
        /// Replace the contents of a frame
        /// </summary>
        /// <param name="itemNum">item number</param>
        /// <param name="layoutPageIndex">page number</param>
        /// <param name="userControl">new frame content</param>
        /// <returns>true on success, false on failure</returns>
        public bool ReplaceFrame(int itemNum, int layoutPageIndex, UserControl userControl)
        {
            if (ValidFrameId(itemNum, layoutPageIndex) && ReplaceFrameContent(itemNum, layoutPageIndex, userControl as IFrame))
            {
                var iFrame = userControl as IActivatableFrame;
                if (iFrame != null)
                {
                    iFrame.Activating += OnFrameActivating;
                    iFrame.Activated += OnFrameActivated;
                    iFrame.Active = false;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Replaces the frame at the given index with the new iFrame content
        /// </summary>
        /// <param name="index">Frame z order index</param>
        /// <param name="layoutPageIndex">Page index</param>
        /// <param name="newContent">New iFrame</param>
        private bool ReplaceFrameContent(int index, int layoutPageIndex, IFrame newContent)
        {
            bool bRet = false;
            try
            {
                if (Controller != null && newContent != null)
                {
                    var designerItem = GetDesignerItem(index, layoutPageIndex);
                    if (designerItem != null)
                    {
                        var iFrame = designerItem.Content as IFrame;
                        if (iFrame != null)
                        {
                            if (!iFrame.CanRemoveContent)
                            {
                                return false;
                            }

                            //Do not save empty frames to undo-redo stack.
                            //New frame is not being added to the undo-redo stack by this call.
                            if (!(newContent is EmptyFrameControl) && CanUndoFrameReplaceContent(newContent))
                            {
                                AddFrameChangeActionToUndoRedoStack(iFrame, DesignerCanvasPropertyChangingType.ReplaceFrameContent);
                            }

                            if (double.IsNaN(designerItem.Width))
                            {
                                designerItem.Width = designerItem.ActualWidth;
                            }

                            if (double.IsNaN(designerItem.Height))
                            {
                                designerItem.Height = designerItem.ActualHeight;
                            }

                            DisposeContent(iFrame);
                            iFrame.NotifyContentRemoved();
                        }
                        designerItem.Content = newContent;
                        newContent.HostingDesignerItem = designerItem;
                        designerItem.IsDragDisabled = false; //Enable drag when new content is added.
                        designerItem.CanDisableDrag = !(newContent is EmptyFrameControl);//do not allow to disable for empty frames.

                        bRet = true;
                    }
                }
            }
            catch (Exception)
            {
                bRet = false;
            }
            return bRet;
        }


        private int GetFrameZIndex(IFrame iFrame)
        {
            int zIndex = int.MinValue;

            int layoutPageIndex;
            int itemNum = GetItemNumAndPageIndex(iFrame, out layoutPageIndex);

            LayoutPage page = GetPage(layoutPageIndex);
            if (page != null)
            {
                zIndex = page.GetFrameZIndex(itemNum);
            }
            return zIndex;
        }
        #endregion

        #region Methods to Get layout object(s)
        public LayoutCanvas GetLayoutCanvasForPage(int layoutPageIndex)
        {
            if (!IsValidPageNum(layoutPageIndex))
            {
                return null;
            }
            return LayoutPages[layoutPageIndex].LayoutCanvas;
        }

        public bool IsValidPageNum(int layoutPageIndex)
        {
            return (LayoutPages != null && layoutPageIndex >= 0 && layoutPageIndex < LayoutPages.Count);
        }
        #endregion
        #region Layout Item validation
        private bool ValidFrameId(int itemNum, int layoutPageIndex)
        {
            LayoutCanvas layoutCanvas = GetLayoutCanvasForPage(layoutPageIndex);
            return (layoutCanvas != null && itemNum >= 0 && itemNum < layoutCanvas.Children.Count);
        }

        private bool ValidInsertionIndex(int index, int layoutPageIndex)
        {
            LayoutCanvas layoutCanvas = GetLayoutCanvasForPage(layoutPageIndex);
            return (layoutCanvas != null && layoutCanvas.ValidItemInsertionIndex(index));
        }
        #endregion
        #region Notification methods

        /// <summary>
        /// Channel a notification to the controller to mark the document dirty.
        /// </summary>
        private void NotifyLayoutCanvasChanged()
        {
            Controller?.NotifyWinContentsChanged();
        }

        /// <summary>
        /// Let all frames know the content has changed
        /// </summary>
        public void NotifyFrameContentChanged()
        {
            CurrentPage?.NotifyFrameContentChanged();
        }

        
        #endregion
        #region Context Menus

        protected override void OnPreviewMouseRightButtonUp(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseRightButtonUp(e);

            if (Controller == null)
            {
                return;
            }

            ContextMenuTarget = null;
       
            if (e.OriginalSource is Visual)
            {
                if (e.OriginalSource is LayoutCanvas)
                {
                    //for right mouse click on a layout canvas.
                    Controller.MakeLayoutFront();

                    ContextMenu menu = TeltaTro.MelsaNex.Layout.LayoutContextMenus.CanvasContextMenu;
                    if (menu != null && !_bDisableGui)
                    {
                        UIElement element = e.OriginalSource as UIElement;
                        menu.PlacementTarget = element;
                        menu.Placement = PlacementMode.MousePoint;

                        // Force the ContextMenuService to mouse point. Otherwise menu does not close when another window receives focus.

                        ContextMenuService.SetPlacement(element, PlacementMode.MousePoint);

                        menu.IsOpen = true;
                    }
                }
                else
                {
                    //For a right mouse click on a frame.
                    DesignerItem designerItem = null;
                    if (e.OriginalSource is Rectangle)
                    {
                        designerItem = (e.OriginalSource as Rectangle).DataContext as DesignerItem;
                    }
                    else if (e.OriginalSource is Border)
                    {
                        designerItem = (e.OriginalSource as Border).DataContext as DesignerItem;
                    }
                    else if (e.Source is ITextFrameControl)
                    {
                        TextFrameControl textFrameControl = e.Source as TextFrameControl;
                        if (textFrameControl != null && textFrameControl.IsInEditMode)
                        {
                            //To support right click menu for text frames.
                            designerItem = textFrameControl.HostingDesignerItem;
                        }
                    }

                    if (designerItem != null)
                    {
                        ContextMenuTarget = designerItem;
                        var iFrame = designerItem.Content as IActivatableFrame;
                        if (iFrame == null || !iFrame.Active)
                        {
                            Controller.MakeLayoutFront();
                        }

                        ContextMenu menu = TeltaTro.MelsaNex.Layout.LayoutContextMenus.FrameContextMenu;
                        if (menu != null && !_bDisableGui)
                        {
                            menu.PlacementTarget = designerItem;
                            menu.Placement = PlacementMode.MousePoint;

                            // Force the ContextMenuService to mouse point. Otherwise menu does not close when another window receives focus.
                            ContextMenuService.SetPlacement(designerItem, PlacementMode.MousePoint);

                            menu.IsOpen = true;
                        }
                    }
                }
            }
        }
        #endregion

        #region Mouse Wheel

        protected override void OnPreviewMouseWheel(MouseWheelEventArgs e)
        {
            base.OnPreviewMouseWheel(e);

            IActivatableFrame activeFrame = GetActiveFrame();
            if (activeFrame != null)
            {
                Controller.SetFrontWindow(activeFrame, activeFrame.Active, false);
                activeFrame.OnFrameControlPreviewMouseWheel(e);
                if (!e.Handled)//drop it on the floor.
                {
                    UIElement ui = activeFrame as UIElement;
                    if (ui != null && !ui.IsMouseOver)
                    {
                        e.Handled = true;
                    }
                }
                return;
            }

            // Adjust the the zoom level.
            // Left-mouse wheel is "Zoom out" motion.

            if (!Keyboard.Modifiers.HasFlag(ModifierKeys.Control))
            {
                e.Handled = true;
                CurrentPage?.SetScrollbarForZoom(GetNearestMajorScale(Scale, (e.Delta < 0)));
            }
        }


        private void PageThumbnailsPreviewMouseWheel(Object sender, MouseWheelEventArgs e)
        {
            if (e != null)
            {
                e.Handled = true;
                var wheelEvent = new MouseWheelEventArgs(e.MouseDevice, 0, e.Delta) { RoutedEvent = MouseWheelEvent };
                ThumbnailScrollViewer.RaiseEvent(wheelEvent);
            }
        }

        public static double GetNearestMajorScale(double currentScale, bool zoomOut)
        {
            if (MajorScales.Length < 1)
            {
                return 1;
            }

            IEnumerable<double> majorScales;

            if (!zoomOut)
            {
                majorScales = MajorScales;
            }
            else
            {
                majorScales = MajorScales.Reverse();
            }

            foreach (double scale in majorScales)
            {
                // Comparing to the current scale, we want the next largest or smallest major scale.
                if ((zoomOut && scale < currentScale) || (!zoomOut && scale > currentScale))
                {
                    return scale;
                }
            }

            // Return largest scale/smallest scale if all scales are less than/greater than current scale.
            return (zoomOut ? MajorScales.First() : MajorScales.Last());
        }
        #endregion

        #region "Draw and redraw page" methods

        /// <summary>
        /// Clears and update the layout window.
        /// </summary>
        public void Invalidate()
        {
            CurrentPage?.Invalidate();
        }
        #endregion

        private bool CanExecuteSnapToDirection(object o)
        {
            return CurrentPage != null && CurrentPage.HasSelection;
        }

        #region Toggle all tool states to off
        private void ResetToolDefaults()
        {
            CurrentPage?.ResetToolDefaults();

            SelectedTool = DesignerCanvas.Tool.None;
        }
        #endregion

        #region Toolbar methods
        public void ToolBarTrayOnPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            ResetToolDefaults();
        }
        #endregion

        #region Images
        /// <summary>
        /// Insert an image
        /// </summary>
        private void AddImageFrame()
        {
            int itemNum = 0;
            bool bHasSelection = Controller.GetSelectedEmptyFrame(ref itemNum);

            var fileNames = LayoutImages.ImageFileDialog(!bHasSelection);

            string intoClause = "";
            if (bHasSelection)
            {
                intoClause = $"into id {itemNum + 1}";
            }

            if (fileNames != null)
            {
                DeselectAll();
                foreach (string fileName in fileNames.Where(fileName => Controller.RunMapBasicCommand("Add Image Frame " + intoClause + " From File \"" + fileName.Replace("\"", "\"\"") + "\" ")))
                {
                    SetItemIsSelected(GetNumItemsOnPage(PageIndex) - 1, PageIndex, true);
                }
            }
        }
        #endregion

        #region Image Double-Click
        private static void OnImageMouseDoubleClick(Object sender)
        {
            LayoutImages.HandleImageDoubleClick(sender as DesignerItem);
        }
        #endregion

        #region Drag and Drop
        public LayoutDragSource IsDropSourceSupported(DragEventArgs e)
        {
            if (Controller.IsFeatureLicensed("MelsaNex_MapDragDrop"))
            {
                if (e.Data.GetDataPresent(MiWindowWorkspaceU))
                {
                    return LayoutDragSource.TeltaTroWindowWorkspace;
                }
                if (e.Data.GetDataPresent(MiWindowWorkspace))
                {
                    return LayoutDragSource.MapWindowAnsi;
                }
            }
            return LayoutDragSource.NotSupported;
        }

        protected override void OnDrop(DragEventArgs e)
        {
            bool bRet = false;

            base.OnDrop(e);

            LayoutDragSource src = IsDropSourceSupported(e);
            string sInfo = null;
            if (src != LayoutDragSource.NotSupported)
            {
                Point pt = e.GetPosition(CurrentPage.LayoutCanvas);

                if (src == LayoutDragSource.TeltaTroWindowWorkspace)
                {
                    MemoryStream sr = e.Data.GetData(MiWindowWorkspaceU) as MemoryStream;
                    if (sr != null)
                    {
                        sr.Position = 6;

                        using (StreamReader reader = new StreamReader(sr, Encoding.UTF8))
                        {
                            sInfo = reader.ReadToEnd();
                        }
                    }
                }
                else if (src == LayoutDragSource.MapWindowAnsi)
                {
                    MemoryStream sr = e.Data.GetData(MiWindowWorkspace) as MemoryStream;
                    if (sr != null)
                    {
                        sr.Position = 0;
                        Byte[] bytes = new Byte[2];
                        int numBytesRead = sr.Read(bytes, 0, 2);
                        sr.Position = numBytesRead;

                        using (StreamReader reader = new StreamReader(sr))
                        {
                            sInfo = reader.ReadToEnd();
                        }
                        
                    }
                }

                bRet = Controller.AddFrameByDragDrop(WpfHelper.WpfPixelsToInches(pt.X), WpfHelper.WpfPixelsToInches(pt.Y), src, sInfo);
            }
            e.Handled = bRet;
        }

        protected override void OnDragOver(DragEventArgs e)
        {
            base.OnDragOver(e);

            if (IsDropSourceSupported(e) == LayoutDragSource.NotSupported)
            {
                //not supported.
                e.Effects = DragDropEffects.None;
            }
            else
            {
                e.Effects = DragDropEffects.Copy;
                e.Handled = true;
            }
        }
        #endregion

        #region Insert "Draw" items methods

        #region Shapes
        /// <summary>
        /// Handles the first mouse-down of the ellipse drawing operation.
        /// </summary>
        public void ShapesDrawEllipseClick(object sender, RoutedEventArgs e)
        {
            if (CurrentPage == null)
            {
                return;
            }
            CurrentPage.ShapesDrawEllipseClick(sender, e);
        }

        /// <summary>
        /// Handles the first mouse-down of the rectangle drawing operation.
        /// </summary>
        public void ShapesDrawRectangleClick(object sender, RoutedEventArgs e)
        {
            if (CurrentPage == null)
            {
                return;
            }
            CurrentPage.ShapesDrawRectangleClick(sender, e);
        }

        /// <summary>
        /// Handles the first mouse-down of the rounded-corner rectangle drawing operation.
        /// </summary>
        public void ShapesDrawRoundedRectClick(object sender, RoutedEventArgs e)
        {
            if (CurrentPage == null)
            {
                return;
            }
            CurrentPage.ShapesDrawRoundedRectClick(sender, e);
        }

        /// <summary>
        /// Handles the first mouse-down of the line-drawing operation.
        /// </summary>
        public void ShapesDrawLineClick(object sender, RoutedEventArgs e)
        {
            if (CurrentPage == null)
            {
                return;
            }
            CurrentPage.ShapesDrawLineClick(sender, e);
        }

        /// <summary>
        /// Handles the first mouse-down of the symbol-drawing operation.
        /// </summary>
        public void DrawSymbolClick(object sender, RoutedEventArgs e)
        {
            if (CurrentPage == null)
            {
                return;
            }
            CurrentPage.DrawSymbolClick(sender, e);
        }

        /// <summary>
        /// Handles the first mouse-down of the polyline drawing operation.
        /// </summary>
        public void ShapesDrawPolylineClick(object sender, RoutedEventArgs e)
        {
            if (CurrentPage == null)
            {
                return;
            }
            CurrentPage.ShapesDrawPolylineClick(sender, e);
        }

        /// <summary>
        /// Handles the first mouse-down of the polygon drawing operation.
        /// </summary>
        public void ShapesDrawPolygonClick(object sender, RoutedEventArgs e)
        {
            if (CurrentPage == null)
            {
                return;
            }
            CurrentPage.ShapesDrawPolygonClick(sender, e);
        }
        #endregion
        #endregion

        private void TurnDrawModeOff()
        {
            CurrentPage?.TurnDrawModeOff();
        }

        #region Save Window as Command
        public ICommand SaveWindowAsCommand
        {
            get { return _saveWindowAsCommand ?? (_saveWindowAsCommand = new RelayCommand(ExecuteSaveWindowAs)); }
        }

        private void ExecuteSaveWindowAs(object o)
        {
            TurnDrawModeOff();

            Controller.RunMenuCommand(FileSaveWindowAsMenuId, true);
        }
        #endregion

        #region Printing Command
        public ICommand PrintCommand
        {
            get { return _printCommand ?? (_printCommand = new RelayCommand(ExecutePrint)); }
        }

        private void ExecutePrint(object o)
        {
            if (Controller != null)
            {
                TurnDrawModeOff();
                Controller.ShowPrintDialog();
            }
        }
        #endregion

        #region Print to PDF Command
        public ICommand PrintToPdfCommand
        {
            get { return _printToPdfCommand ?? (_printToPdfCommand = new RelayCommand(ExecutePrintToPdf)); }
        }

        private void ExecutePrintToPdf(object o)
        {
            Controller.RunMenuCommand(FilePrintToPdfMenuId, true);
        }
        #endregion

        #region Page Setup Command
        public ICommand PageSetupCommand
        {
            get { return _pageSetupCommand ?? (_pageSetupCommand = new RelayCommand(ExecutePageSetupCommand)); }
        }

        private void ExecutePageSetupCommand(object o)
        {
            if (Controller != null)
            {
                TurnDrawModeOff();
                Controller.ShowPageSetupDialog();
            }
        }
        #endregion


        #region Insert text commands
        public ICommand InsertTextCommand
        {
            get
            {
                return _insertTextCommand ?? (_insertTextCommand = new RelayCommand(InsertText));
            }
        }

        public void InsertText(object o)
        {
            _nextText = (o != null) ? o.ToString() : null;
            CurrentPage?.SetInsertTextTool();
        }
        #endregion

        #region Select Command
        public ICommand SelectCommand
        {
            get { return _selectCommand ?? (_selectCommand = new RelayCommand(Select)); }
        }

        public void Select(object o)
        {
            ResetToolDefaults();
        }

        #endregion


        #region ZoomOut/ZoomIn commands
        public ICommand ZoomOutCommand
        {
            get { return _zoomOutCommand ?? (_zoomOutCommand = new RelayCommand(ZoomOut)); }
        }

        public void ZoomOut(object o)
        {
            if (CurrentPage == null || Controller == null)
            {
                return;
            }
            if (CurrentPage.SetZoomOutTool())
            {
                SelectedTool = DesignerCanvas.Tool.ZoomOut;
            }
        }

        public ICommand ZoomInCommand
        {
            get { return _zoomInCommand ?? (_zoomInCommand = new RelayCommand(ZoomIn)); }
        }

        public void ZoomIn(object o)
        {
            if (CurrentPage == null || Controller == null)
            {
                return;
            }
            if (CurrentPage.SetZoomInTool())
            {
                SelectedTool = DesignerCanvas.Tool.ZoomIn;
            }
        }

        public ICommand PanCommand
        {
            get { return _panCommand ?? (_panCommand = new RelayCommand(Pan)); }
        }

        private void Pan(object obj)
        {
            if (CurrentPage == null || Controller == null)
            {
                return;
            }
            if (CurrentPage.SetPanTool())
            {
                SelectedTool = DesignerCanvas.Tool.Pan;
            }
        }
        #endregion




        #region Change Frame Style Command
        public ICommand ChangeFrameStyleCommand
        {
            get { return _changeFrameStyleCommand ?? (_changeFrameStyleCommand = new RelayCommand(ChangeFrameStyle, CanExecuteChangeFrameStyle)); }
        }

        public void ChangeFrameStyle(object o)
        {
            Controller?.ShowFrameStyleDialog(GetSelectedFrameItems(), false);
        }

        private bool CanExecuteChangeFrameStyle(object o)
        {
            return IsFrameFrameSelected;
        }
        #endregion

        #region Change Shape Style Command
        public ICommand ChangeShapeStyleCommand
        {
            get { return _changeShapeStyleCommand ?? (_changeShapeStyleCommand = new RelayCommand(ChangeShapeStyle, CanExecuteChangeShapeStyle)); }
        }

        public void ChangeShapeStyle(object o)
        {
            Controller?.ShowFrameStyleDialog(GetSelectedShapeNoLineItems(), false);
        }

        private bool CanExecuteChangeShapeStyle(object o)
        {
            return Controller != null;
        }
        #endregion

        #region Change Line Style Command
        public ICommand ChangeLineStyleCommand
        {
            get { return _changeLineStyleCommand ?? (_changeLineStyleCommand = new RelayCommand(ChangeLineStyle, CanExecuteChangeLineStyle)); }
        }

        public void ChangeLineStyle(object o)
        {
            Controller?.ShowFrameStyleDialog(GetSelectedLineItems(), true);
        }

        private bool CanExecuteChangeLineStyle(object o)
        {
            return Controller != null;
        }
        #endregion

        //Change Symbol Style
        public ICommand ChangeSymbolStyleCommand
        {
            get { return _changeSymbolStyleCommand ?? (_changeSymbolStyleCommand = new RelayCommand(ChangeSymbolStyle)); }
        }

        public void ChangeSymbolStyle(object o)
        {
            if (Controller == null)
            {
                return;
            }

            var symbolItems = GetSelectedSymbols();
            if (symbolItems.Count == 0)
            {
                //Change creation tool mode.
                SymbolProperties sp = Controller.GetCurrentSymbolProperties();
                if (sp != null)
                {
                    object value = sp;
                    if (Controller.ShowSymbolDialog(ref value, false))
                    {
                        SymbolProperties newSym = value as SymbolProperties;
                        if (newSym != null)
                        {
                            UpdateSymbolItems(symbolItems, newSym);
                            Controller.SetCurrentSymbol(newSym);
                        }
                    }
                }
            }
            else
            {
                //Edit symbols
                Controller.ShowSymbolDialog(symbolItems);
            }
        }

        public bool ContextMenuTargetIsSupportSendToBack { get; private set; }

        #region Send To Back Command
        public ICommand SendToBackCommand
        {
            get { return _sendToBackCommand ?? (_sendToBackCommand = new RelayCommand(SendToBack, CanChangeZOrder)); }
        }

        private bool CanChangeZOrder(object o)
        {
            if (CurrentPage == null || Controller == null || o == null || !IsAnyFrameSelected)
            {
                return false;
            }

            var content = (o as DesignerItem)?.Content as IActivatableFrame;
            if (content != null && content.Active)
            {
                return false;
            }

            return CurrentPage.LayoutCanvas.Children.Count > 1;
        }

        private void SendToBack(object o)
        {
            if (Controller != null)
            {
                MoveToFrontBack(false);
            }
        }
        #endregion

        #region Bring To Front Command

        public bool ContextMenuTargetIsSupportBringToFront { get; private set; }

        public ICommand BringToFrontCommand
        {
            get { return _bringToFrontCommand ?? (_bringToFrontCommand = new RelayCommand(BringToFront, CanChangeZOrder)); }
        }

        private void BringToFront(object o)
        {
            if (Controller != null)
            {
                MoveToFrontBack(true);
            }
        }

        public void MoveToFrontBack(bool isToFront)
        {
            CurrentPage?.MoveToFrontOrBack(isToFront);
        }
        #endregion

        #region Text Style/Format command
        public bool ContextMenuTargetIsText { get; private set; }
        public ICommand TextStyleCommand
        {
            get { return _textStyleCommand ?? (_textStyleCommand = new RelayCommand(ModifyTextStyle, CanExecuteModifyTextStyle)); }
        }

        public void ModifyTextStyle(object o)
        {
            Controller?.ShowTextStyleDialog();
        }

        private bool CanExecuteModifyTextStyle(object o)
        {
            return IsTextFrameSelected;
        }
        #endregion

        #region Modify the item's properties
        public ICommand FramePropertiesCommand
        {
            get { return _framePropertiesCommand ?? (_framePropertiesCommand = new RelayCommand(ShowFramePropertiesDialog)); }
        }

        public void ShowFramePropertiesDialog(object o)
        {
            if (Controller == null || o == null)
            {
                return;
            }

            var iFrame = (o as DesignerItem)?.Content as IFrame;
            if (iFrame != null && ContextMenuTarget != null)
            {
                Controller.ShowFramePropertiesDialog(iFrame);
                Controller.UpdateUndoRedoEnabledState();
            }
        }
        #endregion


        #region Properties for Line Spacing Formatting

        public ICommand LineSpacingCommand
        {
            get { return _lineSpacingCommand ?? (_lineSpacingCommand = new RelayCommand(SetLineSpacing)); }
        }

        public void SetLineSpacing(object o)
        {
            if (Controller != null
            && o is LineSpacing)
            {
                Controller.SetSelectedTextFramesLineSpacing((LineSpacing)o);
                TextLineSpacing = (LineSpacing)o;
            }
        }
        #endregion

        #region Properties for Justification Formatting

        public ICommand TextJustifyCommand
        {
            get { return _textJustifyCommand ?? (_textJustifyCommand = new RelayCommand(SetTextJustification, CanExecuteTextJustify)); }
        }

        public void SetTextJustification(object o)
        {
            if (Controller != null && o is TextAlignment)
            {
                Controller.SetSelectedTextFramesAlignment((TextAlignment)o);
                TextFrameAlignment = (TextAlignment)o;
            }
        }

        private bool CanExecuteTextJustify(object o)
        {
            return ((Controller != null) && CurrentPage != null && o is TextAlignment);
        }

        #endregion

        #region ILayoutCommand implementation
        /// <summary>
        /// Disable responses to mouse and keyboard events from the Layout view.
        /// ProViewer does not support layout edition.
        /// </summary>
        public void DisableLayoutDesignerWindowForProViewer()
        {
            _bDisableGui = true;
        }

        /// <summary>
        /// Toggle gridlines
        /// </summary>
        public void ToggleGrid()
        {
            ExecuteToggleGridLines(null);
        }

        /// <summary>
        /// Toggle Snap to grid
        /// </summary>
        public void ToggleSnapToGrid()
        {
            ExecuteSnapToGrid(null);
        }

        /// <summary>
        /// Add guideline
        /// </summary>
        public void AddHorizontalGuideline()
        {
            ExecuteAddHorizontalGuideline(null);
        }

        /// <summary>
        /// Add guideline
        /// </summary>
        public void AddVerticalGuideline()
        {
            ExecuteAddVerticalGuideline(null);
        }
        /// <summary>
        /// Guidelines Are Visible
        /// </summary>
        public bool GetGuidelineVisibility()
        {
            return (CurrentPage != null && CurrentPage.GuidelinesAreVisible);
        }

        /// <summary>
        /// Can snap to guideline
        /// </summary>
        public bool CanSnapToGuideline(bool bHorizontal)
        {
            return bHorizontal ? CanSnapToHorizGuideline : CanSnapToVertGuideline;
        }

        /// <summary>
        /// Snap to left
        /// </summary>
        public void SnapToLeftGuideline()
        {
            CurrentPage?.SnapToLeftGuideline();
        }

        /// <summary>
        /// Snap to right
        /// </summary>
        public void SnapToRightGuideline()
        {
            CurrentPage?.SnapToRightGuideline();
        }

        /// <summary>
        /// Snap to top
        /// </summary>
        public void SnapToTopGuideline()
        {
            CurrentPage?.SnapToTopGuideline();
        }

        /// <summary>
        /// Snap to bottom
        /// </summary>
        public void SnapToBottomGuideline()
        {
            CurrentPage?.SnapToBottomGuideline();
        }


        public ICommand SnapToTopCommand
        {
            get { return _snapToTopCommand ?? (_snapToTopCommand = new RelayCommand(ExecuteSnapToTop, CanExecuteSnapToDirection)); }
        }

        private void ExecuteSnapToTop(object o)
        {
            CurrentPage.SnapToTop();
            Controller.UpdateContextMenuItemState();
        }

        public ICommand SnapToBottomCommand
        {
            get { return _snapToBottomCommand ?? (_snapToBottomCommand = new RelayCommand(ExecuteSnapToBottom, CanExecuteSnapToDirection)); }
        }

        private void ExecuteSnapToBottom(object o)
        {
            CurrentPage.SnapToBottom();
            Controller.UpdateContextMenuItemState();
        }


        public ICommand LayoutClipboardCommand
        {
            get { return _layoutClipboardCommand ?? (_layoutClipboardCommand = new RelayCommand(ExecuteClipboardCommand, CanExecuteClipboardCommand)); }
        }

        private bool CanExecuteClipboardCommand(object obj)
        {
            if (!Enum.TryParse(obj.ToString(), out ClipboardOperation operation))
            {
                return false;
            }

            switch (operation)
            {
                case ClipboardOperation.Cut:
                    return EnableClipboardCut;
                case ClipboardOperation.Copy:
                    return EnableClipboardCopy;
                case ClipboardOperation.Paste:
                    return EnableClipboardPaste;
                default:
                    return false;
            }
        }

        private void ExecuteClipboardCommand(object obj)
        {
            if (!Enum.TryParse(obj.ToString(), out ClipboardOperation operation))
            {
                return;
            }

            Controller?.ExecuteClipboardOperation(operation);
        }

        public bool CanExecuteClipboardCopy()
        {
            if (CurrentPage == null || !CurrentPage.HasSelection)
            {
                EnableClipboardCopy = false;
            }
            else
            {
                EnableClipboardCopy = CurrentPage.EnableClipboardCutCopy();
            }
            return EnableClipboardCopy;
        }

        public bool CanExecuteClipboardCut()
        {
            if (CurrentPage == null || !CurrentPage.HasSelection)
            {
                EnableClipboardCut = false;
            }
            else
            {
                EnableClipboardCut = CurrentPage.EnableClipboardCutCopy() && Controller?.IsCommandLicensed(2915) != false;
            }

            return EnableClipboardCut;
        }

        public bool EnableClipboardCopy
        {
            get { return _enableCopy; }
            private set
            {
                if (value == _enableCopy)
                {
                    return;
                }
                _enableCopy = value;
                OnPropertyChanged("EnableClipboardCopy");
            }
        }

        public bool EnableClipboardCut
        {
            get { return _enableCut; }
            private set
            {
                if (value == _enableCut)
                {
                    return;
                }
                _enableCut = value;
                OnPropertyChanged("EnableClipboardCut");
            }
        }

        #endregion
    }
}
