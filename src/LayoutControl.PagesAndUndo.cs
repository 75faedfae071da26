using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using TeltaTro.MelsaNex.Controls.Layout.Properties;
using TeltaTro.MelsaNex.UndoRedo;

namespace TeltaTro.MelsaNex.Controls.Layout
#pragma warning disable RCS1036 // Remove unnecessary blank line.
{
    public partial class LayoutControl
    {
        /// <summary>
        /// Type of content in a Frame.
        /// </summary>
        public enum FrameType
        {
            /// <summary>
            /// Specifies a Frame for a map.
            /// </summary>
            Map = 0x01,

            /// <summary>
            /// Specifies a Frame for a browser.
            /// </summary>
            Browser = 0x21
        }

        /// <summary>
        /// Ascending scale steps from 0.05 (5%) to 4.00 (400%).
        /// </summary>
        private static readonly double[] MajorScales = new double[] { 0.05, 0.10, 0.15, 0.25, 0.33, 0.40, 0.50, 0.66, 0.75, 0.84, 1.00, 1.25, 1.50, 2.00, 3.00, 4.00 };
        /// <summary>
        /// Grid sizes for paper layouts
        /// </summary>
        public static System.Collections.ObjectModel.ObservableCollection<string> PaperGridSizes { get; } = new System.Collections.ObjectModel.ObservableCollection<string>();

        /// <summary>
        /// Show update layout options dialog
        /// </summary>
        private void ExecuteLayoutOptions(object o)
        {
            View.LayoutOptionsDialog dialog = new View.LayoutOptionsDialog(CurrentPage?.Controller);
            // With no page or controller the dialog is shown with IntPtr.Zero as its owner handle.
            dialog.ShowModalDialog(CurrentPage?.Controller?.GetDialogOwner() ?? System.IntPtr.Zero, true);
        }

        /// <summary>
        /// Determines if the layout options command can execute
        /// </summary>
        private bool CanExecuteLayoutOptions(object o)
        {
            // Layout options need both a controller and a current page.
            return !(null == Controller || null == CurrentPage);
        }

        /// <summary>
        /// Adds a closed shape frame.
        /// </summary>
        /// <returns>Frame that was added to the layout.</returns>
        public IFrame AddEllipseFrame(LayoutFrameProperties layoutFrameProperties, int frameIndex = -1)
        {
            IFrame ellipseIFrame = null;
            if (CurrentPage != null)
            {
                ellipseIFrame = CurrentPage.AddEllipseFrame(layoutFrameProperties, frameIndex);
                if (ellipseIFrame != null)
                {
                    // An undo entry is recorded only when the page actually added the frame;
                    // frameIndex is passed through unchanged, -1 by default.
                    AddFrameToUndoRedoStack(Resource.Layout_Action_AddShapeFrame, frameIndex);
                }
            }

            return ellipseIFrame;
        }

        /// <summary>
        /// Adds a closed shape frame.
        /// </summary>
        /// <returns>Frame that was added to the layout.</returns>
        public IFrame AddRectangleFrame(LayoutFrameProperties layoutFrameProperties, int frameIndex = -1)
        {
            IFrame rectIFrame = null;
            if (CurrentPage != null)
            {
                rectIFrame = CurrentPage.AddRectangleFrame(layoutFrameProperties, frameIndex);
                if (rectIFrame != null)
                {
                    AddFrameToUndoRedoStack(Resource.Layout_Action_AddShapeFrame, frameIndex);
                }
            }

            return rectIFrame;
        }

        /// <summary>
        /// Creates a polyline frame with the following points.
        /// </summary>
        /// <param name="layoutFrameProperties">Frame Properties</param>
        /// <param name="points">The points for the frame.</param>
        /// <param name="frameIndex">The designer item index.</param>
        /// <returns>Frame that was added.</returns>
        public IFrame AddPolylineFrame(LayoutFrameProperties layoutFrameProperties, List<Point> points, int frameIndex = -1)
        {
            IFrame polylineFrame = null;
            if (CurrentPage != null)
            {
                polylineFrame = CurrentPage.AddPolylineFrame(layoutFrameProperties, points, frameIndex);
                if (polylineFrame != null)
                {
                    AddFrameToUndoRedoStack(Resource.Layout_Action_AddShapeFrame, frameIndex);
                }
            }

            return polylineFrame;
        }

        /// <summary>
        /// Create polyline frames with the following points
        /// </summary>
        /// <param name="layoutFrameProperties">Frame Properties</param>
        /// <param name="polylines">List of polylines. Each polyline constructed of points.</param>
        /// <returns>Of Frame</returns>
        public List<IFrame> AddPolylineFrames(LayoutFrameProperties layoutFrameProperties, List<List<Point>> polylines)
        {
            var frames = new List<IFrame>();

            // CurrentPage is read once so every frame in a multi-add goes to the same page. A null
            // polylines list throws only when a page is current, because the page check runs
            // first.
            var currentPage = CurrentPage;
            if (null != currentPage && polylines.Count > 0)
            {
                if (polylines.Count == 1)
                {
                    // Call into specialized nondecomposed method to add single frame.
                    frames.Add(AddPolylineFrame(layoutFrameProperties, polylines[0]));
                }
                else
                {
                    var group = new UndoRedoActionGroup(Resource.Layout_Action_AddShapeFrames);
                    foreach (var polyline in polylines)
                    {
                        // These adds call the page directly and record no undo entry per frame;
                        // the group below is the only undo record for the batch.
                        var polylineFrame = currentPage.AddPolylineFrame(layoutFrameProperties, polyline);
                        if (null != polylineFrame)
                        {
                            frames.Add(polylineFrame);
                            // ValidFrameInsertionIndex is evaluated right after each successful
                            // add, so each action captures the index at that moment. Frames that
                            // fail to add get no action.
                            group.Add(new UndoRedo.DesignerItemUndoRedoAction(this,
                                ValidFrameInsertionIndex(),
                                PageIndex,
                                UndoRedo.DesignerItemUndoRedoAction.UndoAction.Add,
                                Resource.Layout_Action_AddShapeFrame));
                        }
                    }

                    // The group is pushed even when no frame was added, so one undo step covers
                    // the whole batch.
                    AddActionToUndoStack(group);
                }
            }

            return frames;
        }

        /// <summary>
        /// Adds a closed shape frame, with the following points.
        /// </summary>
        /// <returns>Frame that was added to the layout.</returns>
        public IFrame AddPolygonFrame(LayoutFrameProperties layoutFrameProperties, List<Point> points, int frameIndex = -1)
        {
            IFrame polygonIFrame = null;
            if (CurrentPage != null)
            {
                polygonIFrame = CurrentPage.AddPolygonFrame(layoutFrameProperties, points, frameIndex);
                if (polygonIFrame != null)
                {
                    AddFrameToUndoRedoStack(Resource.Layout_Action_AddShapeFrame, frameIndex);
                }
            }
            return polygonIFrame;
        }

        /// <summary>
        /// Add polygon frames.
        /// </summary>
        /// <param name="layoutFrameProperties">Frame Properties</param>
        /// <param name="polygons">List of polygons. Each polygon constructed of points.</param>
        /// <returns>Of Frame</returns>
        public List<IFrame> AddPolygonFrames(LayoutFrameProperties layoutFrameProperties, List<List<Point>> polygons)
        {
            var frames = new List<IFrame>();

            var currentPage = CurrentPage;
            if (null != currentPage && polygons.Count > 0)
            {
                if (polygons.Count == 1)
                {
                    // Call into specialized non decomposed method to add single frame.
                    frames.Add(this.AddPolygonFrame(layoutFrameProperties, polygons[0]));
                }
                else
                {
                    var group = new UndoRedoActionGroup(Resource.Layout_Action_AddShapeFrames);
                    foreach (var polygon in polygons)
                    {
                        // Frames added here record no undo entry of their own; the group collects
                        // one action per added frame.
                        var polygonFrame = currentPage.AddPolygonFrame(layoutFrameProperties, polygon);
                        if (null != polygonFrame)
                        {
                            frames.Add(polygonFrame);
                            group.Add(new UndoRedo.DesignerItemUndoRedoAction(this,
                                ValidFrameInsertionIndex(),
                                PageIndex,
                                UndoRedo.DesignerItemUndoRedoAction.UndoAction.Add,
                                Resource.Layout_Action_AddShapeFrame));
                        }
                    }
                    // Pushed as one undo step, even when every add failed.
                    AddActionToUndoStack(group);
                }
            }
            return frames;
        }


        /// <summary>
        /// Adds a round rectangle frame.
        /// </summary>
        /// <param name="radiusX">Radius of round rectangle.</param>
        /// <param name="radiusY">Radius of round rectangle.</param>
        /// <param name="layoutFrameProperties">Properties of the frame.</param>
        /// <param name="frameIndex">Specifies the placement of the shape frame. -1 is the default value and can be ignored.</param>
        /// <returns>Frame that was added to the layout.</returns>
        public IFrame AddRoundedRectangleFrame(double radiusX, double radiusY, LayoutFrameProperties layoutFrameProperties, int frameIndex = -1)
        {
            IFrame roundRectangleIFrame = null;
            if (CurrentPage != null)
            {
                roundRectangleIFrame = CurrentPage.AddRoundedRectangleFrame(radiusX, radiusY, layoutFrameProperties, frameIndex);
                if (roundRectangleIFrame != null)
                {
                    AddFrameToUndoRedoStack(Resource.Layout_Action_AddShapeFrame, frameIndex);
                }
            }
            return roundRectangleIFrame;
        }

        /// <summary>
        /// Adds a line frame.
        /// </summary>
        /// <returns>Frame that was added to the layout.</returns>
        public IFrame AddLineFrame(double x1, double y1, double x2, double y2, LayoutFrameProperties layoutFrameProperties, int frameIndex = -1)
        {
            IFrame lineIFrame = null;
            if (CurrentPage != null)
            {
                lineIFrame = CurrentPage.AddLineFrame(x1, y1, x2, y2, layoutFrameProperties, frameIndex);
                if (lineIFrame != null)
                {
                    AddFrameToUndoRedoStack(Resource.Layout_Action_AddShapeFrame, frameIndex);
                }
            }

            return lineIFrame;
        }

        /// <summary>
        /// Adds a symbol frame to the layout.
        /// </summary>
        /// <returns>True if the frame was added to the layout. Otherwise, false.</returns>
        public bool AddSymbolFrame(ISymbolFrameControl symbolFrame, LayoutFrameProperties layoutFrameProperties, int frameIndex = -1)
        {
            bool added = false;
            // A null symbolFrame returns false without calling the page, and no undo entry is
            // made.
            if (CurrentPage != null && symbolFrame != null)
            {
                added = CurrentPage.AddSymbolFrame(symbolFrame, layoutFrameProperties, frameIndex);
                if (added)
                {
                    AddFrameToUndoRedoStack(Resource.Layout_Action_AddSymbolFrame, frameIndex);
                }
            }
            return added;
        }


        /// <summary>
        /// Gets the command which rotates a selected frame.
        /// </summary>
        /// <value>The command to set rotate a frame.</value>
        public ICommand RotateFrameCommand
        {
            get
            {
                return _rotateFrameCommand ?? (_rotateFrameCommand = new RelayCommand(ExecuteRotateFrame, CanExecuteRotateFrame));
            }
        }

        /// <summary>
        /// Executes the Rotate command.
        /// </summary>
        /// <param name="param">Angle (as a double).</param>
        public void ExecuteRotateFrame(object param)
        {
            // Any parameter type works through ToString, and parsing uses the current culture.
            // Text that doesn't parse is ignored, and a null parameter throws on ToString.
            if (double.TryParse(param.ToString(), out var angle))
            {
                // When invoked through the command, CanExecuteRotateFrame has already required a
                // current page.
                CurrentPage.RotateSelectedFrames(angle);
            }
        }

        /// <summary>
        /// Determines if the rotate image command can execute
        /// </summary>
        private bool CanExecuteRotateFrame(object o)
        {
            if (CurrentPage == null)
            {
                return false;
            }

            // Rotation needs a selection made up only of rotatable frames.
            return CurrentPage.HasSelection && IsOnlyRotatableFramesSelected;
        }

        /// <summary>
        /// Gets the command which undoes the last action
        /// </summary>
        /// <value>The command to execute to undo the last action</value>
        public ICommand UndoCommand
        {
            get
            {
                return _undoCommand ?? (_undoCommand = new RelayCommand(ExecuteUndo, CanExecuteUndo));
            }
        }

        /// <summary>
        /// Executes the Undo command
        /// </summary>
        private void ExecuteUndo(object o)
        {
            // Without a Controller nothing is undone, not even text in a focused TextBox.
            if (Controller == null)
            {
                return;
            }

            // Undo goes to the first target that applies: a text box inside a frame that handles
            // its own undo, then any other focused TextBox, then the layout stack. This keeps
            // Ctrl+Z inside text editing from undoing layout actions.
            BasicFrameControl frameWithTextFocus = GetFrameWithUndoFocus();
            if (frameWithTextFocus != null)
            {
                frameWithTextFocus.PerformUndo();
            }
            else if (Keyboard.FocusedElement is TextBox txtBox)
            {
                txtBox.Undo();
            }
            else
            {
                UndoRedoStack?.Undo();
                // Refresh the enabled state only after a stack undo, because only that changes
                // CanUndo.
                Controller.UpdateUndoRedoEnabledState();
            }
        }

        /// <summary>
        /// Determines if the undo command can execute
        /// </summary>
        /// <returns>True if an action exists for undo.</returns>
        private bool CanExecuteUndo(object o)
        {
            // A plain focused TextBox does not enable this command by itself; only a frame text
            // box that allows undo, or a stack with entries, does.
            return null != GetFrameWithUndoFocus() || (Controller != null && UndoRedoStack != null && UndoRedoStack.CanUndo);
        }

        /// <summary>
        /// Uses keyboard focus only: returns a frame solely when the focused element is a TextBox
        /// inside a BasicFrameControl that allows undo and redo.
        /// </summary>
        private static BasicFrameControl GetFrameWithUndoFocus()
        {
            if (!(Keyboard.FocusedElement is TextBox txtBox))
            {
                return null;
            }

            BasicFrameControl frameControl = MiVisualTreeHelper.FindParent<BasicFrameControl>(txtBox);

            return frameControl != null && frameControl.CanPerformUndoRedo() ? frameControl : null;
        }

        /// <summary>
        /// Gets the command which redoes the last undone action
        /// </summary>
        /// <value>The command to execute to redo the last undone action</value>
        public ICommand RedoCommand
        {
            get
            {
                return _redoCommand ?? (_redoCommand = new RelayCommand(ExecuteRedo, CanExecuteRedo));
            }
        }

        /// <summary>
        /// Executes the Redo command
        /// </summary>
        private void ExecuteRedo(object o)
        {
            if (Controller == null)
            {
                return;
            }

            // Same priority as undo: frame text box, then any focused TextBox, then the layout
            // stack.
            BasicFrameControl frameWithTextFocus = GetFrameWithUndoFocus();
            if (frameWithTextFocus != null)
            {
                frameWithTextFocus.PerformRedo();
            }
            else if (Keyboard.FocusedElement is TextBox txtBox)
            {
                txtBox.Redo();
            }
            else
            {
                UndoRedoStack?.Redo();
                // Refresh only after a stack redo, which is the only branch that changes CanRedo.
                Controller.UpdateUndoRedoEnabledState();
            }
        }

        /// <summary>
        /// Determines if the Redo command can execute
        /// </summary>
        /// <returns>True if the Redo command is enabled</returns>
        private bool CanExecuteRedo(object o)
        {
            return null != GetFrameWithUndoFocus() || (Controller != null && UndoRedoStack != null && UndoRedoStack.CanRedo);
        }

        /// <summary>
        /// Retrieves the current page number.
        /// </summary>
        public int PageNumber
        {
            get
            {
                ICollectionView collView = LayoutPagesView;
                // With no view this reports page 1. With a view whose CurrentPosition is -1 it
                // reports 0, which makes PageIndex -1, the "no pages" value.
                return (null != collView) ? (collView.CurrentPosition + 1) : 1;
            }

            set
            {
                // bail if the new page value matches the current page
                if (value == PageNumber)
                {
                    return;
                }

                if ((LayoutPages != null) && (null != LayoutPagesView))
                {
                    // Before leaving, refresh the layout and thumbnail of the page being left, but
                    // only when InitializeMapperFrames reports true.
                    LayoutPage currentPage = CurrentPage;
                    if (currentPage != null && currentPage.InitializeMapperFrames())
                    {
                        currentPage.UpdatePageLayout();
                        currentPage.UpdateThumbnailNow();
                    }

                    // Clamp the requested page to 1..Count, so 0 selects page 1 and 9 selects page
                    // 3 when there are three pages. With no pages Min gives 0 and the view moves
                    // to position -1.
                    int currentViewPage = Math.Max(1, value);
                    currentViewPage = Math.Min(currentViewPage, LayoutPages.Count);
                    // Clear the selection before moving so selected frames on the old page don't
                    // stay selected while another page is shown.
                    DeselectAll();
                    LayoutPagesView.MoveCurrentToPosition(currentViewPage - 1);
                    // The view model follows too, even before the thumbnails' binding is attached.
                    if (LayoutPagesVM != null)
                    {
                        LayoutPagesVM.PageNumber = currentViewPage;
                    }
                }

                OnPropertyChanged(nameof(PageNumber));
            }
        }

        /// <summary>
        /// Handler for current item changed; update control as needed.
        /// </summary>
        private void LayoutPagesViewCurrentChanged(object sender, EventArgs e)
        {
            if ((LayoutPages != null) && (LayoutPages.Count > 0) && (null != LayoutPagesView))
            {
                // CurrentPosition is -1 when the view has no current item, so it is raised to 0
                // before indexing LayoutPages.
                int currentViewPage = Math.Max(0, LayoutPagesView.CurrentPosition);
                currentViewPage = Math.Min(currentViewPage, LayoutPages.Count - 1);

                // if it is already the child, just return.
                if (LayoutCanvasBorder.Child == LayoutPages[currentViewPage].LayoutScrollViewer)
                {
                    return;
                }

                LayoutCanvasBorder.Child = LayoutPages[currentViewPage].LayoutScrollViewer;
            }

            if (CurrentPage != null)
            {
                CurrentPage.UpdatePageLayout();
                LayoutPagesVM.ReapplyAdornerLayer();
                // Copy the page's own scale into the control so the zoom shown follows the page
                // being displayed.
                Scale = CurrentPage.Scale;
            }

            // Raised on every current-item change, including ones not made through the PageNumber
            // setter.
            OnPropertyChanged(nameof(PageNumber));
        }

        /// <summary>
        /// Sets the current page.
        /// </summary>
        /// <param name="pageNum">Number of the current page (must be greater than 0).</param>
        public void SetCurrentPage(int pageNum)
        {
            // Ignored when there is no pages view model.
            if (LayoutPagesVM == null)
            {
                return;
            }

            PageNumber = pageNum;
        }

        /// <summary>
        /// Returns the number of items on a specified page.
        /// </summary>
        /// <param name="layoutPageIndex">Index of the layout page.</param>
        /// <returns>The number of items on a specified page</returns>
        public int GetNumItemsOnPage(int layoutPageIndex)
        {
            int itemCount = 0;
            LayoutPage page = GetPage(layoutPageIndex);

            // Returns 0 for a page index with no page.
            if (page != null)
            {
                itemCount = page.GetNumItemsOnPage();
            }

            return itemCount;
        }

        /// <summary>
        /// Gets or sets the index of the currently displayed page.
        /// </summary>
        /// <value>The index of the current page. PageIndex starts at 0. A PageIndex of -1 implies that there are no pages./></value>
        public int PageIndex
        {
            get
            {
                return (PageNumber - 1);
            }

            set
            {
                // bail if the value is invalid
                if (value < -1)
                {
                    return;
                }

                // bail if the new page value matches the current page
                if (value == PageIndex)
                {
                    return;
                }

                PageNumber = value + 1;

                // Raised only when the index actually differed; the PageNumber setter raises its
                // own notification as well.
                OnPropertyChanged(nameof(PageIndex));
            }
        }

        /// <summary>
        /// Retrieves the total number of pages.
        /// </summary>
        public int NumberOfPages
        {
            // 0 when there is no pages view model.
            get { return (LayoutPagesVM != null) ? LayoutPagesVM.PageCount : 0; }
        }

        /// <summary>
        /// Executes the page added event
        /// </summary>
        public void PageAdded()
        {
            // Does nothing when there are no pages or the last page is null.
            if (LayoutPages.Count < 1)
            {
                return;
            }
            LayoutPage page = LayoutPages[LayoutPages.Count - 1];

            if (page == null)
            {
                return;
            }

            // Navigate to the newly appended page, which this method takes to be the last entry,
            // before it is initialized.
            PageNumber = LayoutPages.Count;

            // Only the first page, or any page while LayoutPagesVM is null, gets _initialGridSize;
            // every later page is initialized with a null grid size.
            int? gridSize = (null != LayoutPagesVM && 1 != LayoutPagesVM.PageCount) ? null : _initialGridSize;
            page.Init(Resources, gridSize);
            SetDefaultLayoutContextMenu();

            Invalidate();

            // When adding a second page, size the thumbnail column to fit if the user didn't drag the splitter.
            if (LayoutPages.Count > 1 && !UserSizedThumbnailColumn)
            {
                // Auto width lets the column size itself to the thumbnails' content.
                ThumbnailColumnWidth = new GridLength(0, GridUnitType.Auto);
            }
        }

        /// <summary>
        /// Adds a CustomFrameControl to the specified Page.
        /// Used by addins.
        /// </summary>
        /// <param name="customFrame">ICustomFrameControl object</param>
        /// <returns>The new custom frame control, or null if it failed</returns>
        public ICustomFrameControl AddCustomFrameControl(IInternalAddInCustomFrame customFrame)
        {
            return CurrentPage?.AddCustomFrameControl(customFrame);
        }

        /// <summary>
        /// Adds a ActivatableCustomFrameControl to the specified Page.
        /// From 930, used by addins.
        /// </summary>
        /// <param name="customFrame">ICustomFrameControl object</param>
        /// <returns>The new activatable custom frame control, or null if it failed</returns>
        public IActivatableCustomFrameControl AddActivatableCustomFrameControl(IInternalAddInCustomFrame customFrame)
        {
            return CurrentPage?.AddActivatableCustomFrameControl(customFrame);
        }

        /// <summary>
        /// Called by presentation, as we get layout layouts with text and
        /// when the addin fails.
        /// </summary>
        /// <returns>True or False</returns>
        public bool AddNoAddinCustomFrame(string addinMbxFileName, string serializedFileName, string xpsFileName, LayoutFrameProperties layoutFrameProperties)
        {
            // False when no page is current.
            return CurrentPage != null && CurrentPage.AddNoAddinCustomFrame(addinMbxFileName, serializedFileName, xpsFileName, layoutFrameProperties);
        }

        /// <summary>
        /// Event that fires when the angle of a frame is set.
        /// Used by the parent window.
        /// </summary>
        public event EventHandler<DesignerItem> FrameAngleChanged;

        /// <summary>
        /// Called to initiate the FrameAngleChanged event.
        /// </summary>
        /// <param name="item">The frame that got new angle.</param>
        protected virtual void OnFrameAngleChanged(DesignerItem item)
        {
            FrameAngleChanged?.Invoke(this, item);
        }

        /// <summary>
        /// Gets the update area for the page.
        /// </summary>
        /// <param name="canvasRect">Update region.</param>
        public void GetCanvasRect(out Rect canvasRect)
        {
            // With no current page the result is a default Rect (0,0,0,0).
            canvasRect = new Rect();

            if (CurrentPage != null)
            {
                CurrentPage.GetCanvasRect(out canvasRect);
            }
        }

        /// <summary>
        /// Executes polyline key operations.
        /// </summary>
        private void ExecutePolylineKeyOperations(object parameter)
        {
            CurrentPage?.ExecutePolylineKeyOperations(parameter);
        }

        /// <summary>
        /// Handles the SelectionChanged event of the PageSelector control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="SelectionChangedEventArgs"/> instance containing the event data.</param>
        private void ThumbnailsSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Clicking can't leave the thumbnail list with nothing selected: if the item that lost
            // selection is still in the list, it is reselected. If it was removed from the list,
            // the selection stays empty.
            if (null == PageThumbnails.SelectedItem &&
                e.RemovedItems != null &&
                e.RemovedItems.Count > 0)
            {

                object removedItem = e.RemovedItems[0];
                if (PageThumbnails.Items.Contains(removedItem))
                {
                    PageThumbnails.SelectedItem = removedItem;
                }
            }
        }

        /// <summary>
        /// Thumbnail column width
        /// </summary>
        public GridLength ThumbnailColumnWidth
        {
            get
            {
                return _thumbnailColumnWidth;
            }

            set
            {
                if (value == _thumbnailColumnWidth)
                {
                    return;
                }
                _thumbnailColumnWidth = value;
                OnPropertyChanged(nameof(ThumbnailColumnWidth));
            }
        }

        /// <summary>
        /// Boolean to track if the user has sized the thumbnail column.
        /// </summary>
        private bool UserSizedThumbnailColumn
        {
            get;
            set;
        }

        /// <summary>
        /// Handle the DragCompleted event of the grid splitter.
        /// </summary>
        /// <param name="sender">Object that sent the event.</param>
        /// <param name="e">Event.</param>
        private void GridSplitterDragCompleted(object sender, DragCompletedEventArgs e)
        {
            // Set once the user drags the splitter, so automatic column sizing is no longer
            // applied.
            UserSizedThumbnailColumn = true;
        }

        /// <summary>
        /// Handles a page navigation button click event.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void PageNavigationClick(object sender, RoutedEventArgs e)
        {
            StartFocusTimer();
        }

        private void StartFocusTimer()
        {
            // Repeated navigation clicks restart the same timer instead of starting new ones, so
            // focus moves once after the clicks stop.
            if (_focusPending)
            {
                // The timer has already started by a previous page navigation event, so extend it rather than starting a new timer.
                _focusTimer.Stop();
                _focusTimer.Start();
            }
            else
            {
                _focusPending = true;
                // Subscribe only while no tick is pending, so the handler is never attached twice.
                _focusTimer.Tick += UpdateFocusTimerOnTick;
                _focusTimer.Start();
            }
        }

        /// <summary>
        /// Sets the focus to layout's content.
        /// </summary>
        private void UpdateFocusTimerOnTick(object sender, EventArgs eventArgs)
        {
            _focusTimer.Stop();
            // Detach on the first tick so the next navigation subscribes once again.
            _focusTimer.Tick -= UpdateFocusTimerOnTick;
            _focusPending = false;
            SetFocusToContent();
        }

        /// <summary>
        /// Enables or disables the Thumbnails.
        /// </summary>
        /// <param name="bEnable">true will enable the thumbnails; false will disable them.</param>
        /// <returns>The current state of thumbnails enabled before calling this API.</returns>
        public bool EnableThumbnails(bool bEnable)
        {
            bool bPrevState = LayoutPages.EnableThumbnails;
            // The previous state is returned so a caller can restore it after a temporary change.
            if (bPrevState != bEnable)
            {
                LayoutPages.EnableThumbnails = bEnable;
            }
            return bPrevState;
        }

        /// <summary>
        /// Adds the action to the undo action stack
        /// </summary>
        /// <param name="action"></param>
        private void AddActionToUndoStack(IUndoRedoAction action)
        {
            // The enabled state is refreshed after every push so undo and redo buttons match the
            // stack.
            UndoRedoStack?.Push(action);
            Controller?.UpdateUndoRedoEnabledState();
        }

        /// <summary>
        /// Clears the undo stack
        /// </summary>
        public void ClearUndoStack()
        {
            // Refresh afterwards so undo and redo show as disabled once the history is gone.
            UndoRedoStack?.Clear();
            Controller?.UpdateUndoRedoEnabledState();
        }

        /// <summary>
        /// True on the application session if we should not confirm removal of page or frames.
        /// </summary>
        public static bool SuppressRemovalConfirmations { get; set; }

        /// <summary>
        /// True if we know there were interactions in the page removal area.
        /// </summary>
        public bool IsPageRemovalInteractive { get; set; }

        private void DeletePageButtonPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Marks page removal as started by the user pressing the delete button.
            IsPageRemovalInteractive = true;
        }

        /// <summary>
        /// pageNumber is not consulted; every page removal is treated as clearing the undo history.
        /// </summary>
        public bool PageRemovalInvalidatesUndoStack(int pageNumber)
        {
            // This should only be called when an addin removes a page, which always destroys the undo history.
            return true;
        }

        public bool FrameRemovalInvalidatesUndoStack(List<int> list)
        {
            if (list != null)
            {
                foreach (int i in list)
                {
                    DesignerItem frame = GetDesignerItem(i, PageIndex);
                    if (frame != null)
                    {
                        IFrame iframe = frame.Content as IFrame;

                        // A listed frame clears history unless its content supports
                        // content-replace undo or is a custom frame control. Indices with no frame
                        // on the current page are skipped, and an empty list returns false.
                        if (!CanUndoFrameReplaceContent(iframe) &&
                            frame.Content as ICustomFrameControl == null)
                        {
                            return true;
                        }
                    }
                }
            }
            else
            {
                // With no index list the current selection is checked instead, and here custom
                // frame controls get no exemption. A null selection returns false.
                List<DesignerItem> selectedItems = GetAllSelectedItems();
                if (selectedItems == null)
                {
                    return false;
                }

                foreach (DesignerItem item in selectedItems)
                {
                    IFrame iFrame = item.Content as IFrame;

                    if (!CanUndoFrameReplaceContent(iFrame))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Asks the user for confirmation to perform a non-undoable action, with an option to not ask again.
        /// </summary>
        /// <param name="title">The resource key for the title of the dialog</param>
        /// <param name="message">The resource key to the message to display in the body of the dialog</param>
        /// <param name="checkbox">The resource key to the text to display with the checkbox</param>
        /// <param name="confirm">The resource key to the text for the confirm button</param>
        /// <param name="cancel">The resource key to the text for the cancel button</param>
        /// <returns>True if the action should continue</returns>
        private bool ConfirmNonUndoableAction(string title, string message, string checkbox, string confirm, string cancel)
        {
            MelsaNex.Dialogs.MessageCheckBoxDialog dlg = new MelsaNex.Dialogs.MessageCheckBoxDialog(title, message, checkbox, confirm, cancel);
            dlg.EnglishTitle = MelsaNex.Base.ResourceHelper.GetEnglishResourceValue(GetType().Assembly, title);
            bool? confirmResult = dlg.ShowModalDialog(_controller.GetDialogOwner(), true);
            // The "don't show again" choice is applied whether the user confirmed or cancelled. It
            // is static, so it affects every LayoutControl in the process, and nothing here resets
            // it.
            if (dlg.IsCheckBoxChecked)
            {
                SuppressRemovalConfirmations = true;
            }

            // A dialog closed without a choice returns null and counts as cancel.
            return confirmResult.HasValue && confirmResult.Value;
        }

        /// <summary>
        /// Presents confirmation dialog for the user if page removal impacts the undo history.
        /// </summary>
        /// <returns>True if the user did not object or the undo history would not be impacted; otherwise false on cancel.</returns>
        public bool ConfirmPageRemoval()
        {
            // Bail early if we know we can suppress the dialog.
            if (SuppressRemovalConfirmations ||
                UndoRedoStack == null ||
                !UndoRedoStack.IsEnabled ||
                !PageRemovalInvalidatesUndoStack(PageNumber))
            {
                return true;
            }

            string message = MelsaNex.Controls.Layout.Properties.Resource.Layout_Confirm_Remove_Page_Message
                + System.Environment.NewLine + System.Environment.NewLine + MelsaNex.Controls.Layout.Properties.Resource.Layout_Confirm_Are_You_Sure;

            return ConfirmNonUndoableAction(
                MelsaNex.Controls.Layout.Properties.Resource.Layout_Confirm_Remove_Page_Title,
                message,
                MelsaNex.Controls.Layout.Properties.Resource.Layout_Confirm_Dont_Show_Again,
                MelsaNex.Controls.Layout.Properties.Resource.Layout_Confirm_Yes_Button,
                MelsaNex.Controls.Layout.Properties.Resource.Layout_Confirm_No_Button);
        }

        /// <summary>
        /// Presents a confirmation dialog for the user if the frame removal impacts the undo history.
        /// </summary>
        /// <returns>True if the user did not object or the undo history would not be impacted; otherwise false on cancel.</returns>
        public bool ConfirmFrameRemoval()
        {
            if (SuppressRemovalConfirmations ||
                UndoRedoStack == null ||
                !UndoRedoStack.IsEnabled ||
                FrameRemovalInvalidatesUndoStack(null) == false)
            {
                return true;
            }

            // Both earlier guards have returned by this point unless the stack is non-null and
            // enabled, so this test always picks the history-cleared message.
            string message = UndoRedoStack != null && UndoRedoStack.IsEnabled
                ? MelsaNex.Controls.Layout.Properties.Resource.Layout_Confirm_Remove_Frame_History_Cleared
                : MelsaNex.Controls.Layout.Properties.Resource.Layout_Confirm_Remove_Frame;

            message += System.Environment.NewLine + System.Environment.NewLine + MelsaNex.Controls.Layout.Properties.Resource.Layout_Confirm_Are_You_Sure;

            return ConfirmNonUndoableAction(
                MelsaNex.Controls.Layout.Properties.Resource.Layout_Confirm_Remove_Frame_Title,
                message,
                MelsaNex.Controls.Layout.Properties.Resource.Layout_Confirm_Dont_Show_Again,
                MelsaNex.Controls.Layout.Properties.Resource.Layout_Confirm_Yes_Button,
                MelsaNex.Controls.Layout.Properties.Resource.Layout_Confirm_No_Button);
        }

        private bool HasTextFrameInEditMode()
        {
            bool hasTextFrameInEditMode = false;

            // Null entries are skipped and the loop stops at the first frame in edit mode.
            foreach (var textFrame in GetSelectedTextFrames())
            {
                if (textFrame != null)
                {
                    hasTextFrameInEditMode = textFrame.IsInEditMode;
                    if (hasTextFrameInEditMode)
                    {
                        break;
                    }
                }
            }

            return hasTextFrameInEditMode;
        }

        /// <summary>
        /// Leaves edit mode on the first selected text frame that is in it and returns its host, so
        /// RestoreTextEditing can enter edit mode again. Undo button updates stay off until then.
        /// </summary>
        private DesignerItem DisableTextEditing()
        {
            DesignerItem designerItem = null;

            foreach (var textFrame in GetSelectedTextFrames())
            {
                if (textFrame != null)
                {
                    if (textFrame.IsInEditMode)
                    {
                        if (Controller != null)
                        {
                            Controller.UpdateUndoButtons = false;
                        }
                        designerItem = textFrame.HostingDesignerItem;
                        textFrame.IsInEditMode = false;
                        break;
                    }
                }
            }

            return designerItem;
        }

        /// <summary>
        /// UpdateUndoButtons is turned back on only here, and only when the item's content is a
        /// text frame. A null item does nothing.
        /// </summary>
        private void RestoreTextEditing(ContentControl designerItem)
        {
            ITextFrameControl text = designerItem?.Content as ITextFrameControl;
            if (text != null)
            {
                text.IsInEditMode = true;
                if (Controller != null)
                {
                    Controller.UpdateUndoButtons = true;
                }
            }
        }

        /// <summary>
        /// Gets or sets whether the smart guides are turned on or off. When true, smart guides will be created when
        /// frames are moved; when false, smart guides will be removed. Smart guides are visual indicators that help to
        /// align frames on a page.
        /// </summary>
        public bool EnableSmartGuides
        {
            get
            {
                return null != LayoutPages && LayoutPages.EnableSmartGuides;
            }

            set
            {
                if (null != LayoutPages)
                {
                    bool bNewValue = value;
                    bool bCurrValue = LayoutPages.EnableSmartGuides;
                    // PropertyChanged is raised only on an actual change. With no LayoutPages the
                    // setter does nothing and the getter reports false.
                    if (bNewValue != bCurrValue)
                    {
                        LayoutPages.EnableSmartGuides = value;
                        this.OnPropertyChanged(nameof(EnableSmartGuides));
                    }
                }
            }
        }
    }
}
#pragma warning restore RCS1036 // Remove unnecessary blank line.
