namespace TeltaTro.MelsaNex.Controls.Layout
{
    using System;
    using System.Drawing;
    using System.Printing;
    using System.Windows;
    using TeltaTro.MelsaNex.Controls;
    using WPFPrintDialog = System.Windows.Controls.PrintDialog;

    /// <summary>
    /// Class for printing the contents of a layout control
    /// </summary>
    public class LayoutControlPrint
    {
        /// <summary>
        /// Print the contents of the target layout control to the print window
        /// </summary>
        /// <param name="layoutView">Active layout view (a LayoutControl)</param>
        /// <param name="layoutPageIndex">Index of the layout page to print</param>
        /// <param name="printWindow">Window handle to write bitmap data to</param>
        /// <param name="rectUpdate">A rectangle of the bitmap window that has been updated</param>
        /// <param name="resX">Horizontal resolution in pixels/inch</param>
        /// <param name="resY">Vertical resolution in pixels/inch</param>
        /// <returns>Returns true if the layout control was successfully printed, otherwise returns false</returns>
        public static bool Print(ILayoutView layoutView, int layoutPageIndex, IntPtr printWindow, Rectangle rectUpdate, int resX, int resY)
        {
            bool success = true;
            LayoutControl layoutControl = layoutView as LayoutControl;
            try
            {
                if (layoutControl == null)
                {
                    // A missing or non-LayoutControl view is reported as false through the catch
                    // below, the same as in export.
                    throw new ApplicationException();
                }

                // Get the layout design canvas
                LayoutCanvas layoutCanvas = layoutView.GetLayoutCanvasForPage(layoutPageIndex);
                // The requested page, not the current one, is printed; with no canvas for that
                // index nothing is printed and true is returned.
                if (layoutCanvas != null)
                {
                    // Unlike export, the notification is raised only when there is a page canvas
                    // to print.
                    layoutControl.RaiseLayoutPrintingOrExporting();
                    success = layoutControl.Controller.Print(layoutCanvas, printWindow, rectUpdate, resX, resY);
                }
            }
            catch (ApplicationException)
            {
                success = false;
            }
            catch (PrintSystemException)
            {
                // Cannot print a layout because there are no suitable printers installed
                success = false;
            }

            return success;
        }
    }
}
