// Something the user can delete as an undoable step (Delete), delete from inside a command
// (DeleteWithoutCommand) and bring back on undo (Restore).
public interface IDeletable
{
    void Delete();
    void DeleteWithoutCommand();
    void Restore();
}
