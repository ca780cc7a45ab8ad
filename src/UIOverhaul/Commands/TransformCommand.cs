/*
 * Holds two arrays of per-target world position, world rotation and local scale; Execute copies
 * the after array onto the transforms and Undo copies the before array. After each copy the
 * safezone collision check is rerun.
 */
using UIOverhaul.Safezone;
using UnityEngine;

namespace UIOverhaul.Commands
{
    /// <summary>
    /// Undoable world-transform snapshot of one or more scene objects.
    /// Rechecks the safezone after applying so the capacity status follows
    /// undo/redo.
    /// </summary>
    public class TransformCommand : ICommand
    {
        /// <summary>
        /// Position and rotation are world space, while scale is local.
        /// </summary>
        public struct Snapshot
        {
            public Transform Target;
            public Vector3 Position;
            public Quaternion Rotation;
            public Vector3 Scale;
        }

        private readonly Snapshot[] _before;
        private readonly Snapshot[] _after;

        public TransformCommand(Snapshot[] before, Snapshot[] after)
        {
            _before = before;
            _after = after;
        }

        public void Execute()
        {
            Apply(_after);
        }

        public void Undo()
        {
            Apply(_before);
        }

        /// <summary>True when both snapshots hold equal transforms (dead click).</summary>
        public bool IsNoOp()
        {
            // Entries are compared index by index, so both arrays must list the same targets in
            // the same order; Unity's Vector3 and Quaternion equality is approximate.
            for (int i = 0; i < _before.Length; i++)
            {
                if (_before[i].Position != _after[i].Position) return false;
                if (_before[i].Rotation != _after[i].Rotation) return false;
                if (_before[i].Scale != _after[i].Scale) return false;
            }
            return true;
        }

        private static void Apply(Snapshot[] snapshots)
        {
            foreach (var s in snapshots)
            {
                // Unity's null check is also true for destroyed targets, so those are skipped.
                if (s.Target == null) continue;
                s.Target.position = s.Position;
                s.Target.rotation = s.Rotation;
                s.Target.localScale = s.Scale;
            }
            // Runs once after every target has been moved, not once per target.
            SafezoneManager.Instance.RecheckCollisions();
        }
    }
}
