// Stands in for the device's touch screen and keys. A tap on a widget is a finger put down and lifted at
// its place on the screen, which NGUI makes a press, release and click; a touch on an object of the world
// is a finger put down and lifted at its place on the screen, which the game's TouchManager casts into
// the scene; typing fills an input as its keyboard does; "back" is the device's back key, "home" its
// home key. The player takes these as commands on its standard input; the tests call them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

public static class Taps
{
	/// <summary>The active object whose name and the names of its parents, from the last, are the parts of
	/// the path ("(Clone)" left out, case ignored); the first of several in the scene's order. A path may
	/// end in "[N]", the N-th of them from 1, or in "[text]", the first that shows the text on a label;
	/// a part before the last may be "NAME[text]", a parent that shows the text.</summary>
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
			while (i >= 0 && at != null && Matches(at, parts[i]))
			{
				at = at.parent;
				i--;
			}
			if (i < 0)
				found.Add(t.gameObject);
		}
		return found;
	}

	// A part of a path names the object ("(Clone)" left out); "NAME[TEXT]" one that shows the text.
	static bool Matches(Transform at, string part)
	{
		int open = part.EndsWith("]", StringComparison.Ordinal) ? part.LastIndexOf('[') : -1;
		string text = open > 0 ? part.Substring(open + 1, part.Length - open - 2) : null;
		if (open > 0)
			part = part.Substring(0, open);
		if (!string.Equals(Unclone(at.name).Trim(), Unclone(part).Trim(), StringComparison.OrdinalIgnoreCase))
			return false;
		return text == null || at.GetComponentsInChildren<UILabel>().Any(l => l.text != null && l.text.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0);
	}

	static string Unclone(string name)
	{
		return name.EndsWith("(Clone)", StringComparison.Ordinal) ? name.Substring(0, name.Length - "(Clone)".Length) : name;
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
	/// lets only its highlighted widgets be tapped). The finger touches the screen either way.</summary>
	public static void Tap(GameObject go)
	{
		UIButton button = go.GetComponent<UIButton>();
		Collider collider = go.GetComponent<Collider>();
		bool taken = false;
		OnScreen(go, at =>
		{
			Finger(at, TouchPhase.Began);
			taken = (button == null || button.isEnabled) && (collider == null || collider.enabled) && UICamera.Click(go);
			Finger(at, TouchPhase.Ended);
		});
		Host.SetTouches();
		if (!taken)
			throw new InvalidOperationException(PathOf(go) + " takes no tap now");
	}

	/// <summary>Drags a widget (a battle card) onto an object of the world: pressed, dragged by NGUI
	/// while the finger moves to the object's place on the screen, released there.</summary>
	public static void Drag(GameObject widget, GameObject target)
	{
		Vector3 to = ScreenPoint(target);
		bool taken = false;
		OnScreen(widget, from =>
		{
			Finger(from, TouchPhase.Began);
			taken = UICamera.Press(widget, true);
			for (int i = 1; taken && i <= 10; i++)
			{
				UICamera.Drag(widget, (to - from) / 10f);
				Finger(Vector3.Lerp(from, to, i / 10f), TouchPhase.Moved);
			}
			Finger(taken ? to : from, TouchPhase.Ended);
		});
		if (taken)
		{
			UICamera.EndDrag(widget);
			UICamera.Press(widget, false);
		}
		Host.SetTouches();
		Host.Step();
		if (!taken)
			throw new InvalidOperationException(PathOf(widget) + " takes no drag now");
	}

	// Puts the finger on a widget's place on the screen. NGUI's widgets take touches through their
	// colliders on the UI's layer, which the UI camera sees (the touch manager's ray stops there and leaves
	// the world alone); the stand-in's widgets all lie at the UI's middle, so the one under the finger gets
	// its collider there while the finger is down, whatever the tap does to the widget.
	static void OnScreen(GameObject go, Action<Vector3> finger)
	{
		GameObject glass = new GameObject(go.name + " under the finger");
		glass.layer = LayerMask.NameToLayer("NGUI");
		glass.transform.position = go.transform.position;
		glass.transform.localScale = go.transform.lossyScale;
		glass.AddComponent<BoxCollider>();
		Camera camera = GUIManager.Instance != null ? GUIManager.Instance.uiCamera : null;
		finger(camera != null ? camera.WorldToScreenPoint(glass.transform.position) : Vector3.zero);
		UnityEngine.Object.DestroyImmediate(glass);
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

	/// <summary>The device's home key: the app goes to the background (paused) or comes back.</summary>
	public static void Home(bool leave)
	{
		Host.Pause(leave);
		Host.Step();
	}

	/// <summary>The texts the labels under the path show, a line each ("name: text").</summary>
	public static List<string> Read(string path)
	{
		GameObject go = Find(path);
		if (go == null)
			throw new InvalidOperationException("Nothing to read at " + path);
		return go.GetComponentsInChildren<UILabel>().Where(l => !string.IsNullOrEmpty(l.text)).Select(l => l.name + ": " + l.text).ToList();
	}

	/// <summary>The paths of the active widgets that take taps: those with a button, a listener, or a
	/// script that answers a click or press; "[N]" picks one of several at the same path.</summary>
	public static List<string> Tappable()
	{
		const System.Reflection.BindingFlags methods = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic;
		List<string> paths = new List<string>();
		foreach (MonoBehaviour b in UnityEngine.Object.FindObjectsOfType<MonoBehaviour>())
		{
			Type t = b.GetType();
			bool taps = b is UIButton || b is UIEventListener || b is UIToggle
				|| t.GetMethod("OnClick", methods, null, System.Type.EmptyTypes, null) != null
				|| t.GetMethod("OnPress", methods, null, new[] { typeof(bool) }, null) != null;
			if (taps && NGUITools.FindInParents<UIRoot>(b.gameObject) != null)
			{
				List<GameObject> same = FindAll(PathOf(b.gameObject));
				paths.Add(PathOf(b.gameObject) + (same.Count > 1 ? "[" + (same.IndexOf(b.gameObject) + 1) + "]" : ""));
			}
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
	/// a building's type), drag NAME X Z, drag PATH NAME (a widget onto an object), type PATH TEXT, back,
	/// home, resume, list [TEXT], read PATH.</summary>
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
					float x, z;
					if (a.Length == 3 && float.TryParse(a[1], NumberStyles.Float, CultureInfo.InvariantCulture, out x) && float.TryParse(a[2], NumberStyles.Float, CultureInfo.InvariantCulture, out z))
						Drag(WorldObject(a[0]), new Vector3(x, 1f, z));
					else if (Find(a[0]) != null)
						Drag(Find(a[0]), WorldObject(rest.Substring(a[0].Length).Trim()));
					else
						throw new InvalidOperationException("Nothing to drag at " + a[0]);
					break;
				case "type":
					string[] b = rest.Split(new[] { ' ' }, 2);
					Type(b[0], b.Length > 1 ? b[1] : "");
					break;
				case "back":
					Back();
					break;
				case "home":
				case "resume":
					Home(words[0].ToLowerInvariant() == "home");
					break;
				case "read":
					foreach (string text in Read(rest))
						Console.WriteLine("  " + text);
					break;
				case "list":
					foreach (string path in Tappable().Where(p => p.IndexOf(rest, StringComparison.OrdinalIgnoreCase) >= 0))
						Console.WriteLine("  " + path);
					break;
				default:
					Console.WriteLine("Commands: tap PATH | touch NAME | drag NAME X Z | drag PATH NAME | type PATH TEXT | back | home | resume | list [TEXT] | read PATH");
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
