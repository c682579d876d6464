/*
 * Turns the object's children into a two-row grid surface in the editor. Each Update collects
 * every child without a MeshRenderer as a control point, in sibling order, and renames it. Setting
 * Reset removes the MeshFilter and its mesh. Setting GenerateMesh, or keeping bContiniousUpdate
 * on, rebuilds the grid through CMesh and hands it to a MeshFilter and a MeshCollider, adding
 * either if missing. Reset and GenerateMesh act as one-shot switches and are cleared after use.
 */
using UnityEngine;
using System.Collections.Generic;

[ExecuteInEditMode]
public class CreatePlanarMesh : MonoBehaviour
{
    public bool GenerateMesh = false;
    public bool Reset = false;
    public bool bContiniousUpdate = false;
    public bool flipNormal = false;

    private List<Transform> ChildVertices = new List<Transform>();

    private void Start()
    {
        // Start turns the component off, so Update runs only after it is enabled again by hand;
        // Start does not run a second time.
        this.enabled = false;
    }

    private void Update()
    {
        int i = 0;
        // The list is rebuilt each run, so added, removed or reordered children take effect at
        // once; the counter only advances for control points.
        ChildVertices.Clear();
        foreach (var unit in transform)
        {
            if (((Transform)unit).GetComponent<MeshRenderer>() == null)
            {
                ChildVertices.Add((Transform)unit);
                ((Transform)unit).name = "Vertex " + i++;
            }
        }

        if (Reset)
        {
            var meshFliter = GetComponent<MeshFilter>();
            if (meshFliter != null)
            {
                if (meshFliter.sharedMesh != null)
                {
                    // DestroyImmediate is used because Destroy is not allowed outside play mode.
                    DestroyImmediate(meshFliter.sharedMesh);
                }
                DestroyImmediate(meshFliter);
            }
            Reset = false;
        }

        if (GenerateMesh || bContiniousUpdate)
        {
            var meshFliter = GetComponent<MeshFilter>();
            if (meshFliter == null)
                meshFliter = gameObject.AddComponent<MeshFilter>();

            // An existing mesh is rebuilt in place rather than replaced.
            if (meshFliter.sharedMesh == null)
                meshFliter.sharedMesh = CMesh();
            else
                meshFliter.sharedMesh = CMesh(meshFliter.sharedMesh);

            var mesh = GetComponent<MeshCollider>();
            if (mesh == null)
                mesh = gameObject.AddComponent<MeshCollider>();
            // The collider reuses the filter mesh only when it has none yet. Otherwise it gets a
            // separate mesh, which is rebuilt in place on later runs.
            if (mesh.sharedMesh == null && meshFliter.sharedMesh != null)
            {
                mesh.sharedMesh = meshFliter.sharedMesh;
            }
            else
            {
                mesh.sharedMesh = CMesh(mesh.sharedMesh != meshFliter.sharedMesh ? mesh.sharedMesh : null);
            }

            GenerateMesh = false;
        }

        
    }

    private void OnDrawGizmos()
    {
        // Uses the list from the last Update, so the spheres follow changes only once Update has
        // run.
        foreach (Transform C in ChildVertices)
        {
            Gizmos.DrawSphere(C.transform.position, 0.5f);
        }
    }

    /// <summary>
    /// Fills mesh, or a new one when null, with a grid whose rows are consecutive runs of vLength
    /// control points, placed relative to this object's position, with integer (column, row) UVs.
    /// </summary>
    private Mesh CMesh(Mesh mesh = null)
    {
        if (mesh == null)
        {
            mesh = new Mesh();
        }

        // The grid width is half the vertex count. With 8 children, vLength=4 and hLength=4/2=2.
        // Fewer than 4 children leaves the mesh empty.
        int vLength = ChildVertices.Count / 2;
        if (vLength < 2)
        {
            mesh.Clear();
            return mesh;
        }
        // This comes to 2 for every count of 4 or more: 4 children give min(2/1, 4/2) = 2 and 7
        // give min(3/1, 7/3) = 2, so the grid always has two rows and an odd last child is left
        // out.
        int hLength = Mathf.Min(vLength / (vLength / 2), ChildVertices.Count / vLength);
        var vertices = new List<Vector3>(vLength * hLength);
        var uvs = new List<Vector2>(vLength * hLength);
        int Vertex = 0;
        for (int v = 0; v < hLength; v++)
        {
            for (int h = 0; h < vLength; h++)
            {
                // Only the object's position is subtracted; its rotation and scale are not applied
                // to the points.
                vertices.Add(ChildVertices[Vertex++].position - transform.position);
                uvs.Add(new Vector2(h, v));
            }
        }

        int quads = (ChildVertices.Count - 1) * (ChildVertices.Count - 1);
        var tris = new List<int>(quads * 6);
        for (int y = 0; y < hLength - 1; y++)
        {
            for (int x = 0; x < vLength - 1; x++)
            {
                // Each cell (x, y) becomes two triangles; flipNormal reverses the order of both so
                // the surface faces the other way.
                if (!flipNormal)
                {
                    tris.Add((y) * vLength + x);
                    tris.Add((y + 1) * vLength + x);
                    tris.Add((y) * vLength + x + 1);

                    tris.Add((y + 1) * vLength + x);
                    tris.Add((y + 1) * vLength + x + 1);
                    tris.Add((y) * vLength + x + 1);
                }
                else
                {
                    tris.Add((y) * vLength + x + 1);
                    tris.Add((y + 1) * vLength + x);
                    tris.Add((y) * vLength + x);

                    tris.Add((y) * vLength + x + 1);
                    tris.Add((y + 1) * vLength + x + 1);
                    tris.Add((y + 1) * vLength + x);
                }
            }
        }

        // Clearing first drops the old triangles, so the new vertex array is not checked against
        // indices from a larger previous grid.
        mesh.Clear();
        mesh.vertices = vertices.ToArray();
        mesh.triangles = tris.ToArray();
        mesh.uv = uvs.ToArray();
        mesh.RecalculateNormals();
        mesh.RecalculateBounds();
        mesh.Optimize();
        // MarkDynamic hints that the mesh will be rewritten often, as happens with
        // bContiniousUpdate.
        mesh.MarkDynamic();

        return mesh;
    }
}
