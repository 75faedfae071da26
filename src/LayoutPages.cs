#region Using directives

using System;
using System.Linq;
using TeltaTro.MelsaNex;
using TeltaTro.MelsaNex.Controls;
using TeltaTro.MelsaNex.Controllers;
using TeltaTro.MelsaNex.Controls.Layout;
using TeltaTro.Types;

#endregion
namespace TeltaTro.MelsaNex.Controls.Layout
{
    /// <summary>
    /// Holds pages that all share one size and margins. Controller and LayoutControl can each be
    /// set only once, and AddPage hands them to every new page, so set both before adding pages.
    /// </summary>
    public class LayoutPages : FastObservableCollection<LayoutPage>, IDisposable
    {
        private bool _disposed;
        private ILayoutController _controller;
        private LayoutControl _layoutControl;
        private bool _enableThumbnails = true;
        private bool _enableSmartGuides = true;

        /// <summary>
        /// Thumbnails can be turned off at construction. Smart guides always start enabled.
        /// </summary>
        public LayoutPages(bool bEnableThumbnails = true)
        {
            _enableThumbnails = bEnableThumbnails;
        }

        ~LayoutPages()
        {
            // Finalizer calls Dispose(false)
            Dispose(false);
        }

        // Implement IDisposable.
        // Do not make this method virtual.
        // A derived class should not be able to override this method.
        public void Dispose()
        {
            Dispose(true);
            // This object will be cleaned up by the Dispose method.
            // Therefore, you should call GC.SupressFinalize to
            // take this object off the finalization queue 
            // and prevent finalization code for this object
            // from executing a second time.
            GC.SuppressFinalize(this);
        }

        // Dispose(bool disposing) executes in two distinct scenarios.
        // If disposing equals true, the method has been called directly
        // or indirectly by a user's code. Managed and unmanaged resources
        // can be disposed.
        // If disposing equals false, the method has been called by the 
        // runtime from inside the finalizer and you should not reference 
        // other objects. Only unmanaged resources can be disposed.
        private void Dispose(bool disposing)
        {
            // Check to see if Dispose has already been called.
            if (!this._disposed)
            {
                // If disposing equals true, dispose all managed 
                // and unmanaged resources.
                if (disposing)
                {
                    // Pages are disposed and removed from the end until the collection is empty. A
                    // null entry is removed without being disposed.
                    while (Count > 0)
                    {
                        var p = Items[Count - 1];
                        if (p != null)
                        {
                            p.Dispose();
                        }
                        this.RemoveAt(Count - 1);
                    }
                    _controller = null;
                }
                _disposed = true;
            }
        }

        public ILayoutController Controller
        {
            get { return _controller; }

            set
            {
                if (value == null)
                {
                    throw new ArgumentException("Can't set LayoutPages Controller to null");
                }
                if (value == _controller)
                {
                    return;
                }
                // Setting the same controller again does nothing. Setting a different one after
                // the first throws, so the controller pages were built with never changes.
                if (_controller != null)
                {
                    throw new ArgumentException("Can't change Controller");
                }
                _controller = value;
            }
        }

        public LayoutControl LayoutControl
        {
            get { return _layoutControl; }

            set
            {
                if (value == null)
                {
                    throw new ArgumentException("Can't set LayoutPages LayoutControl to null");
                }
                if (value == _layoutControl)
                {
                    return;
                }
                // The same set-once rule applies as for Controller.
                if (_layoutControl != null)
                {
                    throw new ArgumentException("Can't change LayoutControl");
                }
                _layoutControl = value;
            }
        }
        
        public bool EnableThumbnails
        {
            get { return _enableThumbnails; }

            set
            {
                // An unchanged value returns early, so the pages are not visited.
                if (_enableThumbnails == value)
                {
                    return;
                }

                _enableThumbnails = value;

                // Null pages are skipped. Every other page gets the new thumbnail setting.
                foreach (var layoutPage in this.Where(layoutPage => layoutPage != null))
                {
                    layoutPage.ThumbnailEnabled = _enableThumbnails;
                }
            }
        }
        
        public bool EnableSmartGuides
        {
            get { return _enableSmartGuides; }

            set
            {
                // An unchanged value returns early, so the pages are not visited.
                if (_enableSmartGuides == value)
                {
                    return;
                }
                
                _enableSmartGuides = value;

                foreach (var layoutPage in this.Where(layoutPage => layoutPage != null))
                {
                    layoutPage.SmartGuidesEnabled = _enableSmartGuides;
                }
            }
        }
        
        public void EnhancedRenderingChanged()
        {
            foreach (var layoutPage in this.Where(layoutPage => layoutPage != null))
            {
                layoutPage.EnhancedRenderingChanged();
            }
        }

        public LayoutPage AddPage()
        {
            //First page sets the page size for all future pages.
            LayoutPage layoutPage = new LayoutPage(Controller, LayoutControl, EnableThumbnails) {SmartGuidesEnabled = EnableSmartGuides };
            // The first page keeps the size it was created with. Every later page copies the first
            // page's size and margins, so page 0 decides the size for all pages added after it.
            if (Count > 0)
            {
                double width;
                double height;
                GetPageSize(out width, out height);
                double leftMargin;
                double rightMargin;
                double topMargin;
                double bottomMargin;
                // The out values come back in the order left, top, right, bottom, which is also
                // the order SetLayoutPageSize takes.
                GetPageMargins(out leftMargin, out topMargin, out rightMargin, out bottomMargin);
                layoutPage.SetLayoutPageSize(width, height, leftMargin, topMargin, rightMargin, bottomMargin);
            }
            // The size is set before Add, so the page is already sized when it joins the
            // collection and observers are notified.
            Add(layoutPage);
            return layoutPage;
        }

        private LayoutPage GetLayoutPage(int pageIndex)
        {
            LayoutPage layoutPage = null;
            if (pageIndex>=0 && pageIndex <Count)
            {
                layoutPage = Items[pageIndex];
            }
            return layoutPage;
        }
        
        /// <summary>
        /// With no pages, both values stay 0.
        /// </summary>
        public void GetPageSize(out double width, out double height)
        {
            width = 0;
            height = 0;

            //All LayoutPages will have the same size - just use the first one
            var layoutPage = GetLayoutPage(0);
            if (layoutPage == null)
            {
                return;
            }
            layoutPage.GetPageSize(out width, out height);
        }

        /// <summary>
        /// With no pages, all four margins stay 0.
        /// </summary>
        public void GetPageMargins(out double left, out double top, out double right, out double bottom)
        {
            left = 0;
            top = 0;
            right = 0;
            bottom = 0;

            //All LayoutPages will have the same margins - just use the first one
            var layoutPage = GetLayoutPage(0);
            if (layoutPage == null)
            {
                return;
            }
            layoutPage.GetPageMargins(out left, out top, out right, out bottom);
        }

        public void SetLayoutPageSize(double width, double height, double leftMargin, double topMargin, double rightMargin, double bottomMargin)
        {
            // This resizes only the existing pages. Pages added later still match, because AddPage
            // copies page 0.
            foreach (var layoutPage in this)
            {
                if (layoutPage != null)
                {
                    layoutPage.SetLayoutPageSize(width, height, leftMargin, topMargin, rightMargin, bottomMargin);
                }
            }
        }
        
        /// <summary>
        /// Returns -1 when no page holds the frame. In that case layoutPageIndex is still 0, so
        /// check the return value and not the index. The search stops at the first page that holds
        /// the frame.
        /// </summary>
        public int GetItemNumAndPageIndex(IFrame iFrame, out int layoutPageIndex)
        {
            var itemNum = -1;
            layoutPageIndex = 0;

            foreach (var layoutPage in Items)
            {
                var num = layoutPage.GetItemNum(iFrame);
                if (num != -1)
                {
                    itemNum = num;
                    layoutPageIndex = IndexOf(layoutPage);
                    break;
                }
            }
            return itemNum;
        }
        
        public DesignerItem GetDesignerItemForLegendControl(LegendControl legend, out LayoutCanvas layoutCanvas)
        {
            layoutCanvas = null;
            if (legend == null)
            {
                return null;
            }
            DesignerItem designerItem = null;
            //Find the page that contains the specified legend
            for (var i = 0; designerItem == null && i < Items.Count; i++)
            {
                designerItem = GetDesignerItemForLegendControl(Items[i].LayoutCanvas, legend);
                if (designerItem != null)
                {
                    layoutCanvas = Items[i].LayoutCanvas;
                }
            }

            return designerItem;
        }

        private DesignerItem GetDesignerItemForLegendControl(LayoutCanvas layoutCanvas, LegendControl legend)
        {
            if (layoutCanvas == null || legend == null)
            {
                return null;
            }
            DesignerItem designerItem = null;
            // The foreach casts each child, so every child of the canvas must be a DesignerItem,
            // or an InvalidCastException is thrown.
            foreach (DesignerItem di in layoutCanvas.Children)
            {
                if (di != null)
                {
                    // The match is by reference to the same legend instance.
                    if (di.Content == legend)
                    {
                        return di;
                    }
                }
            }
            return designerItem;
        }

    }
}
