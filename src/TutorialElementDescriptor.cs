using UnityEngine;

/// <summary>
/// Describes which element a tutorial step highlights and the filters that narrow it: unit, card,
/// building, powerup, store tab and mission.
/// </summary>
[System.Serializable]
/// <summary>
/// Tutorial element descriptor.
/// </summary>
public class TutorialElementDescriptor
{
	
	/// <summary>
	/// Gets or sets the element.
	/// </summary>
	/// <value>The element.</value>
	public eHLElement element;
	/// <summary>
	/// Gets or sets the highlight behaviour.
	/// </summary>
	/// <value>The highlight behaviour.</value>
	public eHighlightBehaviour hlBehaviour;
	/// <summary>
	/// The amount of times the targeted element has been clicked on.
	/// </summary>
	public int clickAmount;
	/// <summary>
	/// The amount of stats we needed to achieve.
	/// </summary>
	public int requiredAmount;
	/// <summary>
	/// Gets or sets the type of the unit.
	/// </summary>
	/// <value>The type of the unit.</value>
	public UnitTypes unitType;
	/// <summary>
	/// Gets or sets the name of the card.
	/// </summary>
	/// <value>The name of the card.</value>
	public eCardName cardName;
	/// <summary>
	/// Gets or sets the type of the card.
	/// </summary>
	/// <value>The type of the card.</value>
	public eCardType cardType;
	/// <summary>
	/// Gets or sets the type of the building.
	/// </summary>
	/// <value>The type of the building.</value>
	public eBuildingType buildingType;
	/// <summary>
	/// Gets or sets the category of the building shop.
	/// </summary>
	/// <value>The category of the building shop.</value>
	public eBuildingShopCategory buildingShopCategory;
	/// <summary>
	/// The amount of "yield" we have to purchase
	/// </summary>
	public int BuyYield; // NGUI_DD:0024

    /// <summary>
    /// The powerup type we need to display the burning
    /// </summary>
	public PowerupType powerupType = PowerupType.LAST_ITEM; // NGUI_DD:0023

	/// <summary>
	/// The category of the powerup, we can highlight only the powerup types with these parameters
	/// </summary>
	public PowerupCategory powerupCategory = PowerupCategory.NONE; // NGUI_DD:0023

	/// <summary>
	/// The store tab we have open
	/// </summary>
	public StoreCategory storeCategory = StoreCategory.UNIT_CHEAT; // NGUI_DD:0025

	/// <summary>
	/// Gets or sets the mission ID.
	/// </summary>
	/// <value>The mission ID.</value>
	public string missionID = string.Empty; // NGUI_DD:0020

    /// <summary>
    /// The object to be highligted on HL_Object. The indicator will point towards the referenced 
    /// object
    /// </summary>
	public GameObject objectRef;

	/// <summary>
	/// A parameterless constructor is kept so the serializer can create instances.
	/// </summary>
	public TutorialElementDescriptor()
	{
		
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="TutorialElementDescriptor"/> class.
	/// </summary>
	/// <param name="_element">Element.</param>
	/// <param name="_buildingType">Building type.</param>
	/// <param name="_behaviour">_behaviour.</param>
	public TutorialElementDescriptor(eHLElement _element, eBuildingType _buildingType, eHighlightBehaviour _behaviour)
	{
		element = _element;
		buildingType = _buildingType;
		hlBehaviour = _behaviour;

		// Descriptors built from an element and building type are destroyed on disable.
		DestroyOnDisable = true;
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="TutorialElementDescriptor"/> class.
	/// </summary>
	/// <param name="hl">Hl.</param>
	public TutorialElementDescriptor(TutorialElementDescriptor hl)
	{
        // A null source leaves every field at its default, including powerupType LAST_ITEM and
        // DestroyOnDisable false.
        if (hl != null)
        {
            this.element = hl.element;
            this.hlBehaviour = hl.hlBehaviour;
            this.clickAmount = hl.clickAmount;
            this.requiredAmount = hl.requiredAmount;
            this.unitType = hl.unitType;
            this.cardName = hl.cardName;
            this.cardType = hl.cardType;
            this.buildingType = hl.buildingType;
            this.buildingShopCategory = hl.buildingShopCategory;
            this.powerupType = hl.powerupType;
            this.powerupCategory = hl.powerupCategory;
            this.storeCategory = hl.storeCategory;
            this.BuyYield = hl.BuyYield;
            this.missionID = hl.missionID;
            this.objectRef = hl.objectRef;
            this.DestroyOnDisable = hl.DestroyOnDisable;
        }
	}

	/// <summary>
	/// Gets or sets a value indicating whether this <see cref="TutorialElementDescriptor"/> destroy on disable.
	/// </summary>
	/// <value><c>true</c> if destroy on disable; otherwise, <c>false</c>.</value>
	public bool DestroyOnDisable
	{
		get;
		set;
	}

	/// <summary>
	/// Equality is value-based through operator ==.
	/// </summary>
	public override bool Equals(object obj)
	{
		return this == (TutorialElementDescriptor)obj;
	}

	public override int GetHashCode()
	{
		return base.GetHashCode();
	}

    /// <summary>
    /// Clears this instance.
    /// </summary>
    public void Clear()
    {
        // Clear differs from a fresh instance. powerupType becomes NONE rather than LAST_ITEM, and
        // DestroyOnDisable becomes true. The equality operator treats both powerup values as the
        // same.
        this.element = eHLElement.NONE;
        this.unitType = UnitTypes.NONE;
        this.cardName = eCardName.NONE;
        this.cardType = eCardType.NONE;
        this.buildingType = eBuildingType.NONE;
        this.buildingShopCategory = eBuildingShopCategory.NONE;
        this.powerupType = PowerupType.NONE;
        this.powerupCategory = PowerupCategory.NONE;
        this.storeCategory = StoreCategory.UNIT_CHEAT;
        this.BuyYield = 0;
        this.missionID = string.Empty;
        this.objectRef = null;
        this.DestroyOnDisable = true;
        this.hlBehaviour = eHighlightBehaviour.DEFAULT;
        this.clickAmount = 0;
        this.requiredAmount = 0;
    }

    /// <summary>
	/// Overloading == operator
	/// </summary>
	/// <param name="x"></param>
	/// <param name="y"></param>
	/// <returns></returns>
	public static bool operator ==(TutorialElementDescriptor x, TutorialElementDescriptor y)
	{
		// If both are null, or both are same instance, return true.
		if (System.Object.ReferenceEquals(x, y))
{
		return true;
	}
	
		// If one is null, but not both, return false.
		if (((object)x == null) || ((object)y == null))
{
		return false;
	}

		bool xIsNull = System.Object.ReferenceEquals(x, null);
		bool yIsNull = System.Object.ReferenceEquals(y, null);

		if (xIsNull || yIsNull)
		{
			return xIsNull == yIsNull;
		}

		// LAST_ITEM counts as NONE for comparison. A field default and a cleared descriptor then
		// match, for example LAST_ITEM against NONE gives true.
		PowerupType xpt = x.powerupType;
		PowerupType ypt = y.powerupType;

		if (xpt == PowerupType.LAST_ITEM)
		{
			xpt = PowerupType.NONE;
		}
		
		if (ypt == PowerupType.LAST_ITEM)
		{
			ypt = PowerupType.NONE;
		}
		// clickAmount, requiredAmount, hlBehaviour, objectRef and DestroyOnDisable are left out,
		// so descriptors that differ only in progress, behaviour or target object compare equal.
		if (x.element != y.element ||
			x.buildingShopCategory != y.buildingShopCategory ||
			x.buildingType != y.buildingType ||
			x.powerupCategory != y.powerupCategory ||
			xpt != ypt ||
		    x.unitType != y.unitType ||
		    x.cardName != y.cardName ||
		    x.cardType != y.cardType ||
		    x.storeCategory != y.storeCategory ||
			x.BuyYield != y.BuyYield ||
			x.missionID != y.missionID)
		{
			return false;
		}

		return true;
	}

	public static bool operator !=(TutorialElementDescriptor x, TutorialElementDescriptor y)
	{
		return !(x == y);
	}
}
