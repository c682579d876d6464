/*
 * Turns this object's children into a road. In the editor, it names them, gives each a RoadData
 * width and draws the centre curve and optional edges as gizmos. CreateRoad builds a mesh strip
 * from the same kind of samples, either through Start in play mode or when called directly.
 * WayPoints caches the child transforms and is rebuilt through Initialize whenever
 * CheckInitialized finds it out of step with the hierarchy. CreateRoad widens each sample into a
 * pair of edge vertices, stitches consecutive pairs into quads, and assigns U coordinates that
 * grow with distance. OnDestroy removes the mesh, the road object and every control point.
 */
using System;
using UnityEngine;

[ExecuteInEditMode]
public class SplineCreator : MonoBehaviour
{

    /// <summary>
    /// When this is unset, CreateRoad loads the Resources material named RoadDefault and stores it
    /// here.
    /// </summary>
    public Material RoadMaterial;

    private Transform[] WayPoints;
    public int Subdivision = 4;
    /// <summary>
    /// Each sample step adds distance*UVTile/width to U, so with 0.5 the texture repeats once every
    /// two road widths.
    /// </summary>
    private float UVTile = 0.5f;
    /// <summary>
    /// Fractional part of val, used to blend widths between control points.
    /// </summary>
    private float GetFraction(float val)
    {
        var a = Mathf.FloorToInt(val);
        return val - a;
    }

    /// <summary>
    /// True only when the cache is non-empty, bInitialize is clear, and the length equals the child
    /// count plus one for loop.
    /// </summary>
    bool CheckInitialized()
    {
        if (WayPoints == null)
        {
            return false;
        }
        if (WayPoints.Length == 0 || bInitialize || WayPoints.Length != (transform.childCount + Convert.ToInt32(loop)))
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Refills the cache from the children, adding the first child again at the end when loop is
    /// set.
    /// </summary>
    void Initialize()
    {
        int extra = Convert.ToInt32(loop);
        WayPoints = new Transform[transform.childCount + extra];
        int x = 0;
        foreach (Transform child in transform)
        {
            WayPoints[x++] = child;
        }
        if (loop) WayPoints[x++] = transform.GetChild(0);
        bInitialize = false;
    }

    public void UpdateSpline()
    {
        if (!CheckInitialized())
        {
            Initialize();
            if (!CheckInitialized())
            {
                return;
            }
        }

        if (t >= 1)
        {
            if (loop)
            {
                t = 0;
            }
        }
    }

    float t;
    bool bInitialize;
    bool loop;
    public bool ShowRoadInEditor;
    public bool ForceUpdate;
    public bool AutoCreateRoad;
	/// <summary>
	/// Holds the mesh from the last CreateRoad call, which OnDestroy destroys; each new call
	/// replaces the reference.
	/// </summary>
	Mesh roadMesh;
    private GameObject roadObject;
    /// <summary>
    /// Start also runs in the editor under ExecuteInEditMode, and the isPlaying check keeps the
    /// road from being built there.
    /// </summary>
    void Start()
    {
        if (Application.isPlaying && AutoCreateRoad)
        {
            CreateRoad();
        }
    }

    private int m_CurrentChildren;
    private int m_OldChildren = -1;

    /// <summary>
    /// Sums straight distances between consecutive cached waypoints rather than along the curve;
    /// points at 0, 3 and 7 on a line give 7.
    /// </summary>
    float GetRoadLength()
    {
        float length = 0f;
        for (int i = 0; i < WayPoints.Length - 1; i++)
        {
            length += Vector3.Distance(WayPoints[i].transform.position, WayPoints[i + 1].transform.position);
        }

        return length;
    }

    /// <summary>
    /// Defaults to the cached WayPoints when no array is passed.
    /// </summary>
    Vector3[] TransformsToVector3(Transform[] array = null)
    {
        if (array == null)
        {
            array = WayPoints;
        }
        Vector3[] points = new Vector3[array.Length];
        for (int i = 0; i < array.Length; i++)
        {
            points[i] = array[i].position;
        }
        return points;
    }


    /// <summary>
    /// Slot i holds the distance from point i to point i+1, and the final slot stays 0. The loop
    /// bound comes from WayPoints, so a passed array must be at least that long.
    /// </summary>
    float[] GetPointsLength(Vector3[] points = null)
    {
        if (points == null)
        {
            points = TransformsToVector3(WayPoints);
        }

        float[] distance = new float[points.Length];
        for (int i = 0; i < WayPoints.Length - 1; i++)
        {
            distance[i] = Vector3.Distance(points[i], points[i + 1]);
        }

        return distance;
    }

    public void CreateRoad()
    {
        // Each call creates a separate Road object at the world origin. The vertices use world
        // positions, so the mesh lines up with the control points.
        GameObject obj = new GameObject("Road");
        MeshFilter mF = (MeshFilter)obj.AddComponent(typeof(MeshFilter));
        MeshRenderer mR = (MeshRenderer)obj.AddComponent(typeof(MeshRenderer));

        int Divisions = Subdivision;
        // Segments are one fewer than the children, plus a closing one when loop is set.
        int controlCount = transform.childCount - 1 + Convert.ToInt32(loop);

        Vector3 res;
        Vector3 dir;

        Mesh mesh = new Mesh();
        Vector3[] controlPoints = new Vector3[controlCount + 1];

        int x = 0;
        foreach (Transform child in transform)
        {
            controlPoints[x++] = child.position;
        }

        Vector2 forward = Vector2.zero;
        // Two vertices per sample, stored at 2i and 2i+1, one for each road edge.
        Vector3[] verts = new Vector3[controlCount * 2 * Divisions];
        Vector2[] uvs = new Vector2[controlCount * 2 * Divisions];
        Vector3[] gizmoPoints = new Vector3[controlCount * Divisions];
        float DivisionHalf = 1.0f / Divisions;
        float[] widths = new float[controlCount * Divisions];
        // Slot k receives the chord from sample k-1 to sample k, so slot 0 stays 0 and the first
        // vertex pair starts at U = 0.
        float[] distances = new float[gizmoPoints.Length + 1];
		distances[0] = 0;

        int i = 0;
        for (int index = 0; index < gizmoPoints.Length; index++)
        {
            // With Subdivision 4, sample 6 gives 1.5, so the width is halfway between child 1 and
            // child 2.
            i = Mathf.FloorToInt(index * DivisionHalf);

            RoadData rD = transform.GetChild(i).GetComponent(typeof(RoadData)) as RoadData;

            i++;

            if (i >= controlCount + 1)
            {
                if (loop)
                {
                    i = 0;
                }
                else
                {
                    i = controlCount;
                }
            }

            RoadData rDNext = transform.GetChild(i).GetComponent(typeof(RoadData)) as RoadData;
            widths[index] = Mathf.Lerp(rD.Width, rDNext.Width, GetFraction(index * DivisionHalf));
			float n = Mathf.Clamp01((float)((index + 1) % controlCount * 2) / Divisions);
			n = (float)(((float)(index)) / gizmoPoints.Length);
			n *= controlCount;
			n -= Mathf.Floor(n);
			n *= 2;
			n--;
			if (n >= 0f)
			{
				n *= n;
				n = 1f - n;
			}
			else 
			{
				n = -(n * n);
				n = -1f - n;
			}

			n = 0;
			// Time is index/N, and time2 is the next sample's fraction, which wraps to 0 after the
			// last sample. With N = 8, sample 7 is measured back to the curve start.
			float time = (float)(Mathf.Max(index + n, 0)) / gizmoPoints.Length;
			res = Spline.Interp(controlPoints, time, EasingType.Linear);
			float time2 = (Mathf.Min(((((index + 1) + n) % gizmoPoints.Length) / gizmoPoints.Length), 1));
			Vector3 upper = Spline.Interp(controlPoints, time2, EasingType.Linear);
			distances[index + 1] = Vector3.Distance(res, upper);
            gizmoPoints[index] = res;
        }

        Vector3 store;
		float tot = 0;
        for (i = 0; i < controlCount * Divisions; i++)
        {
            // Res and store both start at the centre sample and become the two edge vertices.
            res = gizmoPoints[i];
            store = res;
            if (i < (controlCount * Divisions) - 1)
            {
                dir = gizmoPoints[i + 1];
            }
            else
            {
                // On the last sample, the direction carries on from the previous step, which
                // avoids a zero-length forward vector; a lone sample points at the next control
                // point.
                dir = i > 0 ? gizmoPoints[i] + Vector3.Normalize(gizmoPoints[i] - gizmoPoints[i - 1]) : controlPoints[1];
            }

            forward.x = dir.x - res.x;
            forward.y = dir.z - res.z;
            forward = forward.normalized;

            // With width 4 and forward (1,0), res moves 2 units along -z and store 2 units along
            // +z.
            res.x += (widths[i] / 2) * forward.y;
            res.z += -(widths[i] / 2) * forward.x;

            store.x += (widths[i] / 2) * forward.y - widths[i] * forward.y;
            store.z += (-widths[i] / 2) * forward.x + widths[i] * forward.x;

            // The even vertex of each pair lies on the right-hand side when looking along forward,
            // and the odd vertex on the left.
            verts[i * 2] = (res);

            verts[i * 2 + 1] = (store);
			// U grows by distance over width, so the texture keeps its proportions as the road
			// widens. Both vertices of a pair share U, while V is 0 on one edge and 1 on the
			// other.
			tot += distances[i] * UVTile / widths[i];
			float uvX = tot;
			uvs[i * 2].x = uvX;
            uvs[i * 2].y = 0;

			uvs[i * 2 + 1].x = uvX;
            uvs[i * 2 + 1].y = 1;
        }
        mesh.vertices = verts;
        mesh.uv = uvs;
        int[] tris = new int[(controlCount * 6) * Divisions];

        for (i = 0; i < verts.Length / 2 - 1; i++)
        {
            // Quad i joins pair i to pair i+1 as triangles (2i, 2i+1, 2i+2) and (2i+2, 2i+1,
            // 2i+3); for i = 0, these are 0,1,2 and 2,1,3.
            tris[0 + i * 6] = 0 + i * 2;
            tris[1 + i * 6] = 1 + i * 2;
            tris[2 + i * 6] = 2 + i * 2;
            tris[3 + i * 6] = 2 + i * 2;
            tris[4 + i * 6] = 1 + i * 2;
            tris[5 + i * 6] = 3 + i * 2;
        }
        tris[tris.Length - 6] = verts.Length - 4;
        tris[tris.Length - 5] = verts.Length - 3;
        tris[tris.Length - 4] = verts.Length - 2;
        tris[tris.Length - 3] = verts.Length - 2;
        tris[tris.Length - 2] = verts.Length - 3;
        tris[tris.Length - 1] = verts.Length - 1;
        mesh.SetIndices(tris, MeshTopology.Triangles, 0);
        // Normals are rebuilt after the indices are set, since they are derived from the
        // triangles.
        mesh.RecalculateNormals();

		if (RoadMaterial == null) RoadMaterial = Resources.Load("RoadDefault", typeof(Material)) as Material;;
        mR.GetComponent<Renderer>().material = RoadMaterial;
        mF.mesh = mesh;
		roadMesh = mesh;
        // The road is kept as its own object, so OnDestroy removes it along with the control points.
        roadObject = obj;
    }

    void Update()
    {
    }

    private void OnDrawGizmos()
    {
        m_CurrentChildren = gameObject.transform.childCount;
        Subdivision = Mathf.Max(Subdivision, 1);

        // The first draw always runs this, because m_OldChildren starts at -1. After that it runs
        // on a child-count change or when ForceUpdate is ticked.
        if ((m_CurrentChildren != m_OldChildren) || ForceUpdate)
        {
            var x = 0;
            foreach (Transform child in gameObject.transform)
            {
                child.gameObject.name = "Road Control Point " + x;
                x++;

                // Width 2 is applied only to children without a RoadData, so edited widths
                // survive.
                AddChildComponent(child.gameObject, 2);
            }
            ForceUpdate = false;
        }

        if (!CheckInitialized())
        {
            Initialize();
            if (!CheckInitialized())
            {
                return;
            }
        }

        Gizmos.color = Color.red;

        Spline.GizmoDraw(WayPoints, t, EasingType.Linear);

        Gizmos.color = Color.white;

        if (ShowRoadInEditor)
        {
            ShowRoadEditor();
        }
        // Updated last, so a draw that returns early retries the renaming next time.
        m_OldChildren = m_CurrentChildren;
    }

    public void DrawGizmosSelected()
    {
        OnDrawGizmosSelected();
    }

    /// <summary>
    /// Draws a sphere of radius 0.5 on every cached waypoint, including the repeated first child
    /// when looping.
    /// </summary>
    void OnDrawGizmosSelected()
    {
        if (!CheckInitialized())
        {
            Initialize();
            if (!CheckInitialized())
            {
                return;
            }
        }
        foreach (Transform t in WayPoints)
        {
            Gizmos.DrawSphere(t.position, 0.5f);
        }
    }

    void AddChildComponent(GameObject child, float width = 2)
    {
        if (!child.GetComponent(typeof(RoadData)))
        {
            child.AddComponent(typeof(RoadData));
            RoadData rD = child.GetComponent(typeof(RoadData)) as RoadData;
            rD.Width = width;
        }
    }


    /// <summary>
    /// Draws the road's two edges with gizmo lines, using the same sampling and sideways offsets as
    /// CreateRoad.
    /// </summary>
    void ShowRoadEditor()
    {
        int Divisions = Subdivision;
        int controlCount = transform.childCount - 1 + Convert.ToInt32(loop);

        Vector3[] gizmoPoints = new Vector3[controlCount * Divisions];
        Vector3[] controlPoints = new Vector3[controlCount + 1];

        int x = 0;
        foreach (Transform child in transform)
        {
            controlPoints[x++] = child.position;
        }

        int i;
        Vector3 interPoint, sndPoint;
        Vector3 lastPoint = controlPoints[0];
        Vector3 lastSndPoint = controlPoints[0];
        Vector3 dir;
        Vector2 forward = Vector2.zero;
        float DivisionHalf = 1.0f / Divisions;
        float[] widths = new float[controlCount * Divisions];
        for (int index = 0; index < gizmoPoints.Length; index++)
        {
            // Sample index divided by Subdivision gives the segment, and its fraction gives the
            // width blend.
            i = (int)Mathf.Floor(index * DivisionHalf);

            RoadData rD = transform.GetChild(i).GetComponent(typeof(RoadData)) as RoadData;

            i++;

            if (i >= controlCount + 1)
            {
                if (loop)
                {
                    i = 0;
                }
                else
                {
                    i = controlCount;
                }
            }

            RoadData rDNext = transform.GetChild(i).GetComponent(typeof(RoadData)) as RoadData;
            widths[index] = Mathf.Lerp(rD.Width, rDNext.Width, GetFraction(index * DivisionHalf));

            float time = (float)(Mathf.Max(index, 0)) / gizmoPoints.Length;
            interPoint = Spline.Interp(controlPoints, time, EasingType.Linear);
            gizmoPoints[index] = interPoint;
        }


        // Each line runs back to the previous edge points, starting from the first control point.
        for (i = 1; i < controlCount * Divisions; i++)
        {
            if (i < (controlCount * Divisions) - 1)
            {
                dir = gizmoPoints[i + 1];
            }
            else
            {
                dir = gizmoPoints[i];
            }
            float time = (float)(Mathf.Max(i, 0)) / gizmoPoints.Length;
            interPoint = Spline.Interp(controlPoints, time, EasingType.Linear);
            sndPoint = interPoint;
            forward.x = dir.x - interPoint.x;
            forward.y = dir.z - interPoint.z;
            forward = forward.normalized;

            interPoint.x += (widths[i] / 2) * forward.y;
            interPoint.z += -(widths[i] / 2) * forward.x;

            sndPoint.x += (widths[i] / 2) * forward.y - widths[i] * forward.y;
            sndPoint.z += (-widths[i] / 2) * forward.x + widths[i] * forward.x;

            Gizmos.DrawLine(interPoint, lastPoint);
            Gizmos.DrawLine(sndPoint, lastSndPoint);

            lastPoint = interPoint;

            lastSndPoint = sndPoint;
        }
    }

    /// <summary>
    /// Appends a control point as the last child, so it extends the end of the road. The width
    /// applies because the new object has no RoadData yet, and the next OnDrawGizmos sees the new
    /// child count and renames it.
    /// </summary>
    public void AddWayPoint(Vector3 position, float width = 2)
    {
        GameObject roadPiece = new GameObject("RoadPiece");
        roadPiece.transform.position = position;
        roadPiece.transform.parent = transform;
        AddChildComponent(roadPiece, width);
    }

    /// <summary>
    /// Destroys the mesh, the road object if it still exists, and every control point, immediately
    /// and in the editor as well.
    /// </summary>
    void OnDestroy()
    {
		DestroyImmediate(roadMesh);
        if (roadObject != null) DestroyImmediate(roadObject);
        foreach (Transform child in transform)
        {
            DestroyImmediate(child.gameObject);
        }
    }


}
