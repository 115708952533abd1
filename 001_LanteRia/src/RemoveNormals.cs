/*
 * Builds a collision mesh at start from the MeshFilter's mesh, keeping only triangles whose
 * world-space normal lies within maxAngle of straight up, and assigns it to the MeshCollider.
 */
using UnityEngine;
using System.Collections.Generic;

public class RemoveNormals : MonoBehaviour
{
    public float maxAngle = 45.0f;
    // Use this for initialization
    void Start ()
    {
        float maxAngleCos = Mathf.Cos(maxAngle * Mathf.Deg2Rad);

        MeshFilter meshFilter = GetComponent<MeshFilter>();
        MeshCollider meshCollider = GetComponent<MeshCollider>();

        if (meshFilter == null || meshCollider == null || meshFilter.sharedMesh == null)
        {
            Debug.LogError("PlatformCollision needs a MeshFilter and a MeshCollider");
            return;
        }

        Mesh collisionMesh = new Mesh();


        Vector3[] verts = meshFilter.sharedMesh.vertices;
        List<int> tris = new List<int>(meshFilter.sharedMesh.triangles);

        // Walks triangles from the end, so removing one never shifts the indices of triangles
        // still to be checked.
        for (int i = tris.Count - 1; i >= 0; i -= 3)
        {
            Vector3 p1 = transform.TransformPoint(verts[tris[i - 2]]);
            Vector3 p2 = transform.TransformPoint(verts[tris[i - 1]]);
            Vector3 p3 = transform.TransformPoint(verts[tris[i]]);

            Vector3 n = Vector3.Cross((p3 - p2), (p1 - p2)).normalized;

            // With maxAngle 45 the limit is about 0.707, so a face tilted 60 degrees (dot 0.5) is
            // dropped; only faces pointing more upward survive.
            if (Vector3.Dot(n, Vector3.up) <= maxAngleCos)
            {
                tris.RemoveAt(i);
                tris.RemoveAt(i - 1);
                tris.RemoveAt(i - 2);
            }

        }

        // Every vertex is kept; dropped triangles just stop referencing theirs.
        collisionMesh.vertices = verts;
        collisionMesh.triangles = tris.ToArray();

        meshCollider.sharedMesh = collisionMesh;
	
	}
	
}
