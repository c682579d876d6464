using System;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// The zone polygon is made of child transforms whose names contain "Vertex", taken in child order.
/// All tests use their world x and z and ignore y.
/// </summary>
public class SpawnZone : MonoBehaviour
{

    #region Static singelton class methods
    public static SpawnZone instance;

    /// <summary>
    /// The zone enabled last becomes instance. OnDisable clears the field only if it still points
    /// here, so disabling an older zone keeps the newer one.
    /// </summary>
    void OnEnable()
    {
        instance = this;
        GameManager.onChangedFromVisitToAttack += AttackStarted;
    }

    void OnDisable()
    {
        if (instance == this) instance = null;
        GameManager.onChangedFromVisitToAttack -= AttackStarted;
    }

    #endregion

    /// <summary>
    /// Sets the attacker deploy zone visible when the attack started
    /// </summary>
    private void AttackStarted()
    {
        SetVisible(true);
    }

    private Transform mTrans;

    /// <summary>
    /// Returns the cached transform.
    /// </summary>
    public Transform cachedTransform { get { if (mTrans == null) mTrans = transform; return mTrans; } }

    private GameObject mGo;

    public GameObject cachedGameObject { get { if (mGo == null) mGo = gameObject; return mGo; } }

    private List<Transform> ChildVertices = new List<Transform>();

    void Start()
    {
        // Vertices are gathered once at Start, so children added later are never part of the zone.
        ChildVertices.Clear();
        foreach (Transform t in cachedTransform)
        {
            if (t.name.Contains("Vertex"))
                ChildVertices.Add(t);
        }

        if (GameManager.Instance.CurrentLevel == null)
        {
            SetVisible(false);
            return;
        }

        if (!GameManager.Instance.CurrentLevel.IsHostile())
        {
            SetVisible(false);
            return;
        }

        SetVisible(true);
    }

    public void SetVisible(bool b)
    {
        // The zone renderer is always kept hidden.
        this.GetComponent<Renderer>().enabled = false;
    }

    /// <summary>
    /// Even-odd ray cast in the XZ plane: each edge crossed to the right of the point toggles
    /// inside. With fewer than 4 vertices the result is always false.
    /// </summary>
    public bool IsPointInside(Vector3 point)
    {
        if (ChildVertices.Count < 4)
        {
            Debug.LogError("Spawnzone has invalid vertices. Can't get nearest vertex");
            return false;
        }

        int m_numPoints = ChildVertices.Count;
        // j starts at the last vertex, so the first pair tested is the closing edge from last to
        // first.
        int j = m_numPoints - 1;
        bool inside = false;
        for (int i = 0; i < m_numPoints; j = i++)
        {
            Vector3 vectI = ChildVertices[i].position;
            Vector3 vectJ = ChildVertices[j].position;
            // The half-open test (<= on one end, < on the other) counts a vertex at exactly
            // point.z once. It also rejects edges with equal z, so the division never divides by
            // zero.
            if
                ((((vectI.z <= point.z) && (point.z < vectJ.z)) ||
                  ((vectJ.z <= point.z) && (point.z < vectI.z))) &&
                (point.x < (vectJ.x - vectI.x) * (point.z - vectI.z) / (vectJ.z - vectI.z) + vectI.x))
                inside = !inside;
        }
        return inside;
    }

    /// <summary>
    /// Returns the point on the zone edges nearest to the given point, using squared 2D distance.
    /// With fewer than 4 vertices it returns the zone position.
    /// </summary>
    public Vector3 PointOnEdge(Vector3 point)
    {
        if (ChildVertices.Count < 4)
        {
            Debug.LogError("Spawnzone has invalid vertices. Can't get nearest vertex");
            return cachedTransform.position;
        }

        Vector3 intersectPoint = Vector3.zero;
        float minDist = float.PositiveInfinity;
        // The two loops together test edges 0-1 through (n-1)-0. For 6 vertices, side1Vert is
        // 3: edges 0-1 and 1-2, then 2-3, 3-4, 4-5 and 5-0. The edge from the last vertex back to
        // the first is among them.
        int side1Vert = ChildVertices.Count / 2;
        for (int i = 1; i < side1Vert; i++)
        {
            Vector3 start = ChildVertices[i - 1].position;
            Vector3 end = ChildVertices[i].position;
            Vector3 intersect = ProjectPointOnLineSegment(start, end, point);
            float distance = ToolKit.SqrDistance2D(intersect, point);

            if (distance < minDist)
            {
                intersectPoint = intersect;
                minDist = distance;
            }
        }

        for (int i = side1Vert; i <= ChildVertices.Count; i++)
        {
            Vector3 start = ChildVertices[i - 1].position;
            Vector3 end = ChildVertices[i % ChildVertices.Count].position;
            Vector3 intersect = ProjectPointOnLineSegment(start, end, point);
            float distance = ToolKit.SqrDistance2D(intersect, point);

            if (distance < minDist)
            {
                intersectPoint = intersect;
                minDist = distance;
            }
        }

        return intersectPoint;
    }

    /// <summary>
    /// Returns the mid point of the zone side nearest to the given point.
    /// </summary>
    /// <param name="point"></param>
    /// <returns></returns>
    public Vector4 GetRetreatTargetPoint(Vector3 point)
    {
        if (ChildVertices.Count < 4)
        {
            Debug.LogError("Spawnzone has invalid vertices. Can't get retreat point.");
            return (Vector4)cachedTransform.position;
        }

        const int SIDE1 = 0;

        // Vertices are split by order: the first Count/2 belong to side one and the rest to side
        // two. For 4 vertices, mid1 averages vertices 0 and 1.
        int side1Vert = ChildVertices.Count / 2;
        int side2Vert = 0;

        Vector3 mid1 = ChildVertices[SIDE1].position;
        Vector3 mid2 = Vector3.zero;

        for (int i = 1; i < ChildVertices.Count; i++)
        {
            if (i < side1Vert)
            {
                mid1 += ChildVertices[i].position;
                continue;
            }

            side2Vert++;
            mid2 += ChildVertices[i].position;
        }

        if (side1Vert > 0) mid1 /= side1Vert;
        if (side2Vert > 0) mid2 /= side2Vert;

        float dist1 = ToolKit.SqrDistance2D(point, mid1);
        float dist2 = ToolKit.SqrDistance2D(point, mid2);

        // On equal distances side one wins. The Vector4 cast sets w to 0.
        if (dist1 > dist2)
        {
            return (Vector4)mid2;
        }
        return (Vector4)mid1;
    }

    /// <summary>
    /// lineVec must be unit length for t to be a distance along the line. A zero vector gives back
    /// linePoint1.
    /// </summary>
    public static Vector3 ProjectPointOnLine(Vector3 linePoint, Vector3 lineVec, Vector3 point)
    {
        Vector3 linePointToPoint = point - linePoint;
        float t = Vector3.Dot(linePointToPoint, lineVec);
        return linePoint + lineVec * t;
    }

    /// <summary>
    /// Projects the point on line segment.  Returns the closest line end as a point if the 
    /// projection isn't on the line.
    /// </summary>
    public static Vector3 ProjectPointOnLineSegment(Vector3 linePoint1, Vector3 linePoint2, Vector3 point)
    {
        // A zero-length segment normalizes to zero and so yields linePoint1.
        Vector3 lineEndToEnd = linePoint2 - linePoint1;

        Vector3 closestPoint = ProjectPointOnLine(linePoint1, lineEndToEnd.normalized, point);
        int whichSide = PointOnWhichSideOfLineSegment(linePoint1, linePoint2, closestPoint);

        if (whichSide == 0) return closestPoint;
        if (whichSide == 1) return linePoint1;
        if (whichSide == 2) return linePoint2;

        return Vector3.zero;
    }

    /// <summary>
    /// This returns a code rather than a boolean as the question "is point on line segment" actually has 3 possible answers:
    /// 
    /// 0 - point falls on line segment
    /// 1 - point falls 'behind' line segment
    /// 2 - point falls after the 'end' of the line segment
    /// </summary>
    public static int PointOnWhichSideOfLineSegment(Vector3 linePoint1, Vector3 linePoint2, Vector3 point)
    {
        Vector3 lineVec = linePoint2 - linePoint1;
        Vector3 pointVec = point - linePoint1;

        // The length comparison is only a segment test because the point is already projected onto
        // the line. A dot of 0, a point exactly at linePoint1, reports 1.
        float dot = Vector3.Dot(pointVec, lineVec);

        //point is on side of linePoint2, compared to linePoint1
        if (dot > 0)
        {
            //point is on the line segment
            if (pointVec.magnitude <= lineVec.magnitude) return 0;
            else //point is not on the line segment and it is on the side of linePoint2
                return 2;
        }
        else //Point is not on side of linePoint2, compared to linePoint1.
            return 1;                
    }
}
