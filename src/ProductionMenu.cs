/*
 * Groups inspector-assigned UI references for a building panel (name, description, build time,
 * cost, build button) and a defence stats info panel, and lazily caches the component's transform
 * and game object.
 */
using UnityEngine;

public class ProductionMenu : MonoBehaviour
{
	[Header("Building")]
	public UILabel BuildingName;
	public UILabel Discription;
	public UILabel BuildingTime;
	public UISprite CostIcon;
	public UILabel CostText;
	public BuildBuildingButton BuildButton;

	[Header("Info")]
	public GameObject inofoPanel;
	public GameObject DefenceDetail;
	public UILabel Range;
	public UILabel AtackSpeed;
	public UILabel HitPoint;
	public UILabel Damage;
	public GameObject AttackSpeedTitle;
	public GameObject DamageTitle;
	public GameObject AttackSpeedObject;
	public GameObject DamageObject;

	private Transform _thisTransform;
	public Transform thisTransform
	{
		get
		{
			// Reads transform only on first access, then reuses the cached reference.
			if (_thisTransform == null) {
				_thisTransform = transform;
			}
			return _thisTransform;
		}
	}

	private GameObject _thisGameObject;
	public GameObject thisGameObject
	{
		get
		{
			// Same lazy caching as thisTransform, for gameObject.
			if (_thisGameObject == null) {
				_thisGameObject = gameObject;
			}
			return _thisGameObject;
		}
	}
}
