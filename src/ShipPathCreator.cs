/*
 * Builds a closed route for ships from this object's children, draws it as editor gizmos and moves
 * registered follower objects along it each play-mode frame. Initialize caches the child
 * transforms in WayPoints. CheckInitialized triggers that rebuild whenever the cached length no
 * longer matches the child count. OnDrawGizmos renames the children and gives each one a RoadData
 * width, which ShowRoadEditor and GetPath later read by child index. AddFollower gives each object
 * its own randomly offset ShipPath and start fraction, and Update advances every follower through
 * Spline.MoveOnPath.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

[ExecuteInEditMode]
public class ShipPathCreator : MonoBehaviour
{
    /// <summary>
    /// Cache of the child transforms in hierarchy order, plus the first child again when loop is
    /// set. Initialize rebuilds it whenever its length stops matching the child count, which
    /// replaces anything assigned in the inspector.
    /// </summary>
    public Transform[] WayPoints;
    /// <summary>
    /// Samples per segment between neighbouring control points. OnDrawGizmos raises it to at least
    /// 1, so ShowRoadEditor's 1/Divisions step stays finite.
    /// </summary>
    public int Subdivision = 4;
    /// <summary>
    /// Returns the fractional part of val, used as the blend between two control points' widths.
    /// FloorToInt rounds down, so -0.25 gives 0.75.
    /// </summary>
    private float GetFraction(float val)
    {
        var a = Mathf.FloorToInt(val);
        return val - a;
    }

    /// <summary>
    /// Followers advanced by Update. AddFollower keeps at most one entry per GameObject, and
    /// GetFollowerIndex searches the list linearly.
    /// </summary>
    public List<ShipPathFollower> allFollowers = new List<ShipPathFollower>();
    /// <summary>
    /// Fails on a null or empty cache, when bInitialize is set, or when the length differs from the
    /// child count plus one for loop. Adding or removing a child therefore forces a rebuild.
    /// </summary>
    private bool CheckInitialized()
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

    private void Initialize()
    {
        int extra = Convert.ToInt32(loop);
        // One slot per child plus one for the repeated first child when loop is true.
        WayPoints = new Transform[transform.childCount + extra];
        int x = 0;
        foreach (Transform child in transform)
        {
            WayPoints[x++] = child;
        }
        // Closes the loop by repeating the first child as the final waypoint.
        if (loop) WayPoints[x++] = transform.GetChild(0);
        bInitialize = false;
    }

    float t;
    bool bInitialize;
    bool loop;
    public bool ShowRoadInEditor;

    public void UpdateSpline()
    {
        if (!CheckInitialized())
        {
            Initialize();
            // A second failure means the hierarchy gives no usable waypoints, so the rest is
            // skipped.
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

    public bool ForceUpdate;

    private int m_CurrentChildren;
    private int m_OldChildren = -1;

    public bool PathTest;
    public bool RandomPathGeneration;

    private void OnDrawGizmos()
    {
        m_CurrentChildren = gameObject.transform.childCount;
        Subdivision = Mathf.Max(Subdivision, 1);
        // Renaming and RoadData setup run only when the child count changed since the last
        // completed draw or ForceUpdate is ticked. m_OldChildren starts at -1, so the first draw
        // always runs them.
        if ((m_CurrentChildren != m_OldChildren) || ForceUpdate)
        {
            var x = 0;
            foreach (Transform child in gameObject.transform)
            {
                child.gameObject.name = "Ship Path Point " + x;
                x++;

                // Only children lacking a RoadData get one of width 2, so widths set by hand are
                // kept.
                AddChildComponent(child.gameObject, 2);
            }
            ForceUpdate = false;
        }

        // PathTest acts as an inspector button: it makes one GetPath call, then resets itself.
        if (PathTest)
        {
            GetPath();
            PathTest = false;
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
        // Recorded last, so an early return above leaves a child-count change pending for the next
        // draw.
        m_OldChildren = m_CurrentChildren;
    }

    public void DrawGizmosSelected()
    {
        OnDrawGizmosSelected();
    }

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



    /// <summary>
    /// Adds a RoadData with the given width unless the child already has one; an existing component
    /// keeps its width.
    /// </summary>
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
    /// Compares by GameObject reference and returns -1 when obj is not followed.
    /// </summary>
    public int GetFollowerIndex(GameObject obj)
    {

        for (int i = 0; i < allFollowers.Count; i++)
        {
            ShipPathFollower each = allFollowers[i];
            if (each.obj == obj)
            {
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// A null or destroyed obj yields null, and a repeated call for the same object returns the
    /// existing follower unchanged. A new follower gets its own path from GetPath and a random
    /// start fraction between 0 and 1.
    /// </summary>
    public ShipPathFollower AddFollower(GameObject obj)
    {
        if (!obj)
        {
            return null;
        }

        int i = GetFollowerIndex(obj);
        if (i != -1)
        {
            return allFollowers[i];
        }

        ShipPathFollower follower = new ShipPathFollower();
        follower.t = UnityEngine.Random.Range(0f, 1f);
        follower.path = GetPath();
        follower.obj = obj;
        follower.transform = obj.transform;


        // Places the object at the sampled start point before Update first moves it.
        follower.transform.position = Spline.Interp(follower.path.WayPoints, follower.t, EasingType.Linear);

        allFollowers.Add(follower);
        return follower;
    }

    /// <summary>
    /// Drops obj's entry if present and ignores null, destroyed or unknown objects. The GameObject
    /// itself is left in the scene.
    /// </summary>
    public void RemoveFollower(GameObject obj)
    {
        if (!obj)
        {
            return;
        }

        int i = GetFollowerIndex(obj);
        if (i == -1)
        {
            return;
        }
        allFollowers.RemoveAt(i);
    }

    /// <summary>
    /// Per-object state for Update: the moved transform, its own path, a progress value passed by
    /// ref to Spline.MoveOnPath, and a speed that defaults to 2.
    /// </summary>
    public class ShipPathFollower
    {
        public GameObject obj;
        public Transform transform;
        public float t;
        public ShipPath path;
        public float speed = 2f;
    }

    void Update()
    {
        // ExecuteInEditMode makes Update run in the editor too, so this check keeps followers
        // still outside play mode.
        if (!Application.isPlaying)
        {
            return;
        }
        for (int i = 0, l = allFollowers.Count; i < l; i++)
        {
            ShipPathFollower follower = allFollowers[i];
            // Entries whose object was destroyed are skipped but stay in the list.
            if (!follower.obj)
            {
                continue;
            }

            // Rotation is copied out because a property cannot be passed by ref; MoveOnPath
            // updates the copy, which is then written back.
            var quat = follower.transform.rotation;
            follower.transform.position = Spline.MoveOnPath(follower.path.WayPoints, follower.transform.position, ref follower.t, ref quat, follower.speed);
            follower.transform.rotation = quat;
        }
    }


    /// <summary>
    /// Draws both road edges as line strips. It samples the curve controlCount*Subdivision times,
    /// blends each sample's width between its control point and the next, and offsets the sample
    /// sideways in the XZ plane by half that width to each side.
    /// </summary>
    void ShowRoadEditor()
    {
        int Divisions = Subdivision;
        // Segments are one fewer than the children, plus a closing one when loop is set. With 3
        // children and no loop, this gives 2.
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
            // With Subdivision 4, sample 5 gives 1.25, so i is 1 and the width is blended a
            // quarter of the way from child 1 toward child 2.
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

            // Time runs from 0 up to (N-1)/N; with 2 segments of 4 samples, it stops at 7/8.
            float time = (float)(Mathf.Max(index, 0)) / gizmoPoints.Length;
            interPoint = Spline.Interp(controlPoints, time, EasingType.Linear);
            gizmoPoints[index] = interPoint;
        }


        // Starts at 1 because each line joins a sample's edge points to the previous ones, and the
        // first previous points are the first control point.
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
            // Forward holds the XZ step to the next sample, with world z stored in y. The vector
            // (forward.y, -forward.x) is its quarter turn to the right.
            forward.x = dir.x - interPoint.x;
            forward.y = dir.z - interPoint.z;
            forward = forward.normalized;

            // With width 2 and forward (0,1), this edge moves 1 unit along +x.
            interPoint.x += (widths[i] / 2) * forward.y;
            interPoint.z += -(widths[i] / 2) * forward.x;

            // Half the width minus the full width puts this edge on the opposite side; the same
            // example moves it 1 unit along -x.
            sndPoint.x += (widths[i] / 2) * forward.y - widths[i] * forward.y;
            sndPoint.z += (-widths[i] / 2) * forward.x + widths[i] * forward.x;

            Gizmos.DrawLine(interPoint, lastPoint);
            Gizmos.DrawLine(sndPoint, lastSndPoint);

            lastPoint = interPoint;

            lastSndPoint = sndPoint;
        }
    }

    Vector3 GetNextPoint(Vector3 currentPos)
    {
        return new Vector3();
    }

    /// <summary>
    /// Builds one follower path by pushing each waypoint except the last sideways across the road.
    /// Each point gets its own random amount when RandomPathGeneration is set. Otherwise, one
    /// shared random fraction keeps the ship at the same relative position across the road.
    /// </summary>
    public ShipPath GetPath()
    {
        // At waypoint 0, previous wraps to the last waypoint. From then on, previous and next are
        // the immediate neighbours of i, so dir is the chord between them.
        int previous = WayPoints.Length - 1;
        int next = 1;
        Vector3[] tempPath = new Vector3[WayPoints.Length];

        float InterpStart = UnityEngine.Random.Range(0f, 1f);

        for (int i = 0; i < WayPoints.Length - 1; i++)
        {
            Vector3 dir = Vector3.Normalize(WayPoints[next].position - WayPoints[previous].position);
            RotateY(ref dir, 90f);


            // The half-width comes from child i's RoadData, so waypoint i must match child i.
            Vector3 fromP = dir * (transform.GetChild(i).GetComponent(typeof(RoadData)) as RoadData).Width / 2;
            Vector3 toP = fromP;
            // Mirrors fromP in X and Z only, keeping the height.
            toP.x = -toP.x;
            toP.z = -toP.z;

            tempPath[i] = WayPoints[i].position;



            if (RandomPathGeneration)
            {
                tempPath[i] += RandomInterpVector3(fromP, toP);
            }
            else
            {
                tempPath[i] += PercentileInterpVector3(fromP, toP, InterpStart);
            }

            if (next < WayPoints.Length - 1)
            {
                next++;
            }
            else
            {
                next = 0;
            }
            previous = i;
        }
        // Copies the first offset point into the last slot, closing the path.
        tempPath[WayPoints.Length - 1] = tempPath[0];
        ShipPath s = new ShipPath(tempPath);
        return s;


    }

    /// <summary>
    /// Clamps percentage to [0,1] and lerps each component; 0.25 between (-1,0,0) and (1,0,0) gives
    /// (-0.5,0,0).
    /// </summary>
    Vector3 PercentileInterpVector3(Vector3 min, Vector3 max, float percentage)
    {
        percentage = Mathf.Max(Mathf.Min(1, percentage), 0);
        Vector3 newV = new Vector3(Mathf.Lerp(min.x, max.x, percentage), Mathf.Lerp(min.y, max.y, percentage), Mathf.Lerp(min.z, max.z, percentage));
        return newV;

    }

    /// <summary>
    /// Picks each component independently, so the result can lie anywhere in the box spanned by min
    /// and max, not only on the line between them.
    /// </summary>
    Vector3 RandomInterpVector3(Vector3 min, Vector3 max)
    {
        Vector3 newV = new Vector3(UnityEngine.Random.Range(min.x, max.x), UnityEngine.Random.Range(min.y, max.y), UnityEngine.Random.Range(min.z, max.z));
        return newV;

    }

    /// <summary>
    /// Destroying this object also deletes every control point child immediately, in the editor as
    /// well.
    /// </summary>
    void OnDestroy()
    {
        foreach (Transform child in transform)
        {
            DestroyImmediate(child.gameObject);
        }
    }

    /// <summary>
    /// Rotates v about the Y axis in place, with angle treated as radians as Mathf.Sin and
    /// Mathf.Cos take it.
    /// </summary>
    void RotateY(ref Vector3 v, float angle)
    {
        var sin = Mathf.Sin(angle);
        var cos = Mathf.Cos(angle);

        var tx = v.x;
        var tz = v.z;

        v.x = (cos * tx) + (sin * tz);
        v.z = (cos * tz) - (sin * tx);
    }

    /// <summary>
    /// Rotates v about the X axis in place, with angle in radians.
    /// </summary>
    void RotateX(ref Vector3 v, float angle)
    {
        var sin = Mathf.Sin(angle);
        var cos = Mathf.Cos(angle);

        var ty = v.y;
        var tz = v.z;

        v.y = (cos * ty) - (sin * tz);
        v.z = (cos * tz) + (sin * ty);
    }

    /// <summary>
    /// Rotates v about the Z axis in place, with angle in radians.
    /// </summary>
    void RotateZ(ref Vector3 v, float angle)
    {
        var sin = Mathf.Sin(angle);
        var cos = Mathf.Cos(angle);

        var tx = v.x;
        var ty = v.y;

        v.x = (cos * tx) - (sin * ty);
        v.y = (cos * ty) + (sin * tx);
    }
}
