/*
 * Shows the leader's unspent skill points as a label over a sprite on the same object. Awake hides
 * both. OnEnable shows them only when a leader is selected and has remaining skill points, then
 * calls UpdateIndicator. UpdateIndicator recomputes the count and either hides both or shows the
 * number.
 */
using UnityEngine;


//Check for current leader points for remaining points. 
//(Used on the Stronghold UI button, the Box/Lounge buttons under it, and the LeaderTalents button )
public class LeaderTalentIndicator : MonoBehaviour
{
    Transform mTrans;
        
    public UILabel pointText;
    private UISprite background;
    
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

    void Awake()
    {
        // The sprite is looked up on this object, so it may be absent; every use is null-checked.
        background = cachedTransform.GetComponent<UISprite>();

        if (pointText)
            pointText.enabled = false;

        if (background)
            background.enabled = false;
    }

    void OnEnable()
    {
        bool enabled = false;

        if (LeaderManager.Instance.Leader != UnitTypes.NONE && LeaderManager.Instance.GetLeaderByUnit(LeaderManager.Instance.Leader).RemainingSkillpoint != 0)
            enabled = true;

        if (pointText)
            pointText.enabled = enabled;

        if (background)
            background.enabled = enabled;

        UpdateIndicator();
    }

    void OnDisable()
    {
        if (pointText)
            pointText.enabled = false;

        if (background)
            background.enabled = false;
    }

    public void UpdateIndicator()
    {
        // Total skill points minus used ones, for example 5 total and 3 used shows "2".
        int addPoint = LeaderManager.Instance.Leader_Skillpoints - LeaderManager.Instance.GetLeaderUsedSkillpoints();

        if (addPoint == 0)
        {
            // A zero count reuses OnDisable to hide both the label and the sprite.
            OnDisable();
            return;
        }

        if (pointText)
        {
            pointText.enabled = true;
            pointText.text = addPoint.ToString();
        }

        if (background)
            background.enabled = true;
    }
}
