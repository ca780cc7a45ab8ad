/*
 * Closes a zone that is being drawn (its outline, mesh and edges) as an undoable step. Undo opens it again
 * for drawing; Redo closes it again.
 */
public class CloseZoneNewICommand : NewICommand
{
    Zone zone;

    public CloseZoneNewICommand(Zone zone)
    {
        this.zone = zone;
    }

    public void Execute()
    {
        zone.CloseZoneWithoutCommand();
    }

    public void Undo()
    {
        zone.OpenZone();
    }

    public void Redo()
    {
        zone.CloseZoneWithoutCommand();
    }
}
