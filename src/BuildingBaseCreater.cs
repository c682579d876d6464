/*
 * Builds a rounded-rectangle plinth mesh in code. Createbase lays four quarter-circle fans from
 * CreateCircle at the corners of a rectangle and fills the gaps with five flat quads, all at y =
 * 0. It then adds three closed rings of triangle strips that follow the same rounded outline: a
 * short wall from 0 down to -Height, a flat ledge 0.05 wide at -Height, and an outer wall from 2 *
 * Height down to -Height. Every piece is appended to one VertexPosUVList, so each piece's indices
 * are computed from the vertex count at the moment it is added. OnDrawGizmos outlines either the
 * serialized bound or the renderer's bounds in the editor.
 */
using UnityEngine;
using System.Collections.Generic;

[ExecuteInEditMode]
public class BuildingBaseCreater : MonoBehaviour
{
    /// <summary>
    /// Material given to the renderer of the object that CreateCircle spawns when it is asked to
    /// build a mesh.
    /// </summary>
    public Material BaseMaterial;
    /// <summary>
    /// When its extents are non-zero, OnDrawGizmos draws this box with its center taken relative to
    /// the object's position; otherwise it falls back to the renderer's bounds.
    /// </summary>
    public Bounds bound;
    public int Rounding = 3;
    public float Radius = 0.3f;
    /// <summary>
    /// Vertical step used by Createbase: the inner wall and the ledge sit at -Height and the outer
    /// wall rises to 2 * Height, so with 0.025 the rim spans 0.05 down to -0.025.
    /// </summary>
    public float Height = 0.025f;

    private void Start()
    {
        if (!Application.isPlaying)
            return;
    }

    /// <summary>
    /// Returns a flat fan in the XZ plane at y = 0: iRounding + 1 rim points from angleOffset to
    /// angleOffset + angle degrees, then a centre point, then iRounding triangles that all share
    /// that centre. indexOffset is added to every index so the fan can be appended after other
    /// vertices in a shared list.
    /// </summary>
    private VertexPosUVList CreateCircle(int iRounding = 24, float radius = 4f, Vector2 Offset = new Vector2(), float angle = 360, float angleOffset = 0, bool bCreateMesh = false, int indexOffset = 0)
    {
        // Callers passing 0 or 1 still get a fan of two segments.
        iRounding = Mathf.Max(iRounding, 2);
        var vertexList = new VertexPosUVList()
        {
            Vertices = new List<Vector3>(iRounding + 1),
            UVs = new List<Vector2>(iRounding + 1),
            Indices = new List<int>(iRounding * 3)
        };
        angle = Mathf.Clamp(angle, 0, 360f);
        // Dividing by 180 expresses both angles as multiples of π, so π is multiplied in once
        // below; 90° becomes 0.5 and then 0.5π radians.
        angle /= 180f;
        angleOffset = Mathf.Clamp(angleOffset, 0, 360f);
        angleOffset /= 180f;

        // Example: iRounding = 4 and angle = 90 give angleUnit = π/8, i.e. 22.5°, so the rim
        // points fall at 0°, 22.5°, 45°, 67.5° and 90° past the offset.
        var angleUnit = (angle * Mathf.PI / (float)iRounding);
        angleOffset *= Mathf.PI;
        for (int i = 0; i < iRounding + 1; i++)
        {
            var rad = i * angleUnit + angleOffset;
            var cos = Mathf.Cos(rad);
            var sin = Mathf.Sin(rad);
            vertexList.Vertices.Add(new Vector3(radius * cos + Offset.x, 0, radius * sin + Offset.y));
            // UVs map the unit circle into 0..1 and are then scaled by radius, so a radius of 4
            // gives UVs from 0 to 4 and the texture repeats with the fan's size.
            vertexList.UVs.Add(new Vector2((cos * 0.5f + 0.5f), (sin * 0.5f + 0.5f)) * radius);
        }
        // The centre is stored last, at index iRounding + 1, which is why every triangle below
        // starts with that index.
        vertexList.Vertices.Add(new Vector3(Offset.x, 0, Offset.y));
        vertexList.UVs.Add(new Vector2(0.5f, 0.5f) * radius);

        // Triangles (centre, i, i + 1) cover the first iRounding - 1 segments; the last segment is
        // added after the loop, giving iRounding triangles in total.
        for (int i = 0; i < iRounding - 1; i++)
        {
            vertexList.Indices.Add(iRounding + 1 + indexOffset);
            vertexList.Indices.Add(i + indexOffset);
            vertexList.Indices.Add(i + 1 + indexOffset);
        }
        vertexList.Indices.Add(iRounding + 1 + indexOffset);
        vertexList.Indices.Add(iRounding - 1 + indexOffset);
        vertexList.Indices.Add(iRounding + indexOffset);

        // A standalone object is built only for a fan whose indices start at zero, since offset
        // indices would point past this fan's own vertex array.
        if (bCreateMesh && indexOffset == 0)
        {
            var newGameObj = new GameObject("Base");
            var mesh2 = newGameObj.AddComponent(typeof(MeshFilter)) as MeshFilter;
            newGameObj.AddComponent(typeof(MeshRenderer));
            Mesh temMesh = null;
            temMesh = new Mesh();
            temMesh.vertices = vertexList.Vertices.ToArray();
            temMesh.uv = vertexList.UVs.ToArray();
            temMesh.SetIndices(vertexList.Indices.ToArray(), MeshTopology.Triangles, 0);
            newGameObj.GetComponent<Renderer>().material = BaseMaterial;

            mesh2.mesh = temMesh;
            // The new object is turned 180° about X, which turns the fan over and mirrors its Z
            // axis.
            mesh2.transform.Rotate(new Vector3(180f, 0, 0));
        }
        return vertexList;
    }

    /// <summary>
    /// Assembles the whole plinth into one new mesh, with corner centres at (±extent.x, ±extent.y)
    /// on the XZ plane and corners rounded by radius; extent is half the size of the flat rectangle
    /// between the corner centres.
    /// </summary>
    private Mesh Createbase(int iRounding, float radius, Vector2 extent = new Vector2())
    {
        // Each half-extent is kept at 0.01 or more so the corner centres never coincide.
        extent.x = Mathf.Max(extent.x, 0.01f);
        extent.y = Mathf.Max(extent.y, 0.01f);

        Mesh mesh = null;

        var vertexList = new VertexPosUVList()
        {
            Vertices = new List<Vector3>(iRounding * 4 + 20),
            UVs = new List<Vector2>(iRounding * 4 + 20),
            Indices = new List<int>(iRounding * 3 * 4 + 30)
        };

        var bOffset = Vector2.one;
        // bOffset walks the corners as (1,1), (-1,1), (-1,-1), (1,-1) while the fan start goes 0°,
        // 90°, 180°, 270°, so each quarter circle bulges away from the rectangle into its own
        // quadrant.
        for (int i = 0; i < 4; i++)
        {
            if (i >= 2)
                bOffset.y = -1f;
            if (i == 2 || i == 1)
                bOffset.x = -1f;
            else
                bOffset.x = 1f;
            // Each fan has iRounding + 2 vertices, so fan i's indices start at i * (iRounding +
            // 2); with iRounding = 3 the fans start at 0, 5, 10 and 15.
            var vUnit = CreateCircle(iRounding, radius, Vector2.Scale(extent, bOffset), 90f, 90 * i, false, i * (iRounding + 2));
            vertexList.Vertices.AddRange(vUnit.Vertices);
            vertexList.UVs.AddRange(vUnit.UVs);
            vertexList.Indices.AddRange(vUnit.Indices);
        }

        #region 4 pices of cuboid support the columns
        // Each quad appends its own four vertices a, b, c, d and indexes them from the current
        // count as triangles (a, c, b) and (c, d, b), so the vertices must be added before the
        // indices. This one fills the strip between the two right-hand fans, from x = extent.x to
        // extent.x + radius.
        vertexList.Vertices.Add(new Vector3(extent.x, 0, extent.y));
        vertexList.Vertices.Add(new Vector3(extent.x + radius, 0, extent.y));
        vertexList.Vertices.Add(new Vector3(extent.x, 0, -extent.y));
        vertexList.Vertices.Add(new Vector3(extent.x + radius, 0, -extent.y));

        vertexList.UVs.Add(new Vector2(extent.x, extent.y) * 0.5f);
        vertexList.UVs.Add(new Vector2(extent.x + radius, extent.y) * 0.5f);
        vertexList.UVs.Add(new Vector2(extent.x, -extent.y) * 0.5f);
        vertexList.UVs.Add(new Vector2(extent.x + radius, -extent.y) * 0.5f);

        vertexList.Indices.Add(vertexList.Vertices.Count - 4);
        vertexList.Indices.Add(vertexList.Vertices.Count - 2);
        vertexList.Indices.Add(vertexList.Vertices.Count - 3);
        vertexList.Indices.Add(vertexList.Vertices.Count - 2);
        vertexList.Indices.Add(vertexList.Vertices.Count - 1);
        vertexList.Indices.Add(vertexList.Vertices.Count - 3);

        // Left-hand strip, mirrored from the right one.
        vertexList.Vertices.Add(new Vector3(-extent.x - radius, 0, extent.y));
        vertexList.Vertices.Add(new Vector3(-extent.x, 0, extent.y));
        vertexList.Vertices.Add(new Vector3(-extent.x - radius, 0, -extent.y));
        vertexList.Vertices.Add(new Vector3(-extent.x, 0, -extent.y));

        vertexList.UVs.Add(new Vector2(-extent.x - radius, extent.y) * 0.5f);
        vertexList.UVs.Add(new Vector2(-extent.x, extent.y) * 0.5f);
        vertexList.UVs.Add(new Vector2(-extent.x - radius, -extent.y) * 0.5f);
        vertexList.UVs.Add(new Vector2(-extent.x, -extent.y) * 0.5f);

        vertexList.Indices.Add(vertexList.Vertices.Count - 4);
        vertexList.Indices.Add(vertexList.Vertices.Count - 2);
        vertexList.Indices.Add(vertexList.Vertices.Count - 3);
        vertexList.Indices.Add(vertexList.Vertices.Count - 2);
        vertexList.Indices.Add(vertexList.Vertices.Count - 1);
        vertexList.Indices.Add(vertexList.Vertices.Count - 3);

        // Strip along -Z between the two lower fans.
        vertexList.Vertices.Add(new Vector3(extent.x, 0, -extent.y));
        vertexList.Vertices.Add(new Vector3(extent.x, 0, -extent.y - radius));
        vertexList.Vertices.Add(new Vector3(-extent.x, 0, -extent.y));
        vertexList.Vertices.Add(new Vector3(-extent.x, 0, -extent.y - radius));

        vertexList.UVs.Add(new Vector2(extent.x, -extent.y) * 0.5f);
        vertexList.UVs.Add(new Vector2(extent.x, -extent.y - radius) * 0.5f);
        vertexList.UVs.Add(new Vector2(-extent.x, -extent.y) * 0.5f);
        vertexList.UVs.Add(new Vector2(-extent.x, -extent.y - radius) * 0.5f);

        vertexList.Indices.Add(vertexList.Vertices.Count - 4);
        vertexList.Indices.Add(vertexList.Vertices.Count - 2);
        vertexList.Indices.Add(vertexList.Vertices.Count - 3);
        vertexList.Indices.Add(vertexList.Vertices.Count - 2);
        vertexList.Indices.Add(vertexList.Vertices.Count - 1);
        vertexList.Indices.Add(vertexList.Vertices.Count - 3);

        // Strip along +Z between the two upper fans.
        vertexList.Vertices.Add(new Vector3(extent.x, 0, extent.y + radius));
        vertexList.Vertices.Add(new Vector3(extent.x, 0, extent.y));
        vertexList.Vertices.Add(new Vector3(-extent.x, 0, extent.y + radius));
        vertexList.Vertices.Add(new Vector3(-extent.x, 0, extent.y));

        vertexList.UVs.Add(new Vector2(extent.x, extent.y + radius) * 0.5f);
        vertexList.UVs.Add(new Vector2(extent.x, extent.y) * 0.5f);
        vertexList.UVs.Add(new Vector2(-extent.x, extent.y + radius) * 0.5f);
        vertexList.UVs.Add(new Vector2(-extent.x, extent.y) * 0.5f);

        vertexList.Indices.Add(vertexList.Vertices.Count - 4);
        vertexList.Indices.Add(vertexList.Vertices.Count - 2);
        vertexList.Indices.Add(vertexList.Vertices.Count - 3);
        vertexList.Indices.Add(vertexList.Vertices.Count - 2);
        vertexList.Indices.Add(vertexList.Vertices.Count - 1);
        vertexList.Indices.Add(vertexList.Vertices.Count - 3);

        // Centre rectangle spanning the full extent, which closes the top surface.
        vertexList.Vertices.Add(new Vector3(extent.x, 0, extent.y));
        vertexList.Vertices.Add(new Vector3(extent.x, 0, -extent.y));
        vertexList.Vertices.Add(new Vector3(-extent.x, 0, extent.y));
        vertexList.Vertices.Add(new Vector3(-extent.x, 0, -extent.y));

        vertexList.UVs.Add(new Vector2(extent.x, extent.y) * 0.5f);
        vertexList.UVs.Add(new Vector2(extent.x, -extent.y) * 0.5f);
        vertexList.UVs.Add(new Vector2(-extent.x, extent.y) * 0.5f);
        vertexList.UVs.Add(new Vector2(-extent.x, -extent.y) * 0.5f);

        vertexList.Indices.Add(vertexList.Vertices.Count - 4);
        vertexList.Indices.Add(vertexList.Vertices.Count - 2);
        vertexList.Indices.Add(vertexList.Vertices.Count - 3);
        vertexList.Indices.Add(vertexList.Vertices.Count - 2);
        vertexList.Indices.Add(vertexList.Vertices.Count - 1);
        vertexList.Indices.Add(vertexList.Vertices.Count - 3);

        #endregion

        #region 4 pices of base curved border
        float angle;
        // Ninety degrees split into iRounding steps, the same spacing as the corner fans, so the
        // wall follows their rim.
        var angleUnit = 90 * Mathf.PI / 180f / (float)(iRounding);
        float cos, sin;
        int offset = vertexList.Vertices.Count - 1;
        bOffset = Vector2.one;
        for (int i = 0; i < 4; i++)
        {
            if (i >= 2)
                bOffset.y = -1f;
            if (i == 2 || i == 1)
                bOffset.x = -1f;
            else
                bOffset.x = 1f;

            // Each corner's arc starts at i * 90°, matching the fan for that corner.
            var rad = (float)i * 0.5f * Mathf.PI;
            var center = Vector2.Scale(extent, bOffset);

            for (int j = 0; j < iRounding + 1; j++)
            {
                angle = j * angleUnit + rad;
                cos = Mathf.Cos(angle);
                sin = Mathf.Sin(angle);

                // Each step adds a pair, lower at -Height then upper at y = 0, so the strip
                // zigzags between the two heights. The last point of one corner and the first of
                // the next share an angle but not a centre, and the triangles between them form
                // the straight side walls.
                vertexList.Vertices.Add(new Vector3(radius * cos + center.x, -Height, radius * sin + center.y));
                vertexList.Vertices.Add(new Vector3(radius * cos + center.x, 0, radius * sin + center.y));
                vertexList.UVs.Add(new Vector2(vertexList.Vertices[vertexList.Vertices.Count - 1].x, vertexList.Vertices[vertexList.Vertices.Count - 1].y));
                vertexList.UVs.Add(new Vector2(vertexList.Vertices[vertexList.Vertices.Count - 2].x, vertexList.Vertices[vertexList.Vertices.Count - 2].y));
            }
        }
        int reference = 0;
        // The strip alternates its winding through the reference flag, so neighbouring triangles
        // in the strip face the same way.
        // A strip of n vertices has n - 2 triangles, whatever the rounding; offset sits one below
        // the first vertex, hence the 3.
        for (int i = 0; i < vertexList.Vertices.Count - offset - 3; i++)
        {
            if (reference == 0)
            {
                vertexList.Indices.Add(i + 1 + offset);
                vertexList.Indices.Add(i + 3 + offset);
                vertexList.Indices.Add(i + 2 + offset);
                reference = 1;
            }
            else
            {
                vertexList.Indices.Add(i + 3 + offset);
                vertexList.Indices.Add(i + 1 + offset);
                vertexList.Indices.Add(i + 2 + offset);
                reference = 0;
            }
        }

        // Two more triangles join the last pair back to the first pair, closing the ring; with
        // iRounding = 3 the ring has 4 × 4 × 2 = 32 vertices, 30 strip triangles and these 2.
        vertexList.Indices.Add(2 + offset);
        vertexList.Indices.Add(vertexList.Vertices.Count - 1);
        vertexList.Indices.Add(1 + offset);
        vertexList.Indices.Add(vertexList.Vertices.Count - 1);
        vertexList.Indices.Add(vertexList.Vertices.Count - 2);
        vertexList.Indices.Add(1 + offset);
        #endregion

        #region radiant base
        // The ledge reaches 0.05 past the rim radius; the outer wall reuses the same radbase.
        var radbase = radius + 0.05f;
        angleUnit = 90 * Mathf.PI / 180f / (float)(iRounding);
        offset = vertexList.Vertices.Count - 1;
        bOffset = Vector2.one;
        for (int i = 0; i < 4; i++)
        {
            if (i >= 2)
                bOffset.y = -1f;
            if (i == 2 || i == 1)
                bOffset.x = -1f;
            else
                bOffset.x = 1f;


            var rad = (float)i * 0.5f * Mathf.PI;
            var center = Vector2.Scale(extent, bOffset);

            for (int j = 0; j < iRounding + 1; j++)
            {
                angle = j * angleUnit + rad;
                cos = Mathf.Cos(angle);
                sin = Mathf.Sin(angle);

                // Both points of a pair lie at -Height, outer at radbase and inner at radius, so
                // this strip is a flat ring rather than a wall, and its UVs use x and z.
                vertexList.Vertices.Add(new Vector3(radbase * cos + center.x, -Height, radbase * sin + center.y));
                vertexList.Vertices.Add(new Vector3(radius * cos + center.x, -Height, radius * sin + center.y));
                vertexList.UVs.Add(new Vector2(vertexList.Vertices[vertexList.Vertices.Count - 1].x, vertexList.Vertices[vertexList.Vertices.Count - 1].z));
                vertexList.UVs.Add(new Vector2(vertexList.Vertices[vertexList.Vertices.Count - 2].x, vertexList.Vertices[vertexList.Vertices.Count - 2].z));
            }
        }
        reference = 0;
        // Same alternating strip and closing pair as the wall above, run over the ledge's vertices
        // from the new offset.
        for (int i = 0; i < vertexList.Vertices.Count - offset - 3; i++)
        {
            if (reference == 0)
            {
                vertexList.Indices.Add(i + 1 + offset);
                vertexList.Indices.Add(i + 3 + offset);
                vertexList.Indices.Add(i + 2 + offset);
                reference = 1;
            }
            else
            {
                vertexList.Indices.Add(i + 3 + offset);
                vertexList.Indices.Add(i + 1 + offset);
                vertexList.Indices.Add(i + 2 + offset);
                reference = 0;
            }
        }
        vertexList.Indices.Add(2 + offset);
        vertexList.Indices.Add(vertexList.Vertices.Count - 1);
        vertexList.Indices.Add(1 + offset);
        vertexList.Indices.Add(vertexList.Vertices.Count - 1);
        vertexList.Indices.Add(vertexList.Vertices.Count - 2);
        vertexList.Indices.Add(1 + offset);
        #endregion

        #region base_24
        angleUnit = 90 * Mathf.PI / 180f / (float)(iRounding);
        offset = vertexList.Vertices.Count - 1;
        bOffset = Vector2.one;
        for (int i = 0; i < 4; i++)
        {
            if (i >= 2)
                bOffset.y = -1f;
            if (i == 2 || i == 1)
                bOffset.x = -1f;
            else
                bOffset.x = 1f;

            var rad = (float)i * 0.5f * Mathf.PI;
            var center = Vector2.Scale(extent, bOffset);

            for (int j = 0; j < iRounding + 1; j++)
            {
                angle = j * angleUnit + rad;
                cos = Mathf.Cos(angle);
                sin = Mathf.Sin(angle);

                // Pairs run from 2 * Height down to -Height at radbase, forming the outer face
                // that stands on the ledge's outer edge.
                vertexList.Vertices.Add(new Vector3(radbase * cos + center.x, Height * 2f, radbase * sin + center.y));
                vertexList.Vertices.Add(new Vector3(radbase * cos + center.x, -Height, radbase * sin + center.y));
                vertexList.UVs.Add(new Vector2(vertexList.Vertices[vertexList.Vertices.Count - 1].x, vertexList.Vertices[vertexList.Vertices.Count - 1].y));
                vertexList.UVs.Add(new Vector2(vertexList.Vertices[vertexList.Vertices.Count - 2].x, vertexList.Vertices[vertexList.Vertices.Count - 2].y));
            }
        }

        reference = 0;
        for (int i = 0; i < vertexList.Vertices.Count - offset - 3; i++)
        {
            if (reference == 0)
            {
                vertexList.Indices.Add(i + 1 + offset);
                vertexList.Indices.Add(i + 3 + offset);
                vertexList.Indices.Add(i + 2 + offset);
                reference = 1;
            }
            else
            {
                vertexList.Indices.Add(i + 3 + offset);
                vertexList.Indices.Add(i + 1 + offset);
                vertexList.Indices.Add(i + 2 + offset);
                reference = 0;
            }
        }

        // Closes the outer wall the same way as the other two rings.
        vertexList.Indices.Add(2 + offset);
        vertexList.Indices.Add(vertexList.Vertices.Count - 1);
        vertexList.Indices.Add(1 + offset);
        vertexList.Indices.Add(vertexList.Vertices.Count - 1);
        vertexList.Indices.Add(vertexList.Vertices.Count - 2);
        vertexList.Indices.Add(1 + offset);
        #endregion

        // All parts share one submesh, so the whole plinth renders with one material.
        mesh = new Mesh();
        mesh.vertices = vertexList.Vertices.ToArray();
        mesh.uv = vertexList.UVs.ToArray();
        mesh.SetIndices(vertexList.Indices.ToArray(), MeshTopology.Triangles, 0);
        // The normals follow the triangles, so each surface is lit by the way it faces.
        mesh.RecalculateNormals();
        return mesh;
    }

    /// <summary>
    /// The bound branch uses bound.center as an offset from the object's position, ignoring
    /// rotation and scale, and passes extents as the cube size. The fallback reads the renderer's
    /// world bounds and doubles extents to the full size, so it needs a Renderer on the same
    /// object.
    /// </summary>
    private void OnDrawGizmos()
    {
        if (bound.extents != Vector3.zero)
        {
            Gizmos.DrawWireCube(bound.center + this.transform.position, bound.extents);
        }
        else
        {
            var temp = GetComponent<Renderer>().bounds;
            Gizmos.DrawWireCube(temp.center, GetComponent<Renderer>().bounds.extents * 2f);
        }
    }


    /// <summary>
    /// Vertices and UVs share indices, and Indices holds triples into Vertices. As a struct of list
    /// references, its copies share the same lists.
    /// </summary>
    private struct VertexPosUVList
    {
        public List<Vector3> Vertices;
        public List<Vector2> UVs;
        public List<int> Indices;
    }
}
