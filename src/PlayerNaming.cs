/*
 * Lets the player type a name, checks it locally, asks the server whether it is free and, if so,
 * stores it in the player data. During the tutorial (no name yet, or main tutorials left), naming
 * is free and goes straight to the identity endpoint. Afterwards it costs _renamePrice skulls, and
 * a name check comes first, followed by a separate identity update. OkClicked validates and sends
 * the request, and OnNameCheck handles the reply by applying the name or offering a suggestion.
 * OnNameChangeApplied then writes the name and fires OnPlayerNameFinish once.
 */
using System;
using System.Collections;
using UnityEngine;
using DeltaDNA;

public class PlayerNaming : MonoBehaviour
{
    private const float DISPLAY_TIME = 6f;

    public UILabel nameLbl;

    public UILabel header;

    public GameObject _alreadyInUse;

    public GameObject rudderParent;

    public DisplayRudder rudderScript;

    public UIInput InputScript;

    public UISprite currencyIcon;

    /// <summary>
    /// Set while a submission is in progress. The validation exits in OkClicked clear it, and so
    /// does the end of OnNameCheck.
    /// </summary>
    bool checkingNames = false;

    /// <summary>
    /// Seconds the "already in use" notice has been visible. OnNameCheck resets it to zero when it
    /// shows the notice, and Update hides the notice once this reaches DISPLAY_TIME.
    /// </summary>
    private float _passedTime;

    public GameObject _inTutorial;
    public GameObject _outOfTutorial; //UI that shows up only after tutorial is complete
    public UILabel _outOfTutorialOkLabel;

    /// <summary>
    /// Counts rejected names during the FTUE_Narrative tutorial, capped at 9.
    /// </summary>
    private int _failedAttempts;

    /// <summary>
    /// Skull cost of a rename outside the tutorial. It is shown on the OK button and deducted after
    /// a successful check.
    /// </summary>
    private int _renamePrice = 100;

    /// <summary>
    /// Reference to method to be called when player naming is done
    /// </summary>
    public Action OnPlayerNameFinish = null;

    private string _productId = "com.zalrizo.gangofpirates.name_change";

    [System.Reflection.ObfuscationAttribute(Feature = "renaming")]
    private void OnInputChange() 
    {
        // Hooked to InputScript.onChange in Awake. It strips emoji from the field raising the
        // change, and exits if there is no such field.
        if (!UIInput.current) return;
        UIInput.current.value = NetworkManager.RemoveEmoji(UIInput.current.value, string.Empty);
    }

    private void SetButtonStatus(bool status)
    {
        // Both button groups switch together. Callers then turn on only the group that matches the
        // tutorial state.
        NGUITools.SetActive(_inTutorial, status);
        NGUITools.SetActive(_outOfTutorial, status);
    }

    void Awake()
    {
        if (InputScript)
        {
            EventDelegate.Add(InputScript.onChange, OnInputChange);
        }
    }

    void Start()
    {
        // Hides both buttons first, so that only the one matching the tutorial state is enabled
        // below.
        SetButtonStatus(false);
        //First One Tutorial Button Display

        if (inTutorial)
        {
            if (_inTutorial != null)
            {
                NGUITools.SetActive(_inTutorial, true);
            }
        }
        else
        {
            if (_outOfTutorial != null)
            {
                NGUITools.SetActive(_outOfTutorial, true);
            }

            // Outside the tutorial, the OK button shows the rename price and the currency icon.
            if (_outOfTutorialOkLabel != null && Singleton<GameManager>.Instance != null)
            {
                _outOfTutorialOkLabel.text = _renamePrice.ToString();
                currencyIcon.gameObject.SetActive(true);

            }
        }

        if (nameLbl != null)
        {
            nameLbl.text = Singleton<GameManager>.Instance.PlayerName;
        }

        if (header != null)
        {
            // The header is chosen by faction. Any other faction value leaves the header text
            // unchanged.
            if (Singleton<GameManager>.Instance.Faction == global::Faction.HUMANS)
            {
                header.text = Language.Get("HUMAN_TUTORIAL_03", "Tutorial");
            }
            else if (Singleton<GameManager>.Instance.Faction == global::Faction.ALIENS)
            {
                header.text = Language.Get("ALIEN_TUTORIAL_03", "Tutorial");
            }
        }
        if (rudderScript)
        {
            rudderScript.Init(rudderParent);
        }
    }

    void Update()
    {        
        // Hides the notice after DISPLAY_TIME (6) seconds of visibility. Time only accumulates
        // while the notice is active.
        if(_alreadyInUse != null && _alreadyInUse.activeSelf)
        {
            _passedTime += Time.deltaTime;
            if (_passedTime >= DISPLAY_TIME)
            {
                NGUITools.SetActive(_alreadyInUse, false);
            }
        }
    }

    public void OkClicked()
    {
        if (checkingNames) return;

        checkingNames = true; //no mutiple calls until current call has finished

        // Checks the balance before any validation or request; naming during the tutorial is
        // free, so this check is skipped while inTutorial is true.
        if (!inTutorial && Singleton<GameManager>.Instance.Skulls < _renamePrice)
        {
            checkingNames = false;
            GUIManager.Instance.ShowNotEnoughSkullsDialog(_renamePrice - Singleton<GameManager>.Instance.Skulls);
            return;
        }

        //check for name validity
        nameLbl.text = NetworkManager.RemoveUnwantedChars(nameLbl.text);
        nameLbl.text = nameLbl.text.Trim(); //trim whitespace at start and end

        // Because the label was cleaned first, a name made only of removed characters or spaces
        // reaches this check as empty.
        if (string.IsNullOrEmpty(nameLbl.text))
        {
            checkingNames = false;
            string message = Language.Get("ERROR_PLAYER_NAME_EMPTY", "Errors");
            GUIManager.Instance.ShowImportantMessage(message);
            Debug.LogWarning("Player name is empty!");
            return;
        }

        //check for ugly languages
        if (NetworkManager.Instance.CheckForUglyLanguage(nameLbl.text))
        {
            checkingNames = false;
            string message = Language.Get("ERROR_PLAYER_NAME_CONTAINS_BAD_WORDS", "Errors");
            GUIManager.Instance.ShowImportantMessage(message);
            Debug.LogWarning("Player name is invalid!");
            return;
        }

        //Block admin naming
        if (nameLbl.text.ToLowerInvariant().StartsWith("admin"))
        {
            // Names starting with "admin" in any letter case get the bad-words message. For
            // example, "ADMIN_1" is rejected but "Admiral" passes.
            checkingNames = false;
            string message = Language.Get("ERROR_PLAYER_NAME_CONTAINS_BAD_WORDS", "Errors");
            GUIManager.Instance.ShowImportantMessage(message);
            Debug.LogWarning("Player name is invalid!");
            return;
        }

        //Enable rudder
        if (rudderScript)
        {
            // Shows the busy indicator and hides both buttons until OnNameCheck restores them.
            rudderScript.SetActive(true,50);
            SetButtonStatus(false);
            
        }

        //if player is setting the same name as before, skip the server check
        if (Singleton<GameManager>.Instance && Singleton<GameManager>.Instance.HasPlayerName && Singleton<GameManager>.Instance.playerData.Name == nameLbl.text)
        {
            // When the name matches the stored one, the panel closes with no server call and no
            // charge.
            GUIManager.Instance.HideCurrentInGamePanel();
        }
        else
        {
            //request a check from the server
            string playerName = NetworkManager.SanitizeString(nameLbl.text);

            JALROTIA_JSONObject identityData = new JALROTIA_JSONObject(JALROTIA_JSONObject.Type.OBJECT);
            identityData.AddField("name", playerName);
            identityData.AddField("idfa", ToolKit.GetIdfa());

            if (_alreadyInUse != null)
            {
                NGUITools.SetActive(_alreadyInUse, false);
            }

            Debug.Log(identityData.Print(false));

            // In the tutorial, the identity endpoint sets the name directly. Outside it, only a
            // check is made here, and OnNameCheck sends the identity update after a positive
            // reply.
            string url = inTutorial ? "/playeridentity/" : "/check_name/";
            NetworkManager.Instance.SecureRequest(new OnAndOfflineRequest(url + Singleton<GameManager>.Instance.PlayerId, new System.Collections.Hashtable {
                { "data", identityData.Print(false) }
            }, OnNameCheck));
        }
    }

    /// <summary>
    /// Re-evaluated on every read, so its value can differ between OkClicked and the later
    /// OnNameCheck.
    /// </summary>
    private bool inTutorial { get { return !Singleton<GameManager>.Instance.HasPlayerName || TutorialsManager.Instance.AnyMainTutorialsLeftToDo(); } }

    private void OnNameCheck(string reply)
    {
        // The component may have been destroyed while the request was pending. Unity's overloaded
        // equality makes a destroyed object compare equal to null.
        if (this == null)
            return;

        SetButtonStatus(false);

        if (rudderScript)
        {
            rudderScript.SetActive(false);
        }

        if (inTutorial)
        {
            if (_inTutorial != null)
            {
                NGUITools.SetActive(_inTutorial, true);
            }
        }
        else
        {
            NGUITools.SetActive(_outOfTutorial, true);
        }

        if (nameLbl == null)
        {
            return;
        }

        string name = nameLbl.text;
        string nameSuggestion = nameLbl.text;
        bool available = false;

        // An empty or "offline" reply counts as available, so naming still completes without a
        // connection.
        if (string.IsNullOrEmpty(reply) || reply == "offline")
        {
            available = true;
        }
        else
        {
            

            JALROTIA_JSONObject json = new JALROTIA_JSONObject(reply);

            // A reply that parses to nothing or to JSON null is also treated as available.
            if (!json || json.type == JALROTIA_JSONObject.Type.NULL)
            {
                available = true;
            }
            else
            {
                // The server can return the accepted name and a suggestion. Each falls back to the
                // local label text when absent.
                available = json.GetBool("available");
                name = json.GetString("name", name);
                nameSuggestion = json.GetString("name_suggestion", nameSuggestion);
            }
        }

        if (Singleton<GameManager>.Instance == null || Singleton<GameManager>.Instance.playerData == null)
            return;

        // The name is accepted when it is available and either differs from the stored name or the
        // player is in the tutorial. In the tutorial, an unchanged name is still confirmed.
        if (available && (name != Singleton<GameManager>.Instance.playerData.Name || inTutorial))
        {
            Debug.Log("OLD NAME: " + Singleton<GameManager>.Instance.playerData.Name + " NEW NAME: " + name);

            //announce the new name to the server
            if (!inTutorial)
            {
                // Skulls are deducted locally before the identity request is sent. The request's
                // reply is also handled by OnNameChangeApplied.
                Singleton<GameManager>.Instance.Skulls -= _renamePrice;

                JALROTIA_JSONObject identityData = new JALROTIA_JSONObject(JALROTIA_JSONObject.Type.OBJECT);
                identityData.AddField("name", name);
                identityData.AddField("idfa", ToolKit.GetIdfa());

                NetworkManager.Instance.SecureRequest(new OnAndOfflineRequest("/playeridentity/" + Singleton<GameManager>.Instance.PlayerId, new System.Collections.Hashtable {
                    { "data", identityData.Print(false) }
                }, OnNameChangeApplied));
            }

            //set the new name to the gameplaydata
            JALROTIA_JSONObject json = new JALROTIA_JSONObject();
            json.AddField("name", name);
            // Applies the name at once through the same handler the server reply uses, by wrapping
            // it in a one-field JSON object.
            OnNameChangeApplied(json.ToString());

            Destroy(gameObject);
        }
        else
        {
            // On rejection, the suggestion replaces both the label and the input value, so the
            // player can resubmit it directly.
            nameLbl.text = nameSuggestion;
            InputScript.value = nameSuggestion;

            if (_alreadyInUse != null)
            {
                if (inTutorial)
                {
                    TutorialsManager.Tutorial tutorial = TutorialsManager.Instance.GetCurrentRunningTutorial();
                    switch (tutorial)
                    {
                        case TutorialsManager.Tutorial.FTUE_Narrative:
                            // The count rises to 9 and then stays there.
                            if (_failedAttempts < 9)
                            {
                                ++_failedAttempts; 
                            }
                            break;
                    }
                }

                NGUITools.SetActive(_alreadyInUse, true);
            }
            // Restarts the six-second display timer that Update checks.
            _passedTime = 0f;
        }

        // Lets the player submit again once a reply has been fully handled.
        checkingNames = false; //ok to call again if necessary
    }

    private void OnNameChangeApplied(string obj)
    {
        JALROTIA_JSONObject idfaResponse = new JALROTIA_JSONObject(obj);
        // Takes the "name" field of the given JSON, keeping the stored name when that field is
        // missing.
        string name = idfaResponse.GetString("name", Singleton<GameManager>.Instance.playerData.Name);
        Singleton<GameManager>.Instance.playerData.Name = name;

        GUIManager.Instance.HideCurrentInGamePanel();
        if (OnPlayerNameFinish != null)
        {
            OnPlayerNameFinish.Invoke();
            // Cleared after invocation, so the callback fires at most once per assignment.
            OnPlayerNameFinish = null;
        }
    }
}
