/*
 * Records a zone PredefinedZoneCreator built from an area (square, triangle, polygon, circle). The zone is
 * complete and listed when the command is added, so Execute has nothing left to do; Undo deletes it with its
 * list button and Redo restores both.
 */
public class PredefinedZoneCreationCommand : NewICommand
{
    Zone createdZone;

    public PredefinedZoneCreationCommand(Zone createdZone)
    {
        this.createdZone = createdZone;
    }

    public void Execute()
    {
        // PredefinedZoneCreator built, closed and listed the zone before adding this command.
    }

    public void Undo()
    {
        createdZone.zoneButton.DeleteWithoutCommand();
    }

    public void Redo()
    {
        createdZone.zoneButton.Restore();
    }
}
