/*
 * Merges the renderers placed under this object into fewer meshes, one merged mesh per material
 * name, and records which source objects each merged skinned mesh stands for. The public Optimize
 * methods reparent their targets under this transform, collect the renderers below it, group them
 * by material name with " (Instance)" removed, and pass each group to one of the two Combine
 * overloads. The static Combine bakes world-space vertices into a new static MeshRenderer and
 * disables the sources. The skinned Combine joins bones, bindposes and bone weights into a new
 * SkinnedMeshRenderer and destroys the source renderer objects. Any group that would pass 60000
 * vertices is split by recursion. For skinned merges, MergedGameObjects and MergedMeshRenderers
 * grow together, and RemoveMesh and SetVisible use that shared index to hide or show a merged mesh
 * through any of its source objects.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MeshMerger : MonoBehaviour
{
	/// <summary>
	/// When false, Awake returns at once and merging waits for a call to one of the public Optimize
	/// methods.
	/// </summary>
	public bool bAutoStart;
	/// <summary>
	/// Merged skinned renderers in the order they were added. Skinned Combine adds one renderer and
	/// one group per call, so entry i belongs to the group MergedGameObjects[i]. CombineMetal adds
	/// one group but every renderer it was given.
	/// </summary>
	public List<SkinnedMeshRenderer> MergedMeshRenderers;
	/// <summary>
	/// Each inner list holds the buildings, soldiers or source renderer objects whose meshes went
	/// into one merged renderer.
	/// </summary>
	private List<List<GameObject>> MergedGameObjects = new List<List<GameObject>>();
	
	private void Awake()
	{
		if (!bAutoStart)
			return;
		
		// Walks the whole subtree, so renderers nested at any depth are found.
		List<GameObject> list = RecursiveGetAllChildren(transform);
		
		// The static pass gets its own copy of the same list of objects.
		List<GameObject> list2 = new List<GameObject>(list);
		
		// Skinned meshes are merged first. An endIndex of -1 means the whole list, and neither
		// building nor unit handling applies.
		OptimizeAnimatedObjects(list, 0, -1, false, false);
		OptimizeStaticObjects(list2);
	}
	
	/// <summary>
	/// Takes obj out of every group that holds it. Each call removes one occurrence and then calls
	/// itself again, and it stops when no group contains obj. A group that becomes empty disables
	/// the renderer at its index, so a merged mesh disappears once all its members are gone.
	/// </summary>
	public void RemoveMesh(GameObject obj)
	{
		List<GameObject> k = null;
		var _index = 0;
		foreach (var _goList in MergedGameObjects)
		{
			if (_goList.Contains(obj))
			{
				k = _goList;
				break;
			}
			_index++;
		}

		if (k == null)
			return;
		
		k.Remove(obj);
		
		// Only an emptied group hides its renderer. The bounds check covers groups that have no
		// renderer at a matching index.
		if (k.Count <= 0 && _index >= 0 && _index < MergedMeshRenderers.Count)
		{
			SkinnedMeshRenderer x = MergedMeshRenderers[_index];
			if (x)
			{
				x.enabled = false;
			}
		}
		
		RemoveMesh(obj);
	}
	
	/// <summary>
	/// Toggles the whole merged renderer of every group that contains obj, so the other members of
	/// those groups show or hide along with it.
	/// </summary>
	public void SetVisible(GameObject obj, bool status)
	{
		var _index = 0;
		foreach (var _goList in MergedGameObjects)
		{
			if (_goList.Contains(obj))
			{
				if (_index >= 0 && _index < MergedMeshRenderers.Count)
				{
					SkinnedMeshRenderer _smr = MergedMeshRenderers[_index];
					if (_smr)
					{
						_smr.enabled = status;
					}
				}
			}
			_index++;
		}
	}
	
	/// <summary>
	/// Pre-order, depth-first walk: each child is listed before its own descendants.
	/// </summary>
	private List<GameObject> RecursiveGetAllChildren(Transform t)
	{
		List<GameObject> list = new List<GameObject>();
		foreach (Transform transform in t)
		{
			list.Add(transform.gameObject);
			list.AddRange(RecursiveGetAllChildren(transform));
		}
		return list;
	}

	/// <summary>
	/// A null list returns without merging, so the scene-wide search in OptimizeAnimatedObjects is
	/// never reached from this path. An endIndex of -1 or past the end is clamped to Count. For
	/// example, Count 5 with endIndex 8 becomes 5.
	/// </summary>
	private void BuildingCheckup(List<GameObject> targetList, int startIndex, int endIndex)
	{
		if (targetList == null)
			return;
		
		if (endIndex == -1 || targetList.Count < endIndex)
			endIndex = targetList.Count;
		
		OptimizeAnimatedObjects(targetList, startIndex, endIndex, false, true);
	}
	
	/// <summary>
	/// Returns true whether or not anything was merged.
	/// </summary>
	public bool OptimizeAnimatedBuildings(List<GameObject> targetList = null, int startIndex = 0, int endIndex = -1)
	{
		BuildingCheckup(targetList, startIndex, endIndex);
		return true;
	}
	
	/// <summary>
	/// Takes only the direct children of this object. typeofunit decides whether groups are
	/// recorded as soldier objects.
	/// </summary>
	public bool OptimizeChildren(bool typeofunit = false)
	{
		List<GameObject> list = new List<GameObject>();
		
		foreach (Transform item in transform)
		{
			list.Add(item.gameObject);
		}
		
		OptimizeAnimatedObjects(list, 0, list.Count, typeofunit, false);

		return true;
	}
	
	/// <summary>
	/// Reparents the listed objects under this one, then merges every MeshRenderer below this
	/// transform by material name. targetList is read without a null check.
	/// </summary>
	public bool OptimizeStaticObjects(List<GameObject> targetList = null)
	{
		var num = 0;
		var count = targetList.Count;
		for (var i = num; i < count; i++)
		{
			GameObject gameObject = targetList[i];
			if (gameObject == null)
			{
				continue;
			}
			
			// Assigning parent keeps the world pose, so objects do not move when they are taken
			// in.
			gameObject.transform.parent = transform;
		}
		
		// This also picks up renderers that were already below this object, not only the ones just
		// moved in.
		MeshRenderer[] componentsInChildren = transform.GetComponentsInChildren<MeshRenderer>();
		List<string> list = new List<string>();
		
		foreach (var meshRenderer in componentsInChildren)
		{
			// Material instances created at runtime get " (Instance)" appended to their name.
			// Stripping it lets an instance fall into the same group as the material it came from.
			var text = meshRenderer.sharedMaterial.name.Replace(" (Instance)", string.Empty);
			if (!list.Contains(text))
			{
				list.Add(text);
			}
		}
		
		var list2 = new List<MeshRenderer>();
		// Each pass collects every renderer with one material name, merges them, and clears list2
		// for the next name. The cost grows with names times renderers.
		foreach (string text2 in list)
		{
			foreach (MeshRenderer meshRenderer2 in componentsInChildren)
			{
				var text3 = meshRenderer2.sharedMaterial.name.Replace(" (Instance)", string.Empty);
				if (text3 == text2)
				{
					list2.Add(meshRenderer2);
				}
			}
			
			Combine(list2);
			list2.Clear();
		}

		return true;
	}
	
	/// <summary>
	/// With no targetList, every active SkinnedMeshRenderer in the scene is used. With a list, the
	/// items from startIndex (inclusive) to endIndex (exclusive) are reparented here, and all
	/// skinned renderers below this object are used. Renderers are then grouped by material name
	/// and each group goes to the skinned Combine.
	/// </summary>
	public bool OptimizeAnimatedObjects(List<GameObject> targetList = null, int startIndex = 0, int endIndex = -1, bool typeofunit = false, bool typeofbuilding = false)
	{
		SkinnedMeshRenderer[] array = (targetList == null) ? (FindObjectsOfType(typeof(SkinnedMeshRenderer)) as SkinnedMeshRenderer[]) : null;
		if (targetList != null)
		{
			if (endIndex == -1)
				endIndex = targetList.Count;
			
			for (int _i = startIndex; _i < endIndex; _i++)
			{
				GameObject gameObject = targetList[_i];
				if (gameObject == null)
					continue;
				
				gameObject.transform.parent = transform;
			}
			
			// Taken after reparenting so the objects just moved in are included.
			array = transform.GetComponentsInChildren<SkinnedMeshRenderer>();
		}
		// Renderers that an earlier call of this merger built or grouped stay out, so the groups
		// that point at them keep working.
		if (MergedMeshRenderers != null)
			array = Array.FindAll(array, r => !MergedMeshRenderers.Contains(r));

		List<string> list = new List<string>();
		foreach (SkinnedMeshRenderer skinnedMeshRenderer in array)
		{
			// Renderers without a material are skipped here and again during grouping, so they are
			// never merged.
			if (skinnedMeshRenderer.sharedMaterial == null || skinnedMeshRenderer.sharedMaterial.name == null)
				continue;
			
			// Breaks into an attached native debugger when the name still holds "Instance". The
			// renderer is processed anyway.
			if (skinnedMeshRenderer.sharedMaterial.name.Contains("Instance"))
			{
				UnityEngine.Debug.DebugBreak();
			}
			
			var text = skinnedMeshRenderer.sharedMaterial.name.Replace(" (Instance)", string.Empty);
			if (!list.Contains(text))
			{
				list.Add(text);
			}
		}

		var list2 = new List<SkinnedMeshRenderer>();
		foreach (string text2 in list)
		{
			foreach (SkinnedMeshRenderer skinnedMeshRenderer2 in array)
			{
				// Only the first material decides the group. This check just logs.
				if (skinnedMeshRenderer2.sharedMaterials != null && skinnedMeshRenderer2.sharedMaterials.Length > 1)
				{
					Debug.LogError(skinnedMeshRenderer2.name + " contains multiple materials");
				}
				
				if (skinnedMeshRenderer2.sharedMaterial == null || skinnedMeshRenderer2.sharedMaterial.name == null)
					continue;
				
				var text3 = skinnedMeshRenderer2.sharedMaterial.name.Replace(" (Instance)", string.Empty);
				if (text3 == text2)
				{
					list2.Add(skinnedMeshRenderer2);
				}
				else if(text3.Contains("Atlas_Texture") && text2.Contains("Atlas_Texture"))
				{
					Debug.LogError(text2 + " != " + text3);
				}
			}
			
			// Combine may drop invalid entries from list2. Over 60000 vertices it adds more than
			// one merged renderer.
			Combine(list2, typeofunit, typeofbuilding);
			// text2 is the material name without its " (Instance)" suffix.
			if (text2 == "Construction Visualizer Plane Material")
			{
				// The last renderer in the list is the first chunk of the group, because Combine
				// merges any overflow by recursion before it adds its own renderer.
				MergedMeshRenderers[MergedMeshRenderers.Count - 1].sharedMaterial = Building.SharedConstructionVisualizerMat; //Hack because Construction_visualizer is not an proper atlas texture so they cant be correctly merged
			}
			
			list2.Clear();
		}
		return true;
	}
	
	/// <summary>
	/// Builds no mesh. It records the owning objects as one group, moves the children of each
	/// renderer object away, swaps the two known shaders, puts the owners back under this object,
	/// and appends every given renderer to MergedMeshRenderers.
	/// </summary>
	private void CombineMetal(SkinnedMeshRenderer[] SMRs, bool typeofunit = false, bool typeofbuilding = false)
	{
		List<GameObject> list = new List<GameObject>();
		
		if (typeofbuilding)
		{
			Building _building = null;
			foreach (SkinnedMeshRenderer skinnedMeshRenderer in SMRs)
			{
				// The owner is looked up on the parent and then on the grandparent. A renderer
				// with neither is left out of the group.
				_building = skinnedMeshRenderer.transform.parent.GetComponent<Building>();
				if (_building)
				{
					list.Add(_building.gameObject);
				}
				else
				{
					_building = skinnedMeshRenderer.transform.parent.parent.GetComponent<Building>();
					if (_building)
					{
						list.Add(_building.gameObject);
					}
				}
			}
		}
		else if (typeofunit)
		{
			BaseSoldierAI _baseSoldierAI = null;
			foreach (SkinnedMeshRenderer skinnedMeshRenderer2 in SMRs)
			{
				_baseSoldierAI = skinnedMeshRenderer2.transform.parent.GetComponent<BaseSoldierAI>();
				skinnedMeshRenderer2.gameObject.layer = LayerMask.NameToLayer("Units");
				if (_baseSoldierAI)
				{
					list.Add(_baseSoldierAI.gameObject);
				}
				else
				{
					_baseSoldierAI = skinnedMeshRenderer2.transform.parent.parent.GetComponent<BaseSoldierAI>();
					if (_baseSoldierAI)
					{
						list.Add(_baseSoldierAI.gameObject);
					}
				}
			}
		}
		else
		{
			foreach (SkinnedMeshRenderer skinnedMeshRenderer3 in SMRs)
			{
				list.Add(skinnedMeshRenderer3.gameObject);
			}
		}
		
		MergedGameObjects.Add(list);

		var shader = Shader.Find("Hidden/Mobile_Multiply-Lightmap-Decode-uv2");
		var dirtBaseShader = Shader.Find("RaidsOfGlory/DirtBase");
		for (int _i = 0; _i < SMRs.Length; _i++)
		{
			// GetComponentInChildren also checks the parent itself before its descendants.
			RootScript _rootScript = SMRs[_i].transform.parent.GetComponentInChildren<RootScript>();
			foreach (Transform transform in SMRs[_i].gameObject.transform)
			{
				if (_rootScript != null)
				{
					transform.transform.parent = _rootScript.transform;
				}
				else
				{
					transform.transform.parent = SMRs[_i].gameObject.transform.parent;
				}
			}
			
			// This changes the shader on the shared material asset, so every renderer using that
			// material sees the change.
			if (SMRs[_i].sharedMaterial.shader.name == "Custom/Mobile_Multiply-Lightmap-Decode-uv2")
				SMRs[_i].sharedMaterial.shader = shader;
			else if (SMRs[_i].sharedMaterial.shader.name == "Custom/Transparent-Multiply")
				SMRs[_i].sharedMaterial.shader = dirtBaseShader;
		}

		for (int i = 0; i < list.Count; i++) // Move new children back to us, so they can be properly merged next time
		{
			list[i].transform.parent = this.transform;
		}
		
		if (MergedMeshRenderers == null)
			MergedMeshRenderers = new List<SkinnedMeshRenderer>();
		
		MergedMeshRenderers.AddRange(SMRs);
	}
	
	/// <summary>
	/// Drops renderers without a MeshFilter, renderers marked DoNotMerge, and meshes that are null
	/// or unreadable. It then bakes up to 60000 vertices into one world-space mesh, disables those
	/// sources, and parents a new static object under this one. The rest goes to a recursive call
	/// with depth + 1.
	/// </summary>
	private void Combine(List<MeshRenderer> renderers, int depth = 0)
	{
		var meshFilters = new List<MeshFilter>(renderers.Count);
		// Walking backwards lets RemoveAt run without skipping entries. Insert(0) keeps filters in
		// the same order as the surviving renderers, so meshFilters[i] belongs to renderers[i].
		for (var i = renderers.Count - 1; i >= 0; i--)
		{
			var renderer = renderers[i];
			var filter = renderer.GetComponent<MeshFilter>();
			
			if (filter == null || renderer.gameObject.GetComponent<DoNotMerge>())
			{
				renderers.RemoveAt(i);
				continue;
			}
			
			if (filter.sharedMesh == null)
			{
				Debug.LogError("MeshMerger was sent a mesh with NULL, this will cause a crash on the iPad devices. " + renderer.transform.name, filter);
				renderers.RemoveAt(i);
				continue;
			}
			
			if (!filter.sharedMesh.isReadable)
			{
				Debug.LogWarning("MeshMerger can't merge meshes not marked as readable " + renderer.transform.name, filter);
				renderers.RemoveAt(i);
				continue;
			}
			
			meshFilters.Insert(0, filter);
		}

		// If nothing is left, no mesh or object is created.
		if (renderers.Count == 0)
			return;

		var coordinates = new List<Vector3>();
		var colors = new List<Color32>();
		var normals = new List<Vector3>();
		var uv1 = new List<Vector2>();
		var uv2 = new List<Vector2>();
		var uvCount3 = 0;
		var uvCount4 = 0;
		var vertexOffset = 0;
		var triangleCount = 0;
		var mergedCount = 0;
		var shouldLightProbe = false;
		// The depth suffix keeps chunks apart: "_0" for the first chunk, "_1" for its overflow,
		// and so on.
		var mergedName = "Merged " + renderers[0].sharedMaterial.name + "_" + depth;
		
		for (int i = 0; i < renderers.Count; i++)
		{
			MeshRenderer render = renderers[i];
			MeshFilter filter = meshFilters[i];
			if (render == null || filter == null)
			{
				continue;
			}
			// Example with meshes of 30000, 25000 and 10000 vertices: after two meshes the total
			// is 55000, and 55000 + 10000 > 60000, so mergedCount is 2. The limit stays under the
			// 65535 vertices a 16-bit index buffer can address.
			if (vertexOffset + filter.sharedMesh.vertices.Length > 60000)
			{
				Debug.LogWarning("Vertex count would be over 60000");
				break;
			}
			vertexOffset += filter.sharedMesh.vertexCount;
			triangleCount += filter.sharedMesh.triangles.Length;
			mergedCount++;
		}

		// The overflow (the third mesh in the example) is merged first as its own object, and
		// renderers is cut down to the first mergedCount entries.
		if (mergedCount < renderers.Count)
		{
			var meshRenderers = new List<MeshRenderer>(renderers);
			meshRenderers.RemoveRange(0, mergedCount);
			Combine(meshRenderers, ++depth);
			
			meshRenderers = new List<MeshRenderer>(renderers);
			meshRenderers.RemoveRange(mergedCount, renderers.Count - mergedCount);
			renderers = meshRenderers;
		}
		
		var hasColors = false;
		var hasNormal = false;
		var hasUv1 = false;
		var hasUv2 = false;
		// One source having a channel is enough to give the merged mesh that channel. Sources
		// without it are padded below.
		for (var i = 0; i < meshFilters.Count; i++)
		{
			var source = meshFilters[i];
			if (source == null)
				continue;

			var _sourceColors = source.sharedMesh.colors32;
			var _sourceNormals = source.sharedMesh.normals;
			var _sourceUv1 = source.sharedMesh.uv;
			var _sourceUv2 = source.sharedMesh.uv2;
			if (_sourceColors != null && _sourceColors.Length > 0)
			{
				hasColors = true;
			}
			if (_sourceNormals != null && _sourceNormals.Length > 0)
			{
				hasNormal = true;
			}
			if (_sourceUv1 != null && _sourceUv1.Length > 0)
			{
				hasUv1 = true;
			}
			if (_sourceUv2 != null && _sourceUv2.Length > 0)
			{
				hasUv2 = true;
			}
		}
		var triangles = new int[triangleCount];
		
		var mesh = new Mesh();
		for (var i = 0; i < renderers.Count; i++)
		{
			var render = renderers[i];
			var filter = meshFilters[i];
			if (render == null || filter == null)
			{
				continue;
			}
			var _sourceCoordinates = filter.sharedMesh.vertices;
			var _sourceColors = filter.sharedMesh.colors32;
			var _sourceNormals = filter.sharedMesh.normals;
			var _sourceTriangles = filter.sharedMesh.triangles;
			var _sourceUv1 = filter.sharedMesh.uv;
			var _sourceUv2 = filter.sharedMesh.uv2;
			
			// Indices are shifted by the vertices already added. If the first mesh had 4 vertices,
			// index 0 of the second becomes 4.
			foreach (var t in _sourceTriangles)
			{
				triangles[uvCount3++] = t + uvCount4;
			}
			
			// This local shadows the component's own transform for the rest of the loop body.
			var transform = filter.transform;
			
			for (int j = 0, num = _sourceCoordinates.Length; j < num; j++)
			{
				var position = _sourceCoordinates[j];
				// Vertices are baked into world space. The merged object is created at the origin
				// and parenting keeps that world pose, so they render where the sources were.
				_sourceCoordinates[j] = transform.TransformPoint(position);
			}

			coordinates.AddRange(_sourceCoordinates);
			uvCount4 += _sourceCoordinates.Length;
			
			if (hasColors)
			{
				if (render.sharedMaterial.name.Contains("Building_Atlas") || render.sharedMaterial.name.Contains("Construction Visualizer Plane"))
				{
					Building _building = render.transform.GetComponentInParent<Building>();
					if (_building)
					{
						// Colours are padded to the vertex count, so colors.Count is also this
						// mesh's first vertex in the merged mesh. Example: 120 colours so far and
						// a source with 40 give the range 120 to 160.
						vertexOffset = colors.Count;
						var vertexCount = (vertexOffset + _sourceColors.Length);
						_building.SetVertexColorIndices(mesh, vertexOffset, vertexCount);
					}
				}
				colors.AddRange(_sourceColors);
				
				// Pads with transparent white so the colour list stays as long as the vertex list.
				// Mesh channels must match the vertex count.
				var num2 = _sourceCoordinates.Length - _sourceColors.Length;
				if (num2 != 0)
				{
					for (var k = 0; k < num2; k++)
					{
						colors.Add(new Color32(255, 255, 255, 0));
					}
				}
			}
			if (hasNormal)
			{
				// Normals are turned into world space like the vertices above.
				for (int j = 0; j < _sourceNormals.Length; j++)
				{
					_sourceNormals[j] = transform.TransformDirection(_sourceNormals[j]);
				}
				normals.AddRange(_sourceNormals);

				// Same padding rule, using (0,0,1) for missing normals.
				var _deltaCount = _sourceCoordinates.Length - _sourceNormals.Length;
				if (_deltaCount != 0)
				{
					for (var k = 0; k < _deltaCount; k++)
					{
						normals.Add(new Vector3(0f, 0f, 1f));
					}
				}
			}
			if (hasUv1)
			{
				uv1.AddRange(_sourceUv1);
				
				// Missing first UVs are padded with (-1,-1).
				var _deltaCount = _sourceCoordinates.Length - _sourceUv1.Length;
				if (_deltaCount != 0)
				{
					for (var k = 0; k < _deltaCount; k++)
					{
						uv1.Add(new Vector2(-1f, -1f));
					}
				}
			}
			if (hasUv2)
			{
				uv2.AddRange(_sourceUv2);
				
				// Missing second UVs are padded with zero.
				var _deltaCount = _sourceCoordinates.Length - _sourceUv2.Length;
				if (_deltaCount != 0)
				{
					for (var k = 0; k < _deltaCount; k++)
					{
						uv2.Add(new Vector2(0f, 0f));
					}
				}
			}
			// In this path the sources are only disabled, not destroyed.
			render.enabled = false;
			// If any source used light probes, the merged renderer will too.
			if (render.useLightProbes)
			{
				Debug.LogWarning(render.name + " uses lightprobing");
				shouldLightProbe = true;
			}
		}
		
		var gameObject = new GameObject(mergedName);
		mesh.name = gameObject.name;
		mesh.SetVertices(coordinates);
		if (hasColors)
		{
			mesh.SetColors(colors);
		}
		if (hasNormal)
		{
			mesh.SetNormals(normals);
		}
		if (hasUv1)
		{
			mesh.SetUVs(0, uv1);
		}
		if (hasUv2)
		{
			mesh.SetUVs(1, uv2);
		}
		// Triangles are set after the vertices because Unity checks indices against the current
		// vertex count.
		mesh.triangles = triangles;
		
		var meshRenderer = gameObject.AddComponent<MeshRenderer>();
		var filt = gameObject.AddComponent<MeshFilter>();
		gameObject.isStatic = true;
		filt.sharedMesh = mesh;
		meshRenderer.useLightProbes = shouldLightProbe;
		meshRenderer.reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.Off;

		// The merged renderer shares the first source's material, so its shader swap applies to
		// the whole chunk.
		if (renderers[0].sharedMaterial.shader.name == "Custom/Mobile_Multiply-Lightmap-Decode-uv2")
			renderers[0].sharedMaterial.shader = Shader.Find("Hidden/Mobile_Multiply-Lightmap-Decode-uv2");
		else if (renderers[0].sharedMaterial.shader.name == "Custom/Transparent-Multiply")
			renderers[0].sharedMaterial.shader = Shader.Find("RaidsOfGlory/DirtBase");
		
		meshRenderer.sharedMaterial = renderers[0].sharedMaterial;
		gameObject.transform.parent = transform;
		gameObject.layer = renderers[0].gameObject.layer;
	}
	
	/// <summary>
	/// Checks each skinned renderer and merges up to 60000 vertices, with all their bones, into one
	/// SkinnedMeshRenderer. It then hands the merge to the owning buildings or soldiers, records
	/// the group, and destroys the source objects. Any overflow goes to a recursive call first.
	/// </summary>
	private void Combine(List<SkinnedMeshRenderer> SMRs, bool typeofunit = false, bool typeofbuilding = false, int depth = 0)
	{
		// Runs backwards so RemoveAt does not skip entries. A mesh must have exactly one bone
		// weight per vertex. Debug.Break pauses the editor when it does not.
		for (int i = SMRs.Count - 1; i >= 0; i--)
		{
			SkinnedMeshRenderer _renderer = SMRs[i];
			
			if (_renderer.sharedMesh == null)
			{
				Debug.LogError("MeshMerger was sent a mesh with NULL, this will cause a crash on the iPad devices. " + _renderer.transform.parent.name, _renderer);
				SMRs.RemoveAt(i);
				continue;
			}
			else if (_renderer.gameObject.GetComponent<DoNotMerge>())
			{
				SMRs.RemoveAt(i);
				continue;
			}
			else if (!_renderer.sharedMesh.isReadable)
			{
				Debug.LogError("MeshMerger can't merge meshes not marked as readable " + _renderer.transform.parent.name, _renderer);
				SMRs.RemoveAt(i);
				continue;
			}
			else if (_renderer.sharedMesh.vertexCount != _renderer.sharedMesh.boneWeights.Length)
			{
				Debug.LogError("Wrong amount of bone weights in mesh: " + _renderer.name + " Should have:" + _renderer.sharedMesh.vertexCount + " but has:" + _renderer.sharedMesh.boneWeights.Length, _renderer);
				Debug.Break();
				SMRs.RemoveAt(i);
				continue;
			}
		}

		if (SMRs.Count == 0)
		{
			return;
		}

		Transform[] array = new Transform[0];
		Matrix4x4[] array2 = new Matrix4x4[0];
		BoneWeight[] array3 = new BoneWeight[0];
		List<Vector3> list = new List<Vector3>();
		
		List<Color32> list2 = new List<Color32>();
		
		List<Vector3> list3 = new List<Vector3>();
		List<Vector2> list4 = new List<Vector2>();
		List<Vector2> list5 = new List<Vector2>();
		int num = 0;
		int num4 = 0;
		int num6 = 0;
		int num7 = 0;
		int num8 = 0;
		int num9 = 0;
		int num11 = 0;
		int num12 = 0;
		int newVertexOffset = 0;
		string text = null;
		
		// Sizing pass: counts vertices, triangle indices, bones, bindposes and weights until the
		// next mesh would pass 60000. num12 is how many meshes fit.
		foreach (SkinnedMeshRenderer SMR in SMRs)
		{
			if (SMR.sharedMesh == null)
			{
				continue;
			}
			if (SMR.gameObject.GetComponent<DoNotMerge>())
			{
				continue;
			}

			if (text == null)
				text = "Merged " + SMR.sharedMaterial.name + "_" + depth;
			
			if (num + SMR.sharedMesh.vertices.Length > 60000)
			{
				Debug.LogWarning("Vertex count would be over 60000");
				break;
			}
			
			int[] triangles = SMR.sharedMesh.triangles;

			Transform[] bones = SMR.bones; 
			Matrix4x4[] bindposes = SMR.sharedMesh.bindposes;
			BoneWeight[] boneWeights = SMR.sharedMesh.boneWeights;
			num += SMR.sharedMesh.vertexCount;
			num4 += triangles.Length;
			num6 += bones.Length;
			num7 += bindposes.Length;
			num8 += boneWeights.Length;
			num12++;
		}
		
		// Same split as the static path: the tail is merged first at depth + 1, and SMRs is cut to
		// the first num12 entries.
		if (num12 < SMRs.Count)
		{
			var skinnedMeshRenderers = new List<SkinnedMeshRenderer>(SMRs);
			skinnedMeshRenderers.RemoveRange(0, num12);
			Combine(skinnedMeshRenderers, typeofunit, typeofbuilding, ++depth);
			
			skinnedMeshRenderers = new List<SkinnedMeshRenderer>(SMRs);
			skinnedMeshRenderers.RemoveRange(num12, SMRs.Count - num12);
			SMRs = skinnedMeshRenderers;
		}

		// Three write cursors, one each for bones, weights and bindposes.
		var array6 = new int[3];
		array = new Transform[num6];
		array3 = new BoneWeight[num8];
		array2 = new Matrix4x4[num7];
		
		var flag2 = false;
		var flag3 = false;
		var flag4 = false;
		var flag5 = false;
		
		foreach (var skinnedMeshRenderer2 in SMRs)
		{
			if (skinnedMeshRenderer2.sharedMesh == null)
			{
				continue;
			}
			
			var _animation = skinnedMeshRenderer2.transform.parent.GetComponent<Animation>();
			if (_animation != null)
			{
				// AlwaysAnimate keeps the parent's Animation moving the bones even when it is
				// judged not visible.
				_animation.cullingType = AnimationCullingType.AlwaysAnimate;
			}
			
			var _array6 = skinnedMeshRenderer2.sharedMesh.colors32;
			var _normals = skinnedMeshRenderer2.sharedMesh.normals;
			var _uv1 = skinnedMeshRenderer2.sharedMesh.uv;
			var _uv2 = skinnedMeshRenderer2.sharedMesh.uv2;
			var _bones = skinnedMeshRenderer2.bones;
			var _bindposes = skinnedMeshRenderer2.sharedMesh.bindposes;
			var _boneWeights = skinnedMeshRenderer2.sharedMesh.boneWeights;
			
			if (_array6 != null && _array6.Length > 0)
			{
				flag2 = true;
			}
			if (_normals != null && _normals.Length > 0)
			{
				flag3 = true;
			}
			if (_uv1 != null && _uv1.Length > 0)
			{
				flag4 = true;
			}
			if (_uv2 != null && _uv2.Length > 0)
			{
				flag5 = true;
			}
			
			foreach (var transform in _bones)
			{
				array[array6[0]] = transform;
				array6[0]++;
			}
			
			foreach (var boneWeight in _boneWeights)
			{
				array3[array6[1]] = boneWeight;
				// Only boneIndex0 is shifted, which is all that matters because the merged
				// renderer uses SkinQuality.Bone1. Example: with 20 bones before it, a weight on
				// bone 3 becomes 23 and lines up with that source's fourth bindpose. This holds
				// when each source has as many bones as bindposes.
				array3[array6[1]].boneIndex0 += newVertexOffset;
				array6[1]++;
			}
			
			foreach (var matrix4x in _bindposes)
			{
				array2[array6[2]] = matrix4x;
				array6[2]++;
			}

            // Despite its name, this counts the bones added so far.
            newVertexOffset += _bones.Length;
        }
		
		var array7 = new int[num4];
		
		var mesh = new Mesh();
		mesh.MarkDynamic();
		var flag6 = false;
		
		foreach (var skinnedMeshRenderer3 in SMRs)
		{
			if (skinnedMeshRenderer3.sharedMesh == null)
			{
				continue;
			}
			
			// Vertices stay in mesh space. Skinning places them through the bones and bindposes.
			var _sourceCoordinates = skinnedMeshRenderer3.sharedMesh.vertices;
			
			var _sourceColors = skinnedMeshRenderer3.sharedMesh.colors32;
			
			var _sourceNormals = skinnedMeshRenderer3.sharedMesh.normals;
			
			var _sourceTriangles = skinnedMeshRenderer3.sharedMesh.triangles;
			
			var _sourceUv1 = skinnedMeshRenderer3.sharedMesh.uv;

			var _sourceUv2 = skinnedMeshRenderer3.sharedMesh.uv2;
			
			foreach (var num17 in _sourceTriangles)
			{
				// Indices are offset by the vertices already added, as in the static merge.
				array7[num9++] = num17 + num11;
			}
			
			list.AddRange(_sourceCoordinates);
			
			num11 += _sourceCoordinates.Length;
			
			if (flag2)
			{
				// Colour ranges are reported only for buildings with the two named material kinds.
				if (typeofbuilding)
				{
					if (skinnedMeshRenderer3.sharedMaterial.name.Contains("Building_Atlas") || skinnedMeshRenderer3.sharedMaterial.name.Contains("Construction Visualizer Plane"))
					{
						Building _building = skinnedMeshRenderer3.transform.GetComponentInParent<Building>();
						if (_building)
						{
							// After the bone pass this variable is reused as the start of this
							// mesh's colours.
							newVertexOffset = list2.Count;
							var vertexCount = (newVertexOffset + _sourceColors.Length);
							_building.SetVertexColorIndices(mesh, newVertexOffset, vertexCount);
						}
					}
				}

				list2.AddRange(_sourceColors);
				
				var _diffCount = _sourceCoordinates.Length - _sourceColors.Length;
				if (_diffCount != 0)
				{
					for (int _i = 0; _i < _diffCount; _i++)
					{
						list2.Add(new Color32(255, 255, 255, 0));
					}
				}
			}
			if (flag3)
			{
				list3.AddRange(_sourceNormals);

				var _diffCount = _sourceCoordinates.Length - _sourceNormals.Length;
				if (_diffCount != 0)
				{
					for (var h = 0; h < _diffCount; h++)
					{
						list3.Add(new Vector3(0f, 0f, 1f));
					}
				}
			}
			if (flag4)
			{
				list4.AddRange(_sourceUv1);

				var _diffCount = _sourceCoordinates.Length - _sourceUv1.Length;
				if (_diffCount != 0)
				{
					for (var h = 0; h < _diffCount; h++)
					{
						list4.Add(new Vector2(-1f, -1f));
					}
				}
			}

			if (flag5)
			{
				list5.AddRange(_sourceUv2);
				
				var num25 = _sourceCoordinates.Length - _sourceUv2.Length;
				if (num25 != 0)
				{
					for (var h = 0; h < num25; h++)
					{
						list5.Add(new Vector2(0f, 0f));
					}
				}
			}
			
			// Each source is disabled here and destroyed once the merge is recorded.
			skinnedMeshRenderer3.enabled = false;
			if (skinnedMeshRenderer3.useLightProbes)
			{
				Debug.LogWarning(skinnedMeshRenderer3.name + " uses lightprobing");
				flag6 = true;
			}
		}
		
		// text is null only if every renderer was skipped in the sizing pass.
		var gameObject = new GameObject((text == null) ? "null" : text);
		mesh.name = gameObject.name;
		mesh.SetVertices(list);
		
		if (flag2)
		{
			mesh.SetColors(list2);
		}
		if (flag3)
		{
			mesh.SetNormals(list3);
		}
		if (flag4)
		{
			mesh.SetUVs(0, list4);
		}
		if (flag5)
		{
			mesh.SetUVs(1, list5);
		}
		mesh.triangles = array7;
		
		// There is one weight per merged vertex and one bindpose per bone in the array assigned to
		// bones below.
		mesh.boneWeights = array3;
		mesh.bindposes = array2;
		var skinnedMeshRenderer4 = gameObject.AddComponent<SkinnedMeshRenderer>();
		skinnedMeshRenderer4.quality = SkinQuality.Bone1;
		skinnedMeshRenderer4.sharedMesh = mesh;
		skinnedMeshRenderer4.useLightProbes = flag6;
		skinnedMeshRenderer4.bones = array;
		// Bounds are recomputed from the bones every frame instead of using a fixed box.
		skinnedMeshRenderer4.updateWhenOffscreen = true;
		skinnedMeshRenderer4.reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.Off;

		if (SMRs[0].sharedMaterial.shader.name == "Custom/Mobile_Multiply-Lightmap-Decode-uv2")
			SMRs[0].sharedMaterial.shader = Shader.Find("Hidden/Mobile_Multiply-Lightmap-Decode-uv2");
		else if (SMRs[0].sharedMaterial.shader.name == "Custom/Transparent-Multiply")
			SMRs[0].sharedMaterial.shader = Shader.Find("RaidsOfGlory/DirtBase");
		
		skinnedMeshRenderer4.sharedMaterial = SMRs[0].sharedMaterial;
		gameObject.transform.parent = transform;
		gameObject.layer = SMRs[0].gameObject.layer;
		
		// These objects become this merge's group, at the same index as the renderer added at the
		// end.
		var toActivate = new List<GameObject>();
		if (typeofbuilding)
		{
			foreach (var _skinnedMeshRenderer in SMRs)
			{
				if (_skinnedMeshRenderer.gameObject.GetComponent<DoNotMerge>())
				{
					continue;
				}
				
				var _building = _skinnedMeshRenderer.transform.parent.GetComponent<Building>();
				if(!_building)
					_building = _skinnedMeshRenderer.transform.parent.parent.GetComponent<Building>();
				
				if (_building)
				{
					_building.SetMerged(this);
					_building.ClearInvalidMeshColorIndices();
					toActivate.Add(_building.gameObject);
				}
			}
		}
		else if (typeofunit)
		{
			BaseSoldierAI _baseSoldierAI = null;
			foreach (var skinnedMeshRenderer5 in SMRs)
			{
				_baseSoldierAI = skinnedMeshRenderer5.transform.parent.GetComponent<BaseSoldierAI>();
				skinnedMeshRenderer5.gameObject.layer = LayerMask.NameToLayer("Units");
				if (_baseSoldierAI)
				{
					_baseSoldierAI.SetMerged(this);
					toActivate.Add(_baseSoldierAI.gameObject);
					continue;
				}
				_baseSoldierAI = skinnedMeshRenderer5.transform.parent.parent.GetComponent<BaseSoldierAI>();
				if (_baseSoldierAI)
				{
					_baseSoldierAI.SetMerged(this);
					toActivate.Add(_baseSoldierAI.gameObject);
				}
			}
		}
		else
		{
			foreach (var skinnedMeshRenderer6 in SMRs)
			{
				toActivate.Add(skinnedMeshRenderer6.gameObject);
			}
		}
		
		MergedGameObjects.Add(toActivate);
		
		// Every source renderer object is destroyed once its children are moved out.
		for (int i = 0, count = SMRs.Count; i < count; i++)
		{
			RootScript _rootScript = SMRs[i].transform.parent.GetComponentInChildren<RootScript>();
			// Child objects of each source renderer are moved to the RootScript object or the
			// parent before the renderer object is destroyed, so they survive it. The children are
			// taken from the last, as each one moved leaves the list.
			for (int c = SMRs[i].transform.childCount - 1; c >= 0; c--)
			{
				Transform transform = SMRs[i].transform.GetChild(c);
				if (_rootScript != null)
				{
					transform.transform.parent = _rootScript.transform;
				}
				else
				{
					transform.transform.parent = SMRs[i].transform.parent;
				}
			}

			// Destroy takes effect at the end of the frame, not immediately.
			Destroy(SMRs[i].gameObject);
		}
		
		if (MergedMeshRenderers == null)
			MergedMeshRenderers = new List<SkinnedMeshRenderer>();
		
		// One group and one renderer are added per call, which keeps the two lists' indices
		// aligned.
		MergedMeshRenderers.Add(skinnedMeshRenderer4);
	}
}
