/*
 * Defines the small immutable value types passed from snap providers to SnapEngine and from
 * SnapEngine to the overlay. Vertices and edges carry ground-plane points tagged with their source
 * kind. SnapResult carries the chosen correction, with its default value meaning no snap.
 */
using UnityEngine;

namespace UIOverhaul.Snapping
{
    // A snap target point on the ground plane, tagged with the kind of
    // provider it came from so the overlay can color-code the snap.
    public readonly struct SnapVertex
    {
        /// <summary>
        /// Every provider shown here builds World with Y = 0.
        /// </summary>
        public readonly Vector3 World;
        public readonly SnapProviderKind Kind;
        public SnapVertex(Vector3 world, SnapProviderKind kind) { World = world; Kind = kind; }
    }

    // A snap target segment on the ground plane.
    public readonly struct SnapEdge
    {
        /// <summary>
        /// A and B may be the same point, a case that SnapEngine's projection treats as the point
        /// A.
        /// </summary>
        public readonly Vector3 A;
        public readonly Vector3 B;
        public readonly SnapProviderKind Kind;
        public SnapEdge(Vector3 a, Vector3 b, SnapProviderKind kind) { A = a; B = b; Kind = kind; }
    }

    // Result of a snap solve. `HasSnap == false` means no vertex or edge
    // lay within the screen threshold and the caller keeps its own delta.
    //
    // On HasSnap, `SnappedDelta` is the corrected world delta (Y = 0).
    // `SourcePoint` and `TargetPoint` are the world points involved in
    // the match; `IsVertex` tells whether the target is a vertex or a
    // point on an edge.
    public readonly struct SnapResult
    {
        /// <summary>
        /// HasSnap is only true through the constructor; default(SnapResult) leaves it false with
        /// zeroed fields.
        /// </summary>
        public readonly bool             HasSnap;
        public readonly Vector3          SnappedDelta;  // updated world delta
        public readonly Vector3          SourcePoint;   // world XZ (Y=0)
        public readonly Vector3          TargetPoint;   // world XZ (Y=0)
        /// <summary>
        /// Kind is the target's kind, which decides the overlay color.
        /// </summary>
        public readonly SnapProviderKind Kind;
        // True when target point is a vertex of that kind. False when
        // target point sits MID-EDGE.
        public readonly bool             IsVertex;

        /// <summary>
        /// Every constructed result counts as a snap, so no-snap results must come from None.
        /// </summary>
        public SnapResult(Vector3 delta, Vector3 source, Vector3 target, SnapProviderKind kind, bool isVertex)
        {
            HasSnap      = true;
            SnappedDelta = delta;
            SourcePoint  = source;
            TargetPoint  = target;
            Kind         = kind;
            IsVertex     = isVertex;
        }

        /// <summary>
        /// None is the all-default value, which SnapGuideOverlay.Show treats as a request to hide.
        /// </summary>
        public static SnapResult None => default;
    }
}
