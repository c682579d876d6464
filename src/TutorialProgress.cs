/*
 * Runs the four-part tutorial progress reward track and a set of HUD lock and unlock helpers. A
 * single `instance` is kept, and any duplicate object destroys itself in Awake. On creation it
 * asks the server for the TUTORIAL_REWARD game parameter and caches its "value" as the skull
 * reward. `Set` marks every part up to the given one as completed, and `CompleteTutorialPart`
 * sends a reward request for each part not yet recorded in the `TutorialsManager` collected list.
 * `FinalReward` and `Complete` lock or unlock HUD elements when the tutorial ends.
 */
using UnityEngine;
using System.Collections;

public class TutorialProgress : MonoBehaviour
{
    public GameObject tutorialProgressBackground;

    public UILabel tutorialPartLabel;

    /// <summary>
    /// Empty progress bar sprite
    /// </summary>
    public UISprite tutorialProgressBarEmpty;

    /// <summary>
    /// Full progress bar sprite
    /// </summary>
    public UISprite tutorialProgressBarFill;

    /// <summary>
    /// Prefill progress bar sprite.
    /// </summary>
    public UISprite tutorialProgressBarPrefill;

    public UISprite tutorialProgressPointer;
    public Animator pointerAnimator;
    private GameObject _chestGlimmerParticle;

    // Tutorial step counter static is the current active and incomplete tutorial segment
    static int _currentTutorialPart;
    /// <summary>
    /// Reward ids run from 1 to this count inclusive; id 0 is outside the range.
    /// </summary>
    static int _tutorialPartCount = 4;

    TutorialElementDescriptor toCheckAdvancement = new TutorialElementDescriptor();

    public static TutorialProgress instance;

    public int skullRewardAmount { get; private set; }
    public bool isInitialized { get; private set; }

    /// <summary>
    /// Returns false when the collected list is null, so no reward counts as collected until
    /// `TutorialsManager` has one.
    /// </summary>
    public static bool isRewardCollected(int reward)
    {
        return TutorialsManager.Instance.collectedProgressReward != null && TutorialsManager.Instance.collectedProgressReward.Contains(reward);
    }
    /// <summary>
    /// Checks ids 1 to 4 and returns true on the first uncollected id. It returns false only when
    /// all four are in the collected list.
    /// </summary>
    public static bool AnyUncollectedRewards()
    {
        for (int i = 1; i <= _tutorialPartCount; ++i)
        {
            if (!isRewardCollected(i))
            {
                return true;
            }
        }
        return false;
    }
    
    private void Awake()
    {
        // A second `TutorialProgress` destroys its own GameObject and returns before `Initialize`,
        // so the first instance keeps the static reference.
        if(instance != null)
        {
            Destroy(gameObject);
            return;
        }

        instance = this;
        Initialize();
    }

    void OnDestroy()
    {
        // Clears the static reference only when this object owns it, so a destroyed duplicate
        // can't null out the live instance.
        if (instance == this)
        {
            instance = null;
        }
    }

    /// <summary>
    /// Ignores ids outside 1 to 4 and ids already collected. Otherwise it sends a secure request
    /// with the part number as "step" and then adds the id to the local collected list. The local
    /// entry makes a repeat call for the same id return early.
    /// </summary>
    void CompleteTutorialPart(int id)
    {
        if (id <= 0 || id > _tutorialPartCount)
        {
            return;
        }
        if (isRewardCollected(id))
        {
            return;
        }

        NetworkManager.Instance.SecureRequest(new TutorialRewardCollectedRequest(
            GameManager.Instance.PlayerId,
            new System.Collections.Hashtable() { { "step", id } },
            null,
            false));

        if(TutorialsManager.Instance != null && TutorialsManager.Instance.collectedProgressReward != null)
        {
            TutorialsManager.Instance.collectedProgressReward.Add(id);
        }
    }

    void Initialize()
    {
        // Stays false until the server reply arrives, so readers of `skullRewardAmount` can tell
        // whether it has been loaded.
        isInitialized = false;

        // Just have the NetworkManager call us back.
        if (NetworkManager.Instance != null)
        {
            NetworkManager.Instance.RequestImmediate(new GameParameterRequest("TUTORIAL_REWARD", OnRewardReceived));
        }
    }


    /// <summary>
    /// Server callback for the TUTORIAL_REWARD parameter. A missing "value" key leaves the reward
    /// at 0.
    /// </summary>
    void OnRewardReceived(string data)
    {
        isInitialized = true;
        JALROTIA_JSONObject jsonData = new JALROTIA_JSONObject(data);

        skullRewardAmount = jsonData.GetInt("value", 0);
    }
    

    /// <summary>
    /// Sets the current tutorial part and completes it's reward.
    /// 
    /// Args:
    /// tutorialPart - current tutorial id / part number
    /// </summary>
    /// 
    public void Set(int tutorialPart)
    {
        if (_currentTutorialPart == tutorialPart)
        {
            return;
        }
        _currentTutorialPart = tutorialPart;

        for (int i = 0; i <= tutorialPart; i++)
        {
            CompleteTutorialPart(i);
        }
    }

    public void OpenTutorialCompletePanel()
    {
        // No panel is shown once either the tavern or the missions tutorial is complete.
        if (TutorialsManager.Instance.IsTutorialComplete(TutorialsManager.Tutorial.ConstructingTavern)
            || TutorialsManager.Instance.IsTutorialComplete(TutorialsManager.Tutorial.Missions))
        {
            return;
        }
        GUIManager.Instance.ShowInGamePanel(PanelContainer.ContainerID.TUTORIAL_COMPLETE, true);
        PirateEventCreator.FirstTimeExperience( 47 );
    }

	public void FinalReward()
	{
		// Locks and hides the battle menu and the construction HUD so neither can be used during
		// the final reward.
		HUDElement.Lock(eHUDElement.BATTLE_MENU, true);
		HUDElement.HideElement(eHUDElement.BATTLE_MENU);
		
		HUDElement.Lock(eHUDElement.CONSTRUCTION, true);
		HUDElement.HideElement(eHUDElement.CONSTRUCTION);
	}

    public void Complete()
    {
        // Unlock everything
        HUDElement.Unlock(eHUDElement.CHAT, true);
        HUDElement.ShowElement(eHUDElement.CHAT, true);

        HUDElement.Unlock(eHUDElement.BATTLE_MENU, true);
        HUDElement.ShowElement(eHUDElement.BATTLE_MENU, true);

        HUDElement.Unlock(eHUDElement.CONSTRUCTION, true);
        HUDElement.ShowElement(eHUDElement.CONSTRUCTION, true);

        HUDElement.Unlock(eHUDElement.SOCIAL_HUB, true);
        HUDElement.ShowElement(eHUDElement.SOCIAL_HUB, true);

        HUDElement.Unlock(eHUDElement.BATTLE_LOG, true);
        HUDElement.ShowElement(eHUDElement.BATTLE_LOG, true);

        HUDElement.Unlock(eHUDElement.BATTLE_MENU, true);
        HUDElement.ShowElement(eHUDElement.BATTLE_MENU, true);

        HUDElement.Unlock(eHUDElement.TOPLIST, true);
        HUDElement.ShowElement(eHUDElement.TOPLIST, true);

		HUDElement.Unlock(eHUDElement.BLACK_MARKET, true);
		HUDElement.ShowElement(eHUDElement.BLACK_MARKET, true);

		HUDElement.Unlock(eHUDElement.NOTORIETY, true);
		HUDElement.ShowElement(eHUDElement.NOTORIETY, true);

		HUDElement.Unlock(eHUDElement.XP, true);
		HUDElement.ShowElement(eHUDElement.XP, true);

		HUDElement.Unlock(eHUDElement.LEADER_XP, true);
		HUDElement.ShowElement(eHUDElement.LEADER_XP, true);
		
		HUDElement.Unlock(eHUDElement.IMMUNITY, true);
		HUDElement.ShowElement(eHUDElement.IMMUNITY, true);

		HUDElement.Unlock(eHUDElement.SHOW_ME_HOW, true);
		HUDElement.ShowElement(eHUDElement.SHOW_ME_HOW, true);

        HUDElement.Unlock(eHUDElement.PLAYER_NAME, true);
        HUDElement.ShowElement(eHUDElement.PLAYER_NAME, true);

        HUDElement.Unlock(eHUDElement.PEARL_SHOP, true);
        HUDElement.ShowElement(eHUDElement.PEARL_SHOP, true);

        // hack - turn topListsButton back on after tutorial completes
        if ((TutorialsManager.Instance != null) && (TutorialsManager.Instance.topListsButton != null))
        {
            NGUITools.SetActive(TutorialsManager.Instance.topListsButton, true);
        }
        else
        {
            GameObject topListsButton = GameObject.Find("TopListsButton");
            if (topListsButton != null)
            {
                NGUITools.SetActive(topListsButton, true);
            }
        }
    }
}
