using UnityEngine;

/// <summary>
/// Marker a squad shows on its ordered target: a ground ring for positions, an attack ring for
/// units and buildings. Showing it records the order for analytics.
/// </summary>
public class TargetReticle : MonoBehaviour
{
	public enum ReticleType
	{
		Ground,
		AttackTarget
	}

	public GameObject groundReticle;
	public GameObject attackReticle;
	public Renderer[] coloredRenderers;

	public ReticleType Type { get; set; }
	public eCardName CardName { get; private set; }
	public string TargetName { get; private set; }
	public Color ReticleColor { get; private set; }

	private Transform _cachedTransform;
	public Transform cachedTransform
	{
		get
		{
			if (_cachedTransform == null)
				_cachedTransform = transform;
			return _cachedTransform;
		}
	}

	public void SetCardName(eCardName cardName)
	{
		CardName = cardName;
	}

	/// <summary>
	/// Names the building type, the unit type or "ground" for a position.
	/// </summary>
	public void SetTargetName(Squad.TargetObjective target)
	{
		if (target == null)
			TargetName = string.Empty;
		else if (target.building)
			TargetName = target.building.buildingType.ToString();
		else if (target.soldier)
			TargetName = target.soldier.unitType.ToString();
		else
			TargetName = "ground";
	}

	public void SetColor(Color color)
	{
		ReticleColor = color;
		if (coloredRenderers == null)
			return;
		foreach (Renderer r in coloredRenderers)
		{
			if (r != null && r.material != null)
				r.material.color = color;
		}
	}

	public void SetPosition(Vector3 position)
	{
		cachedTransform.position = position;
	}

	public void Show()
	{
		gameObject.SetActive(true);
		if (groundReticle)
			groundReticle.SetActive(Type == ReticleType.Ground);
		if (attackReticle)
			attackReticle.SetActive(Type == ReticleType.AttackTarget);

		if (GameManager.Instance != null && GameManager.Instance.CurrentLevel != null && RaidManager.Instance != null)
			PirateEventCreator.RecordBattleTarget(this);
	}

	public void Hide()
	{
		gameObject.SetActive(false);
	}
}
