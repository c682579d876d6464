/*
 * Holds the card catalogue, the upgrade rules for each rarity, the player's owned cards, the
 * battle deck and the replay cards in static collections, loads them from the server and answers
 * queries over them. LoadAllCards clears everything and sends four requests. Each callback fills
 * one collection and sets its own loaded flag, so CardsLoaded turns true only after all four
 * replies have arrived, in any order. Upgrade checks go from the owned card to its catalogue entry
 * and then to the rarity config for the next level. Upgrades, healing, damage reports and deck
 * saves are posted to the server, and healing time and price add up unit and powerup costs, then
 * scale them by a discount based on barracks levels.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class CardManager
{
    #region Fields
    /// <summary>
    /// Each loaded flag is set by its own receive callback and is reset only by ClearData;
    /// CardsLoaded ANDs the config, data and player-card flags together with the battle-deck flag.
    /// </summary>
    private static bool _configLoaded;
    private static bool _dataLoaded;
    private static bool _playerCardsLoaded;
    /// <summary>
    /// Public delegate field invoked at the end of every upgrade reply, whether the server reported
    /// success or failure, with the card that was sent.
    /// </summary>
    public static Action<eCardName> onCardUpdated;
    #endregion

    #region Public members
    /// <summary>
    /// Raised only when AddCardToBattleDeck actually appends an entry; clearing the deck or loading
    /// it from the server does not raise it.
    /// </summary>
    public static event Action OnDeckChanged;
    /// <summary>
    /// Raised by AddCardToPlayer with the card whose amount changed or that was newly created.
    /// </summary>
    public static event Action<PlayerCard> OnPlayerCardsChanged;

    /// <summary>
    /// These properties hand out the live lists, so anything a caller adds, removes or sorts
    /// changes the manager's own state.
    /// </summary>
    public static List<CardData> AllCards { get { return _allCards; } }
    public static List<PlayerCard> PlayersCards { get { return _playerCards; } }
    public static List<PlayerCard> ReplayCards { get { return _replayCards; } }
    /// <summary>
    /// Each entry pairs a card name (First) with its deck slot number (Second).
    /// </summary>
    public static List<Tuple<eCardName,int>> BattleDeck { get { return _battleDeck; } }

    /// <summary>
    /// For a card named X this returns "Card_X"; the sprite setters build the same string, and
    /// UnitTypeToCardName matches unit sprite names against it.
    /// </summary>
    public static string GetCardSpriteName(eCardName name)
    {
        return "Card_" + name.ToString();
    }
    public static void SetCardSprite(eCardName name, UISprite sprite)
    {
        if (sprite == null)
            return;

        // The player's faction picks the atlas family: humans search the human atlases and every
        // other faction searches the alien ones.
        if(DeltaDNA.Singleton<GameManager>.Instance.Faction == Faction.HUMANS)
        {
            SetHumanCardSprite(name, sprite);
        }
        else
        {
            SetAlienCardSprite(name, sprite);
        }
    }
    
    /// <summary>
    /// Tries the five render atlases in order and stops at the first one that holds the sprite. If
    /// none of them has it, the widget ends up on the fifth atlas with a sprite name that atlas
    /// lacks.
    /// </summary>
    private static void SetHumanCardSprite(eCardName name, UISprite sprite)
    {
        if (sprite == null)
            return;

        UISpriteData spriteData = null;
        string spriteName = "Card_" + name.ToString();
        UIAtlas atlas = QualitySetter.Instance.RenderAtlas;
        spriteData = atlas.GetSprite(spriteName);

        if(spriteData == null)
        {
            atlas = QualitySetter.Instance.RenderAtlas2;
            spriteData = atlas.GetSprite(spriteName);

            if (spriteData == null)
            {
                atlas = QualitySetter.Instance.RenderAtlas3;
                spriteData = atlas.GetSprite(spriteName);

                if (spriteData == null)
                {
                    atlas = QualitySetter.Instance.RenderAtlas4;
                    spriteData = atlas.GetSprite(spriteName);

                    if (spriteData == null)
                    {
                        atlas = QualitySetter.Instance.RenderAtlas5;
                        spriteData = atlas.GetSprite(spriteName);
                    }
                }
            }
        }

        sprite.atlas = atlas;
        sprite.spriteName = spriteName;
    }

    /// <summary>
    /// Same five-step fallback as the human version, but over the alien render atlases.
    /// </summary>
    private static void SetAlienCardSprite(eCardName name, UISprite sprite)
    {
        if (sprite == null)
            return;

        UISpriteData spriteData = null;
        string spriteName = "Card_" + name.ToString();
        UIAtlas atlas = QualitySetter.Instance.RenderAtlas_alien;
        spriteData = atlas.GetSprite(spriteName);

        if (spriteData == null)
        {
            atlas = QualitySetter.Instance.RenderAtlas_alien2;
            spriteData = atlas.GetSprite(spriteName);

            if (spriteData == null)
            {
                atlas = QualitySetter.Instance.RenderAtlas_alien3;
                spriteData = atlas.GetSprite(spriteName);

                if (spriteData == null)
                {
                    atlas = QualitySetter.Instance.RenderAtlas_alien4;
                    spriteData = atlas.GetSprite(spriteName);

                    if (spriteData == null)
                    {
                        atlas = QualitySetter.Instance.RenderAtlas_alien5;
                        spriteData = atlas.GetSprite(spriteName);
                    }
                }
            }
        }

        sprite.atlas = atlas;
        sprite.spriteName = spriteName;
    }
    /// <summary>
    /// Compares the unit's sprite name with each catalogue card's sprite name and returns the first
    /// match in catalogue (squad-number) order; NONE when nothing matches, including before card
    /// data has loaded.
    /// </summary>
    public static eCardName UnitTypeToCardName(UnitTypes unitType)
    {
        for (int i = 0; i < _allCards.Count; i++)
        {
            if(UnitManager.Instance.GetUnitSpriteName(unitType) == GetCardSpriteName(_allCards[i].Name))
            {
                return _allCards[i].Name;
            }
        }

        return eCardName.NONE;
    }

    /// <summary>
    /// Uses the faction name as the localization key, so the same card can read differently for
    /// each faction; an empty string comes back when the card is not in the catalogue.
    /// </summary>
    public static string GetCardName(eCardName name)
    {
        CardData cardData = GetCardData(name);

        if (cardData != null)
            return cardData.GetLocalizedName(DeltaDNA.Singleton<GameManager>.Instance.Faction.ToString());

        return string.Empty;
    }

    public static string GetCardBackground(eCardRarity rarity)
    {
        return "Card_BG_9Slice";
    }

    /// <summary>
    /// Each flag is set on receipt even when the reply parses to no entries, so true means every
    /// reply has arrived, not that the lists are non-empty.
    /// </summary>
    public static bool CardsLoaded { get { return _configLoaded && _dataLoaded && _playerCardsLoaded && _battleDeckLoaded; } }

    /// <summary>
    /// Resets the four loaded flags and the four loaded collections; the replay cards and their
    /// refresh flag are left as they are.
    /// </summary>
    public static void ClearData()
    {
        _battleDeckLoaded = _playerCardsLoaded = _dataLoaded = _configLoaded = false;
        _allCards.Clear();
        _playerCards.Clear();
        _battleDeck.Clear();
        _cardConfig.Clear();
    }

    /// <summary>
    /// Starts all four loads and returns at once; the data arrives later through the callbacks, so
    /// callers have to wait for CardsLoaded rather than read the lists right after this call.
    /// </summary>
    public static void LoadAllCards()
    {
        _allCards.Clear();

        ClearData();

        var operationId = 0;

        operationId = NetworkManager.Instance.RequestImmediate(new UrlRequest("/cardsystem/config", null, OnCardConfigReceived));
        // The loading screen is optional; when it exists, each request is registered with it under
        // its own label.
        if( LoadingScreen.instance ) 
        {
            LoadingScreen.instance.TrackNetworkRequest( "CardConfig", operationId, 1.0f );
        }

        NetworkManager.Instance.RequestImmediate(new UrlRequest("/cardsystem/all_cards", null, OnCardDataReceived));
        if (LoadingScreen.instance)
        {
            LoadingScreen.instance.TrackNetworkRequest( "CardData", operationId, 1.0f );
        }

        // The player-specific endpoints append the current player id to the path.
        NetworkManager.Instance.RequestImmediate(new UrlRequest("/cardsystem/player_cards/" + DeltaDNA.Singleton<GameManager>.Instance.PlayerId, null, OnPlayerCardsReceived));
        if (LoadingScreen.instance)
        {
            LoadingScreen.instance.TrackNetworkRequest( "PlayerCards", operationId, 1.0f );
        }

        NetworkManager.Instance.RequestImmediate(new UrlRequest("/cardsystem/player_deck/" + DeltaDNA.Singleton<GameManager>.Instance.PlayerId, null, OnBattleDeckLoaded));
        if (LoadingScreen.instance)
        {
            LoadingScreen.instance.TrackNetworkRequest( "PlayerDeck", operationId, 1.0f );
        }
    }
    #endregion

    #region Callbacks
    /// <summary>
    /// Parses each array element into a CardConfig keyed by its rarity; when two entries share a
    /// rarity, the later one replaces the earlier. The flag is set before parsing, so it reads true
    /// even when the reply holds no entries.
    /// </summary>
    private static void OnCardConfigReceived(string data)
    {
        _cardConfig.Clear();
        _configLoaded = true;

        var root = new JALROTIA_JSONObject(data);
        if (root != null)
        {
            for (int i = 0, c = root.list.Count; i < c; i++)
            {
                CardConfig cardConfig = new CardConfig(root[i]);

                if (_cardConfig.ContainsKey(cardConfig.Rarity))
                {
                    _cardConfig[cardConfig.Rarity] = cardConfig;
                }
                else
                {
                    _cardConfig.Add(cardConfig.Rarity, cardConfig);
                }
            }
        }
    }
    /// <summary>
    /// Builds each catalogue entry through CardData.CreateFromJson, loads its per-level data from
    /// the same JSON element, then sorts the whole list with SortBySquadNumber inside a
    /// NaturalComparer scope.
    /// </summary>
    private static void OnCardDataReceived(string data)
    {
        _allCards.Clear();
        _dataLoaded = true;

        var root = new JALROTIA_JSONObject(data);
        if (root != null)
        {
            for (int i = 0, c = root.list.Count; i < c; i++)
            {
                CardData cardData = CardData.CreateFromJson(root[i]);

                cardData.LoadLevels(root[i]);
                _allCards.Add(cardData);
            }

            using (new NaturalComparer())
            {
                _allCards.Sort(CardData.SortBySquadNumber);
            }
        }
    }
    /// <summary>
    /// Replaces the owned-card list with the parsed entries and orders them with PlayerCard.Sort;
    /// this one counts elements with root.Count, where the other loaders use root.list.Count.
    /// </summary>
    private static void OnPlayerCardsReceived(string data)
    {
        _playerCards.Clear();
        _playerCardsLoaded = true;

        var root = new JALROTIA_JSONObject(data);
        if (root == null) return;

        for (int i = 0, c = root.Count; i < c; i++)
        {
            PlayerCard playerCard = new PlayerCard(root[i]);
            _playerCards.Add(playerCard);
        }

        _playerCards.Sort(PlayerCard.Sort);
    }

    /// <summary>
    /// Rebuilds the deck from an array of {card, slot} objects; a card value that cannot be read as
    /// an eCardName becomes NONE. A null JSON reply leaves the deck empty but still marks it
    /// loaded.
    /// </summary>
    internal static void OnBattleDeckLoaded(string data)
    {
        _battleDeck.Clear();
        _battleDeckLoaded = true;

        JALROTIA_JSONObject root = new JALROTIA_JSONObject(data);
        if (root == null || root.IsNull) return;

        for (int i = 0; i < root.list.Count; i++)
        {
            JALROTIA_JSONObject entry = root[i];
            eCardName cardName = entry.GetEnum<eCardName>("card", eCardName.NONE);
            int slot = entry.GetInt("slot");

            _battleDeck.Add(new Tuple<eCardName, int>(cardName, slot));
        }
    }
    /// <summary>
    /// Adds copies to an owned card, or creates a new level-1 card when the player has none, then
    /// raises OnPlayerCardsChanged with it. For example, owning 4 copies and adding 3 leaves the
    /// existing card at 7. This only changes local state; nothing is sent to the server here.
    /// </summary>
    internal static PlayerCard AddCardToPlayer(eCardName card, int amount)
    {
        PlayerCard pCard = null;
        bool cardExisted = false;
        bool wasMaxed = false;

        for (int i = 0, c = _playerCards.Count; i < c; i++)
        {
            PlayerCard playerCard = _playerCards[i];

            if (playerCard.Name == card)
            {
                wasMaxed = CanUpgradeIncludeNotAfford(card);

                pCard = playerCard;
                playerCard.Amount += amount;
                cardExisted = true;
                break;
            }
        }

        if (!cardExisted)
        {
            pCard = new PlayerCard(card, amount, 1);
            _playerCards.Add(pCard);
        }

        if (OnPlayerCardsChanged != null)
        {
            OnPlayerCardsChanged(pCard);
        }

        return pCard;
    }

    /// <summary>
    /// Linear search by name; returns null when the player does not own the card.
    /// </summary>
    internal static PlayerCard GetPlayerCard(eCardName name)
    {
        for (int i = 0, c = _playerCards.Count; i < c; i++)
        {
            PlayerCard playerCard = _playerCards[i];
            if (playerCard.Name == name)
            {
                return playerCard;
            }
        }
        return null;
    }

    internal static int GetPlayerCardAmount(eCardName cardName)
    {
        var pCard = GetPlayerCard(cardName);
        return pCard == null ? 0 : pCard.Amount;
    }
    /// <summary>
    /// Requirements come from the card's rarity, not the card itself, so every card of one rarity
    /// shares the same per-level costs. Returns null when the card is not in the catalogue or its
    /// rarity has no config.
    /// </summary>
    internal static CardConfigLevel GetConfigForCard(eCardName cardName, int level)
    {
        CardData cardData = GetCardData(cardName);
        if (cardData == null)
        {
            return null;
        }

        CardConfig cc = null;
        if (!_cardConfig.TryGetValue(cardData.Rarity, out cc))
        {
            return null;
        }

        return cc.GetLevel(level);
    }
    internal static CardData GetCardData(eCardName card)
    {
        for (int i = 0, c = _allCards.Count; i < c; i++)
        {
            CardData cardData = _allCards[i];
            if (cardData.Name == card)
            {
                return cardData;
            }
        }
        return null;
    }

    /// <summary>
    /// All four conditions must hold: the card is owned, its catalogue data defines the next level,
    /// a rarity config entry exists for that level, and the player has both enough copies and
    /// enough currency. For example, a level-3 card with 12 copies passes when level 4 requires 10
    /// and its price is affordable.
    /// </summary>
    public static bool CanUpgrade(eCardName card)
    {
        PlayerCard playerCard = GetPlayerCard(card);

        if (playerCard == null)
        {
            return false;
        }

        CardData cardData = GetCardData(card);

        if (!cardData.HasLevel(playerCard.Level + 1))
        {
            return false;
        }

        CardConfigLevel cc = GetConfigForCard(card, playerCard.Level + 1);
        if (cc == null)
        {
            return false;
        }

        return playerCard.Amount >= cc.CardsRequired
            && DeltaDNA.Singleton<GameManager>.Instance.CanAfford(cc.Price);
    }

    /// <summary>
    /// Same chain as CanUpgrade without the currency check, and it also returns false when the card
    /// is missing from the catalogue.
    /// </summary>
    public static bool CanUpgradeIncludeNotAfford(eCardName card)
    {
        PlayerCard playerCard = GetPlayerCard(card);

        if (playerCard == null)
        {
            return false;
        }

        CardData cardData = GetCardData(card);

        if (cardData == null)
        {
            return false;
        }

        if (!cardData.HasLevel(playerCard.Level + 1))
        {
            return false;
        }

        CardConfigLevel cc = GetConfigForCard(card, playerCard.Level + 1);
        if (cc == null)
        {
            return false;
        }

        return playerCard.Amount >= cc.CardsRequired;
    }

    /// <summary>
    /// Skips the catalogue HasLevel check, so this can be true whenever the rarity config has an
    /// entry for the next level, even if the card data stops earlier.
    /// </summary>
    public static bool EnoughCardsToUpgrade(eCardName card)
    {
        PlayerCard playerCard = GetPlayerCard(card);

        if (playerCard == null)
        {
            return false;
        }

        CardConfigLevel cc = GetConfigForCard(card, playerCard.Level + 1);
        if (cc == null)
        {
            return false;
        }

        return playerCard.Amount >= cc.CardsRequired;
    }

    /// <summary>
    /// Checks only the price of the next level from the rarity config; the number of copies owned
    /// does not matter here.
    /// </summary>
    public static bool EnoughCurrencyToUpgrade(eCardName card)
    {
        PlayerCard playerCard = GetPlayerCard(card);

        if (playerCard == null)
        {
            return false;
        }

        CardConfigLevel cc = GetConfigForCard(card, playerCard.Level + 1);
        if (cc == null)
        {
            return false;
        }

        return DeltaDNA.Singleton<GameManager>.Instance.CanAfford(cc.Price);
    }

   

    /// <summary>
    /// Rechecks CanUpgrade, takes the copy requirement and price at the current level, discounts
    /// leader prices by the current country buff, then sends the card name. The callback receives
    /// the server's verdict, or false straight away when the checks fail.
    /// </summary>
    public static void UpgradeCard(eCardName card, Action<bool> callback = null)
    {
        if (!CanUpgrade(card))
        {
            if (callback != null)
            {
                callback(false);
            }
            return;
        }

        // Both values are read before the request because playerCard.Upgrade() in the reply raises
        // the level, after which these lookups would return the requirements for the level after
        // that.
        int amountRequired = GetNextLevelAmountRequirement(card);
        PriceData price = GetNextLevelCost(card);

        // The country buff discount is applied only to leader cards; every other card pays the
        // config price unchanged.
        CountryBuffs BuffData = BuffManager.Instance.GetCurrentCountryBuff();
        bool isLeader = GetCardData(card).Type == eCardType.LEADER;

        if (price != null)
        {
            if (isLeader)
            {
                price = price.ApplyPriceDiscount(BuffData.leader_upgrade_discount);
            }
        }

        PlayerCard playerCard = GetPlayerCard(card);

        if (playerCard == null)
        {
            if (callback != null)
            {
                callback(false);
            }
            return;
        }
        
        // The local level is raised only once the server confirms the upgrade.
        JALROTIA_JSONObject payload = new JALROTIA_JSONObject();
        payload.AddField("card", card.ToString());

        NetworkManager.Instance.RequestImmediate(new UrlRequest("/cardsystem/upgrade/" + DeltaDNA.Singleton<GameManager>.Instance.PlayerId, new Hashtable { { "data", payload.ToString() } },
            delegate(string reply)
            {
                JALROTIA_JSONObject result = new JALROTIA_JSONObject(reply);

                // The reply is read as a single JSON boolean meaning success.
                bool success = result.b;

                if (success)
                {
                    // The level is raised and the cards and the currency are only taken once the
                    // server confirms the upgrade.
                    playerCard.Upgrade();
                    // Subtracts the requirement captured before the request; for example, 12
                    // copies with 10 required leaves 2.
                    playerCard.Amount -= amountRequired;
                    DeltaDNA.Singleton<GameManager>.Instance.Pay(price);

                    // Mission, achievement and event counters each record exactly one upgrade per
                    // confirmed success.
                    MissionManager.Instance.IncStat(MissionManager.StatsTypes.UNITS_UPGRADED, 1);

                    DeltaDNA.Singleton<AchievementManager>.Instance.UpgradeSquads += 1;
                    PirateEventCreator.RecordCardUpgrade(playerCard.Name);
                }

                if (callback != null)
                {
                    callback(success);
                }

                if (onCardUpdated != null)
                {
                    onCardUpdated(card);
                }
            }, false, 10000));
    }

    public static int GetCurrentCardAmount(eCardName card)
    {
        var pCard = GetPlayerCard(card);
        if (pCard == null)
            return 0;
        else
            return pCard.Amount;
    }
    /// <summary>
    /// Returns int.MaxValue when no config exists for that level, so any "amount &gt;= requirement"
    /// comparison fails.
    /// </summary>
    public static int GetLevelAmountRequirement(eCardName card, int level)
    {
        var cardConfigEntry = GetConfigForCard(card, level);
        if (cardConfigEntry == null)
        {
            return int.MaxValue;
        }
        return cardConfigEntry.CardsRequired;
    }
    /// <summary>
    /// An unowned card counts as level 0, so its next requirement is the one for level 1.
    /// </summary>
    public static int GetNextLevelAmountRequirement(eCardName card)
    {
        var level = GetCardLevel(card) + 1;
        return GetLevelAmountRequirement(card, level);
    }
    /// <summary>
    /// Produces text such as "7/10"; when no config exists for the next level, the right side shows
    /// int.MaxValue.
    /// </summary>
    public static string GetNextLevelAmountRequirementAsString(eCardName card)
    {
        var current = GetCurrentCardAmount(card);
        return current + "/" + GetNextLevelAmountRequirement(card);
    }
    /// <summary>
    /// Null when the card or its rarity has no config entry for the next level; UpgradeCard checks
    /// for null before discounting.
    /// </summary>
    public static PriceData GetNextLevelCost(eCardName card)
    {
        var level = GetCardLevel(card) + 1;
        var cardConfigEntry = GetConfigForCard(card, level);

        return cardConfigEntry == null ? null : cardConfigEntry.Price;
    }

    internal static int GetCardLevel(eCardName card)
    {
        var pCard = GetPlayerCard(card);
        return pCard == null ? 0 : pCard.Level;
    }       
    /// <summary>
    /// Finds the first powerup card whose level-1 powerup is the given type and returns the
    /// player's level for that card; 0 when no card matches or the player does not own it.
    /// </summary>
    internal static int GetCardLevel(PowerupType powerupType)
    {
        foreach(var card in _allCards)
        {
            if(card.Type != eCardType.POWERUP)
                continue;
            var powerup = card as PowerupCardData;
            if(powerup == null)
                continue;
            if(powerup.GetPowerup(1) == powerupType)
                return CardManager.GetCardLevel(card.Name);
        }
        return 0;
    }
    public static string GetNextLevelCostAsString(eCardName card)
    {
        return "0/0";
    }

    internal static void ClearBattleDeck()
    {
        _battleDeck.Clear();
    }

    /// <summary>
    /// The deck holds at most 8 entries. Adding to a full deck does nothing, and adding a card
    /// already in the deck logs a message and returns; duplicates are checked by card name only,
    /// not by slot. The change stays local until SaveBattleDeck is called.
    /// </summary>
    internal static void AddCardToBattleDeck(eCardName cardName, int slot)
    {
        if (_battleDeck.Count < 8)
        {
            for (int i = 0, c = _battleDeck.Count; i < c; i++)
            {
                Tuple<eCardName, int> entry = _battleDeck[i];
                if (entry.First == cardName)
                {
                    Debug.Log("battle deck already contains key: " + cardName.ToString() + " item count: " + _battleDeck.Count);
                    return;
                }
            }

            _battleDeck.Add(new Tuple<eCardName, int>(cardName, slot));
            if (OnDeckChanged != null)
            {
                OnDeckChanged();
            }
            Debug.Log("Adding card to battle deck");
        }
    }

    /// <summary>
    /// Linear search of the deck by card name.
    /// </summary>
    internal static bool IsBattleCard(eCardName cardName)
    {
        for (int i = 0, c = _battleDeck.Count; i < c; i++)
        {
            Tuple<eCardName, int> entry = _battleDeck[i];
            if (entry.First == cardName)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Collects {card, damage} entries only for owned cards with damage greater than zero, and
    /// sends a request only when at least one entry exists; no reply callback is attached.
    /// </summary>
    internal static void SendDamagedCards()
    {
        JALROTIA_JSONObject root = new JALROTIA_JSONObject(JALROTIA_JSONObject.Type.ARRAY);

        for (int i = 0, c = _playerCards.Count; i < c; i++)
        {
            var playerCard = _playerCards[i];
            if (playerCard != null)
            {
                if (playerCard.GetDamagedAmount() > 0)
                {
                    JALROTIA_JSONObject entry = new JALROTIA_JSONObject();
                    entry.AddField("card", playerCard.Name.ToString());
                    entry.AddField("damage", playerCard.GetDamagedCards());
                    root.Add(entry);
                }
            }
        }

        if (root.Count > 0)
        {
            NetworkManager.Instance.RequestImmediate(new UrlRequest("/cardsystem/cards_damaged/" + DeltaDNA.Singleton<GameManager>.Instance.PlayerId, new Hashtable { { "data", root.ToString() } }));
        }
    }

    /// <summary>
    /// Does nothing for unowned or undamaged cards. Otherwise it clears the local damage first and
    /// then notifies the server without waiting for the reply, then adds one to the healed-units
    /// mission stat when the mission manager exists.
    /// </summary>
    internal static void HealCard(eCardName card)
    {
        PlayerCard playerCard = GetPlayerCard(card);

        if (playerCard == null)
        {
            return;
        }

        if (playerCard.GetDamagedAmount() <= 0)
        {
            return;
        }

        playerCard.ClearDamages();

        JALROTIA_JSONObject root = new JALROTIA_JSONObject();
        root.AddField("card", card.ToString());
        NetworkManager.Instance.RequestImmediate(new UrlRequest("/cardsystem/card_healed/" + DeltaDNA.Singleton<GameManager>.Instance.PlayerId, new Hashtable { { "data", root.ToString() } }));

        if (MissionManager.Instance)
        {
            MissionManager.Instance.IncStat(MissionManager.StatsTypes.UNITS_HEALED, 1);
        }
    }

    /// <summary>
    /// Sends the whole deck as an array of {card, slot} objects in list order; the same path that
    /// LoadAllCards reads from receives this data.
    /// </summary>
    internal static void SaveBattleDeck()
    {
        JALROTIA_JSONObject root = new JALROTIA_JSONObject(JALROTIA_JSONObject.Type.ARRAY);
        for (int i = 0, c = _battleDeck.Count; i < c; i++)
        {
            Tuple<eCardName, int> entry = _battleDeck[i];
            JALROTIA_JSONObject entryObj = new JALROTIA_JSONObject();
            entryObj.AddField("card", entry.First.ToString());
            entryObj.AddField("slot", entry.Second);
            root.Add(entryObj);
        }
        NetworkManager.Instance.RequestImmediate(new UrlRequest("/cardsystem/player_deck/" + DeltaDNA.Singleton<GameManager>.Instance.PlayerId, new Hashtable { { "data", root.ToString() } }));
    }

    /// <summary>
    /// Delegates to the owned card and returns 0 seconds when the player does not own it.
    /// </summary>
    internal static float GetHealingTime(eCardName card)
    {
        var pCard = GetPlayerCard(card);
        if(pCard == null)
        {
            return 0f;
        }
        return pCard.GetHealingTime(false);
    }

    /// <summary>
    /// Same as GetHealingTime but asks the owned card for the next-level value.
    /// </summary>
    internal static float GetNextLevelHealingTime(eCardName card)
    {
        var pCard = GetPlayerCard(card);
        if (pCard == null)
        {
            return 0f;
        }

        return pCard.GetHealingTime(true);
    }

    /// <summary>
    /// Gets the time needed in seconds to heal a specific card
    /// </summary>
    internal static float GetTotalHealingTime(eCardName cardName, int cardLevel, bool nextLevel)
    {
        // The card type picks one branch. Unit cards add training time multiplied by count for
        // each unit type, powerups add brew time multiplied by amount, and leaders add training
        // time multiplied by count. With nextLevel set, the unit level goes up by one while unit
        // counts still come from cardLevel, and the powerup amount comes from the raised level.
        // For example, 30 s × 3 plus 60 s × 2 gives 210 s, and a multiplier of 0.92 turns that
        // into 193.2 s.
        var time = 0f;

        UnitCardData unitCard = null;
        UnitTypes[] units = null;
        PowerupCardData powerupCard = null;
        PowerupType powerup = PowerupType.NONE;
        LeaderCardData leaderCard = null;
        UnitTypes leader = UnitTypes.NONE;

        // A card missing from the catalogue has type NONE, so no branch runs and the time stays 0.
        if (CardManager.GetCardType(cardName) == eCardType.UNIT)
        {
            unitCard = CardManager.GetCardData(cardName) as UnitCardData;
            units = unitCard.GetUnits(cardLevel);
        }
        else if (CardManager.GetCardType(cardName) == eCardType.POWERUP)
        {
            powerupCard = CardManager.GetCardData(cardName) as PowerupCardData;
            powerup = powerupCard.GetPowerup(cardLevel);
        }
        else if (CardManager.GetCardType(cardName) == eCardType.LEADER)
        {
            leaderCard = CardManager.GetCardData(cardName) as LeaderCardData;
            leader = leaderCard.GetLeaderType(cardLevel);
        }


        if (units != null)
        {
            for (int i = 0; i < units.Length; ++i)
            {
                float curTime = 0f;
                var unit = units[i];
                if (unit != UnitTypes.NONE)
                {
                    var cardData = CardManager.GetCardData(cardName);
                    var unitLevel = cardData.GetUnitLevel(unit, cardLevel);
                    if (nextLevel)
                    {
                        unitLevel++;
                    }
                    curTime = UnitManager.Instance.GetTrainingTime(unit, unitLevel);
                    curTime *= unitCard.GetUnitAmount(unit, cardLevel);
                }
                time += curTime;
            }
        }

        if (powerup != PowerupType.NONE)
        {
            var curTime = 0f;
            var powerupLevel = cardLevel;
            if (nextLevel)
            {
                powerupLevel++;
            }
            curTime = (float)UnitManager.Instance.GetBrewTime(powerup).TotalSeconds;
            curTime *= powerupCard.GetAmount(powerupLevel);
            time += curTime;
        }

        if (leader != UnitTypes.NONE)
        {
            var curTime = 0f;
            var cardData = CardManager.GetCardData(cardName);
            var unitLevel = cardData.GetUnitLevel(leader, cardLevel);
            if (nextLevel)
            {
                unitLevel++;
            }
            curTime = UnitManager.Instance.GetTrainingTime(leader, unitLevel);
            curTime *= leaderCard.GetUnitAmount(leader, cardLevel);
            time += curTime;
        }

        // A negative total is logged and clamped to zero before the barracks multiplier is
        // applied.
        if (time < 0f)
        {
            Debug.LogError("Healing time is incorrect for: " + cardName.ToString());
            time = 0f;
        }

        return time * GetBarracksMultiplier();
    }

    /// <summary>
    /// Has the same structure as GetTotalHealingTime, but counts only the RUM part of unit prices
    /// and null-guards each catalogue lookup. The sum is scaled by the barracks multiplier and
    /// rounded up, so 101 rum at 0.92 (92.92) becomes 93.
    /// </summary>
    internal static PriceData GetTotalHealingPrice(eCardName cardName, int cardLevel, bool nextLevel)
    {
        var price = 0;
        UnitCardData unitCard = null;
        UnitTypes[] units = null;
        PowerupCardData powerupCard = null;
        PowerupType powerup = PowerupType.NONE;
        LeaderCardData leaderCard = null;
        UnitTypes leader = UnitTypes.NONE;

        if (CardManager.GetCardType(cardName) == eCardType.UNIT)
        {
            unitCard = CardManager.GetCardData(cardName) as UnitCardData;
            if (unitCard != null)
            {
                units = unitCard.GetUnits(cardLevel);
            }
        }
        else if (CardManager.GetCardType(cardName) == eCardType.POWERUP)
        {
            powerupCard = CardManager.GetCardData(cardName) as PowerupCardData;
            if (powerupCard != null)
            {
                powerup = powerupCard.GetPowerup(cardLevel);
            }
        }
        else if (CardManager.GetCardType(cardName) == eCardType.LEADER)
        {
            leaderCard = CardManager.GetCardData(cardName) as LeaderCardData;
            if (leaderCard != null)
            {
                leader = leaderCard.GetLeaderType(cardLevel);
            }
        }


        // Regular units
        if (units != null)
        {
            for (int i = 0, ii = units.Length; i < ii; ++i)
            {
                var curPrice = 0;
                var unit = units[i];
                if (unit != UnitTypes.NONE)
                {
                    var cardData = CardManager.GetCardData(cardName);
                    if (cardData != null)
                    {
                        var unitLevel = cardData.GetUnitLevel(unit, cardLevel);
                        if (nextLevel)
                        {
                            unitLevel++;
                        }
                        var unitPrice = UnitManager.Instance.GetUnitPrice(unit, unitLevel);
                        // Only the RUM component of the unit price is counted; other currencies in
                        // the price are ignored.
                        unitPrice.TryGetPrice(InGameCurrency.RUM, out curPrice);

                        if (unitCard != null)
                        {
                            curPrice *= unitCard.GetUnitAmount(unit, cardLevel);
                        }
                    }
                }
                price += curPrice;
            }
        }

        // Powerups
        if (powerup != PowerupType.NONE)
        {
            var curPrice = 0;
            var powerupLevel = cardLevel;
            if (nextLevel)
            {
                powerupLevel++;
            }
            curPrice = UnitManager.Instance.GetConsumablePrice(powerup);

            if (powerupCard != null)
            {
                curPrice *= powerupCard.GetAmount(powerupLevel);
            }
            price += curPrice;
        }

        // Leaders
        if (leader != UnitTypes.NONE)
        {
            var curPrice = 0;
            var cardData = CardManager.GetCardData(cardName);
            // Falls back to unit level 1 when the leader's catalogue data could not be read.
            var unitLevel = 1;
            if (leaderCard != null)
            {
                unitLevel = leaderCard.GetUnitLevel(leader, cardLevel);
            }
            if (nextLevel)
            {
                unitLevel++;
            }
            var unitPrice = UnitManager.Instance.GetUnitPrice(leader, unitLevel);
            unitPrice.TryGetPrice(InGameCurrency.RUM, out curPrice);

            if (leaderCard != null)
            {
                curPrice *= leaderCard.GetUnitAmount(leader, cardLevel);
            }

            price += curPrice;
        }

        // Rounds up after the discount, so any nonzero fractional cost still charges a whole unit.
        price = Mathf.CeilToInt(price * GetBarracksMultiplier());

        PriceData priceData = new PriceData();
        priceData.Set(InGameCurrency.RUM, price);

        return priceData;
    }

    /// <summary>
    /// Adds up the levels of every live barracks of either faction; each level takes 0.5% off. For
    /// example, barracks at levels 10 and 6 give 16, and 1 − 16 × 0.005 = 0.92. Destroyed Unity
    /// objects fail the bool check and are skipped.
    /// </summary>
    private static float GetBarracksMultiplier()
    {
        var totalLevel = 0;
        for (int i = 0, c = Building.AllInstances.Count; i < c; i++)
        {
            Building curBuilding = Building.AllInstances[i];
            if (!curBuilding)
            {
                continue;
            }

            if (curBuilding.buildingType != eBuildingType.BASIC_BARRACKS && curBuilding.buildingType != eBuildingType.BASIC_BARRACKS_ALIEN)
            {
                continue;
            }

            totalLevel += curBuilding.Level;
        }

        return 1f - (totalLevel * 0.005f);
    }

    /// <summary>
    /// Returns null for an unowned card, through the PlayerCard overload.
    /// </summary>
    internal static PriceData GetHealingPrice(eCardName cardName)
    {
        var pCard = GetPlayerCard(cardName);

        return GetHealingPrice(pCard);
    }

    /// <summary>
    /// Next-level counterpart of GetHealingPrice; null when the player does not own the card.
    /// </summary>
    internal static PriceData GetNextLevelHealingPrice(eCardName cardName)
    {
        var pCard = GetPlayerCard(cardName);

        if (pCard == null)
        {
            return null;
        }

        return pCard.GetHealingPrice(true);
    }

    internal static PriceData GetHealingPrice(PlayerCard playerCard)
    {
        if (playerCard == null)
        {
            return null;
        }

        return playerCard.GetHealingPrice(false);
    }

    /// <summary>
    /// Counts owned cards with any damage, not the total number of damaged copies.
    /// </summary>
    public static int GetDamagedCardNumber()
    {
        int amount = 0;

        for (int i = 0; i < _playerCards.Count; i++)
        {
            if (_playerCards[i].GetDamagedAmount() > 0)
            {
                amount++;
            }
        }

        return amount;
    }

    /// <summary>
    /// True only when the named card is owned and has damage.
    /// </summary>
    public static bool IsDamagedCard(eCardName name)
    {
        for (int i = 0; i < _playerCards.Count; i++)
        {
            if (_playerCards[i].GetDamagedAmount() > 0 && name == _playerCards[i].Name)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// True as soon as any owned card has damage.
    /// </summary>
    public static bool IsDamagedCard()
    {
        for (int i = 0; i < _playerCards.Count; i++)
        {
            if (_playerCards[i].GetDamagedAmount() > 0)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Ignores currency: true if any owned card has enough copies and a defined next level.
    /// </summary>
    public static bool IsAbleToUpgradeCard()
    {
        for (int i = 0; i < _playerCards.Count; i++)
        {
            if (CanUpgradeIncludeNotAfford(_playerCards[i].Name))
            {
                return true;
            }
        }

        return false;
    }
    /// <summary>
    /// Sets the refresh flag so whatever displays replay cards knows the list changed; that reader
    /// clears it through RefreshReplayCards.
    /// </summary>
    internal static void ClearReplayCards()
    {
        _replayCards.Clear();
        _refreshReplayCards = true;
    }
    /// <summary>
    /// Re-sorts after each add so that leaders come first, then units, then powerups, with cards of
    /// the same type ordered by name. The comparer reads both cards' catalogue data, so every
    /// replay card is expected to exist in the catalogue.
    /// </summary>
    internal static void AddReplayCard(eCardName name, int amount, int level)
    {
        _replayCards.Add(new PlayerCard(name, amount, level));
        _refreshReplayCards = true;
        _replayCards.Sort((a, b) =>
        {
            CardData aCard = GetCardData(a.Name);
            CardData bCard = GetCardData(b.Name);
            if (aCard.Type != bCard.Type)
            {
                if (aCard.Type == eCardType.LEADER)
                {
                    return -1;
                }
                else if (aCard.Type == eCardType.UNIT && bCard.Type == eCardType.POWERUP)
                {
                    return -1;
                }
                return 1;
            }
            return aCard.Name.CompareTo(bCard.Name);
        });
    }

    internal static bool RefreshReplayCards
    {
        get { return _refreshReplayCards; }
        set { _refreshReplayCards = value; }
    }
    /// <summary>
    /// Highest level among owned cards of the given type; 0 when the player owns none of that type.
    /// </summary>
    internal static int GetHighestLevelOfType(eCardType type)
    {
        var level = 0;
        for (int i = 0, c = _playerCards.Count; i < c; i++)
        {
            PlayerCard card = _playerCards[i];
            eCardType cardType = CardManager.GetCardType(card.Name);
            if (type != cardType)
            {
                continue;
            }
            if (card.Level > level)
            {
                level = card.Level;
            }
        }
        return level;
    }

    /// <summary>
    /// NONE when the card is not in the catalogue, which the healing calculations use to skip every
    /// branch.
    /// </summary>
    internal static eCardType GetCardType(eCardName name)
    {
        CardData card = CardManager.GetCardData(name);

        return card != null ? card.Type : eCardType.NONE;
    }
    #endregion

    #region Private members
    /// <summary>
    /// The catalogue, sorted by squad number once loaded; every name lookup scans it in order.
    /// </summary>
    private static List<CardData> _allCards = new List<CardData>();
    private static List<PlayerCard> _playerCards = new List<PlayerCard>();
    private static List<PlayerCard> _replayCards = new List<PlayerCard>();
    /// <summary>
    /// Upgrade configs keyed by rarity; a later entry for the same rarity replaces the earlier one
    /// on load.
    /// </summary>
    private static Dictionary<eCardRarity, CardConfig> _cardConfig = new Dictionary<eCardRarity, CardConfig>();
    /// <summary>
    /// Battle deck entries of (card, slot), capped at 8 by AddCardToBattleDeck but not by the
    /// server load.
    /// </summary>
    private static List<Tuple<eCardName, int>> _battleDeck = new List<Tuple<eCardName, int>>();

    private static bool _battleDeckLoaded = false;

    /// <summary>
    /// Set whenever the replay list changes; reset only through the RefreshReplayCards setter.
    /// </summary>
    private static bool _refreshReplayCards = false;
    #endregion
}
