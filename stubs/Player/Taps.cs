// Stands in for the device's touch screen and keys. A tap on a widget is what NGUI makes of a touch on
// it (press, release, click); a touch on an object of the world is a finger put down and lifted at its
// place on the screen, which the game's TouchManager casts into the scene; typing fills an input as its
// keyboard does; "back" is the device's back key. The player takes these as commands on its standard
// input; the tests call them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

public static class Taps
{
	/// <summary>The active object whose name and the names of its parents, from the last, are the parts of
	/// the path ("(Clone)" left out, case ignored); the first of several in the scene's order. A path may
	/// end in "[N]", the N-th of them from 1, or in "[text]", the first that shows the text on a label.</summary>
	public static GameObject Find(string path)
	{
		int open = path.EndsWith("]", StringComparison.Ordinal) ? path.LastIndexOf('[') : -1;
		if (open < 0)
			return FindAll(path).FirstOrDefault();
		string which = path.Substring(open + 1, path.Length - open - 2);
		List<GameObject> all = FindAll(path.Substring(0, open));
		int n;
		if (int.TryParse(which, out n))
			return n >= 1 && n <= all.Count ? all[n - 1] : null;
		return all.FirstOrDefault(go => go.GetComponentsInChildren<UILabel>().Any(l => l.text != null && l.text.IndexOf(which, StringComparison.OrdinalIgnoreCase) >= 0));
	}

	/// <summary>Every active object the path names.</summary>
	public static List<GameObject> FindAll(string path)
	{
		string[] parts = path.Trim('/').Split('/');
		List<GameObject> found = new List<GameObject>();
		foreach (Transform t in UnityEngine.Object.FindObjectsOfType<Transform>())
		{
			Transform at = t;
			int i = parts.Length - 1;
			while (i >= 0 && at != null && Matches(at.name, parts[i]))
			{
				at = at.parent;
				i--;
			}
			if (i < 0)
				found.Add(t.gameObject);
		}
		return found;
	}

	static bool Matches(string name, string part)
	{
		if (name.EndsWith("(Clone)", StringComparison.Ordinal))
			name = name.Substring(0, name.Length - "(Clone)".Length);
		return string.Equals(name.Trim(), part.Trim(), StringComparison.OrdinalIgnoreCase);
	}

	/// <summary>Taps the widget the path names; throws when there is none or it takes no taps.</summary>
	public static void Tap(string path)
	{
		GameObject go = Find(path);
		if (go == null)
			throw new InvalidOperationException("Nothing to tap at " + path);
		Tap(go);
	}

	/// <summary>Taps a widget: refused while it is hidden or disabled, or input is blocked (a tutorial
	/// lets only its highlighted widget be tapped).</summary>
	public static void Tap(GameObject go)
	{
		UIButton button = go.GetComponent<UIButton>();
		Collider collider = go.GetComponent<Collider>();
		if ((button != null && !button.isEnabled) || (collider != null && !collider.enabled) || !UICamera.Click(go))
			throw new InvalidOperationException(PathOf(go) + " takes no tap now");
	}

	/// <summary>Puts a finger on an object of the world and lifts it, a frame each.</summary>
	public static void Touch(GameObject go)
	{
		Vector3 screen = ScreenPoint(go);
		Finger(screen, TouchPhase.Began);
		Finger(screen, TouchPhase.Ended);
		Host.SetTouches();
	}

	/// <summary>Touches an object of the world and drags it to a place on the ground, then lets go.</summary>
	public static void Drag(GameObject go, Vector3 to)
	{
		Vector3 from = ScreenPoint(go);
		Vector3 end = Camera.main.WorldToScreenPoint(to);
		Finger(from, TouchPhase.Began);
		for (int i = 1; i <= 10; i++)
			Finger(Vector3.Lerp(from, end, i / 10f), TouchPhase.Moved);
		Finger(end, TouchPhase.Ended);
		Host.SetTouches();
	}

	static Vector3 ScreenPoint(GameObject go)
	{
		Collider collider = go.GetComponentInChildren<Collider>();
		return Camera.main.WorldToScreenPoint(collider != null ? collider.bounds.center : go.transform.position);
	}

	static void Finger(Vector3 screen, TouchPhase phase)
	{
		Host.SetTouches(new UnityEngine.Touch { position = new Vector2(screen.x, screen.y), phase = phase });
		Host.SetMousePosition(screen);
		Host.Step();
	}

	/// <summary>Types into the input the path names, as its keyboard does, and submits it.</summary>
	public static void Type(string path, string text)
	{
		GameObject go = Find(path);
		UIInput input = go != null ? go.GetComponentInChildren<UIInput>() : null;
		if (input == null)
			throw new InvalidOperationException("No input at " + path);
		input.isSelected = true;
		input.value = text;
		input.Submit();
		input.isSelected = false;
	}

	/// <summary>The device's back key, for a frame.</summary>
	public static void Back()
	{
		Host.SetKey(KeyCode.Escape, true);
		Host.Step();
		Host.SetKey(KeyCode.Escape, false);
	}

	/// <summary>The paths of the active widgets that take taps: those with a button, a listener, or a
	/// script that answers a click or press.</summary>
	public static List<string> Tappable()
	{
		List<string> paths = new List<string>();
		foreach (MonoBehaviour b in UnityEngine.Object.FindObjectsOfType<MonoBehaviour>())
		{
			Type t = b.GetType();
			bool taps = b is UIButton || b is UIEventListener || b is UIToggle
				|| t.GetMethod("OnClick", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, System.Type.EmptyTypes, null) != null;
			if (taps && NGUITools.FindInParents<UIRoot>(b.gameObject) != null)
				paths.Add(PathOf(b.gameObject));
		}
		return paths.Distinct().ToList();
	}

	public static string PathOf(GameObject go)
	{
		string path = go.name;
		for (Transform t = go.transform.parent; t != null; t = t.parent)
			path = t.name + "/" + path;
		return path;
	}

	/// <summary>Runs one command of the player's console: tap PATH, touch NAME (an object of the world, or
	/// a building's type), drag NAME X Z, type PATH TEXT, back, list [TEXT].</summary>
	public static void Command(string line)
	{
		string[] words = line.Trim().Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
		if (words.Length == 0)
			return;
		string rest = words.Length > 1 ? words[1] : "";
		try
		{
			switch (words[0].ToLowerInvariant())
			{
				case "tap":
					Tap(rest);
					break;
				case "touch":
					Touch(WorldObject(rest));
					break;
				case "drag":
					string[] a = rest.Split(' ');
					Drag(WorldObject(a[0]), new Vector3(float.Parse(a[1], CultureInfo.InvariantCulture), 1f, float.Parse(a[2], CultureInfo.InvariantCulture)));
					break;
				case "type":
					string[] b = rest.Split(new[] { ' ' }, 2);
					Type(b[0], b.Length > 1 ? b[1] : "");
					break;
				case "back":
					Back();
					break;
				case "list":
					foreach (string path in Tappable().Where(p => p.IndexOf(rest, StringComparison.OrdinalIgnoreCase) >= 0))
						Console.WriteLine("  " + path);
					break;
				default:
					Console.WriteLine("Commands: tap PATH | touch NAME | drag NAME X Z | type PATH TEXT | back | list [TEXT]");
					break;
			}
		}
		catch (Exception e) when (e is InvalidOperationException || e is FormatException || e is IndexOutOfRangeException)
		{
			Console.WriteLine(e.Message);
		}
	}

	// An object of the world by its path, or the building of a type ("MANSION").
	static GameObject WorldObject(string name)
	{
		GameObject go = Find(name);
		eBuildingType type;
		if (go == null && Enum.TryParse(name, true, out type) && Building.GetBuilding(type) != null)
			go = Building.GetBuilding(type).gameObject;
		if (go == null)
			throw new InvalidOperationException("Nothing to touch at " + name);
		return go;
	}
}
