using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using TeltaTro.MelsaNex.Controls;

namespace TeltaTro.MelsaNex.Controls.Layout
{
    /// <summary>
    /// Serves as a view model for the paging control.
    /// Encapsulates all layout pages as well as a page index, and provides command handlers
    /// for adding, removing and navigating pages.
    /// </summary>
    public class LayoutPagesViewModel : ViewModelBase, IDisposable
    {
        #region Event args classes, structures

        /// <summary>
        /// Page indices here are zero-based. PageRemoved copies _bSuppressReapplyPageSettings when
        /// the event is raised, so it is true only for a change raised while RemoveAt is running.
        /// </summary>
        public class PageChangedEventArgs : EventArgs
        {
            /// <summary>
            /// This is -1 when no page had been current yet, because _pageNum starts at 0.
            /// </summary>
            public int OldPageIndex { get; }

            public int NewPageIndex { get; }
            public bool PageRemoved { get; }

            public PageChangedEventArgs(int oldPageIndex, int newPageIndex, bool pageRemoved)
            {
                OldPageIndex = oldPageIndex;
                NewPageIndex = newPageIndex;
                PageRemoved = pageRemoved;
            }
        }

        /// <summary>
        /// A snapshot read from the page being left and pushed onto the page being shown. Being a
        /// struct, it is copied when passed by value to ApplyPageSettings.
        /// </summary>
        public struct PreservedPageSettings
        {
            public double PageScale;
            public double GridSize;
            public bool GridVisible;
            public bool SnapEnabled;
            public bool GuidelinesEnabled;
            public double HorizOffset;
            public double VertOffset;
        }

        #endregion

        #region Private fields

        // WorkspaceCmdIDs.LAYOUT_ADD_PAGE hard wired here.
        private const int M_LAYOUT_ADD_PAGE = 2964;
        // WorkspaceCmdIDs.LAYOUT_REMOVE_PAGE hard wired here.
        private const int M_LAYOUT_REMOVE_PAGE = 2965;

        private LayoutPages _layoutPages;

        // Holds the layout control which contains the layout pages.
        private LayoutControl _layoutControl;

        private LayoutCanvas _pageLayoutCanvas;

        // Used by ReapplyAdornerLayer. 
        // Each layout has a single instance of the LayoutControlController, singe instance of the LayoutControl, multiple instances of a LayoutPage, but only one visible at a time, 
        // and each LayoutPage has its own instance of LayoutCanvas. So we need to record the preserved page settings a little differently (in a struct).
        private bool _bCanReapplyPageSettings = false;
        /// <summary>
        /// RecreateGuidelines also reads GuidelinesEnabled from here, so it holds whatever page was
        /// read last.
        /// </summary>
        private PreservedPageSettings _preservedPageSettings;

        // Similar to above, each page has its own original adorner layer.
        // But we can apply all the adorners to all pages (to preserve layout guidelines)
        // So we can store them at this level.
        private Adorner[] _adorners = null;

        // For when it is handling the changing of a page as a result of a page deletion
        // as opposed to when the user is changing pages.
        private bool _bSuppressReapplyPageSettings = false;

        private bool _disposed;

        #endregion

        #region Constructor and destructor

        /// <summary>
        /// layoutControl may be null, and every use of it is guarded; pages must not be null.
        /// </summary>
        public LayoutPagesViewModel(LayoutPages pages, LayoutControl layoutControl)
        {
            if (pages == null)
            {
                throw new ArgumentNullException(nameof(pages));
            }

            this._layoutPages = pages;
            this._layoutControl = layoutControl;
        }

        /// <summary>
        /// Runs only if Dispose was never called. It only marks the instance disposed and leaves
        /// managed references alone.
        /// </summary>
        ~LayoutPagesViewModel()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    // Unhook the pending Loaded handler so a later load of that canvas does not
                    // call back into a disposed instance.
                    if (_pageLayoutCanvas != null)
                    {
                        _pageLayoutCanvas.Loaded -= this.CanvasLoaded;
                        _pageLayoutCanvas = null;
                    }
                    _layoutControl = null;
                    _layoutPages = null;
                    // The command getters recreate these on next access; with _layoutPages null,
                    // every CanExecute then returns false.
                    _addPageCommand = null;
                    _removePageCommand = null;
                    _firstPageCommand = null;
                    _lastPageCommand = null;
                    _previousPageCommand = null;
                    _nextPageCommand = null;
                }
                _disposed = true;
            }
        }

        #endregion

        /// <summary>
        /// Null pages are skipped. PageCount is 0 after Dispose, so this then does nothing.
        /// </summary>
        public void CleanupFrames()
        {
            // Ask all frames on each page to clean up any bound painter.
            for (int iPage = 0; iPage < PageCount; ++iPage)
            {
                this._layoutPages[iPage]?.CleanupFramesOnPage(this._layoutControl);
            }
        }

        public int PageCount => this._layoutPages?.Count ?? 0;

        /// <summary>
        /// One-based. Values outside 1..PageCount are ignored without notice, so with no pages
        /// every assignment is dropped.
        /// </summary>
        public int PageNumber
        {
            get { return _pageNum; }
            set
            {
                if (value <= PageCount && value > 0)
                {
                    bool bChanged = _pageNum != value;
                    int oldPageIndex = _pageNum - 1;
                    // Skipped on the first selection (_pageNum is 0) or when the old number is
                    // beyond the current count, so nothing is carried over then.
                    if (bChanged && _pageNum <= PageCount && _pageNum > 0)
                    {
                        LayoutPage layoutPageOld = this._layoutPages[_pageNum - 1];
                        LayoutPage layoutPageNew = this._layoutPages[value - 1];

                        if (layoutPageOld?.LayoutCanvas != null)
                        {
                            if (layoutPageNew?.LayoutCanvas != null)
                            {
                                // clear selection on the old canvas
                                if (layoutPageOld.LayoutCanvas.SelectedItems.Count > 0)
                                {
                                    // Selection is cleared before leaving, and the old page's
                                    // thumbnail is refreshed right away to match.
                                    layoutPageOld.LayoutCanvas.ClearDesignerItemSelection(false);
                                    layoutPageOld.UpdateThumbnailNow();
                                }

                                // record the layout guidelines
                                AdornerLayer adornerLayer = AdornerLayer.GetAdornerLayer(layoutPageOld.LayoutCanvas);
                                if (adornerLayer != null)
                                {
                                    // RecreateGuidelines copies these adorners onto other pages.
                                    // They are captured only when both pages have a canvas.
                                    _adorners = adornerLayer.GetAdorners(layoutPageOld.LayoutCanvas);
                                }
                            }
                        }

                        // update the preserved page settings for the new page

                        if (ReadPageSettings(_pageNum - 1, ref _preservedPageSettings))
                        {
                            // Read from the old page into the field, then written to the new page.
                            // ApplyPageSettings does nothing while a removal is running, but the
                            // field is still refreshed.
                            ApplyPageSettings(value - 1, _preservedPageSettings);
                        }
                    }


                    // Assigned only after the transfer, because ReadPageSettings must still see
                    // the old page. Assigned before the notifications, so handlers read the new
                    // value.
                    _pageNum = value;

                    if (bChanged)
                    {
                        // PageIndex is derived from PageNumber, so both are announced.
                        OnPropertyChanged("PageIndex");
                        OnPropertyChanged("PageNumber");
                        OnPageChanged(oldPageIndex, _pageNum - 1);
                    }
                }
            }
        }

        // Reapply adorner layer as a result of a page deletion or page removal 
        // or loading a new qwp workspace or opening the composer and switching pages.
        public void ReapplyAdornerLayer()
        {
            // _bCanReapplyPageSettings is set only by a successful ReadPageSettings, so nothing is
            // reapplied before a page switch has captured settings.
            if (_bCanReapplyPageSettings && this._layoutPages != null && PageNumber <= _layoutPages.Count)
            {
                LayoutCanvas layoutCanvas = _layoutPages[PageNumber - 1]?.LayoutCanvas;

                if (layoutCanvas != null && this._adorners != null)
                {
                    // Recreate now if the canvas already has an adorner layer; otherwise
                    // recreation waits for Loaded.
                    if (AdornerLayer.GetAdornerLayer(layoutCanvas) != null)
                    {
                        RecreateGuidelines(layoutCanvas);
                        return;
                    }

                    // Keep in mind, each page has its own layoutcanvas, only one is visible at a time (because their viewers are parented to the same scrollviewer).
                    // and each page has its own adorner layer.
                    // If the canvas has no adorner layer yet, the guidelines are recreated once it is loaded,
                    // and only the most recently requested canvas waits for that.
                    if (_pageLayoutCanvas != null)
                    {
                        // Only one canvas may wait at a time. The earlier one is unhooked so it
                        // does not recreate guidelines when it loads.
                        _pageLayoutCanvas.Loaded -= this.CanvasLoaded;
                    }

                    _pageLayoutCanvas = layoutCanvas;
                    _pageLayoutCanvas.Loaded += this.CanvasLoaded;
                }
            }
        }

        private void CanvasLoaded(object sender, RoutedEventArgs e)
        {
            LayoutCanvas layoutCanvas = sender as LayoutCanvas;
            if (layoutCanvas != null)
            {
                // One-shot: unhooked first so a later reload does not recreate the guidelines
                // again.
                layoutCanvas.Loaded -= this.CanvasLoaded;
                RecreateGuidelines(layoutCanvas);
                _pageLayoutCanvas = null;
            }
        }

        /// <summary>
        /// Replaces the canvas's guidelines with the stored adorners, then shows or hides them
        /// according to the preserved GuidelinesEnabled.
        /// </summary>
        private void RecreateGuidelines(LayoutCanvas layoutCanvas)
        {
            if (layoutCanvas != null)
            {
                // Suppress adornerlayer changed events while editing
                // or deleting, otherwise it gets into infinite loop because of the 
                // changes in adorner layer count
                layoutCanvas.SuppressGuidelineEvents = true;

                // Remove any existing guidelines
                var removeAllGuideLinesCommand = layoutCanvas.RemoveAllGuideLinesCommand;
                if (removeAllGuideLinesCommand != null && removeAllGuideLinesCommand.CanExecute(null))
                {
                    removeAllGuideLinesCommand.Execute(null);
                }
                if (this._adorners != null)
                {
                    // Apply all guidelines from each page
                    foreach (Adorner adorner in this._adorners)
                    {
                        layoutCanvas.RecreateGuideline(adorner);
                    }
                }
                var showOrHideGuideLinesCommand = layoutCanvas.ShowOrHideGuideLinesCommand;
                // Visibility comes from the last settings read, not from the canvas being changed.
                if (showOrHideGuideLinesCommand != null && showOrHideGuideLinesCommand.CanExecute(this._preservedPageSettings.GuidelinesEnabled))
                {
                    showOrHideGuideLinesCommand.Execute(this._preservedPageSettings.GuidelinesEnabled);
                }

                layoutCanvas.SuppressGuidelineEvents = false;
            }
        }

        /// <summary>
        /// Returns false and leaves settings untouched when the index is out of range or the page
        /// has no canvas. Scroll offsets fall back to 0 without a scroll viewer. GuidelinesEnabled
        /// keeps its previous value when the canvas has no adorner layer yet.
        /// </summary>
        private bool ReadPageSettings(int pageIndex, ref PreservedPageSettings settings)
        {
            bool bReadSuccessful = false;
            if (this._layoutPages != null && pageIndex >= 0 && pageIndex < this._layoutPages.Count)
            {
                LayoutPage layoutPage = this._layoutPages[pageIndex];
                LayoutCanvas layoutCanvas = layoutPage?.LayoutCanvas;
                if(layoutCanvas != null)
                {
                    // Most of these values are properties on the canvas
                    // that get serialized with the layout.
                    settings.GridVisible = layoutCanvas.GridDisplay;
                    settings.SnapEnabled = layoutCanvas.SnapToGridEnabled;
                    settings.GridSize = layoutCanvas.GridSize;
                    settings.PageScale = layoutCanvas.Scale;

                    // The scrollviewer is not part of the layout itself
                    // but is in essence something we need to be aware of.
                    if (layoutPage.LayoutScrollViewer != null)
                    {
                        settings.HorizOffset = layoutPage.LayoutScrollViewer.HorizontalOffset;
                        settings.VertOffset = layoutPage.LayoutScrollViewer.VerticalOffset;
                    }
                    else
                    {
                        settings.HorizOffset = settings.VertOffset = 0;
                    }


                    // Because of the way guidelines are created and destroyed,
                    // to get what is displayed we need to do some querying.
                    if (AdornerLayer.GetAdornerLayer(layoutCanvas) != null)
                    {
                        settings.GuidelinesEnabled = layoutCanvas.GuidelinesAreVisible;
                    }
                    bReadSuccessful = true;

                    // This is where we decide if it is worth trying
                    // to actually restore all the selected settings 
                    // after a new page is added.
                    _bCanReapplyPageSettings = true;
                }
            }
            return bReadSuccessful;
        }

        /// <summary>
        /// Returns false without changes while a page is being removed, so the page that becomes
        /// current then keeps its own settings. GuidelinesEnabled is not applied here;
        /// RecreateGuidelines handles it.
        /// </summary>
        private bool ApplyPageSettings(int pageIndex, PreservedPageSettings settings)
        {
            if (_bSuppressReapplyPageSettings)
            {
                return false;
            }

            bool bSuccessful = false;
            if (this._layoutPages != null && pageIndex >= 0 && pageIndex < this._layoutPages.Count)
            {
                LayoutPage layoutPage = this._layoutPages[pageIndex];
                LayoutCanvas layoutCanvas = layoutPage?.LayoutCanvas;

                if (layoutCanvas != null)
                {
                    // Most of these values are properties on the canvas
                    // that get serialized with the layout.
                    layoutCanvas.GridDisplay = settings.GridVisible;
                    layoutCanvas.SnapToGridEnabled = settings.SnapEnabled;
                    layoutCanvas.GridSize = settings.GridSize;
                    layoutCanvas.Scale = settings.PageScale;

                    // The scrollviewer is not part of the layout itself
                    // but is in essence something we need to be aware of.
                    if (layoutPage.LayoutScrollViewer != null)
                    {
                        layoutPage.LayoutScrollViewer.ScrollToHorizontalOffset(settings.HorizOffset);
                        layoutPage.LayoutScrollViewer.ScrollToVerticalOffset(settings.VertOffset);
                    }
                    bSuccessful = true;
                }
            }
            return bSuccessful;
        }

        /// <summary>
        /// Only adds pages through ExecuteAddPage; a count already at or above numPages is left
        /// alone.
        /// </summary>
        public void EnsureThisManyPages(int numPages)
        {
            while (this.PageCount < numPages)
            {
                ExecuteAddPage(null);
            }
        }

        /// <summary>
        /// Zero-based view of PageNumber; reads -1 before any page is selected. Out-of-range values
        /// are ignored.
        /// </summary>
        public int PageIndex
        {
            get { return PageNumber - 1; }
            set
            {
                if (value < PageCount && value >= 0)
                {
                    PageNumber = value + 1;
                }
            }
        }

        public event EventHandler<PageChangedEventArgs> PageChanged;

        // Event-invoking method.
        internal virtual void OnPageChanged(int oldPageIndex, int newPageIndex)
        {
            // Copied to a local so a handler that unsubscribes between the check and the call
            // cannot leave a null delegate.
            EventHandler<PageChangedEventArgs> handler = PageChanged;

            // Event will be null if there are no subscribers
            if (handler != null)
            {
                // Use the () operator to raise the event.
                handler(this, new PageChangedEventArgs(oldPageIndex, newPageIndex, _bSuppressReapplyPageSettings));
            }
        }

        #region Command handlers

        #region AddPageCommand

        /// <summary>
        /// Adds a new page to the layout.
        /// </summary>
        public ICommand AddPageCommand => _addPageCommand ?? (_addPageCommand = new RelayCommand(ExecuteAddPage, CanExecuteAddPage));

        private void ExecuteAddPage(object o)
        {
            if (this._layoutPages == null)
            {
                return;
            }

            var page = _layoutPages.AddPage();
            if (_layoutControl != null && page != null)
            {
                _layoutControl.PageAdded();
            }

            // PageAdded is signalled only when AddPage returns a page, but PageCount is announced
            // and guidelines are reapplied either way.
            OnPropertyChanged("PageCount");

            // Reapply the guidelines to the current page.
            ReapplyAdornerLayer();
        }

        private bool CanExecuteAddPage(object o)
        {
            // The license check applies only when a controller is present; without one, adding
            // depends only on having pages.
            if (_layoutControl?.Controller != null && !_layoutControl.Controller.IsCommandLicensed(M_LAYOUT_ADD_PAGE))
            {
                return false;
            }
            var isOk = this._layoutPages != null;
            return isOk;
        }

        #endregion

        #region RemovePageCommand

        /// <summary>
        /// Removes the current page and selects another.
        /// </summary>
        public ICommand RemovePageCommand => _removePageCommand ?? (_removePageCommand = new RelayCommand(ExecuteRemovePage, CanExecuteRemovePage));

        private void ExecuteRemovePage(object o)
        {
            if (this._layoutPages == null || this._layoutControl == null)
            {
                return;
            }

            if (_layoutControl.IsPageRemovalInteractive && !_layoutControl.ConfirmPageRemoval())
            {
                return;
            }

            try
            {
                // o is the zero-based index of the page to remove. Convert.ToInt32 turns null into
                // 0. Values that cannot convert land in the catch blocks below, after the user has
                // already confirmed.
                int iPageToRemove = Convert.ToInt32(o);
                // Asked before removal while the page still exists; it takes the one-based page
                // number.
                bool bClearUndoRedoStack = _layoutControl.PageRemovalInvalidatesUndoStack(iPageToRemove + 1);

                // This gives the page removal process a chance to save the page's prefernces (for example)
                // and allows further processing without the page existing because another page becomes active.
                if (iPageToRemove == PageIndex)
                {
                    // The current page is left before removal: the last page falls back to the
                    // previous one, any other to the next. With 3 pages, removing index 2 selects
                    // index 1, and removing index 0 also selects index 1. This switch runs before
                    // the suppress flag is set, so the page shown next receives the removed page's
                    // settings and guidelines.
                    if (iPageToRemove + 1 == this.PageCount)
                    {
                        this.PageIndex = iPageToRemove - 1;
                    }
                    else
                    {
                        this.PageIndex = iPageToRemove + 1;
                    }
                }

                // Kept so the page can be disposed after it leaves the collection.
                LayoutPage layoutPage = _layoutPages[iPageToRemove];
                // Any page change that RemoveAt triggers then skips ApplyPageSettings and reports
                // PageRemoved as true.
                _bSuppressReapplyPageSettings = true;
                _layoutPages.RemoveAt(iPageToRemove);
                _bSuppressReapplyPageSettings = false;

                // The layoutPage is removed for us by the visual tree.
                // Calling the dispose method clears all lists and breaks the visual tree connections.
                if (layoutPage != null)
                    layoutPage.Dispose();

                OnPropertyChanged("PageCount");

                if (bClearUndoRedoStack)
                {
                    // Cleared only when the control reported before removal that this removal
                    // invalidates it. The undo/redo enabled state is refreshed afterwards.
                    _layoutControl.UndoRedoStack?.Clear();
                    _layoutControl.Controller?.UpdateUndoRedoEnabledState();
                }
            }
            catch (FormatException)
            {
            }
            catch (InvalidCastException)
            {
            }
            catch (OverflowException)
            {
            }
        }

        private bool CanExecuteRemovePage(object o)
        {
            if (_layoutControl?.Controller != null && !_layoutControl.Controller.IsCommandLicensed(M_LAYOUT_REMOVE_PAGE))
            {
                return false;
            }
            // At least one page must always remain.
            bool isOk = (this._layoutPages != null) && (this._layoutPages.Count > 1);
            return isOk;
        }
        #endregion

        #region FirstPageCommand

        /// <summary>
        /// Sets the current page to the first page
        /// </summary>
        public ICommand FirstPageCommand => _firstPageCommand ?? (_firstPageCommand = new RelayCommand(ExecuteFirstPage, CanExecuteFirstPage));

        private void ExecuteFirstPage(object o)
        {
            if (this._layoutPages == null)
            {
                return;
            }

            // The setter ignores this when there are no pages.
            this.PageNumber = 1;

            if (_layoutControl != null)
            {
                _layoutControl.SetFocusToContent();
            }
        }

        private bool CanExecuteFirstPage(object o)
        {
            return ((this._layoutPages != null) && (this.PageNumber > 1));
        }
        #endregion

        #region LastPageCommand

        /// <summary>
        /// Sets the current page to the last page
        /// </summary>
        public ICommand LastPageCommand => _lastPageCommand ?? (_lastPageCommand = new RelayCommand(ExecuteLastPage, CanExecuteLastPage));

        private void ExecuteLastPage(object o)
        {
            if (this._layoutPages == null)
            {
                return;
            }

            // With no pages, PageCount is 0 and the setter ignores it.
            this.PageNumber = this.PageCount;

            if (_layoutControl != null)
            {
                _layoutControl.SetFocusToContent();
            }
        }

        private bool CanExecuteLastPage(object o)
        {
            return ((this._layoutPages != null) && (this.PageNumber < this.PageCount));
        }

        #endregion

        #region PreviousPageCommand

        /// <summary>
        /// Sets the current page to the page before the current page
        /// </summary>
        public ICommand PreviousPageCommand => _previousPageCommand ?? (_previousPageCommand = new RelayCommand(ExecutePreviousPage, CanExecutePreviousPage));

        private void ExecutePreviousPage(object o)
        {
            // Repeats the CanExecute test because Execute can be called without it.
            if (this._layoutPages == null || this.PageNumber <= 1)
            {
                return;
            }

            PageNumber -= 1;

            if (_layoutControl != null)
            {
                _layoutControl.SetFocusToContent();
            }
        }

        private bool CanExecutePreviousPage(object o)
        {
            return ((this._layoutPages != null) && (this.PageNumber > 1));
        }

        #endregion

        #region NextPageCommand

        /// <summary>
        /// Sets the current page to the page after the current page
        /// </summary>
        public ICommand NextPageCommand => _nextPageCommand ?? (_nextPageCommand = new RelayCommand(ExecuteNextPage, CanExecuteNextPage));

        private void ExecuteNextPage(object o)
        {
            if (this._layoutPages == null || this.PageNumber >= this.PageCount)
            {
                return;
            }

            this.PageNumber += 1;

            if (_layoutControl != null)
            {
                _layoutControl.SetFocusToContent();
            }
        }

        private bool CanExecuteNextPage(object o)
        {
            return ((this._layoutPages != null) && (this.PageNumber < this.PageCount));
        }
        #endregion

        #endregion

        #region Command Fields

        /// <summary>
        /// 0 means no page is selected yet; valid values are 1..PageCount.
        /// </summary>
        private int _pageNum;
        private RelayCommand _addPageCommand;
        private RelayCommand _removePageCommand;
        private RelayCommand _firstPageCommand;
        private RelayCommand _lastPageCommand;
        private RelayCommand _previousPageCommand;
        private RelayCommand _nextPageCommand;

        #endregion
    }
}
