/*
 * Builds a double-sided wall mesh along one spline of a container. It samples resolution + 1
 * points. At each point it places two bottom vertices, offset sideways by half the thickness, and
 * two top vertices raised by the height. Consecutive samples are stitched into the two long faces,
 * and the whole mesh is copied with reversed winding so both sides render. The result is assigned
 * to the MeshFilter and to a MeshCollider, which is reused or added. SetActivenessOfBound only
 * toggles that collider.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Splines;

[RequireComponent(typeof(MeshFilter))]
// This script creates mesh bounds for specified zone shape
public class ZoneMeshBound : MonoBehaviour
{
    public SplineContainer splineContainer;
    public int splineIndex = 0;
    public int resolution = 20;
    public float height = 1.0f;
    public float thickness = 0.2f;
    
    [ContextMenu("Generate Mesh")]
    public void GenerateMeshBound()
    {
        if (splineContainer == null || splineContainer.Splines.Count <= splineIndex)
        {
            Debug.LogError("Invalid Spline Container or Index");
            return;
        }

        // An out-of-range index or a missing container stops generation before any mesh is
        // touched.
        Spline spline = splineContainer.Splines[splineIndex];
        List<Vector3> vertices = new List<Vector3>();
        List<int> triangles = new List<int>();
        List<Vector2> uvs = new List<Vector2>();

        for (int i = 0; i <= resolution; i++)
        {
            float t = i / (float)resolution;
            Vector3 position = spline.EvaluatePosition(t);
            Vector3 tangent = spline.EvaluateTangent(t);
            Vector3 up = Vector3.up;

            // Cross with world up gives a horizontal vector perpendicular to the curve. If the
            // tangent points straight up, it is zero and both bottom vertices coincide.
            Vector3 side = Vector3.Cross(tangent, up).normalized;

            Vector3 v0 = position - side * thickness * 0.5f;
            Vector3 v1 = position + side * thickness * 0.5f;
            Vector3 v2 = v0 + up * height;
            Vector3 v3 = v1 + up * height;

            // Per sample, v0 and v2 are the bottom and top of one side, and v1 and v3 the other.
            // Their indices are startIndex + 0 to 3.
            int startIndex = vertices.Count;
            vertices.Add(v0);
            vertices.Add(v1);
            vertices.Add(v2);
            vertices.Add(v3);

            // U runs across the wall and V along the spline. The top vertices repeat the bottom
            // UVs.
            uvs.Add(new Vector2(0, t));
            uvs.Add(new Vector2(1, t));
            uvs.Add(new Vector2(0, t));
            uvs.Add(new Vector2(1, t));

            // The first sample has no previous sample to join to. With resolution 20, this gives
            // 21 samples, 84 vertices and 240 indices before duplication.
            if (i > 0)
            {
                int previousStart = startIndex - 4;

                // Sides
                triangles.Add(previousStart);
                triangles.Add(previousStart + 2);
                triangles.Add(startIndex);
                
                triangles.Add(previousStart + 2);
                triangles.Add(startIndex + 2);
                triangles.Add(startIndex);
                
                triangles.Add(previousStart + 1);
                triangles.Add(startIndex + 1);
                triangles.Add(previousStart + 3);
                
                triangles.Add(previousStart + 3);
                triangles.Add(startIndex + 1);
                triangles.Add(startIndex + 3);
            }
        }

        // Duplicate the vertices so the back faces can be rendered too
        int totalVertexCount = vertices.Count;
        // The copies get their own indices, so RecalculateNormals gives them outward normals
        // instead of averaging them with the originals. With resolution 20 there are 168 vertices
        // in total.
        for (int i = 0; i < totalVertexCount; i++)
        {
            vertices.Add(vertices[i]);
            uvs.Add(uvs[i]);
        }

        int triangleCount = triangles.Count;
        for (int i = 0; i < triangleCount; i += 3)
        {
            // Reversing the index order of each triangle flips the side it faces.
            triangles.Add(triangles[i + 2] + totalVertexCount);
            triangles.Add(triangles[i + 1] + totalVertexCount);
            triangles.Add(triangles[i] + totalVertexCount);
        }

        Mesh mesh = new Mesh();
        mesh.vertices = vertices.ToArray();
        mesh.triangles = triangles.ToArray();
        mesh.uv = uvs.ToArray();
        mesh.RecalculateNormals();
        mesh.RecalculateBounds();

        GetComponent<MeshFilter>().mesh = mesh;

        if (TryGetComponent<MeshCollider>(out var meshCollider))
        {
            meshCollider.sharedMesh = mesh;
        }
        else
        {
            gameObject.AddComponent<MeshCollider>().sharedMesh = mesh;
        }
    }

    public void SetActivenessOfBound(bool isBoundsActive)
    {
        // Does nothing if no collider has been generated yet.
        if (TryGetComponent<MeshCollider>(out var meshCollider))
        {
            meshCollider.enabled = isBoundsActive;
        }
    }
}
