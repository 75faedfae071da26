namespace TeltaTro.MelsaNex.Controls.Layout
{
    using TeltaTro.MelsaNex.Controls.Layout.Properties;
    using Microsoft.Win32;
    using System.IO;

    /// <summary>
    /// Class with static methods for managing images in the layout.
    /// </summary>
    public class LayoutImages
    {
        /// <summary>
        /// Create a file dialog for images.
        /// </summary>
        /// <param name="multiselect">Allow multi selection</param>
        /// <returns>The chosen image files if the user clicked OK, otherwise null</returns>
        public static string[] ImageFileDialog(bool multiselect)
        {
            string[] res = null;
            // RestoreDirectory leaves the process current directory unchanged; the last used
            // folder is remembered in ImageFrameControl.ImageDirectory instead.
            var fileDialog = new OpenFileDialog { InitialDirectory = ImageFrameControl.ImageDirectory, Filter = Resource.Layout_Image_File_Dialog_Filter, Multiselect = multiselect, RestoreDirectory = true, Title = Resource.Layout_Image_File_Dialog_Title };
            // ShowDialog returns a nullable bool; cancel or close leaves the result null.
            if (fileDialog.ShowDialog() == true)
            {
                // With multiselect, FileName is the first selected file, and all selections share
                // its folder, so that folder opens next time.
                ImageFrameControl.ImageDirectory = Path.GetDirectoryName(fileDialog.FileName);
                res = fileDialog.FileNames;
            }

            return res;
        }

        /// <summary>
        /// Called when an ImageFrameControl is added to a DesignerItem. Ensures the DesignerItem size accommodates the ImageFrameControl contents.
        /// </summary>
        /// <param name="designerItem">The added DesignerItem</param>
        /// <param name="fileName">The image file path</param>
        public static void ResetImageFrame(DesignerItem designerItem, string fileName)
        {
            // Ensure ActualWidth and ActualHeight are up to date
            designerItem.UpdateLayout();

            // Size the child image frame the same as the newly resized designer item, less the border and headers
            bool sizeToWidth = designerItem.ActualWidth < designerItem.ActualHeight;
            // The image is fitted to the shorter side and the other side follows the aspect ratio.
            // E.g. a 200 x 100 item gives groupLength 100; a 400 x 300 image gives ratio 0.75, so
            // the item becomes 133.3 x 100.
            double groupLength = sizeToWidth ? designerItem.ActualWidth : designerItem.ActualHeight;

            if (designerItem.Content is ImageFrameControl frameControl)
            {
                frameControl.FileName = fileName;

                // The image may not have loaded yet
                if (frameControl.Source != null)
                {
                    // Update the designer item aspect ratio
                    designerItem.AspectRatio = frameControl.SourceHeight / frameControl.SourceWidth;

                    // Resize the designer item to meet the aspect ratio
                    double width;
                    double height;
                    if (sizeToWidth)
                    {
                        width = groupLength;
                        height = groupLength * designerItem.AspectRatio.Value;
                    }
                    else
                    {
                        width = groupLength / designerItem.AspectRatio.Value;
                        height = groupLength;
                    }

                    designerItem.Width = width;
                    designerItem.Height = height;
                    frameControl.Resize(width, height);
                    // Tells listeners of DesignerItemChangedEvent that the item size was changed
                    // in code.
                    var arg = new DesignerCanvasEventArgs(DesignerItem.DesignerItemChangedEvent, designerItem, DesignerCanvasEventType.ItemResized);

                    designerItem.RaiseEvent(arg);
                }
            }
        }

        /// <summary>
        /// Called when a DesignerItem is double-clicked. Presents a user file dialog if the content is an empty ImageFrameControl.
        /// </summary>
        /// <param name="designerItem">The publishing DesignerItem</param>
        public static void HandleImageDoubleClick(DesignerItem designerItem)
        {
            ImageFrameControl frameControl = designerItem?.Content as ImageFrameControl;
            // Only an empty image frame opens the dialog; a frame already showing an image ignores
            // the double-click.
            if (frameControl != null && frameControl.Source == null)
            {
                string[] files = ImageFileDialog(false);

                if (files != null)
                {
                    // The dialog is single-select, so only the first file is used.
                    ResetImageFrame(designerItem, files[0]);
                }
            }
        }
    }
}
