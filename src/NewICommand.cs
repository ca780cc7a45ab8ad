// An undoable step of the scene editor. NewCommandManager.AddCommand runs Execute once and records the
// command; its undo and redo call Undo and Redo (Redo, not Execute, replays a step).
public interface NewICommand
{
    void Execute();
    void Undo();
    void Redo();
}
