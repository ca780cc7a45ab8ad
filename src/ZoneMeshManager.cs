// Builds the filled ground mesh of a closed zone (ZoneMesh, a child of the zone) from its spline outline:
// curved segments are sampled, the outline is ear-clipped on the ground plane, and both faces are kept, so
// ZoneMesh.CalculateMeshArea halves the triangle sum.
using System.Collections.Generic;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Splines;

/// <summary>
/// Both CreateMesh overloads and UpdateMesh go through BuildMesh and then AssignMesh. A zone's mesh
/// object is made once and rebuilt from then on.
/// </summary>
public class ZoneMeshManager : SingletonMonoBehaviour<ZoneMeshManager>
{
    [SerializeField] private GameObject zoneMeshPrefab;
    /// <summary>
    /// With 12, a closed four-knot spline with one bent segment gives 3 + 12 = 15 outline points.
    /// </summary>
    public int samplesPerCurvedSegment = 12;
    public Color defaultColor = Color.white;
    public Color selectedColor = new Color(0.8f, 0.9f, 1f, 1f);

    /// <summary>
    /// A zone keeps its ZoneMesh after the first call. Later calls reactivate it and rebuild it
    /// from the current spline.
    /// </summary>
    public void CreateMesh(Zone zone)
    {
        if (zone.zoneMesh == null)
        {
            zone.zoneMesh = SpawnMesh(zone.transform);
            zone.zoneMesh.assignedZone = zone;
        }

        zone.zoneMesh.gameObject.SetActive(true);
        UpdateMesh(zone.zoneMesh);
    }

    // A mesh for a spline that belongs to no zone (the boolean operation's output), under the given object.
    public void CreateMesh(SplineContainer container, SplineExtrude extrude, GameObject parent)
    {
        // The outline tube is rebuilt first, so it matches the spline the fill is made from. A
        // null extrude is allowed.
        if (extrude != null)
        {
            extrude.Rebuild();
        }

        // The mesh object is not linked to any zone, so UpdateMesh cannot be used on it
        // afterwards.
        ZoneMesh zoneMesh = SpawnMesh(parent.transform);
        AssignMesh(zoneMesh, BuildMesh(container.Spline));
    }

    /// <summary>
    /// Needs assignedZone, which only the zone overload of CreateMesh sets.
    /// </summary>
    public void UpdateMesh(ZoneMesh zoneMesh)
    {
        AssignMesh(zoneMesh, BuildMesh(zoneMesh.assignedZone.zoneSplineContainer.Spline));
    }

    /// <summary>
    /// The filter and the collider share one mesh instance, so clicks hit exactly the filled shape,
    /// and the area is taken from that same mesh.
    /// </summary>
    private void AssignMesh(ZoneMesh zoneMesh, Mesh mesh)
    {
        zoneMesh.meshFilter.sharedMesh = mesh;
        zoneMesh.meshCollider.sharedMesh = mesh;
        zoneMesh.CalculateMeshArea(mesh);
    }

    private ZoneMesh SpawnMesh(Transform parent)
    {
        GameObject meshObject;
        if (zoneMeshPrefab != null)
        {
            meshObject = Instantiate(zoneMeshPrefab, parent);
        }
        else
        {
            meshObject = new GameObject("ZoneMesh");
            meshObject.transform.SetParent(parent, false);
            meshObject.AddComponent<MeshFilter>();
            // The material must be there before ZoneMesh.Awake takes its instance.
            meshObject.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Universal Render Pipeline/Lit"));
            meshObject.AddComponent<MeshCollider>();
            ZoneMesh built = meshObject.AddComponent<ZoneMesh>();
            built.defaultColor = defaultColor;
            built.selectedColor = selectedColor;
            built.lineRenderer1 = CreateSnapLine(meshObject.transform, "SnapLine1");
            built.lineRenderer2 = CreateSnapLine(meshObject.transform, "SnapLine2");
        }

        // Vertices are in the parent's local space, so the mesh object must sit at the parent's
        // origin with no rotation.
        meshObject.transform.localPosition = Vector3.zero;
        meshObject.transform.localRotation = Quaternion.identity;
        return meshObject.GetComponent<ZoneMesh>();
    }

    /// <summary>
    /// The snap lines start hidden, with two points and a width of 0.1.
    /// </summary>
    private LineRenderer CreateSnapLine(Transform parent, string lineName)
    {
        GameObject lineObject = new GameObject(lineName);
        lineObject.transform.SetParent(parent, false);
        LineRenderer line = lineObject.AddComponent<LineRenderer>();
        line.positionCount = 2;
        line.widthMultiplier = 0.1f;
        lineObject.SetActive(false);
        return line;
    }

    private Mesh BuildMesh(Spline spline)
    {
        List<Vector3> outline = SampleOutline(spline);
        List<int> top = Triangulate(outline);
        int count = outline.Count;

        // Top face (seen from above: clockwise) and bottom face on their own vertices, so normals stay apart.
        Vector3[] vertices = new Vector3[count * 2];
        Vector2[] uvs = new Vector2[count * 2];
        for (int i = 0; i < count; i++)
        {
            // UVs are the x/z coordinates, so a texture repeats once per unit of local space.
            vertices[i] = vertices[i + count] = outline[i];
            uvs[i] = uvs[i + count] = new Vector2(outline[i].x, outline[i].z);
        }

        // Each bottom triangle swaps its last two indices and is offset by count. With count 4,
        // the top triangle (0,2,1) becomes (4,5,6) on the bottom.
        int[] triangles = new int[top.Count * 2];
        for (int i = 0; i < top.Count; i += 3)
        {
            triangles[i] = top[i];
            triangles[i + 1] = top[i + 1];
            triangles[i + 2] = top[i + 2];
            triangles[top.Count + i] = top[i] + count;
            triangles[top.Count + i + 1] = top[i + 2] + count;
            triangles[top.Count + i + 2] = top[i + 1] + count;
        }

        Mesh mesh = new Mesh();
        mesh.name = "ZoneMesh";
        mesh.vertices = vertices;
        mesh.uv = uvs;
        mesh.triangles = triangles;
        // No vertex is shared between the faces, so the top normals point up and the bottom
        // normals point down instead of averaging out.
        mesh.RecalculateNormals();
        mesh.RecalculateBounds();
        return mesh;
    }

    // One point per knot on straight segments, samplesPerCurvedSegment points along a bent one.
    private List<Vector3> SampleOutline(Spline spline)
    {
        List<Vector3> outline = new List<Vector3>();
        // A closed spline of n knots has n curves; an open one has n-1.
        int curveCount = spline.Closed ? spline.Count : spline.Count - 1;
        for (int i = 0; i < curveCount; i++)
        {
            BezierCurve curve = spline.GetCurve(i);
            // A segment counts as straight when both tangent handles sit on their knots, meaning
            // zero tangents.
            bool straight = math.all(curve.P1 == curve.P0) && math.all(curve.P2 == curve.P3);
            int steps = straight ? 1 : samplesPerCurvedSegment;
            for (int s = 0; s < steps; s++)
            {
                // t runs from 0 up to, but not including, 1. Each segment's end point is added as
                // the next segment's start.
                AddPoint(outline, CurveUtility.EvaluatePosition(curve, s / (float)steps));
            }
        }

        // An open spline has no segment starting at its last knot, so that knot is added here.
        if (!spline.Closed && spline.Count > 0)
        {
            AddPoint(outline, spline[spline.Count - 1].Position);
        }

        // Drops a closing point that repeats the first one, so the polygon has no zero-length
        // edge.
        if (outline.Count > 1 && (outline[0] - outline[outline.Count - 1]).sqrMagnitude < 1e-8f)
        {
            outline.RemoveAt(outline.Count - 1);
        }
        return outline;
    }

    private static void AddPoint(List<Vector3> outline, Vector3 point)
    {
        // Skips a point within 1e-4 units of the previous one; the squared threshold is 1e-8.
        if (outline.Count == 0 || (outline[outline.Count - 1] - point).sqrMagnitude > 1e-8f)
        {
            outline.Add(point);
        }
    }

    // Ear clipping on the x/z plane. Returns the top face's triangles, clockwise as seen from above.
    private static List<int> Triangulate(List<Vector3> outline)
    {
        List<int> triangles = new List<int>();
        List<int> polygon = new List<int>();
        for (int i = 0; i < outline.Count; i++)
        {
            polygon.Add(i);
        }

        // The shoelace sum gives twice the signed area. The square (0,0),(1,0),(1,1),(0,1) on x/z
        // gives 0+1+1+0 = 2, which is positive, so the order is kept. A negative sum reverses the
        // order to counter-clockwise. An outline of fewer than three points yields no triangles.
        float signedArea = 0f;
        for (int i = 0; i < outline.Count; i++)
        {
            Vector3 a = outline[i];
            Vector3 b = outline[(i + 1) % outline.Count];
            signedArea += a.x * b.z - b.x * a.z;
        }
        if (signedArea < 0f)
        {
            polygon.Reverse();
        }

        // Limits the number of passes to n squared for n corners, so the loop always ends.
        int guard = polygon.Count * polygon.Count;
        while (polygon.Count > 3 && guard-- > 0)
        {
            bool clipped = false;
            for (int i = 0; i < polygon.Count && !clipped; i++)
            {
                int previous = polygon[(i + polygon.Count - 1) % polygon.Count];
                int current = polygon[i];
                int next = polygon[(i + 1) % polygon.Count];
                // A corner is an ear when it turns counter-clockwise (Cross > 0) and no other
                // remaining vertex lies in its triangle.
                if (Cross(outline[previous], outline[current], outline[next]) <= 0f || ContainsOther(outline, polygon, previous, current, next))
                {
                    continue;
                }

                AddTriangle(triangles, previous, current, next);
                // Each clip removes one corner, so the polygon shrinks by one per pass until three
                // corners remain.
                polygon.RemoveAt(i);
                clipped = true;
            }

            if (!clipped)
            {
                // Self-crossing or degenerate outline: cut the first corner anyway so the fill stays whole.
                AddTriangle(triangles, polygon[polygon.Count - 1], polygon[0], polygon[1]);
                polygon.RemoveAt(0);
            }
        }

        if (polygon.Count == 3)
        {
            AddTriangle(triangles, polygon[0], polygon[1], polygon[2]);
        }
        return triangles;
    }

    // The polygon runs counter-clockwise on x/z; the top face is written the other way round.
    private static void AddTriangle(List<int> triangles, int a, int b, int c)
    {
        triangles.Add(a);
        triangles.Add(c);
        triangles.Add(b);
    }

    /// <summary>
    /// The z/x cross product. For a(0,0), b(1,0), c(1,1) it is 1·1 − 0·1 = 1, positive for a
    /// counter-clockwise turn.
    /// </summary>
    private static float Cross(Vector3 a, Vector3 b, Vector3 c)
    {
        return (b.x - a.x) * (c.z - a.z) - (b.z - a.z) * (c.x - a.x);
    }

    /// <summary>
    /// The tests use &gt;= 0, so a vertex lying on the triangle's edge counts as inside and blocks
    /// that ear.
    /// </summary>
    private static bool ContainsOther(List<Vector3> outline, List<int> polygon, int a, int b, int c)
    {
        foreach (int index in polygon)
        {
            if (index == a || index == b || index == c)
            {
                continue;
            }

            Vector3 p = outline[index];
            if (Cross(outline[a], outline[b], p) >= 0f && Cross(outline[b], outline[c], p) >= 0f && Cross(outline[c], outline[a], p) >= 0f)
            {
                return true;
            }
        }
        return false;
    }
}
