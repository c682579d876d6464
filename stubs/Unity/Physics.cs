// Stands in for the Unity engine: colliders, rigidbodies and raycasts against the colliders in the scene (no simulation).

namespace UnityEngine
{
	using System;
	using System.Collections.Generic;
	using System.Linq;

	public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

	public class Collider : Component
	{
		public bool enabled { get; set; } = true;
		public bool isTrigger { get; set; }
		public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
		public Vector3 ClosestPointOnBounds(Vector3 position) { return bounds.ClosestPoint(position); }
		public virtual bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
		{
			hitInfo = new RaycastHit();
			float d;
			// Every collider that does not override this is hit-tested as its axis-aligned bounds
			// box; Unity tests the real shape, such as a mesh's triangles.
			if (!bounds.IntersectRay(ray, out d) || d > maxDistance) return false;
			hitInfo = Physics.MakeHit(this, ray, d);
			return true;
		}
	}
	public class BoxCollider : Collider
	{
		public Vector3 center { get; set; }
		public Vector3 size { get; set; } = Vector3.one;
		public override Bounds bounds
		{
			get
			{
				Bounds b = new Bounds(transform.TransformPoint(center), Vector3.zero);
				Vector3 e = size * 0.5f;
				for (int i = 0; i < 8; i++)
					b.Encapsulate(transform.TransformPoint(center + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z)));
				return b;
			}
		}
	}
	public class SphereCollider : Collider
	{
		public Vector3 center { get; set; }
		public float radius { get; set; } = 0.5f;
		float WorldRadius { get { Vector3 s = transform.lossyScale; return radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z))); } }
		public override Bounds bounds { get { float r = WorldRadius; return new Bounds(transform.TransformPoint(center), new Vector3(r, r, r) * 2f); } }
		public override bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
		{
			hitInfo = new RaycastHit();
			Vector3 c = transform.TransformPoint(center), oc = ray.origin - c;
			float r = WorldRadius, b = Vector3.Dot(oc, ray.direction), q = oc.sqrMagnitude - r * r, disc = b * b - q;
			if (disc < 0) return false;
			float t = -b - Mathf.Sqrt(disc);
			// A ray starting inside the sphere hits at distance 0 here, while Unity's scene
			// raycasts do not report a collider that contains the ray's origin.
			if (t < 0) t = q <= 0 ? 0 : -1;
			if (t < 0 || t > maxDistance) return false;
			hitInfo = Physics.MakeHit(this, ray, t);
			return true;
		}
	}
	public class CapsuleCollider : Collider
	{
		public Vector3 center { get; set; }
		public float radius { get; set; } = 0.5f;
		public float height { get; set; } = 2f;
		public int direction { get; set; } = 1;
		public override Bounds bounds
		{
			get
			{
				Vector3 s = new Vector3(radius * 2, radius * 2, radius * 2);
				s[direction] = Math.Max(height, radius * 2);
				return new Bounds(transform.TransformPoint(center), Vector3.Scale(s, transform.lossyScale));
			}
		}
	}
	public class MeshCollider : Collider
	{
		public Mesh sharedMesh { get; set; }
		public override Bounds bounds
		{
			get
			{
				if (sharedMesh == null) return new Bounds(transform.position, Vector3.zero);
				Bounds mb = sharedMesh.bounds;
				return new Bounds(transform.TransformPoint(mb.center), Vector3.Scale(mb.size, transform.lossyScale));
			}
		}
	}
	/// <summary>
	/// radius, height and center shape nothing here, so the bounds stay zero-size at the transform
	/// position; Unity's CharacterController collides as a capsule.
	/// </summary>
	public class CharacterController : Collider
	{
		public float radius { get; set; } = 0.5f;
		public float height { get; set; } = 2f;
		public Vector3 center { get; set; }
	}

	public class Rigidbody : Component
	{
		public bool isKinematic { get; set; }
		public bool freezeRotation { get; set; }
	}

	public struct RaycastHit
	{
		internal Collider m_Collider;
		public Vector3 point { get; set; }
		public Vector3 normal { get; set; }
		public float distance { get; set; }
		public Collider collider { get { return m_Collider; } }
		public Transform transform { get { return m_Collider != null ? m_Collider.transform : null; } }
	}

	[Serializable]
	public struct LayerMask
	{
		int m_Mask;
		public static implicit operator int(LayerMask mask) { return mask.m_Mask; }
		public static implicit operator LayerMask(int intVal) { return new LayerMask { m_Mask = intVal }; }
		static readonly string[] s_Names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "Ground", "SpawnZone", "NGUI" };
		internal static readonly string[] s_Layers = Enumerable.Range(0, 32).Select(i => i < s_Names.Length ? s_Names[i] : "").ToArray();
		public static int NameToLayer(string layerName) { return string.IsNullOrEmpty(layerName) ? -1 : Array.IndexOf(s_Layers, layerName); }
	}

	public static class Physics
	{
		public const int DefaultRaycastLayers = -5, AllLayers = -1;
		public static bool queriesHitTriggers { get; set; } = true;

		internal static RaycastHit MakeHit(Collider c, Ray ray, float d)
		{
			Vector3 p = ray.GetPoint(d);
			// The normal runs from the bounds center through the hit point, so an off-center hit
			// on a box face gets a slanted normal, unlike Unity's surface normal.
			Vector3 n = (p - c.bounds.center).normalized;
			return new RaycastHit { m_Collider = c, distance = d, point = p, normal = n == Vector3.zero ? -ray.direction : n };
		}

		static IEnumerable<Collider> Colliders(int mask, QueryTriggerInteraction q)
		{
			bool triggers = q == QueryTriggerInteraction.Collide || (q == QueryTriggerInteraction.UseGlobal && queriesHitTriggers);
			return Engine.FindObjects(typeof(Collider), false).Cast<Collider>()
				.Where(c => c.enabled && ((1 << c.gameObject.layer) & mask) != 0 && (triggers || !c.isTrigger));
		}

		public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
		{
			var hits = new List<RaycastHit>();
			foreach (Collider c in Colliders(layerMask, q)) { RaycastHit h; if (c.Raycast(ray, out h, maxDistance)) hits.Add(h); }
			return hits.OrderBy(h => h.distance).ToArray();
		}
		public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) { return RaycastAll(new Ray(origin, direction), maxDistance, layerMask, q); }
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
		{
			RaycastHit[] all = RaycastAll(ray, maxDistance, layerMask, q);
			hitInfo = all.Length > 0 ? all[0] : new RaycastHit();
			return all.Length > 0;
		}
		public static bool Raycast(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) { RaycastHit h; return Raycast(ray, out h, maxDistance, layerMask, q); }
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) { return Raycast(new Ray(origin, direction), out hitInfo, maxDistance, layerMask, q); }
		/// <summary>
		/// radius is ignored, so this is a thin ray rather than Unity's swept sphere.
		/// </summary>
		public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) { return Raycast(origin, direction, out hitInfo, maxDistance, layerMask); }
		public static RaycastHit[] CapsuleCastAll(Vector3 point1, Vector3 point2, float radius, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
		{
			// the capsule is swept as the segment between its ends, each end cast as a ray
			var hits = new Dictionary<Collider, RaycastHit>();
			// radius plays no part here, unlike Unity's swept capsule.
			for (int i = 0; i <= 4; i++)
				foreach (RaycastHit h in RaycastAll(Vector3.Lerp(point1, point2, i / 4f), direction, maxDistance, layerMask, q))
					if (!hits.ContainsKey(h.collider) || hits[h.collider].distance > h.distance) hits[h.collider] = h;
			return hits.Values.OrderBy(h => h.distance).ToArray();
		}
		public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
		{
			// Overlap is judged against bounds boxes, not the real shapes Unity tests.
			return Colliders(layerMask, q).Where(c => c.bounds.SqrDistance(position) <= radius * radius).ToArray();
		}
		public static bool CheckSphere(Vector3 position, float radius, int layerMask = DefaultRaycastLayers) { return OverlapSphere(position, radius, layerMask).Length > 0; }
	}
}
