// A source of snap targets: SnapEngine asks each provider once per drag for its vertices and edges.
using System.Collections.Generic;

namespace UIOverhaul.Snapping
{
    public interface ISnapTargetProvider
    {
        void Collect(HashSet<SceneObject> draggedExclusions, List<SnapVertex> vertices, List<SnapEdge> edges);
    }
}
