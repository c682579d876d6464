// Stands in for the Unity engine: rendering types that keep the values set on them (nothing is drawn).

namespace UnityEngine
{
	using System;
	using System.Collections.Generic;
	using System.Linq;

	public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, DXT1 = 10, DXT5 = 12, RGBA4444 = 13, BGRA32 = 14, PVRTC_RGB2 = 30, PVRTC_RGBA2 = 31, PVRTC_RGB4 = 32, PVRTC_RGBA4 = 33, ETC_RGB4 = 34, ETC2_RGBA8 = 47 }
	public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, Shadowmap = 3, RGB565 = 4, ARGB4444 = 5, ARGB1555 = 6, Default = 7, DefaultHDR = 9, RFloat = 14, RHalf = 15, R8 = 16 }
	public enum TextureWrapMode { Repeat, Clamp }
	public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }

	public class Texture : Object
	{
		internal int m_Width, m_Height;
		public virtual int width { get { return m_Width; } set { m_Width = value; } }
		public virtual int height { get { return m_Height; } set { m_Height = value; } }
		public TextureWrapMode wrapMode { get; set; }
	}

	public class Texture2D : Texture
	{
		Color[] m_Pixels;
		public TextureFormat format { get; private set; } = TextureFormat.RGBA32;
		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, false) { }
		public Texture2D(int width, int height, TextureFormat format, bool mipmap) { m_Width = width; m_Height = height; this.format = format; m_Pixels = new Color[Math.Max(0, width * height)]; }
		internal Texture2D() : this(2, 2) { }
		static Texture2D s_White, s_Black;
		public static Texture2D whiteTexture { get { if (s_White == null) { s_White = new Texture2D(4, 4); s_White.SetPixels(Enumerable.Repeat(Color.white, 16).ToArray()); } return s_White; } }
		/// <summary>
		/// Out-of-range coordinates are always clamped to the edge, whatever wrapMode says; Unity
		/// repeats them when wrapMode is Repeat.
		/// </summary>
		public Color GetPixel(int x, int y) { return m_Pixels.Length == 0 ? Color.clear : m_Pixels[Mathf.Clamp(y, 0, m_Height - 1) * m_Width + Mathf.Clamp(x, 0, m_Width - 1)]; }
		public void SetPixel(int x, int y, Color c) { if (x >= 0 && y >= 0 && x < m_Width && y < m_Height) m_Pixels[y * m_Width + x] = c; }
		public void SetPixels(Color[] colors) { Array.Copy(colors, m_Pixels, Math.Min(colors.Length, m_Pixels.Length)); }
		public void SetPixels32(Color32[] colors) { SetPixels(colors.Select(c => (Color)c).ToArray()); }
		public void Apply() { }
		public bool Resize(int width, int height) { m_Width = width; m_Height = height; m_Pixels = new Color[width * height]; return true; }
		/// <summary>
		/// Leaves the pixels as they are, unlike Unity, which copies the given rectangle of the
		/// active render target into the texture.
		/// </summary>
		public void ReadPixels(Rect source, int destX, int destY) { }
		public bool LoadImage(byte[] data) { return LoadImage(data, false); }
		public bool LoadImage(byte[] data, bool markNonReadable)
		{
			// reads the size from a PNG or JPEG header; the pixels stay blank
			if (data == null || data.Length < 24) return false;
			if (data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G')
			{
				Resize((data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19], (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23]);
				return true;
			}
			if (data[0] == 0xFF && data[1] == 0xD8)
			{
				for (int i = 2; i + 9 < data.Length;)
				{
					if (data[i] != 0xFF) { i++; continue; }
					byte m = data[i + 1];
					int len = (data[i + 2] << 8) | data[i + 3];
					if (m >= 0xC0 && m <= 0xC3) { Resize((data[i + 7] << 8) | data[i + 8], (data[i + 5] << 8) | data[i + 6]); return true; }
					i += 2 + len;
				}
			}
			return false;
		}
	}

	public class RenderTexture : Texture
	{
		public static RenderTexture active { get; set; }
		public int depth { get; set; }
		public RenderTextureFormat format { get; set; }
		public RenderTexture(int width, int height, int depth) { m_Width = width; m_Height = height; this.depth = depth; }
		public RenderTexture(int width, int height, int depth, RenderTextureFormat format) : this(width, height, depth) { this.format = format; }
		public void Release() { }
	}

	public sealed class Shader : Object
	{
		static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();
		internal static readonly Dictionary<string, object> s_Globals = new Dictionary<string, object>();
		public static Shader Find(string name)
		{
			if (string.IsNullOrEmpty(name)) return null;
			Shader s;
			// Any non-empty name yields a shader, made and cached on first request, whereas Unity
			// returns null for a shader it cannot find.
			if (!s_Shaders.TryGetValue(name, out s)) { s = new Shader { name = name }; s_Shaders[name] = s; }
			return s;
		}
		public static int globalMaximumLOD { get; set; } = int.MaxValue;
		public static void SetGlobalFloat(string name, float value) { s_Globals[name] = value; }
		public static void SetGlobalVector(string name, Vector4 value) { s_Globals[name] = value; }
		public static void SetGlobalTexture(string name, Texture value) { s_Globals[name] = value; }
	}

	public class Material : Object
	{
		Dictionary<string, object> m_Props = new Dictionary<string, object>();
		List<string> m_Keywords = new List<string>();
		public Material(Shader shader) { this.shader = shader; }
		public Material(Material source)
		{
			shader = source.shader; name = source.name; renderQueue = source.renderQueue;
			m_Props = new Dictionary<string, object>(source.m_Props); m_Keywords = new List<string>(source.m_Keywords);
		}
		internal Material() { shader = Shader.Find("Standard"); }
		public Shader shader { get; set; }
		public int renderQueue { get; set; } = 2000;
		T Get<T>(string n, T def) { object v; return m_Props.TryGetValue(n, out v) && v is T t ? t : def; }
		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
		/// <summary>
		/// _Color and _MainTex always count as present and other names only once set; in Unity the
		/// answer comes from the shader's properties.
		/// </summary>
		public bool HasProperty(string n) { return m_Props.ContainsKey(n) || n == "_Color" || n == "_MainTex"; }
		public void SetColor(string n, Color v) { m_Props[n] = v; }
		public Color GetColor(string n) { return Get(n, Color.white); }
		public void SetFloat(string n, float v) { m_Props[n] = v; }
		public void SetVector(string n, Vector4 v) { m_Props[n] = v; }
		public void SetTexture(string n, Texture v) { m_Props[n] = v; }
		public Texture GetTexture(string n) { return Get<Texture>(n, null); }
	}

	public sealed class Mesh : Object
	{
		public Mesh() { }
		public Vector3[] vertices { get; set; } = new Vector3[0];
		public Vector3[] normals { get; set; } = new Vector3[0];
		public Vector2[] uv { get; set; } = new Vector2[0];
		public Vector2[] uv2 { get; set; } = new Vector2[0];
		public Color[] colors { get; set; } = new Color[0];
		public Color32[] colors32 { get; set; } = new Color32[0];
		public int[] triangles { get; set; } = new int[0];
		public BoneWeight[] boneWeights { get; set; } = new BoneWeight[0];
		public Matrix4x4[] bindposes { get; set; } = new Matrix4x4[0];
		/// <summary>
		/// Always true, while in Unity a mesh imported without read access reports false.
		/// </summary>
		public bool isReadable { get { return true; } }
		public void SetNormals(List<Vector3> inNormals) { normals = inNormals.ToArray(); }
		public int vertexCount { get { return vertices.Length; } }
		public Bounds bounds { get; set; }
		public void RecalculateBounds()
		{
			if (vertices.Length == 0) { bounds = new Bounds(); return; }
			Bounds b = new Bounds(vertices[0], Vector3.zero);
			foreach (Vector3 v in vertices) b.Encapsulate(v);
			bounds = b;
		}
		/// <summary>
		/// Fills normals with zero vectors; Unity computes them from the triangles.
		/// </summary>
		public void RecalculateNormals() { normals = new Vector3[vertices.Length]; }
		public void MarkDynamic() { }
		public void Clear() { vertices = new Vector3[0]; normals = new Vector3[0]; uv = new Vector2[0]; uv2 = new Vector2[0]; colors = new Color[0]; colors32 = new Color32[0]; triangles = new int[0]; boneWeights = new BoneWeight[0]; }
		public void Optimize() { }
		public void SetVertices(List<Vector3> v) { vertices = v.ToArray(); }
		public void SetColors(List<Color32> c) { colors32 = c.ToArray(); }
		public void SetUVs(int channel, List<Vector2> u) { if (channel == 0) uv = u.ToArray(); else uv2 = u.ToArray(); }
		/// <summary>
		/// topology and submesh are ignored and the indices replace the triangles, unlike Unity,
		/// which keeps a separate index list per submesh with its own topology.
		/// </summary>
		public void SetIndices(int[] indices, MeshTopology topology, int submesh) { triangles = indices; }
		/// <summary>The meshes' vertices, each put through its matrix, and their triangles, one mesh after the other.</summary>
		public void CombineMeshes(CombineInstance[] combine)
		{
			var v = new List<Vector3>();
			var t = new List<int>();
			foreach (CombineInstance c in combine)
			{
				if (c.mesh == null) continue;
				foreach (int i in c.mesh.triangles) t.Add(v.Count + i);
				foreach (Vector3 p in c.mesh.vertices) v.Add(c.transform * new Vector4(p.x, p.y, p.z, 1f));
			}
			// Only positions and triangles are combined; normals, uv, colors and the other arrays
			// keep their old contents, whereas Unity merges those too.
			vertices = v.ToArray();
			triangles = t.ToArray();
			RecalculateBounds();
		}
	}
	public struct CombineInstance { public Mesh mesh { get; set; } public Matrix4x4 transform { get; set; } }
	public struct BoneWeight
	{
		public int boneIndex0 { get; set; }
	}
	public static class StaticBatchingUtility
	{
		public static void Combine(GameObject staticBatchRoot) { }
	}
	public enum MeshTopology { Triangles = 0, Quads = 2, Lines = 3, LineStrip = 4, Points = 5 }

	public class Renderer : Component
	{
		internal Material[] m_Materials = new Material[0];
		internal bool m_MaterialsInstanced;
		public bool enabled { get; set; } = true;
		public int sortingOrder { get; set; }
		public int lightmapIndex { get; set; } = -1;
		public Vector4 lightmapScaleOffset { get; set; }
		public bool useLightProbes { get; set; }
		public Rendering.ReflectionProbeUsage reflectionProbeUsage { get; set; } = Rendering.ReflectionProbeUsage.BlendProbes;
		/// <summary>
		/// A box at the transform position sized by the scale, not the world bounds of the drawn
		/// mesh that Unity gives.
		/// </summary>
		public Bounds bounds { get { return new Bounds(transform.position, transform.lossyScale); } }
		public Material sharedMaterial { get { return m_Materials.Length > 0 ? m_Materials[0] : null; } set { if (m_Materials.Length == 0) m_Materials = new Material[1]; m_Materials[0] = value; } }
		public Material[] sharedMaterials { get { return (Material[])m_Materials.Clone(); } set { m_Materials = (Material[])(value ?? new Material[0]).Clone(); } }
		public Material material { get { Instance(); return sharedMaterial; } set { sharedMaterial = value; m_MaterialsInstanced = true; } }
		void Instance()
		{
			if (m_MaterialsInstanced) return;
			m_MaterialsInstanced = true;
			if (m_Materials.Length == 0) m_Materials = new[] { new Material() };
			for (int i = 0; i < m_Materials.Length; i++)
				if (m_Materials[i] != null) m_Materials[i] = new Material(m_Materials[i]) { name = m_Materials[i].name + " (Instance)" };
		}
	}
	public class MeshRenderer : Renderer { }
	public class SkinnedMeshRenderer : Renderer
	{
		public Mesh sharedMesh { get; set; }
		public Transform rootBone { get; set; }
		public Transform[] bones { get; set; } = new Transform[0];
		public bool updateWhenOffscreen { get; set; }
		public SkinQuality quality { get; set; }
	}
	public enum SkinQuality { Auto = 0, Bone1 = 1, Bone2 = 2, Bone4 = 4 }

	public sealed class MeshFilter : Component
	{
		Mesh m_Mesh;
		public Mesh sharedMesh { get; set; }
		public Mesh mesh { get { if (m_Mesh == null) { m_Mesh = sharedMesh != null ? Instantiate(sharedMesh) : new Mesh(); sharedMesh = m_Mesh; } return m_Mesh; } set { m_Mesh = value; sharedMesh = value; } }
	}

	public sealed class Light : Behaviour { }

	public class LODGroup : Component { }

	public static class QualitySettings
	{
		static int s_Level = 2;
		public static string[] names { get; } = { "Fastest", "Fast", "Simple", "Good", "Beautiful", "Fantastic" };
		public static int GetQualityLevel() { return s_Level; }
		public static void SetQualityLevel(int index) { s_Level = Mathf.Clamp(index, 0, names.Length - 1); }
	}

	public static class Gizmos
	{
		public static Color color { get; set; } = Color.white;
		public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
		public static void DrawLine(Vector3 from, Vector3 to) { }
		public static void DrawSphere(Vector3 center, float radius) { }
		public static void DrawWireSphere(Vector3 center, float radius) { }
		public static void DrawWireCube(Vector3 center, Vector3 size) { }
	}

	public sealed class Font : Object { }
}

namespace UnityEngine.Rendering
{
	public enum ReflectionProbeUsage { Off, BlendProbes, BlendProbesAndSkybox, Simple }
}
