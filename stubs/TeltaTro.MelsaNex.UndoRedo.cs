// Stand-in for the host program's undo/redo framework (TeltaTro.MelsaNex.UndoRedo), not the real
// host: only the members the layout library uses, with plain bodies.
namespace TeltaTro.MelsaNex.UndoRedo
{
    /// <summary>An action on the undo/redo stack.</summary>
    public interface IUndoRedoAction
    {
        string Name { get; }
        void Undo();
    }
}
