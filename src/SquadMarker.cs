/*
 * Places a screen marker for each squad from ToolKit's clamped screen position. Enabled markers
 * register in a shared static list. UpdateInstances sorts that list by recorded depth and updates
 * each marker in turn. An update positions and rotates the widget, nudges off-screen markers
 * upward away from overlaps, and sets colour and selection alpha. Clicking a marker selects its
 * squad.
 */
using System.Collections.Generic;
using UnityEngine;

public class SquadMarker : MonoBehaviour
{
    [System.NonSerialized]
    public Squad squad;
    [System.NonSerialized]
    public Collider uiCollider;

    /// <summary>
    /// OnEnable and OnDisable keep this list to enabled markers. AddInstance ignores duplicates and
    /// RemoveInstance ignores markers that are not listed.
    /// </summary>
    protected static List<SquadMarker> allInstances = null;

    public UISprite sprite;
    public UIWidget widget;

    private Transform mTrans = null;

    [System.NonSerialized]
    public Vector3 posOnScreen;
    [System.NonSerialized]
    private float distance;

    /// <summary>
    /// Extra z rotation in degrees applied after the computed rotation. A value of 0 skips the
    /// Rotate call.
    /// </summary>
    public float angleOffset = 90f;
    public Vector3 offset = new Vector3 (0f, 2f, 0f);
    public Vector4 edgeClampOffset = new Vector4(0f, 0f, 0f, -50f);

    /// <summary>
    /// The frame of this marker's last full update. Colliding ignores markers whose value is not
    /// the current frame, so only markers already placed this frame count as obstacles.
    /// </summary>
    [System.NonSerialized]
    public int updateFrame = -1;

    public static List<SquadMarker> AllInstances
    {
        get
        {
            if (allInstances == null)
            {
                allInstances = new List<SquadMarker>();
            }

            return allInstances;
        }
    }

    protected static void AddInstance(SquadMarker item)
    {
        if (allInstances == null)
        {
            allInstances = new List<SquadMarker>();
        }

        if (allInstances.Contains(item))
        {
            return;
        }

        allInstances.Add(item);
    }

    protected static void RemoveInstance(SquadMarker item)
    {
        if (item == null)
        {
            return;
        }

        if (allInstances == null)
        {
            return;
        }

        if (!allInstances.Contains(item))
        {
            return;
        }

        allInstances.Remove(item);
    }

    public static int SortByDistance(SquadMarker a, SquadMarker b)
    {
        return a.distance.CompareTo(b.distance);
    }

    /// <summary>
    /// Sorts by the distance each marker stored in its previous update, because UpdateInstance sets
    /// distance only after the sort. Smaller depths are updated first.
    /// </summary>
    public static void SortInstances()
    {
        if (allInstances == null)
        {
            return;
        }

        allInstances.Sort(SortByDistance);
    }

    public Transform cachedTransform
    {
        get
        {
            if (!mTrans)
            {
                mTrans = transform;
            }

            return mTrans;
        }
    }

    public static void UpdateInstances()
    {
        if (allInstances == null)
        {
            return;
        }

        SortInstances();

        for (int i = 0; i < allInstances.Count; i++)
        {
            SquadMarker _marker = allInstances[i];

            if (_marker)
            {
                _marker.UpdateInstance();
            }
        }
    }

    public void Start()
    {
        if (sprite == null)
        {
            sprite = GetComponentInChildren<UISprite>();
        }

        if (widget == null)
        {
            widget = GetComponent<UIWidget>();
        }

        if (uiCollider == null)
        {
            uiCollider = GetComponent<Collider>();
        }
    }

    public void OnEnable()
    {
        AddInstance(this);
    }
    public void OnDisable()
    {
        RemoveInstance(this);
    }

    public void UpdateInstance()
    {
        if (squad == null || sprite == null || widget == null)
        {
            return;
        }

        // The clamped position's z is saved as the sort distance and then zeroed so the marker
        // lies in the UI plane.
        bool isOnScreen = ToolKit.GetPositionOnScreenClamped(squad.SquadPosition + offset, out posOnScreen, edgeClampOffset);

        distance = posOnScreen.z;

        posOnScreen.z = 0f;

        cachedTransform.localPosition = posOnScreen;

        // rotAmount grows by 0.01 per unit of distance between the clamped point and the squad's
        // unclamped screen point, reaching a full turn at 100 units. At 50 units it is 0.5, a half
        // Slerp toward facing from screen centre to the squad. With no shift the result is
        // identity.
        if (isOnScreen)
        {
            Vector3 _origPos = ToolKit.GetPositionOnScreen(squad.SquadPosition);
            _origPos.z = 0f;

            Vector3 diff = (_origPos - posOnScreen);

            float rotAmount = Mathf.Clamp01 (diff.magnitude * 0.01f);

            Quaternion rot = Quaternion.Slerp(Quaternion.identity, Quaternion.LookRotation(_origPos - ToolKit.CenterOfScreen(), Vector3.forward), rotAmount);

            // Zeroing x and y keeps only the z part of the quaternion, so the widget turns about
            // the screen axis alone.
            rot.x = 0f;
            rot.y = 0f;

            widget.cachedTransform.rotation = rot;
        }
        else
        {
            widget.cachedTransform.rotation = Quaternion.identity;
        }

        if (angleOffset != 0f)
        {
            widget.cachedTransform.Rotate(new Vector3(0f, 0f, angleOffset));
        }

        // Off-screen markers move up 10 units at a time, up to 15 tries (150 units), until they no
        // longer overlap a marker already placed this frame.
        if (!isOnScreen)
        {
            for (int tries = 0; tries < 15; ++tries)
            {
                if (!Colliding())
                {
                    break;
                }

                posOnScreen.y += 10f;
                cachedTransform.localPosition = posOnScreen;                
            }
        }

        // Colour and alpha are only written when they change. Alpha is 1 for the selected squad
        // and 0.5 for all others.
        if (sprite.color != squad.SquadColor)
        {
            sprite.color = squad.SquadColor;
        }

        float alpha = SquadManager.Instance.IsSelected(squad) ? 1f:0.5f;

        if (widget.alpha != alpha)
        {
            widget.alpha = alpha;
        }

        updateFrame = Time.frameCount;
    }

    /// <summary>
    /// Only counts markers updated this frame whose collider centre is at or below this one's, and
    /// returns true on the first bounds intersection. Without its own uiCollider a marker never
    /// reports a collision.
    /// </summary>
    private bool Colliding()
    {
        if(!uiCollider)
        {
            return false;
        }

        for (int i = 0; i < allInstances.Count; i++)
        {
            SquadMarker _marker = allInstances[i];

            if (!_marker)
            {
                continue;
            }

            if(_marker == this)
            {
                continue;
            }
            else if (_marker.updateFrame != Time.frameCount)
            {
                continue;
            }
            else if (!_marker.uiCollider)
            {
                continue;
            }
            else if (uiCollider.bounds.center.y < _marker.uiCollider.bounds.center.y)
            {
                continue;
            }
            else if (uiCollider.bounds.Intersects(_marker.uiCollider.bounds))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// NGUI sends OnClick to the object holding the collider. The marker responds by selecting its
    /// squad through SquadManager.
    /// </summary>
    private void OnClick()
    {
        if (squad)
        {
            SquadManager.Instance.SelectSquad(squad, true);
        }
    }
}
