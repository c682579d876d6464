// Stands in for the Unity engine: Object.Instantiate (copy of a hierarchy and its serialized fields).

namespace UnityEngine
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Linq;
	using System.Reflection;

	internal static class Cloner
	{
		internal static Object Instantiate(Object original, Transform parent, bool setPose, Vector3 pos, Quaternion rot, bool worldStays)
		{
			if ((object)original == null || !original.IsAlive) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject srcGo = original as GameObject ?? (original as Component)?.gameObject;
			if (srcGo == null)
			{
				// An object outside any GameObject is copied memberwise, so reference-type fields
				// such as lists are shared with the original, where Unity copies serialized data
				// into the clone.
				Object copy = (Object)typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(original, null);
				copy.m_InstanceID = new Object().m_InstanceID;
				copy.m_Destroyed = false; copy.m_DestroyQueued = false;
				copy.name = original.name + "(Clone)";
				return copy;
			}

			var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			var pairs = new List<KeyValuePair<Component, Component>>();
			GameObject root = CloneTree(srcGo, map, pairs);
			root.name = srcGo.name + "(Clone)";
			Func<object, object> remap = o => o != null && map.TryGetValue(o, out object n) ? n : o;
			foreach (var p in pairs) p.Value.CopyFrom(p.Key, remap);

			Transform rt = root.transform;
			if (parent != null)
			{
				rt.m_Parent = parent; parent.m_Children.Add(rt);
				if (worldStays) { rt.position = srcGo.transform.position; rt.rotation = srcGo.transform.rotation; }
			}
			if (setPose) { rt.position = pos; rt.rotation = rot; }

			// now bring it to life: Awake/OnEnable as the objects become part of the scene
			foreach (Transform t in rt.SelfAndDescendants()) { t.gameObject.m_IsAsset = Engine.BuildingAsset; t.gameObject.m_WasActive = false; }
			if (!Engine.BuildingAsset) Engine.RefreshActive(root);
			return original is GameObject ? root : (Object)map[original];
		}

		static GameObject CloneTree(GameObject src, Dictionary<object, object> map, List<KeyValuePair<Component, Component>> pairs)
		{
			GameObject go = new GameObject(src.name, true, src.transform is RectTransform);
			go.m_ActiveSelf = src.m_ActiveSelf;
			go.layer = src.layer; go.tag = src.tag; go.isStatic = src.isStatic; go.hideFlags = src.hideFlags;
			map[src] = go;
			map[src.transform] = go.transform;
			pairs.Add(new KeyValuePair<Component, Component>(src.transform, go.transform));
			foreach (Component c in src.m_Components)
			{
				if (c is Transform || !c.IsAlive) continue;
				Component n = Engine.CreateComponent(c.GetType());
				n.m_GameObject = go;
				if (c is Behaviour b) ((Behaviour)n).m_Enabled = b.m_Enabled;
				go.m_Components.Add(n);
				map[c] = n;
				pairs.Add(new KeyValuePair<Component, Component>(c, n));
			}
			foreach (Transform child in src.transform.m_Children)
			{
				GameObject cg = CloneTree(child.gameObject, map, pairs);
				cg.transform.m_Parent = go.transform;
				go.transform.m_Children.Add(cg.transform);
			}
			return go;
		}

		static bool IsEngine(Type t) { return t.Namespace != null && (t.Namespace == "UnityEngine" || t.Namespace.StartsWith("UnityEngine.")); }

		static readonly Dictionary<Type, FieldInfo[]> s_Fields = new Dictionary<Type, FieldInfo[]>();

		// Engine stand-in types copy every field of their own; game types copy what Unity serializes
		// (public fields and [SerializeField] ones), the rest keep their constructor values.
		static FieldInfo[] FieldsOf(Type type)
		{
			FieldInfo[] fs;
			if (s_Fields.TryGetValue(type, out fs)) return fs;
			var list = new List<FieldInfo>();
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
			{
				bool engine = IsEngine(t);
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsInitOnly && !engine) continue;
					if (engine || Serialized(f)) list.Add(f);
				}
			}
			fs = list.ToArray();
			s_Fields[type] = fs;
			return fs;
		}

		static bool Serialized(FieldInfo f)
		{
			if (f.IsDefined(typeof(NonSerializedAttribute), true)) return false;
			if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true)) return false;
			return SerializableType(f.FieldType);
		}

		static bool SerializableType(Type t)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
			if (t.IsArray) return t.GetArrayRank() == 1 && SerializableType(t.GetElementType());
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return SerializableType(t.GetGenericArguments()[0]);
			if (IsEngine(t)) return t.IsValueType || t.IsDefined(typeof(SerializableAttribute), false);
			if (typeof(Delegate).IsAssignableFrom(t) || t.IsAbstract || t.IsInterface || t.IsGenericType) return false;
			return t.IsDefined(typeof(SerializableAttribute), false);
		}

		internal static void CopyFields(object source, object target, Func<object, object> remap)
		{
			foreach (FieldInfo f in FieldsOf(source.GetType()))
				f.SetValue(target, CopyValue(f.GetValue(source), remap, IsEngine(f.DeclaringType), 0));
		}

		static object CopyValue(object v, Func<object, object> remap, bool shallow, int depth)
		{
			if (v == null) return null;
			if (v is Object) return remap(v);
			Type t = v.GetType();
			// Past depth 7, values are shared rather than copied; Unity's serializer stops nested
			// classes at a depth limit of 10.
			if (t.IsPrimitive || t.IsEnum || v is string || depth > 7) return v;
			if (shallow) return v is Array sa ? sa.Clone() : v is IList sl && t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? Activator.CreateInstance(t, sl) : v;
			if (v is Array arr)
			{
				Array n = Array.CreateInstance(t.GetElementType(), arr.Length);
				for (int i = 0; i < arr.Length; i++) n.SetValue(CopyValue(arr.GetValue(i), remap, false, depth + 1), i);
				return n;
			}
			if (v is IList list && t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList n = (IList)Activator.CreateInstance(t);
				foreach (object o in list) n.Add(CopyValue(o, remap, false, depth + 1));
				return n;
			}
			if (t.IsValueType && IsEngine(t)) return v;
			if (t.IsDefined(typeof(SerializableAttribute), false) && !t.IsValueType)
			{
				object n;
				try { n = Activator.CreateInstance(t, true); } catch { return v; }
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
					if (Serialized(f) || (!f.IsPublic && f.IsDefined(typeof(SerializeField), true)))
						f.SetValue(n, CopyValue(f.GetValue(v), remap, false, depth + 1));
				return n;
			}
			return v;
		}
	}
}
