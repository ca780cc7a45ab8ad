/*
 * Records a Ctrl+D copy of one zone or group. DuplicateManager adds the command and then makes the copy, which
 * the source keeps in duplicatedObject; so Execute notes the source's earlier copy, and the first Undo takes the
 * new one. Undo deletes the copy and hands the source its earlier copy back; Redo restores the copy.
 */
public class ZoneDuplicateNewICommand : NewICommand
{
    IDuplicatable source;
    IDuplicatable previousCopy;
    IDuplicatable copy;

    public ZoneDuplicateNewICommand(IDuplicatable source)
    {
        this.source = source;
    }

    public void Execute()
    {
        previousCopy = source.duplicatedObject;
    }

    public void Undo()
    {
        if (copy == null)
        {
            copy = source.duplicatedObject;
        }
        if (copy == null || copy == previousCopy)
        {
            copy = null;
            return;
        }

        copy.deletable.DeleteWithoutCommand();
        source.duplicatedObject = previousCopy;
    }

    public void Redo()
    {
        if (copy == null)
        {
            return;
        }

        copy.deletable.Restore();
        source.duplicatedObject = copy;
    }
}
