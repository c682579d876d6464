using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Makes the particle effects of button taps (one prefab per colour) and keeps the live ones;
/// an effect removes itself when destroyed and is destroyed after its lifetime.
/// </summary>
public class BtnEffectManager : MonoBehaviour
{
	private static BtnEffectManager _instance;
	private static bool s_quitting;

	public float effectLifetime = 1.5f;

	private List<BtnEffect> _active = new List<BtnEffect>();

	public static BtnEffectManager Instance
	{
		get
		{
			// Made on first use, but not while the app shuts down.
			if (_instance == null && !s_quitting)
			{
				GameObject go = new GameObject("BtnEffectManager");
				Object.DontDestroyOnLoad(go);
				_instance = go.AddComponent<BtnEffectManager>();
			}
			return _instance;
		}
	}

	void OnApplicationQuit()
	{
		s_quitting = true;
	}

	void OnDestroy()
	{
		if (_instance == this)
		{
			_instance = null;
		}
	}

	public GameObject CreateEffect(UIButtonClickEffect.BtnEffectType type)
	{
		Object prefab = Resources.Load("Particles/UI/ButtonEffect_" + type);
		GameObject effect = prefab != null ? Instantiate(prefab) as GameObject : null;
		if (effect == null)
		{
			effect = new GameObject("ButtonEffect_" + type);
		}
		BtnEffect script = effect.GetComponent<BtnEffect>();
		if (script == null)
		{
			script = effect.AddComponent<BtnEffect>();
		}
		_active.Add(script);
		Destroy(effect, effectLifetime);
		return effect;
	}

	public void EffectDestroy(BtnEffect effect)
	{
		_active.Remove(effect);
	}
}
