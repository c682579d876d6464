// Stand-in for the iTween tweening plugin: ValueTo and MoveTo with Hashtable arguments, run frame by frame as a component; onupdate/oncomplete go out through SendMessage.
using System;
using System.Collections;
using UnityEngine;

public class iTween : MonoBehaviour
{
	public enum LoopType { none, loop, pingPong }

	// easeOutExpo is what iTween uses when no "easetype" is given.
	public enum EaseType { easeOutExpo, linear }

	enum Kind { Value, Move }

	Kind kind;
	Hashtable args;
	float time = 1f, elapsed;
	bool islocal, reverse;
	LoopType loopType = LoopType.none;
	EaseType easeType = EaseType.easeOutExpo;
	float fromValue, toValue;
	Vector3 fromPosition, toPosition;
	bool started;

	/// <summary>Tweens a number from "from" to "to", sending each value to the "onupdate" method.</summary>
	public static void ValueTo(GameObject target, Hashtable args) { Launch(target, args, Kind.Value); }

	/// <summary>Moves the object to "position" (local when "islocal").</summary>
	public static void MoveTo(GameObject target, Hashtable args) { Launch(target, args, Kind.Move); }

	/// <summary>Stops and removes every tween on the object.</summary>
	public static void Stop(GameObject target)
	{
		if (target == null) return;
		foreach (iTween t in target.GetComponents<iTween>()) { t.enabled = false; Destroy(t); }
	}

	static void Launch(GameObject target, Hashtable args, Kind kind)
	{
		if (target == null) return;
		Hashtable clean = new Hashtable();
		foreach (DictionaryEntry e in args) clean[e.Key.ToString().ToLowerInvariant()] = e.Value;
		iTween t = target.AddComponent<iTween>();
		t.kind = kind;
		t.args = clean;
		if (clean.Contains("time")) t.time = Convert.ToSingle(clean["time"]);
		if (clean.Contains("islocal")) t.islocal = (bool)clean["islocal"];
		if (clean.Contains("looptype")) t.loopType = (LoopType)clean["looptype"];
		if (clean.Contains("easetype")) t.easeType = (EaseType)clean["easetype"];
		if (kind == Kind.Value)
		{
			t.fromValue = Convert.ToSingle(clean["from"]);
			t.toValue = Convert.ToSingle(clean["to"]);
		}
	}

	void Update()
	{
		if (!started)
		{
			started = true;
			if (kind == Kind.Move)
			{
				fromPosition = islocal ? transform.localPosition : transform.position;
				toPosition = (Vector3)args["position"];
			}
		}
		elapsed += Time.deltaTime;
		float p = time <= 0f ? 1f : Mathf.Clamp01(elapsed / time);
		Apply(Ease(reverse ? 1f - p : p));
		if (p < 1f) return;

		if (loopType == LoopType.none)
		{
			Send("oncomplete", args["oncompleteparams"]);
			Destroy(this);
			return;
		}
		if (loopType == LoopType.pingPong) reverse = !reverse;
		elapsed = 0f;
	}

	void Apply(float k)
	{
		if (kind == Kind.Value)
		{
			Send("onupdate", fromValue + (toValue - fromValue) * k);
			return;
		}
		Vector3 v = fromPosition + (toPosition - fromPosition) * k;
		if (islocal) transform.localPosition = v; else transform.position = v;
	}

	void Send(string key, object value)
	{
		string method = args[key] as string;
		if (string.IsNullOrEmpty(method)) return;
		gameObject.SendMessage(method, value, SendMessageOptions.DontRequireReceiver);
	}

	float Ease(float t)
	{
		switch (easeType)
		{
			case EaseType.linear: return t;
			default: return t >= 1f ? 1f : 1f - Mathf.Pow(2f, -10f * t);
		}
	}
}
