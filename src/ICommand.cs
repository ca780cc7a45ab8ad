// An undoable action, shared by the shell's UIOverhaul.Commands.CommandManager and LandaDex.CommandManager.
public interface ICommand
{
    void Execute();
    void Undo();
}
