/*
 * Feeds one FOWGenerator revealer from this component. Awake registers it, LateUpdate copies a
 * fixed position and the range into it once per activation, and OnDisable, Refresh and OnDestroy
 * reset, rebuild or unregister it. The position is captured once in Start, so moving the object
 * later does not move the hole in the fog.
 */
using UnityEngine;




public class FOWRevealer : MonoBehaviour
{
    private bool bActive = false;
    // Is this revealer active?

    public bool isActive
    {
        get { return bActive;}
        // Besides storing the flag, this asks the generator to leave its idle state at its next
        // update tick.
        set { bActive = value; FOWGenerator.ForceUpdate(); }
    }
    public Vector2 range = new Vector2(2f, 30f);
    public bool DefaultActive = false;
    private Vector3 startPos = Vector3.zero;
    private bool bUpdated = false;

    /// <summary>
    /// Create the revealer on awake.
    /// </summary>

    FOWGenerator.Revealer mRevealer;

    void Awake() { mRevealer = FOWGenerator.CreateRevealer(); }

    /// <summary>
    /// Remove the revealer on destroy.
    /// </summary>

    void OnDisable()
    {
        mRevealer.isActive = false;
        bUpdated = false;
    }

    void OnDestroy()
    {
        FOWGenerator.DeleteRevealer(mRevealer);
        mRevealer = null;
    }

    void Start()
    {
        startPos = transform.localPosition;
        // The generator reads revealer positions as offsets from its lower corner, so half the
        // world size is added. With worldSize 9512, a local coordinate of 0 becomes 4756.
        startPos.x += FOWGenerator.instance.worldSize * 0.5f;
        startPos.y += FOWGenerator.instance.worldSize * 0.5f;

    }

    [ContextMenu("Refresh")]
    void Refresh()
    {
        bUpdated = false;
        if (mRevealer != null)
        {
            mRevealer.cachedBuffer = null;
        }
    }
    /// <summary>
    /// Update the revealer's properties.
    /// </summary>

    void LateUpdate()
    {
        if (mRevealer == null)
            return;
        if ((isActive || DefaultActive) && !bUpdated)
        {
            mRevealer.pos = startPos;

            // Converting from world coodinates into FOW space 
            {
                // Local y is treated as the FOW z axis, which the generator maps to texture rows.
                float tmp = mRevealer.pos.z;
                mRevealer.pos.z = mRevealer.pos.y;
                mRevealer.pos.y = tmp;
            }

            mRevealer.inner = range.x;
            mRevealer.outer = range.y;
            mRevealer.isActive = true;
            bUpdated = true;


        }
        else if (!bUpdated)
        {
            mRevealer.isActive = false;
            // Clearing the cache makes the next activation rebuild the revealed shape from the
            // current range.
            mRevealer.cachedBuffer = null;
        }
    }

    void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.white;
        Gizmos.DrawWireSphere(transform.position, range.x);

        Gizmos.color = Color.grey;
        Gizmos.DrawWireSphere(transform.position, range.y);
    }
  

}
