/*
 * Wraps a Clipper boolean operation between two zones as an undoable command. Execute runs the
 * operation in SplineBooleanManager, builds a new zone and then removes the main zone, plus the
 * secondary zone when deleteOrigin is true. The manager is reset last. Undo and Redo only delete
 * and restore these same zone objects without recomputing anything, so Execute must have set
 * createdZone before either of them runs.
 */
using Clipper2Lib;
using UnityEngine;
using UnityEngine.SplineMeshTools.Core;


public class SplineBooleanOperationCommand : NewICommand
{
    public Zone mainZone;
    public Zone secondaryZone;
    public ClipType operationType;
    public Zone createdZone;
    bool deleteOrigin;

    public SplineBooleanOperationCommand(Zone mainZone, Zone secondaryZone, ClipType operationType, bool deleteOrigin)
    {
        this.mainZone = mainZone;
        this.secondaryZone = secondaryZone;
        this.operationType = operationType;
        this.deleteOrigin = deleteOrigin;
    }

    public void Execute()
    {
        SingletonMonoBehaviour<SplineBooleanManager>.instance.RunClipperOperation(operationType);
        createdZone = SingletonMonoBehaviour<CreateZoneWithBooleanController>.instance.CreateZoneWithBooleanAndReturn();
        if (deleteOrigin)
        {
            mainZone.DeleteWithoutCommand();
            secondaryZone.DeleteWithoutCommand();
        }
        else
        {
            mainZone.DeleteWithoutCommand();
        }
        SingletonMonoBehaviour<SplineBooleanManager>.instance.Reset();
    }

    public void Undo()
    {
        // Undo resets the manager first, then removes the result before bringing back the zones
        // that Execute deleted.
        SingletonMonoBehaviour<SplineBooleanManager>.instance.Reset();
        createdZone.DeleteWithoutCommand();
        if (deleteOrigin)
        {
            mainZone.Restore();
            secondaryZone.Restore();
        }
        else
        {
            mainZone.Restore();
        }
    }

    public void Redo()
    {
        if (deleteOrigin)
        {
            mainZone.DeleteWithoutCommand();
            secondaryZone.DeleteWithoutCommand();
        }
        else
        {
            mainZone.DeleteWithoutCommand();
        }
        createdZone.Restore();
    }
}
