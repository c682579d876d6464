// Stands in for the Unity engine: Camera with real projection math (nothing is rendered).

namespace UnityEngine
{
	using System;
	using System.Linq;

	public sealed class Camera : Behaviour
	{
		public float fieldOfView { get; set; } = 60f;
		public bool orthographic { get; set; }
		public float orthographicSize { get; set; } = 5f;
		public float nearClipPlane { get; set; } = 0.3f;
		public float farClipPlane { get; set; } = 1000f;
		public float depth { get; set; }
		public int cullingMask { get; set; } = -1;
		public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
		public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
		public Rect rect { get; set; } = new Rect(0, 0, 1, 1);
		public RenderTexture targetTexture { get; set; }

		public Rect pixelRect
		{
			get
			{
				float w = targetTexture != null ? targetTexture.width : Screen.width, h = targetTexture != null ? targetTexture.height : Screen.height;
				return new Rect(rect.x * w, rect.y * h, rect.width * w, rect.height * h);
			}
			set
			{
				float w = targetTexture != null ? targetTexture.width : Screen.width, h = targetTexture != null ? targetTexture.height : Screen.height;
				rect = new Rect(value.x / w, value.y / h, value.width / w, value.height / h);
			}
		}
		public int pixelHeight { get { return (int)pixelRect.height; } }
		float m_Aspect = -1f;
		public float aspect { get { return m_Aspect > 0 ? m_Aspect : pixelRect.height > 0 ? pixelRect.width / pixelRect.height : 1f; } set { m_Aspect = value; } }

		public static Camera main
		{
			get
			{
				var all = allCameras;
				return all.FirstOrDefault(c => c.CompareTag("MainCamera"));
			}
		}
		/// <summary>
		/// Returns main, whereas Unity's current is the camera being rendered and null outside
		/// rendering.
		/// </summary>
		public static Camera current { get { return main; } }
		public static Camera[] allCameras { get { return Engine.FindObjects(typeof(Camera), false).Cast<Camera>().Where(c => c.enabled).OrderBy(c => c.depth).ToArray(); } }
		public static int allCamerasCount { get { return allCameras.Length; } }

		// camera space: x right, y up, z forward (distance in front of the camera)
		Vector3 ToCamera(Vector3 world)
		{
			Vector3 d = Quaternion.Inverse(transform.rotation) * (world - transform.position);
			return d;
		}
		Vector3 FromCamera(Vector3 local) { return transform.position + transform.rotation * local; }
		float HalfHeightAt(float z) { return orthographic ? orthographicSize : z * (float)Math.Tan(fieldOfView * Mathf.Deg2Rad / 2); }

		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 c = ToCamera(position);
			float hh = HalfHeightAt(orthographic ? 1 : c.z), hw = hh * aspect;
			if (!orthographic && Math.Abs(c.z) < 1e-7f) return new Vector3(0.5f, 0.5f, c.z);
			return new Vector3(0.5f + c.x / (2 * hw), 0.5f + c.y / (2 * hh), c.z);
		}
		public Vector3 ViewportToWorldPoint(Vector3 position)
		{
			float z = position.z, hh = HalfHeightAt(orthographic ? 1 : z), hw = hh * aspect;
			return FromCamera(new Vector3((position.x - 0.5f) * 2 * hw, (position.y - 0.5f) * 2 * hh, z));
		}
		public Vector3 WorldToScreenPoint(Vector3 position) { return ViewportToScreenPoint(WorldToViewportPoint(position)); }
		public Vector3 ScreenToWorldPoint(Vector3 position) { return ViewportToWorldPoint(ScreenToViewportPoint(position)); }
		public Vector3 ScreenToViewportPoint(Vector3 position) { Rect r = pixelRect; return new Vector3((position.x - r.x) / r.width, (position.y - r.y) / r.height, position.z); }
		public Vector3 ViewportToScreenPoint(Vector3 position) { Rect r = pixelRect; return new Vector3(r.x + position.x * r.width, r.y + position.y * r.height, position.z); }
		public Ray ViewportPointToRay(Vector3 position)
		{
			Vector3 near = ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
			Vector3 far = ViewportToWorldPoint(new Vector3(position.x, position.y, farClipPlane));
			return new Ray(near, far - near);
		}
		public Ray ScreenPointToRay(Vector3 position) { return ViewportPointToRay(ScreenToViewportPoint(position)); }

		/// <summary>
		/// Draws nothing, unlike Unity, which renders the camera's view to its target.
		/// </summary>
		public void Render() { }
	}
}
