/*
 * Records one add, delete or change of a layout item so it can be reversed, keeping the item's
 * serialized state in a blob produced by the view's controller. Undo applies the recorded
 * operation in reverse and then flips the stored action, so a second call reverses the first;
 * Change instead swaps the stored and current states. Restoring goes through DeserializeItem,
 * which suspends the view's undo stack so the restore is not recorded as a new action.
 */
using System;
using TeltaTro.MelsaNex.UndoRedo;
using TeltaTro.MelsaNex.Interop;

namespace TeltaTro.MelsaNex.Controls.Layout.UndoRedo
{
    // This class is used for Undo/Redo Actions on DesignerItems that are not Undo/Redoable themselves.
    public class DesignerItemUndoRedoAction : IUndoRedoAction
    {
        private const int NewFrameCommandId = 2914;
        private UndoAction _undoAction;
        private readonly int _itemIndex;
        private readonly ILayoutView _layoutView;
        private readonly int _pageIndex;
        /// <summary>
        /// Serialized snapshot of the item; an FHandle of UIntPtr.Zero means it holds nothing,
        /// which DeserializeItem treats as nothing to restore.
        /// </summary>
        private readonly LayoutFramesBlobWrapper _blob = new LayoutFramesBlobWrapper();

        public DesignerItemUndoRedoAction(ILayoutView layoutView, int itemIndex, int pageIndex, UndoAction undoAction, string name)
        {
            _undoAction = undoAction;
            _layoutView = layoutView;
            _pageIndex = pageIndex;
            _itemIndex = itemIndex;
            Name = name;

            // Delete and Change capture the item's state at construction, since Undo must rebuild
            // it from that; for Add the snapshot is taken only when Undo removes the item.
            if (undoAction == UndoAction.Delete || undoAction == UndoAction.Change)
                SerializeItem();
        }

        #region IUndoRedoAction Members

        public string Name { get; }

        public void Undo()
        {
            if (_layoutView == null)
                return;

            var controller = _layoutView.Controller;
            // When a controller exists but the command with this id is not licensed, nothing is
            // done; a null controller does not stop the undo.
            if (controller != null && !controller.IsCommandLicensed(NewFrameCommandId))
                return; // Can't undo a series of actions that should not have been performed

            // Restore page index back
            if (_layoutView.PageIndex != _pageIndex)
                _layoutView.SetCurrentPage(_pageIndex + 1);

            switch (_undoAction)
            {
                // Snapshot before removal so the next call can re-add the item, then flip to
                // Delete so that call takes the restore branch.
                case UndoAction.Add:
                    SerializeItem();
                    _layoutView.RemoveItem(_itemIndex, _pageIndex, true);
                    _undoAction = UndoAction.Delete;
                    break;
                case UndoAction.Delete:
                    DeserializeItem(_blob);
                    _undoAction = UndoAction.Add;
                    break;
                case UndoAction.Change:
                    // The clone keeps the earlier state while SerializeItem overwrites _blob with
                    // the current one, so the two states are swapped and the next call reverses
                    // this one; the selection flag is read before removal and reapplied to the
                    // rebuilt item.
                    var newItem = _blob?.Clone() as LayoutFramesBlobWrapper;
                    if (newItem != null)
                    {
                        SerializeItem();
                        //hold the selection
                        _layoutView.GetItemIsSelected(_itemIndex, _pageIndex, out var selected);
                        _layoutView.RemoveItem(_itemIndex, _pageIndex, true);
                        DeserializeItem(newItem);
                        //reset the selection
                        _layoutView.SetItemIsSelected(_itemIndex, _pageIndex, selected);
                        newItem.Free(newItem.FHandle);
                        newItem.FHandle = UIntPtr.Zero;
                    }
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        public enum UndoAction
        {
            Add,
            Delete,
            Change
        }

        #endregion

        private void SerializeItem()
        {
            _layoutView?.Controller?.CreateLayoutFramesBlob(_itemIndex, _pageIndex, _blob);
        }

        private void DeserializeItem(LayoutFramesBlobWrapper blob)
        {
            if (blob == null || blob.FHandle == UIntPtr.Zero)
                return;

            var controller = _layoutView?.Controller;
            if (controller == null || _layoutView.UndoRedoStack == null)
                return;

            // The previous enabled flag is kept and put back rather than forcing true, so a stack
            // that was already off stays off.
            var undoStackState = _layoutView.UndoRedoStack.IsEnabled;
            _layoutView.UndoRedoStack.IsEnabled = false; // We don't need to track Undo/Redo for this deserialization

            var success = controller.DeserializeLayoutFramesBlob(blob);

            // Restore undo stack state
            _layoutView.UndoRedoStack.IsEnabled = undoStackState;

            // The handle is released and zeroed only on success; a failed blob keeps its handle
            // and can still be restored later.
            if (success)
            {
                blob.Free(blob.FHandle);
                blob.FHandle = UIntPtr.Zero;
            }
        }
    }
}
