/*
 * Reverts a layout item's frame or symbol properties to a stored snapshot and keeps the values it
 * replaced, so each Undo call swaps the two states and the next call acts as redo. Items with
 * stored symbol properties are moved to the stored X1, Y1 and then updated from their current to
 * the stored symbol values; other items get the whole frame property set back.
 */
using TeltaTro.MelsaNex.UndoRedo;

namespace TeltaTro.MelsaNex.Controls.Layout.UndoRedo
{
    // This class is used for Undo/Redo Actions on DesignerItems that are not Undo/Redoable themselves.
    public class DesignerItemUndoRedoFrameProperties : IUndoRedoAction
    {
        private readonly ILayoutView _layoutView;
        private readonly int _itemIndex;
        private readonly int _pageIndex;
        private LayoutFrameProperties _layoutFrameProperties;
        private SymbolProperties _symbolProperties;

        public DesignerItemUndoRedoFrameProperties(ILayoutView layoutView, int itemIndex, int pageIndex, LayoutFrameProperties layoutFrameProperties, SymbolProperties symbolProperties, string actionName)
        {
            _layoutView = layoutView;
            _itemIndex = itemIndex;
            _pageIndex = pageIndex;
            _layoutFrameProperties = layoutFrameProperties;
            _symbolProperties = symbolProperties;
            Name = actionName;
        }

        private void UndoLayoutFrameProperties()
        {
            if (_layoutView == null)
                return;

            // Get current properties for 'Redo'
            _layoutView.GetItemProperties(_itemIndex, _pageIndex, out var properties);
            // Both current values are read before anything is applied, since they become the
            // snapshot for the next call.
            _layoutView.GetItemSymbolProperties(_itemIndex, _pageIndex, out var symbolProperties);

            // Snap to grid is turned off while applying so the stored coordinates are restored
            // exactly, and switched back on only if it was on; a missing canvas leaves the flag
            // false and skips both steps.
            var snapToGridState = false;
            var layoutCanvas = _layoutView.GetLayoutCanvasForPage(_pageIndex);
            if (layoutCanvas != null)
            {
                snapToGridState = layoutCanvas.SnapToGridEnabled;
                if (snapToGridState)
                    layoutCanvas.SnapToGridEnabled = false;
            }

            if (_symbolProperties != null)
            {
                _layoutView.SetItemPosition(_itemIndex, _pageIndex, _layoutFrameProperties.X1, _layoutFrameProperties.Y1);
                _layoutView.UpdateSymbolItem(_itemIndex, _pageIndex, symbolProperties, _symbolProperties, _layoutFrameProperties.Name, _layoutFrameProperties.CenterX, _layoutFrameProperties.CenterY, false);
            }
            else
            {
                _layoutView.SetItemProperties(_itemIndex, _pageIndex, _layoutFrameProperties, false);
            }

            if (snapToGridState)
                layoutCanvas.SnapToGridEnabled = true;

            // Restore page index back
            if (_layoutView.PageIndex != _pageIndex)
                _layoutView.SetCurrentPage(_pageIndex + 1);

            // Update local properties for 'Redo'
            _layoutFrameProperties = properties;
            // The symbol snapshot is cloned, while the frame properties are kept as returned; a
            // null result makes the next call take the SetItemProperties branch.
            _symbolProperties = symbolProperties?.Clone() as SymbolProperties;
        }

        #region IUndoRedoAction Members

        public string Name { get; }

        public void Undo()
        {
            UndoLayoutFrameProperties();
        }

        #endregion
    }
}
