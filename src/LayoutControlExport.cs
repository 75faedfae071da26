namespace TeltaTro.MelsaNex.Controls.Layout
{
    using System;
    using System.Drawing;
    using System.Windows;

    /// <summary>
    /// Class to export the contents of layout controls to image files
    /// </summary>
    public class LayoutControlExport
    {
        /// <summary>
        /// Export the contents of the target layout control to the export window
        /// </summary>
        /// <param name="layoutView">The active layout view (a LayoutControl)</param>
        /// <param name="exportWindow">Window handle to write bitmap data to</param>
        /// <param name="rectUpdate">A rectangle of the bitmap window that has been updated</param>
        /// <param name="resX">Horizontal resolution in pixels/inch</param>
        /// <param name="resY">Vertical resolution in pixels/inch</param>
        /// <returns>Returns true if the layout control was successfully exported, otherwise returns false</returns>
        public static bool Export(ILayoutView layoutView, IntPtr exportWindow, Rectangle rectUpdate, int resX, int resY)
        {
            // A missing or non-LayoutControl view is turned into an ApplicationException so the
            // one catch below reports it as false instead of throwing to the caller.
            bool success = true;
            LayoutControl layoutControl = layoutView as LayoutControl;
            try
            {
                if (layoutControl == null)
                {
                    throw new ApplicationException();
                }

                // Raised before the canvas check, so the notification fires even when there is no
                // current page to export.
                layoutControl.RaiseLayoutPrintingOrExporting();

                // Get the layout design canvas
                LayoutCanvas layoutCanvas = layoutControl.CurrentPageCanvas;
                // With no current page canvas nothing is exported and the method still returns
                // true.
                if (layoutCanvas != null)
                {
                    success = layoutControl.Controller.Export(layoutCanvas, exportWindow, rectUpdate, resX, resY);
                }
            }
            catch (ApplicationException)
            {
                success = false;
            }

            return success;
        }
    }
}
