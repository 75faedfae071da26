namespace TeltaTro.MelsaNex.Controls.Layout
{
    /// <summary>
    /// Drag source enumeration for dragging into the layout window
    /// </summary>
    public enum LayoutDragSource
    {
        /// <summary>
        /// Unsupported drag source.
        /// </summary>
        NotSupported = -1,

        /// <summary>
        /// TeltaTro Pro Window Workspace
        /// </summary>
        TeltaTroWindowWorkspace = 0,

        /// <summary>
        /// Table list (Tables Pane).
        /// </summary>
        TableList = 1,

        /// <summary>
        /// Layers Pane (Map Layer Control)
        /// </summary>
        LayerControl = 2,

        /// <summary>
        /// TeltaTro Pro Window Workspace in its ANSI clipboard format.
        /// </summary>
        MapWindowAnsi = 3
    }
}
