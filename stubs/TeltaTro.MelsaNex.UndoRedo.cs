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

    /// <summary>Stack of undoable actions, with groups of actions undone together.</summary>
    public class UndoStack : System.IDisposable
    {
        private readonly System.Collections.Generic.Stack<IUndoRedoAction> _undo = new System.Collections.Generic.Stack<IUndoRedoAction>();
        private readonly System.Collections.Generic.Stack<IUndoRedoAction> _redo = new System.Collections.Generic.Stack<IUndoRedoAction>();
        private UndoRedoActionGroup _group;
        private int _groupDepth;

        public UndoStack(object owner) { }

        public bool IsEnabled { get; set; } = true;
        public bool IsActionGroupPending => _group != null;
        public bool CanUndo => _undo.Count > 0;
        public bool CanRedo => _redo.Count > 0;

        public void Push(IUndoRedoAction action)
        {
            if (!IsEnabled || action == null) return;
            if (_group != null) _group.Add(action);
            else { _undo.Push(action); _redo.Clear(); }
        }

        public void BeginActionGroup(string name)
        {
            if (_groupDepth++ == 0) _group = new UndoRedoActionGroup(name);
        }

        public void EndActionGroup()
        {
            if (_groupDepth == 0 || --_groupDepth > 0) return;
            var group = _group;
            _group = null;
            if (group.Actions.Count > 0) Push(group);
        }

        public void CancelActionGroup()
        {
            _group = null;
            _groupDepth = 0;
        }

        /// <summary>Undoes the last action; the action records its own reverse, which goes on the redo stack.</summary>
        public void Undo()
        {
            if (!CanUndo) return;
            var action = _undo.Pop();
            action.Undo();
            _redo.Push(action);
        }

        public void Redo()
        {
            if (!CanRedo) return;
            var action = _redo.Pop();
            action.Undo();
            _undo.Push(action);
        }

        public void Clear() { _undo.Clear(); _redo.Clear(); CancelActionGroup(); }
        public void Dispose() { Clear(); }
    }

    /// <summary>Actions undone together.</summary>
    public class UndoRedoActionGroup : IUndoRedoAction
    {
        public UndoRedoActionGroup(string name) { Name = name; }
        public string Name { get; }
        public System.Collections.Generic.List<IUndoRedoAction> Actions { get; } = new System.Collections.Generic.List<IUndoRedoAction>();
        public void Add(IUndoRedoAction action) { Actions.Add(action); }
        public void Clear() { Actions.Clear(); }

        /// <summary>Undoes the actions last first, then reverses their order so that a second call redoes them.</summary>
        public void Undo()
        {
            for (var i = Actions.Count - 1; i >= 0; i--) Actions[i].Undo();
            Actions.Reverse();
        }
    }
}
