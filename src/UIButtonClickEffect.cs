using UnityEngine;

/// <summary>
/// Plays particle effects when the UIButton is pressed
/// </summary>
public class UIButtonClickEffect : MonoBehaviour
{
	public enum BtnEffectType
	{
		None,
		Blue,
		Green,
		Orange
	}

	public BtnEffectType EffectType;
	public Vector3 Offest = Vector3.zero;
	public bool Enable = true;


	// call by UIButton
	public void OnClick()
	{
		if( !Enable )
		{
			return;
		}

		// None means no effect is created.
		if( EffectType == BtnEffectType.None )
		{
			return;
		}

		GameObject effect = BtnEffectManager.Instance.CreateEffect( EffectType );
		effect.transform.position = this.gameObject.transform.position + Offest;

		//particle system do not follow button scale
		effect.transform.localScale = Vector3.one;
	}
}
