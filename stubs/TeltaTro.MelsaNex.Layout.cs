// Stand-in for the host program's layout menus (TeltaTro.MelsaNex.Layout), not the real host: the
// context menus that the host builds for the layout window; none until the host sets them.
using System.Windows.Controls;

namespace TeltaTro.MelsaNex.Layout
{
    public static class LayoutContextMenus
    {
        public static ContextMenu FrameContextMenu { get; set; }
        public static ContextMenu CanvasContextMenu { get; set; }
        public static ContextMenu ThumbnailContextMenu { get; set; }
    }
}
