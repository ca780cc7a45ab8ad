/*
 * For each listed mesh filter, this turns its object into a kinematic rigidbody without gravity
 * and attaches a SafeZone. It then copies the mesh, scales the copy's z coordinates and runs a
 * convex decomposition on the copy with the inspector settings. Colliders are built on the
 * original object from the resulting hulls. One VHACD instance is shared by every call, so its
 * parameters are rewritten before each run, and the copy is destroyed afterwards.
 */
using System.Collections.Generic;
using Unity.VisualScripting;
using UnityEngine;

public class ConvexifyTest : Singleton<ConvexifyTest>
{
    Convexify.VHACD vhacd = new Convexify.VHACD();
    public List<MeshFilter> _meshFilters = new List<MeshFilter>();
    [SerializeField, Range(16, 256)] int resolution = 32;
    [SerializeField, Range(1, 1024)] int maxConvexHulls = 64;
    [SerializeField, Range(8, 512)] int maxNumberOfVerticesPerCH = 64;
    [SerializeField, Range(1, 15)] int maxRecursionDepth = 10;
    [SerializeField, Range(0.001f, 100f)] float minimumError = 1f;
    public float ScaleAmount;

    [ContextMenu("test")]
    public void TestVHACD()
    {

        foreach (var itemMeshfilter in _meshFilters)
        {
            GenerateCollider(itemMeshfilter);
        }
    }
    public void GenerateCollider(MeshFilter meshFilter)
    {
        // SafeZone requires a Rigidbody. Making it kinematic without gravity keeps the object
        // where it is while its colliders still report trigger contacts.
        if (meshFilter.gameObject.TryGetComponent(out Rigidbody rigidbody))
        {
            rigidbody.useGravity = false;
            rigidbody.isKinematic = true;
        }
        else
        {
            var rigid = meshFilter.gameObject.AddComponent<Rigidbody>();
            rigid.useGravity = false;
            rigid.isKinematic = true;
        }
        vhacd.Parameters.Resolution = resolution;
        vhacd.Parameters.MaxConvexHulls = maxConvexHulls;
        vhacd.Parameters.MinimumVolumePercentErrorAllowed = minimumError;
        vhacd.Parameters.MaxNumVerticesPerCH = maxNumberOfVerticesPerCH;
        vhacd.Parameters.MaxRecursionDepth = maxRecursionDepth;

        meshFilter.gameObject.AddComponent<SafeZone>();
        var clonedMesh = Instantiate(meshFilter.sharedMesh, meshFilter.transform);
        
        Vector3[] vertices = clonedMesh.vertices;
        for (int i = 0; i < vertices.Length; i++)
        {
            // With ScaleAmount 2, a vertex at z 0.5 moves to z 1. If the field is left at its
            // default of 0, every vertex is flattened onto z 0.
            vertices[i].z *= ScaleAmount;
        }
        // Mesh.vertices hands back a copy, so the edited array must be assigned back before
        // Compute sees it.
        clonedMesh.vertices = vertices;

        var convexDecomposition = vhacd.Compute(clonedMesh, 0);
        vhacd.GenerateColliders(convexDecomposition, meshFilter.gameObject);
        Destroy(clonedMesh);
    }
}
