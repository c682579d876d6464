// Stands in for the Unity engine: the player loop (messages, coroutines, Invoke, destruction, scene loads).

namespace UnityEngine
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Linq;
	using System.Reflection;

	internal static class Engine
	{
		internal sealed class InvokeEntry { public string method; public float time; public float rate; }
		sealed class SceneLoad { public string name; public int index; public bool additive; public bool async; public AsyncOperation op; }

		static readonly List<GameObject> s_Objects = new List<GameObject>();
		static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
		static readonly List<MonoBehaviour> s_InvokeOwners = new List<MonoBehaviour>();
		static readonly List<Object> s_DestroyQueue = new List<Object>();
		static readonly List<KeyValuePair<Object, float>> s_TimedDestroy = new List<KeyValuePair<Object, float>>();
		static readonly List<SceneLoad> s_SceneLoads = new List<SceneLoad>();
		static readonly Dictionary<(Type, string), MethodInfo[]> s_Methods = new Dictionary<(Type, string), MethodInfo[]>();
		internal static readonly Dictionary<string, Action> s_Scenes = new Dictionary<string, Action>();
		internal static readonly List<string> s_BuildScenes = new List<string>();
		internal static bool BuildingAsset;
		internal static bool s_InEndOfFrame;
		static float s_FixedAccum;

		internal static void Register(GameObject go) { s_Objects.Add(go); }
		internal static IEnumerable<GameObject> SceneObjects() { return s_Objects.Where(g => !g.m_Destroyed && !g.m_IsAsset).ToList(); }
		internal static IEnumerable<GameObject> AllObjects() { return s_Objects.Where(g => !g.m_Destroyed).ToList(); }
		internal static int RootIndex(Transform t) { return SceneObjects().Where(g => g.transform.m_Parent == null).ToList().IndexOf(t.gameObject); }

		// ---------- reflection ----------
		internal static MethodInfo FindMethod(Type type, string name, int argc)
		{
			var key = (type, name);
			MethodInfo[] ms;
			if (!s_Methods.TryGetValue(key, out ms))
			{
				var list = new List<MethodInfo>();
				for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
					list.AddRange(t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
						.Where(m => m.Name == name && m.GetParameters().Length <= 1 && !m.IsGenericMethodDefinition && !list.Any(o => o.GetBaseDefinition() == m.GetBaseDefinition())));
				ms = list.ToArray();
				s_Methods[key] = ms;
			}
			MethodInfo best = null;
			foreach (MethodInfo m in ms)
			{
				int n = m.GetParameters().Length;
				if (n == argc) return m;
				if (best == null) best = m;
			}
			return best;
		}

		// Calls a message on a component; exceptions are logged as Unity does. Returns false when there is no such method.
		internal static bool Call(object target, string name, object arg, bool hasArg, out object result)
		{
			result = null;
			MethodInfo m = FindMethod(target.GetType(), name, hasArg ? 1 : 0);
			if (m == null) return false;
			object[] args = null;
			if (m.GetParameters().Length == 1)
			{
				Type pt = m.GetParameters()[0].ParameterType;
				object v = arg;
				if (v == null && pt.IsValueType) v = Activator.CreateInstance(pt);
				else if (v != null && !pt.IsInstanceOfType(v))
				{
					try { v = Convert.ChangeType(v, pt); } catch { Debug.LogError("Failed to call function " + name + " of class " + target.GetType().Name + ": wrong parameter type"); return true; }
				}
				args = new[] { v };
			}
			try { result = m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null); }
			catch (Exception e) { Debug.LogException(e, target as Object); }
			return true;
		}
		internal static bool Call(Component c, string name) { object r; return Call(c, name, null, false, out r); }
		internal static void SendSimple(object target, string name) { object r; Call(target, name, null, false, out r); }

		internal static bool Send(GameObject go, string name, object value)
		{
			bool any = false;
			if (!go.activeInHierarchy) return false;   // messages are not sent to inactive objects
			foreach (Component c in go.m_Components.ToArray())
			{
				if (!(c is MonoBehaviour) || !c.IsAlive) continue;
				object r;
				if (Call(c, name, value, value != null, out r))
				{
					any = true;
					if (r is IEnumerator e && c.gameObject.activeInHierarchy) StartCoroutine((MonoBehaviour)c, e, name);
				}
			}
			return any;
		}

		// ---------- components and activation ----------
		internal static Component CreateComponent(Type type)
		{
			if (type == null || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract) throw new ArgumentException("AddComponent asking for invalid type " + type);
			Component c = (Component)Activator.CreateInstance(type, true);
			if (c is MonoBehaviour) InitSerializedFields(c, 0);
			return c;
		}

		// As Unity's serializer does for a new script: serialized strings, arrays, lists and
		// serializable classes start empty instead of null.
		static void InitSerializedFields(object o, int depth)
		{
			for (Type t = o.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
			{
				foreach (var f in t.GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly))
				{
					if (f.IsInitOnly || f.GetValue(o) != null) continue;
					if (f.IsPublic ? (f.Attributes & System.Reflection.FieldAttributes.NotSerialized) != 0 : !f.IsDefined(typeof(SerializeField), false)) continue;
					Type ft = f.FieldType;
					if (ft == typeof(string)) f.SetValue(o, "");
					else if (ft.IsArray && ft.GetArrayRank() == 1) f.SetValue(o, Array.CreateInstance(ft.GetElementType(), 0));
					else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(o, Activator.CreateInstance(ft));
					else if (depth < 3 && ft.IsClass && !ft.IsAbstract && ft.IsSerializable && !typeof(Object).IsAssignableFrom(ft) && !typeof(Delegate).IsAssignableFrom(ft) && ft.GetConstructor(Type.EmptyTypes) != null)
					{
						object v = Activator.CreateInstance(ft);
						f.SetValue(o, v);
						InitSerializedFields(v, depth + 1);
					}
				}
			}
		}

		internal static void ComponentAdded(Component c)
		{
			if (c.m_GameObject.m_IsAsset || !c.m_GameObject.activeInHierarchy) return;
			Activate(c);
		}

		static void Activate(Component c)
		{
			if (!c.m_Awoken)
			{
				c.m_Awoken = true;
				if (c is MonoBehaviour) Call(c, "Awake");
				else if (c is ParticleSystem ps) ps.EnginePlayOnAwake();
			}
			Behaviour b = c as Behaviour;
			if (b != null && b.IsAlive && b.m_Enabled && !b.m_EnableDelivered && b.m_GameObject.activeInHierarchy)
			{
				b.m_EnableDelivered = true;
				if (b is MonoBehaviour) Call(b, "OnEnable");
				else b.EngineEnable();
			}
		}

		static void Deactivate(Component c)
		{
			Behaviour b = c as Behaviour;
			if (b != null && b.m_EnableDelivered)
			{
				b.m_EnableDelivered = false;
				if (b is MonoBehaviour) Call(b, "OnDisable");
			}
		}

		internal static void RefreshActive(GameObject root)
		{
			foreach (Transform t in root.transform.SelfAndDescendants().ToList())
			{
				GameObject go = t.gameObject;
				if (go.m_Destroyed || go.m_IsAsset) continue;
				bool now = go.activeInHierarchy;
				if (now == go.m_WasActive) continue;
				go.m_WasActive = now;
				foreach (Component c in go.m_Components.ToArray())
				{
					if (!c.IsAlive) continue;
					if (now) Activate(c);
					else
					{
						Deactivate(c);
						if (c is MonoBehaviour mb) StopCoroutines(mb, x => true);
					}
					if (go.activeInHierarchy != now) break;
				}
			}
		}

		internal static void ParentChanged(GameObject go, bool wasActive) { if (go.activeInHierarchy != wasActive || go.m_WasActive != go.activeInHierarchy) RefreshActive(go); }

		internal static void RefreshEnabled(Behaviour b)
		{
			if (!b.IsAlive || b.m_GameObject.m_IsAsset || !b.m_GameObject.activeInHierarchy) return;
			if (b.m_Enabled) Activate(b);
			else Deactivate(b);
		}

		internal static void SwapToRect(GameObject go)
		{
			Transform old = go.transform;
			RectTransform r = new RectTransform();
			r.CopyFrom(old, x => x);
			r.m_Parent = old.m_Parent;
			if (old.m_Parent != null) old.m_Parent.m_Children[old.m_Parent.m_Children.IndexOf(old)] = r;
			foreach (Transform c in old.m_Children) { c.m_Parent = r; r.m_Children.Add(c); }
			go.ReplaceTransform(r);
			old.m_Destroyed = true;
		}

		internal static Component Find(List<Component> list, Type type)
		{
			foreach (Component c in list) if (c.IsAlive && type.IsInstanceOfType(c)) return c;
			return null;
		}
		internal static IEnumerable<Component> FindAll(List<Component> list, Type type)
		{
			return list.Where(c => c.IsAlive && type.IsInstanceOfType(c)).ToList();
		}

		internal static IEnumerable<Object> FindObjects(Type type, bool includeInactive)
		{
			if (type == typeof(GameObject) || type == typeof(Object))
				foreach (GameObject g in includeInactive ? AllObjects() : SceneObjects().Where(x => x.activeInHierarchy)) yield return g;
			if (type == typeof(GameObject)) yield break;
			foreach (GameObject g in includeInactive ? AllObjects() : SceneObjects().Where(x => x.activeInHierarchy))
				foreach (Component c in g.m_Components.ToArray())
					if (c.IsAlive && type.IsInstanceOfType(c)) yield return c;
		}

		// ---------- destruction ----------
		internal static void QueueDestroy(Object o) { if (!o.m_DestroyQueued) { o.m_DestroyQueued = true; s_DestroyQueue.Add(o); } }
		internal static void QueueDestroyAt(Object o, float time) { s_TimedDestroy.Add(new KeyValuePair<Object, float>(o, time)); }

		internal static void ProcessDestroys()
		{
			for (int i = s_TimedDestroy.Count - 1; i >= 0; i--)
				if (s_TimedDestroy[i].Value <= Time.time) { QueueDestroy(s_TimedDestroy[i].Key); s_TimedDestroy.RemoveAt(i); }
			while (s_DestroyQueue.Count > 0)
			{
				Object[] batch = s_DestroyQueue.ToArray();
				s_DestroyQueue.Clear();
				foreach (Object o in batch) DestroyNow(o);
			}
		}

		internal static void DestroyNow(Object o)
		{
			if (o.m_Destroyed) return;
			GameObject go = o as GameObject;
			if (go != null)
			{
				var all = go.transform.SelfAndDescendants().ToList();
				foreach (Transform t in all)
					if (!t.gameObject.m_IsAsset && t.gameObject.m_WasActive)
						foreach (Component c in t.gameObject.m_Components.ToArray()) Deactivate(c);
				foreach (Transform t in all)
					foreach (Component c in t.gameObject.m_Components.ToArray()) DestroyComponent(c, false);
				foreach (Transform t in all) { t.gameObject.m_Destroyed = true; t.gameObject.m_WasActive = false; }
				if (go.transform.m_Parent != null) go.transform.m_Parent.m_Children.Remove(go.transform);
				go.transform.m_Parent = null;
				s_Objects.RemoveAll(g => g.m_Destroyed);
				return;
			}
			Component comp = o as Component;
			if (comp != null)
			{
				if (comp is Transform) { Debug.LogError("Destroying the transform component is not allowed; destroy the GameObject instead."); return; }
				Deactivate(comp);
				DestroyComponent(comp, true);
				return;
			}
			o.OnDestroyObject();
		}

		static void DestroyComponent(Component c, bool remove)
		{
			if (c.m_Destroyed) return;
			if (c is MonoBehaviour mb)
			{
				StopCoroutines(mb, x => true);
				mb.m_Invokes.Clear();
				if (c.m_Awoken) Call(c, "OnDestroy");
			}
			c.OnDestroyObject();
			if (remove && c.m_GameObject != null) c.m_GameObject.m_Components.Remove(c);
		}

		// ---------- coroutines ----------
		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			if (routine == null) throw new NullReferenceException("routine is null");
			if (!owner.IsAlive || !owner.gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				return null;
			}
			Coroutine c = new Coroutine { m_Owner = owner, m_Root = routine, m_MethodName = methodName };
			c.m_Stack.Push(routine);
			owner.m_Coroutines.Add(c);
			s_Coroutines.Add(c);
			Resume(c);
			return c;
		}

		static void Finish(Coroutine c)
		{
			c.m_Done = true;
			c.m_Stack.Clear();
			s_Coroutines.Remove(c);
			c.m_Owner.m_Coroutines.Remove(c);
			// a coroutine that yielded this one goes on at once, as in Unity
			foreach (Coroutine w in s_Coroutines.Where(x => x.m_Waiting == c).ToList())
				if (!w.m_Done && w.m_Owner.IsAlive && w.m_ReadyFrame <= Time.frameCount) Resume(w);
		}

		internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> which)
		{
			foreach (Coroutine c in owner.m_Coroutines.Where(which).ToList()) Finish(c);
		}

		static void Resume(Coroutine c)
		{
			while (!c.m_Done)
			{
				IEnumerator top = c.m_Stack.Peek();
				bool moved;
				try { moved = top.MoveNext(); }
				catch (Exception e) { Debug.LogException(e, c.m_Owner); Finish(c); return; }
				if (c.m_Done) return;
				if (!moved)
				{
					c.m_Stack.Pop();
					if (c.m_Stack.Count == 0) { Finish(c); return; }
					continue;
				}
				object y = top.Current;
				c.m_ReadyFrame = Time.frameCount + 1;
				c.m_Until = null;
				c.m_Waiting = null;
				if (y is WaitForSeconds ws) { c.m_Wait = Coroutine.Wait.Time; c.m_WaitUntil = Time.time + ws.m_Seconds; }
				else if (y is WaitForEndOfFrame) { c.m_Wait = Coroutine.Wait.EndOfFrame; c.m_ReadyFrame = s_InEndOfFrame ? Time.frameCount + 1 : Time.frameCount; }
				else if (y is Coroutine other) { c.m_Wait = Coroutine.Wait.Until; c.m_Until = () => other.m_Done; c.m_Waiting = other; }
				else if (y is AsyncOperation op) { c.m_Wait = Coroutine.Wait.Until; c.m_Until = () => op.isDone; }
				else if (y is IEnumerator nested) { c.m_Stack.Push(nested); continue; }
				else c.m_Wait = Coroutine.Wait.Frame;
				return;
			}
		}

		static void RunCoroutines(bool endOfFrame)
		{
			foreach (Coroutine c in s_Coroutines.ToList())
			{
				if (c.m_Done || Time.frameCount < c.m_ReadyFrame) continue;
				if ((c.m_Wait == Coroutine.Wait.EndOfFrame) != endOfFrame) continue;
				if (!c.m_Owner.IsAlive) { Finish(c); continue; }
				if (c.m_Wait == Coroutine.Wait.Time && Time.time < c.m_WaitUntil) continue;
				if (c.m_Wait == Coroutine.Wait.Until)
				{
					bool ready;
					try { ready = c.m_Until(); } catch (Exception e) { Debug.LogException(e); ready = true; }
					if (!ready) continue;
				}
				Resume(c);
			}
		}

		// ---------- Invoke ----------
		internal static void AddInvoke(MonoBehaviour mb, string method, float time, float rate)
		{
			mb.m_Invokes.Add(new InvokeEntry { method = method, time = Time.time + time, rate = rate });
			if (!s_InvokeOwners.Contains(mb)) s_InvokeOwners.Add(mb);
		}

		// engine components that move on their own (agents, animations) tick once a frame after Update
		static readonly List<Component> s_Tickers = new List<Component>();
		internal static void AddTicker(Component c) { if (!s_Tickers.Contains(c)) s_Tickers.Add(c); }
		static void RunTickers()
		{
			foreach (Component c in s_Tickers.ToList())
			{
				if (!c.IsAlive) { s_Tickers.Remove(c); continue; }
				if (!c.gameObject.activeInHierarchy || (c is Behaviour b && !b.enabled)) continue;
				try { c.EngineTick(); } catch (Exception e) { Debug.LogException(e); }
			}
		}

		static void RunInvokes()
		{
			foreach (MonoBehaviour mb in s_InvokeOwners.ToList())
			{
				if (!mb.IsAlive || mb.m_Invokes.Count == 0) { s_InvokeOwners.Remove(mb); continue; }
				foreach (InvokeEntry e in mb.m_Invokes.ToList())
				{
					if (!mb.m_Invokes.Contains(e) || e.time > Time.time) continue;
					if (e.rate > 0f) e.time += e.rate; else mb.m_Invokes.Remove(e);
					object r;
					if (!Call(mb, e.method, null, false, out r)) Debug.LogError("Trying to Invoke method: " + mb.GetType().Name + "." + e.method + " couldn't be called.");
					if (!mb.IsAlive) break;
				}
			}
		}

		// ---------- the frame ----------
		static IEnumerable<MonoBehaviour> Behaviours()
		{
			var list = new List<MonoBehaviour>();
			foreach (GameObject g in s_Objects.ToArray())
				if (!g.m_Destroyed && !g.m_IsAsset)
					foreach (Component c in g.m_Components) if (c is MonoBehaviour mb) list.Add(mb);
			return list;
		}

		static void CallAll(string message, bool started)
		{
			foreach (MonoBehaviour mb in Behaviours())
				if (mb.IsAlive && mb.m_Started == started && mb.isActiveAndEnabled) Call(mb, message);
		}

		internal static void RunStarts()
		{
			for (int pass = 0; pass < 8; pass++)
			{
				bool any = false;
				foreach (MonoBehaviour mb in Behaviours())
				{
					if (mb.m_Started || !mb.IsAlive || !mb.isActiveAndEnabled) continue;
					mb.m_Started = true;
					any = true;
					object r;
					Call(mb, "Start", null, false, out r);
					if (r is IEnumerator e && mb.IsAlive && mb.gameObject.activeInHierarchy) StartCoroutine(mb, e, "Start");
				}
				if (!any) break;
			}
		}

		internal static void Frame()
		{
			Time.BeginFrame();
			RunStarts();
			s_FixedAccum += Time.deltaTime;
			int steps = 0;
			// No more than ten FixedUpdate steps run in one frame, and reaching that cap throws
			// away the leftover time; Unity instead bounds the catch-up through
			// Time.maximumDeltaTime. With fixedDeltaTime 0.02 and a 0.5 second frame, ten steps
			// run and the remaining 0.3 seconds are dropped.
			while (s_FixedAccum >= Time.fixedDeltaTime && steps < 10) { s_FixedAccum -= Time.fixedDeltaTime; steps++; CallAll("FixedUpdate", true); }
			if (steps == 10) s_FixedAccum = 0;
			CallAll("Update", true);
			RunTickers();
			RunInvokes();
			RunCoroutines(false);
			// Behaviours enabled during Update start on that frame, before the LateUpdates.
			RunStarts();
			CallAll("LateUpdate", true);
			ProcessDestroys();
			// An async load is activated in the frame's scene-load step, before the end-of-frame coroutines.
			ProcessSceneLoads(true);
			s_InEndOfFrame = true;
			RunCoroutines(true);
			s_InEndOfFrame = false;
			ProcessDestroys();
			ProcessSceneLoads();
			Input.EndFrame();
			PlayerPrefs.Flush();
		}

		// ---------- scenes ----------
		internal static AsyncOperation QueueScene(string name, int index, bool additive, bool async = false)
		{
			if (name == null)
			{
				if (index < 0 || index >= s_BuildScenes.Count) { Debug.LogError("Scene with build index " + index + " couldn't be loaded because it has not been added to the build settings."); return null; }
				name = s_BuildScenes[index];
			}
			else if (!s_Scenes.ContainsKey(name) && !s_BuildScenes.Contains(name))
			{
				Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
				return null;
			}
			var load = new SceneLoad { name = name, index = s_BuildScenes.IndexOf(name), additive = additive, async = async, op = new AsyncOperation() };
			s_SceneLoads.Add(load);
			return load.op;
		}

		internal static void ProcessSceneLoads(bool asyncOnly = false)
		{
			while (s_SceneLoads.Count > 0)
			{
				SceneLoad l = s_SceneLoads[0];
				if (asyncOnly && !l.async) return;
				if (!l.op.allowSceneActivation) { l.op.m_Progress = 0.9f; return; }
				s_SceneLoads.RemoveAt(0);
				LoadNow(l.name, l.index, l.additive);
				l.op.Finish();
			}
		}

		internal static void LoadNow(string name, int index, bool additive, bool first = false)
		{
			if (!additive)
			{
				foreach (GameObject g in SceneObjects().Where(g => g.transform.m_Parent == null && !g.m_DontDestroy).ToList()) DestroyNow(g);
				ProcessDestroys();
				Application.s_LoadedLevel = index;
				Application.s_LoadedLevelName = name;
				Time.LevelLoaded();
			}
			Action build;
			if (s_Scenes.TryGetValue(name, out build) && build != null)
			{
				try { build(); } catch (Exception e) { Debug.LogException(e); }
			}
			if (!additive && !first)
			{
				foreach (MonoBehaviour mb in Behaviours())
					if (mb.IsAlive && mb.isActiveAndEnabled)
					{
						object r;
						Call(mb, "OnLevelWasLoaded", index, true, out r);
					}
			}
		}

		internal static void BroadcastAll(string message, object arg)
		{
			foreach (MonoBehaviour mb in Behaviours())
				if (mb.IsAlive && mb.isActiveAndEnabled) { object r; Call(mb, message, arg, arg != null, out r); }
		}

		internal static void Reset()
		{
			// The scenes' objects go; the loaded assets leave the engine's list with the resource cache, as in a new app
			// (one a static of the game still holds stays usable, but the next load makes a new one).
			foreach (GameObject g in s_Objects.ToList()) if (!g.m_Destroyed && !g.m_IsAsset && g.transform.m_Parent == null) DestroyNow(g);
			s_Objects.Clear(); s_Coroutines.Clear(); s_InvokeOwners.Clear(); s_DestroyQueue.Clear(); s_TimedDestroy.Clear(); s_Tickers.Clear(); s_SceneLoads.Clear();
			s_Scenes.Clear(); s_BuildScenes.Clear();
			s_FixedAccum = 0;
		}
	}
}
