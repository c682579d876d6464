/*
 * Fills a player info popup from server replies. ShowPlayerInfo stores the shown player's id in
 * invitePlayer and asks for that player's data. OnPlayerReceived then writes the name, level,
 * notoriety, leader and profile picture, and turns the visit button on or off. If the player
 * belongs to a tribe, a second request leads to OnPlayerTribeReceived, which paints the emblem,
 * shows the player's role, and shows approve/decline when the viewer may rule on that player's
 * application. If the player has no tribe but the viewer has one, the viewer's tribe is fetched
 * for YourRank, which may lead to OnInviteStatusReceived. Every callback compares against
 * invitePlayer, so ShowPlayerInfo has to run first.
 */
using System;
using UnityEngine;
using Prime31;


public class LeaguePlayerInfoPanel : BaseTribePanel{
   
    [HideInInspector]
    public BaseTribePanel source = null;

    public GameObject panel;

    public GameObject approveObj;
    public GameObject declineObj;
	public GameObject attackObj;
	public GameObject inviteObj;
	public GameObject tribeObj;

    public UIButton visitButton;

    public UILabel clanName;
    public UISprite backLeft,backCenter, backRight;
    public UISprite clanIcon, clanEdge;
    public UISprite clanSymbol;

    public UILabel playerName;
    public UILabel playerLevel;
    public UILabel playerNotoriety;
    public UILabel playerRank;
    
    public UISprite leaderSprite;
    public UILabel leaderText;

    [HideInInspector]
    public string invitePlayer;
	/// <summary>
	/// YourRank sets this to true only when the viewer is LEADER or OFFICER of their own tribe, and
	/// only then is the invite status requested.
	/// </summary>
	bool canInvite = false;

    public GameObject fbObject;
    public UITexture fbImage;
    public GameObject tribeContainer;

    /// <summary>
    /// Nothing becomes visible here: the panel is activated later, in OnPlayerReceived for
    /// tribeless players or in OnPlayerTribeReceived otherwise.
    /// </summary>
    internal override void ShowPlayerInfo(string playerId)
    {
        invitePlayer = playerId;
        NetworkManager.Instance.SecureRequest(new GetPlayerInfoRequest(playerId,true,OnPlayerReceived));
        
    }

    private void Init()
    {
        NGUITools.SetActive(approveObj,false);
        NGUITools.SetActive(declineObj,false);
	    NGUITools.SetActive(tribeObj,false);
        clanName.text   = Language.Get("NOT_AVAILABLE_SHORT");
                       
        clanSymbol.color= clanEdge.color    = clanIcon.color    = backRight.color   = backCenter.color  = backLeft.color  = Color.white;
        clanSymbol.spriteName               = "Emblem_symbol_1";
    }

    void OnPlayerReceived(string data){
        // A destroyed Unity object compares equal to null, so a reply that arrives after the panel
        // was destroyed is dropped here.
        if(this == null) {
            return;
        }
        // The reply "offline" is treated as no data, and the panel is left unchanged.
        if(data == "offline"){
            return;
        }
        JALROTIA_JSONObject results  = new JALROTIA_JSONObject(data);

        Transform visitBtnTransform = null;

        string tribeId  = GetString(results,"tribe");
        // When the player has a tribe, the panel stays hidden until OnPlayerTribeReceived
        // activates it. Tribeless players get the panel at once.
        if(tribeId != string.Empty) {
            NetworkManager.Instance.Request(new GetTribeInfoRequest(tribeId,false,OnPlayerTribeReceived));
        } else {
            NGUITools.SetActive(this.panel,true);
        }

        string name             = GetString(results,"name");
        playerName.text         = name;
        // The {X} in the localized level template is replaced by xplevel, e.g. 12 becomes that
        // template with "12" in place of {X}.
        playerLevel.text        = Language.Get("UI_LVL").Replace("{X}",GetInt(results,"xplevel").ToString());
        playerNotoriety.text    = GetInt(results,"notoriety").ToString();
        
        // if this is not the current player set up a visit button
        if(!GameManager.Instance.IsCurrentPlayer(invitePlayer)) {
            if(visitButton)
                visitButton.isEnabled = true;
            // The visit component on the visit button gets the shown player's id and name.
            LoadFriendStronghold fs = visitButton ? visitButton.GetComponent<LoadFriendStronghold>() : null;
            if(fs != null) {
                fs.SetData(invitePlayer, name);
                fs.SetSource(PirateEventCreator.VisitSource.PlayerInfo);
            }
        } else {
            if(visitButton)
                visitButton.isEnabled = false;
        }

        NGUITools.SetActive(attackObj,false);


        if(leaderSprite) {
            // A missing, empty or unparseable leader gives a grey, half-transparent sprite and the
            // no-leader text. A parsed leader gives the round unit sprite and the leader_xplevel
            // in the rank text.
            if (results["leader"].IsNull || results["leader"].str == string.Empty) {
                NGUITools.SetActive(leaderSprite.gameObject,true);
                leaderSprite.color = new Color(0.5f,0.5f,0.5f,0.5f);
                leaderText.text = Language.Get("UI_NO_LEADER");
            } else {
                UnitTypes leaderType = UnitTypes.NONE;
                if(ToolKit.TryParseEnum<UnitTypes>(ref leaderType, results["leader"].str)) {
                    NGUITools.SetActive(leaderSprite.gameObject,true);
                    leaderSprite.spriteName = UnitManager.Instance.GetRoundUnitSprite(leaderType);
                    leaderText.text = Language.Get("UI_RANK").Replace("{X}",GetInt(results,"leader_xplevel").ToString());
                } else {
                    NGUITools.SetActive(leaderSprite.gameObject,true);
                    leaderSprite.color = new Color(0.5f,0.5f,0.5f,0.5f);
                    leaderText.text = Language.Get("UI_NO_LEADER");
                }
            }
        }


        // Check if this player is connected to facebook
        string facebookId = GetString(results, "facebook_id");          
        bool fillFB = false;
        // fbObject is hidden when there is no facebook_id or when InitFacePlayerInfo returns
        // false. On true it is left alone, and the picture texture appears only once the fetch
        // delivers an image.
        if (!string.IsNullOrEmpty(facebookId))
        {            
            fillFB = InitFacePlayerInfo(facebookId, fbImage);  
        }
        if (!fillFB) NGUITools.SetActive(fbObject, false);

        
        // Invite case: the shown player is not the viewer, has no tribe, and the viewer has a
        // tribe. The invite button is shown at once, and OnInviteStatusReceived hides it again if
        // the player is already invited.
        if(invitePlayer != GameManager.Instance.PlayerId && tribeId == string.Empty && GameManager.Instance.TribeId != string.Empty) {
            visitBtnTransform = transform.FindChild("PlayerInfo/Invite");
            if(visitBtnTransform!=null && visitBtnTransform.gameObject != null)
                NGUITools.SetActive(visitBtnTransform.gameObject,true);
            NetworkManager.Instance.Request(new GetTribeInfoRequest(GameManager.Instance.TribeId,true,YourRank));
            // YourRank sets canInvite and then asks for the invite status.
        } else {
            visitBtnTransform = transform.FindChild("PlayerInfo/Invite");
            if(visitBtnTransform!=null && visitBtnTransform.gameObject != null)
                NGUITools.SetActive(visitBtnTransform.gameObject,false);
        }
    }

    /// <summary>
    /// Returns false for an empty id, an invalid session or a missing texture. Otherwise it hides
    /// the texture, starts an asynchronous picture fetch and returns true, even though the image
    /// may still never arrive.
    /// </summary>
    private bool InitFacePlayerInfo(string facebookId, UITexture facebookTexture)
    {
        if (facebookId == string.Empty)
            return false;

        if (!FacebookCombo.isSessionValid())
            return false;

        if (facebookTexture == null || facebookTexture.gameObject == null)
            return false;

        // An id that looks like Base64 is LZF-decompressed by NetworkManager before it is used for
        // the fetch.
        if (StringExtensions.IsBase64String(facebookId))
        {
            facebookId = NetworkManager.LZFDecompress(facebookId);
        }

        NGUITools.SetActive(facebookTexture.gameObject, false);

        Facebook.instance.fetchProfileImageForUserId(facebookId,
            (pictureTexture) =>
            {
                if (pictureTexture != null)
                {
                    facebookTexture.mainTexture = pictureTexture;

                    NGUITools.SetActive(facebookTexture.gameObject, true);
                }
            });

        return true;
    }    

	void OnPlayerTribeReceived(string obj) {
        if(this == null) {
            return;
        }
        if(obj == "offline"){
            return;
        }

        NGUITools.SetActive(this.panel,true);
        
        JALROTIA_JSONObject tribe = new JALROTIA_JSONObject(obj);
		
		Transform trans	= transform;

        // Setup the color and symbols
		EmblemColor color1		= EmblemColor.DarkBlue;
		EmblemColor color2		= EmblemColor.LightGreen;
		int symbol				= 1;
		if(tribe.HasField("primary_color")) color1	= (EmblemColor)Enum.Parse(typeof(EmblemColor),tribe["primary_color"].str, true);
		if(tribe.HasField("secondary_color")) color2	= (EmblemColor)Enum.Parse(typeof(EmblemColor),tribe["secondary_color"].str, true);
		if(tribe.HasField("symbol")) symbol				= (int)tribe["symbol"].n;

        // The emblem is coloured through child paths under this transform and again through the
        // serialized sprite fields below.
        SetLabel(trans,"PlayerInfo/Clan/Name",GetString(tribe,"name"));
        SetColor(trans,"PlayerInfo/Clan/BackgroundLeft",EnumToColor(color1));
        SetColor(trans,"PlayerInfo/Clan/BackgroundCenter",EnumToColor(color1));
        SetColor(trans,"PlayerInfo/Clan/BackgroundRight",EnumToColor(color1));
        SetColor(trans,"PlayerInfo/Clan/Icon",EnumToColor(color1));
        SetColor(trans,"PlayerInfo/Clan/Icon/Edge",EnumToColor(color2));

        clanName.text = GetString(tribe,"name");
        clanSymbol.color = clanEdge.color = clanIcon.color = 
                           backRight.color   = 
                           backCenter.color  =
                           backLeft.color    = EnumToColor(color1);

        // Edge and symbol are overwritten with the secondary colour after the grouped assignment,
        // so only the backgrounds and the icon keep the primary colour.
        clanEdge.color = EnumToColor(color2);

        clanSymbol.color        = EnumToColor(color2);
        // The symbol number picks the sprite, e.g. symbol 3 gives "Emblem_symbol_3".
        clanSymbol.spriteName   = "Emblem_symbol_" + symbol;
		

        string tribeId = GetString(tribe,"_id");

        NGUITools.SetActive(this.tribeContainer,true);
        // The tribe container's OpenTribeInfo, if present, is given this panel and the tribe id.
        OpenTribeInfo tribeInfo = this.tribeContainer ? this.tribeContainer.GetComponent<OpenTribeInfo>() : null;
        if (tribeInfo != null) {
            tribeInfo.ParentPanel = this;
            tribeInfo.TribeId = tribeId;
        }

        bool canDecideInvite = false;
        TribeRole role = TribeRole.UNKNOWN;
        string roleName = string.Empty;

        // The viewer's own entry sets canDecideInvite, which is true for LEADER, OFFICER or
        // VETERAN. The shown player's entry gives the localized role. If the shown player is not
        // listed, the rank label is empty.
        if(tribe["members"]!=null && tribe["members"].isContainer) {
            foreach(JALROTIA_JSONObject member in tribe["members"].list) {
                string id = GetString(member,"id");
                if(id == GameManager.Instance.PlayerId) {
                    role = (TribeRole)Enum.Parse(typeof(TribeRole),GetString(member,"role"),true);
                    canDecideInvite = role == TribeRole.LEADER || role == TribeRole.OFFICER || role == TribeRole.VETERAN;
                }
                if(id == invitePlayer) {
                    string memberRole = GetString(member,"role");
                    roleName = memberRole == string.Empty ? string.Empty : Language.Get(memberRole);
                }
            }
        }
        this.playerRank.text = roleName;

        // Approve/decline appear only for the viewer's own tribe, when the shown player is not the
        // viewer, has an entry in applications, and the viewer can decide. Example: a VETERAN
        // viewer with the player in applications sees both; any other role sees neither.
        if(tribeId == GameManager.Instance.TribeId) {
            bool hasApplication = false;
            bool isPlayer = invitePlayer == GameManager.Instance.PlayerId;

            if(!isPlayer && tribe["applications"]!=null && tribe["applications"].isContainer) {
                foreach(JALROTIA_JSONObject app in tribe["applications"].list) {
                    string id = GetString(app,"id");
                    if(id == invitePlayer) {hasApplication = true;break;}
                }
            }


            bool showApproveDecline = isPlayer ? false : hasApplication ? canDecideInvite : false;
            NGUITools.SetActive(approveObj,showApproveDecline);
            NGUITools.SetActive(declineObj,showApproveDecline);
        } else {
            NGUITools.SetActive(approveObj,false);
            NGUITools.SetActive(declineObj,false);
        }
	}

    /// <summary>
    /// Finds the viewer in their own tribe's member list. A LEADER or OFFICER sets canInvite and
    /// requests /is_invited/&lt;tribe&gt;/&lt;player&gt;. Any other role sends nothing and leaves
    /// the invite button as OnPlayerReceived set it.
    /// </summary>
    void YourRank(string data) {
        JALROTIA_JSONObject results  = new JALROTIA_JSONObject(data);

		TribeRole roleEnum = TribeRole.UNKNOWN;
        
        if(GameManager.Instance.TribeId != null && GameManager.Instance.TribeId != string.Empty && results["members"]!=null &&  results["members"].isContainer) {
            foreach(JALROTIA_JSONObject member in results["members"].list) {
                string id = GetString(member,"id");
                if(id == GameManager.Instance.PlayerId) {
                    roleEnum = (TribeRole)Enum.Parse(typeof(TribeRole),GetString(member,"role"),true);
                    this.canInvite = roleEnum == TribeRole.LEADER || roleEnum == TribeRole.OFFICER;
                    if(canInvite) NetworkManager.Instance.SecureRequest(new UrlRequest("/is_invited/"+GameManager.Instance.TribeId+"/"+ invitePlayer,null,OnInviteStatusReceived));
                }
            }                    
        }
    }

	void OnInviteStatusReceived(string data) {
        if(this == null) {
            return;
        }
        JALROTIA_JSONObject results 		= new JALROTIA_JSONObject(data);
        // A reply without an "invited" field counts as not invited.
        bool invited				= results.HasField("invited")?results["invited"].b:false;
        // Runs only while the viewer still has a tribe: the invite button is shown if the player
        // is not invited and hidden if they are.
        if(GameManager.Instance.TribeId != null && GameManager.Instance.TribeId != string.Empty) {
            Transform visitBtnTransform	= transform.FindChild("PlayerInfo/Invite");
            if(visitBtnTransform!=null && visitBtnTransform.gameObject != null && !invited)
                NGUITools.SetActive(visitBtnTransform.gameObject,true);
            else
                NGUITools.SetActive(visitBtnTransform.gameObject,false);
        }
    }
}
