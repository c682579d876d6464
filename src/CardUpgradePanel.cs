/*
 * Shows a card's upgrade result as a column of stat rows that animate one after another, then lets
 * the player close the panel. Init stores the card and starting level, hides the confirm button,
 * builds the rows and starts the particle burst. InitData chooses rows by card type and chains
 * each new row to the previous one, so finishing the last row's update enables closing. Until then
 * the panel button applies all rows at once. Once closing is enabled, both the panel and confirm
 * buttons destroy the panel.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

public class CardUpgradePanel : MonoBehaviour
{
    /// <summary>
    /// Points at the most recently awakened panel, and is cleared only when that same panel is
    /// destroyed, so an older panel's destruction leaves a newer one's reference intact.
    /// </summary>
    public static CardUpgradePanel instance = null;
    void Awake()
    {
        instance = this;
    }

    void OnDestroy()
    {
        if(instance == this)
        {
            instance = null;
        }
    }

    public UISprite _cardIcon;
    public UISprite _cardFrame;
    public UILabel _cardName;
    public UITexture _cardAmountBar;
    public UILabel _cardAmountLabel;

    public UpgradeInfo _info;
    public UIButton _panelButton;
    private List<UpgradeInfo> _infoList;

    /// <summary>
    /// The vertical distance between stat rows, added for each row created.
    /// </summary>
    public float _infoPadding = 144f;

    public UIButton _confirmButton;

    private float _currentPadding;
    private eCardName _card;
    private int _originalLevel;

    [Header("Particles")]
    /// <summary>
    /// The orginal prefab that is use to instatiate a new particle object
    /// </summary>
    public GameObject cardUpgradeParticlePrefab;
    /// <summary>
    /// The particle object we instatiate for this asset, used to hold the object so we can enable and disable as needed
    /// </summary>
    GameObject _cardUpgradeParticleObject;
    Task particleDisabler;
    /// <summary>
    /// Must run after Awake, since it uses the serialized buttons and icon and starts the coroutine
    /// that builds the rows.
    /// </summary>
    internal void Init(eCardName card, int originalLevel)
    {
        _originalLevel = originalLevel;
        NGUITools.SetActive(_confirmButton.gameObject, false);

        _card = card;
        StartCoroutine(InitCoroutine());

        InitParticles(_cardIcon.transform.position);
        ShowUpgradeParticles();
    }

    /// <summary>
    /// The rows are built at once. The first row starts applying its change only after 2 seconds,
    /// and the rows chained to it follow.
    /// </summary>
    IEnumerator InitCoroutine()
    {
        InitData();
        yield return Yielders.Get(2f);

        if (_infoList.Count > 0)
        {
            _infoList[0].ApplyChanges();
        }

    }

    /// <summary>
    /// Lets the player skip the staggered animation. Clearing the panel button stops a second tap
    /// from applying again before closing is enabled.
    /// </summary>
    void ApplyAllChanges()
    {
        for (int i = 0; i < _infoList.Count; i++)
        {
            _infoList[i].ApplyChanges();
        }
        _panelButton.onClick.Clear();
    }
    /// <summary>
    /// Replaces all panel button listeners so the next tap closes instead of applying changes, and
    /// shows the confirm button with the same action.
    /// </summary>
    void EnablePanelDestruction()
    {
        _panelButton.onClick.Clear();
        EventDelegate func = new EventDelegate(DestroyPanel);
        _panelButton.onClick.Add(func);

        NGUITools.SetActive(_confirmButton.gameObject, true);
        _confirmButton.onClick.Clear();
        _confirmButton.onClick.Add(func);
    }

    void DestroyPanel()
    {
        if (_infoList.Count > 0)
        {
            _infoList[_infoList.Count - 1].OnUpdateOver -= DestroyPanel;
        }
        _panelButton.onClick.Clear();
        _confirmButton.onClick.Clear();
        Destroy(gameObject);
    }

    /// <summary>
    /// The panel button's skip action is added before the rows exist; it reads the list only when
    /// tapped.
    /// </summary>
    void InitData()
    {
        EventDelegate func = new EventDelegate(ApplyAllChanges);
        _panelButton.onClick.Add(func);

        _infoList = new List<UpgradeInfo>();

        eCardRarity rarity = (CardManager.GetCardData(_card) == null ? eCardRarity.COMMON : CardManager.GetCardData(_card).Rarity);
        CardManager.SetCardSprite(_card, _cardIcon);
        _cardFrame.spriteName = CardManager.GetCardBackground(rarity);
        _cardName.text = _card.ToString();

        _cardAmountLabel.text = CardManager.GetNextLevelAmountRequirementAsString(_card);
        int currentAmount = CardManager.GetPlayerCardAmount(_card);
        // The bar is filled with owned cards over the next-level requirement, for example 30 of 50
        // gives 0.6, and the value is not clamped.
        float fill = currentAmount/(float)CardManager.GetNextLevelAmountRequirement(_card);
        _cardAmountBar.fillAmount = fill;

        CalculateInfo();

        // Closing waits for the last row's update to finish. With no rows, for example a card
        // without data or a powerup whose damage does not change, closing is enabled at once.
        if (_infoList.Count > 0)
        {
            _infoList[_infoList.Count - 1].OnUpdateOver += EnablePanelDestruction;
        }
        else
        {
            EnablePanelDestruction();
        }
    }

    void CreateInfo(string name, float value, float bonus, UpgradeInfo.ValueType valueType)
    {
        UpgradeInfo newInfo = InstantiateNewInfo();
        newInfo.SetValue(name, value, bonus, valueType);

    }

    void CreateInfo(string name, string value, string bonus)
    {
        UpgradeInfo newInfo = InstantiateNewInfo();
        newInfo.SetValue(name, value, bonus);
    }

    /// <summary>
    /// The first row reuses the template already in the scene. Each later row is a copy under the
    /// same parent, moved down by the running padding, so with the default 144 the second row sits
    /// 144 below and the third 288 below.
    /// </summary>
    UpgradeInfo InstantiateNewInfo()
    {
        UpgradeInfo newInfo;

        if (_currentPadding == 0)
        {
            newInfo = _info;
        }
        else
        {
            GameObject obj = Instantiate(_info.gameObject) as GameObject;
            obj.transform.SetParent(_info.transform.parent, false);
            obj.transform.localPosition += Vector3.down * _currentPadding;
            newInfo = obj.GetComponent<UpgradeInfo>();
        }

        if (_infoList.Count > 0)
        {
            // Every row after the first is linked to the row before it, which builds the chain
            // that ends at the last row.
            newInfo.Init(_infoList[_infoList.Count - 1]);
        }

        _infoList.Add(newInfo);

        _currentPadding += _infoPadding;
        return newInfo;
    }

    void CalculateInfo()
    {
        CardData cardData = CardManager.GetCardData(_card);
        if (cardData == null)
            return;
        switch (cardData.Type)
        {
            case eCardType.UNIT:
                {
                    // Do health and Damage stuff
                    CalculateUnitsInfo();
                    break;
                }
            case eCardType.LEADER:
                {
                    CalculateLeaderInfo();
                    break;
                }
            case eCardType.POWERUP:
                {
                    CalculateConsumableInfo();
                    break;
                }
        }
    }
    /// <summary>
    /// Unit stats are compared between the stored starting level and the next level. For example,
    /// 100 health at that level and 110 at the next gives a Health row of 100 with a bonus of 10.
    /// </summary>
    void CalculateUnitsInfo()
    {
        UnitCardData card = (UnitCardData)CardManager.GetCardData(_card);
        int health = card.GetHitPoints(_originalLevel);
        int healthDifference = card.GetHitPoints(_originalLevel + 1) - health;

        int damage = card.GetDamage(_originalLevel);
        int damageDifference = card.GetDamage(_originalLevel + 1) - damage;

        if (damageDifference != 0)
        {
            CreateInfo("Damage", damage, damageDifference, UpgradeInfo.ValueType.INT);
        }

        if (healthDifference != 0)
        {
            CreateInfo("Health", health, healthDifference, UpgradeInfo.ValueType.INT);
        }
        // When neither stat changes, a Damage row with a bonus of 1 is still added so the panel
        // always has a row to animate.
        if (healthDifference == 0 && damageDifference == 0)
        {
            CreateInfo("Damage", damage, 1, UpgradeInfo.ValueType.INT);
        }
    }

    /// <summary>
    /// Unlike units, leaders are compared from the card's current level as CardManager reports it,
    /// not from the level passed to Init.
    /// </summary>
    void CalculateLeaderInfo()
    {
        int level = CardManager.GetCardLevel(_card);
        LeaderCardData card = (LeaderCardData)CardManager.GetCardData(_card);
        int health = card.GetHitPoints(level);
        int healthDifference = card.GetHitPoints(level + 1) - health;

        int damage = card.GetDamage(level);
        int damageDifference = card.GetDamage(level + 1) - damage;
        if (damageDifference != 0)
        {
            CreateInfo("Damage", damage, damageDifference, UpgradeInfo.ValueType.INT);
        }

        if (healthDifference != 0)
        {
            CreateInfo("Health", health, healthDifference, UpgradeInfo.ValueType.INT);
        }

        if (healthDifference == 0 && damageDifference == 0)
        {
            CreateInfo("Damage", damage, 1, UpgradeInfo.ValueType.INT);
        }
    }

    void CalculateConsumableInfo()
    {
        int level = CardManager.GetCardLevel(_card);
        PowerupCardData card = (PowerupCardData)CardManager.GetCardData(_card);
        int damage = card.GetDamage(level);
        int damageDifference = card.GetDamage(level + 1) - damage;
        if (damageDifference != 0)
        {
           CreateInfo("Damage", damage, damageDifference, UpgradeInfo.ValueType.INT);
        }
    }

    /// <summary>
    /// Stops any running hide timer before starting a new one, so the particles stay visible for a
    /// full 2 seconds after the latest call.
    /// </summary>
    public void ShowUpgradeParticles()
    {
        if (_cardUpgradeParticleObject == null)
            return;

        if (particleDisabler != null)
        {
            particleDisabler.Stop();
        }

        particleDisabler = new Task(CardUpgradeParticleDisabler(), true);
    }

    IEnumerator CardUpgradeParticleDisabler()
    {
        NGUITools.SetActive(_cardUpgradeParticleObject, true);
        yield return new WaitForSeconds(2f);
        NGUITools.SetActive(_cardUpgradeParticleObject, false);
    }

    /// <summary>
    /// Instatiates and initialize the particle effects for this object
    /// </summary>
    void InitParticles(Vector3 worldPosition)
    {
        if (cardUpgradeParticlePrefab != null)
        {
            _cardUpgradeParticleObject = Instantiate(cardUpgradeParticlePrefab) as GameObject;
        }

        // attach it to the point gameObject
        if (_cardUpgradeParticleObject != null)
        {
            _cardUpgradeParticleObject.transform.parent = transform;
            _cardUpgradeParticleObject.transform.position = worldPosition;
            NGUITools.SetActive(_cardUpgradeParticleObject, false);
            // The particle object is parented to the panel, placed at the given world position,
            // and starts hidden until ShowUpgradeParticles shows it.
            _cardUpgradeParticleObject.transform.localScale = new Vector3(768, 768, 768);
        }
    }
}
