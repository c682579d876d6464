/*
 * Serializable pairings of ContainerID values with UI content. PanelContainer links a UIPanel to
 * an ID, and NewPanelContainer links a GameObject resource to an ID. Both are set in the
 * Inspector. The internal PanelIDStruct carries the same ID and panel pair by value.
 */
using UnityEngine;

[System.Serializable]
public class PanelContainer
{
    public UIPanel panel;
    public ContainerID ID = ContainerID.NONE;
    /// <summary>
    /// Unity stores enum fields as integers, so the explicit numbers keep saved Inspector choices
    /// stable. Existing values must not change when members are added, and 45 is currently unused.
    /// </summary>
    public enum ContainerID
    {
        NONE = 0,
        MAIN_MENU = 1,
        HUD = 2,
        SETTINGS = 3,
        CONSTRUCTION_MENU = 4,
        MAP = 5,
        DOLLAR_SHOP = 6,
        COLONY_CONQUERED = 7,
        COLLECTABLE_RUM = 8,
        TUTORIAL_PANEL = 9,
        IMPORTANT_MESSAGE = 10,
        BUILDING_INFO_WINDOW = 11,
        LEVEL_UP = 12,
        COLLECT_MESSAGE = 13,
        YESNO = 14,
        NAVAL_VICTORY = 15,
        NAVAL_DEFEAT = 16,
        CHEATS = 17,
        WIPSCREEN = 18,
        HELP_SCREEN = 19,
        RADIAL_MENU = 20,
        CHAT_WINDOW = 21,
        ATTACK_NOTICE = 22,
        CARD_GAME = 23,
        MAP_MENU = 24,
        TOPLISTS = 25,
        BATTLELOG = 26,
        BATTLE_MENU = 27,
        RANDOM_PVP_BATTLE = 28,
        LEAGUE_MENU = 29,
        FACEBOOKLOGIN = 30,
        USESKULLSDIALOG = 31,
        OFFER = 32,
        INTRO = 33,
        BROADCAST_MESSAGE = 34,
        CREATE_BROADCAST_MESSAGE = 35,
        MISSIONS_PANEL = 36,
        RANDOM_RANKED_BATTLE = 37,
        LEAVE_MESSAGE = 38,
        RECEIVE_MESSAGE = 39,
        SPECIAL_SHOP = 40,
        TUTORIAL_COMPLETE = 41,
        SHOW_ME_HOW = 42,
        PLAYERPROFILE = 43,
        GANGPROFILE = 44,

		SOCIAL_HUB = 46,
		SEND_GIFT = 47,
		RECEIVE_GIFT = 48,
        DONATE_CONSUMABLE = 49,
		BEGIN_RAID = 50,
        PEARL_SHOP = 51,
        RATE_GAME_PROMPT = 52,
        PRODUCTION_SCREEN = 53,
        BLACKSMITH = 54,
        UNIT_INFO_SCREEN = 55,
        SQUAD_SELECTION_SCREEN = 56,
        CARD_STORE = 57,
        CARD_STORE_DETAIL = 58,
		AGE_GATING = 59
    };
}

/// <summary>
/// As a struct it is copied on assignment, so changing a copy's fields leaves the original
/// untouched.
/// </summary>
internal struct PanelIDStruct
{
    public PanelIDStruct(PanelContainer.ContainerID id, UIPanel panel)
    {
        ID = id;
        Panel = panel;
    }

	public PanelContainer.ContainerID ID;
    public UIPanel Panel;
};


[System.Serializable]
public class NewPanelContainer
{
    public GameObject resource;
    public PanelContainer.ContainerID ID = PanelContainer.ContainerID.NONE;
}
