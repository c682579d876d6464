/*
 * Loads the scene named by level additively behind a loading screen. When BuildScenes marks it as
 * a bundle level, its shared asset bundle is loaded asynchronously first. The coroutine then waits
 * for PrefabLoader batching and copies lightmap data from prototype objects to their copies. It
 * turns off reflection probes, and all lights without Metal support, then unloads the bundle and
 * hides the loading screen. Unused assets are unloaded and garbage is collected between stages,
 * and GameManager.isLoadingLevel stays true for the whole coroutine.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class LevelLoader : MonoBehaviour
{
    // Load the level when the script is awaken
    public static LevelLoader instance;

    public string level = "";
    private Dictionary<string, List<GameObject>> allKeyVals = new Dictionary<string, List<GameObject>>(StringComparer.Ordinal);
    private Dictionary<string, GameObject> allProtoVals = new Dictionary<string, GameObject>(StringComparer.Ordinal);
    private AssetBundleRequest HandledRequest;
    [NonSerialized]
    public bool done = false;
    public string assetBundleName;
    void Awake()
    {
        // The most recently awakened loader becomes the static instance; OnDestroy clears it.
        instance = this;
        if (Application.isPlaying && !string.IsNullOrEmpty(level))
        {
            GUIManager.Instance.ShowLoadingScreen();
            if (BuildScenes.Instance.IsAssetBundleLevel(level) == true)
            {
                assetBundleName = BuildScenes.Instance.GetSharedAssetBundleForLevel(level);
                // The bundle path continues in OnLevelBundleLoaded, which starts the same
                // coroutine.
                HandledRequest = this.gameObject.AddComponent<AssetBundleRequest>();
                HandledRequest.Initialize(assetBundleName);
                HandledRequest.OnLoaded += OnLevelBundleLoaded;
                HandledRequest.LoadBundleAsync();
            }
            else
            {
                StartCoroutine(LevelLoadCoroutine());
            }
        }
    }

    void OnDestroy()
    {
        instance = null;
    }

    /// <summary>
    /// For each LODGroup, uses the renderers on the group's own object, or on its children when it
    /// has none. It copies the first renderer's lightmap index and scale offset to the rest and
    /// skips groups with fewer than two renderers.
    /// </summary>
    void PrefabLightmap()
    {
        LODGroup[] lodGroup = FindObjectsOfType<LODGroup>();
        foreach (LODGroup go in lodGroup)
        {
            MeshRenderer[] meshRenderer = go.GetComponents<MeshRenderer>();
            if (meshRenderer == null || meshRenderer.Length == 0)
            {
                meshRenderer = go.GetComponentsInChildren<MeshRenderer>();
            }
            if (meshRenderer == null || meshRenderer.Length <= 1)
            {
                continue;
            }
            for (int i = 1; i < meshRenderer.Length; i++)
            {
                meshRenderer[i].lightmapIndex = meshRenderer[0].lightmapIndex;
                meshRenderer[i].lightmapScaleOffset = meshRenderer[0].lightmapScaleOffset;
            }
        }
    }

    void OnLevelBundleLoaded(AssetBundleRequest request)
    {
        // Unity's overloaded equality makes this true once the component is destroyed, so a late
        // callback does nothing.
        if (this == null)
            return;
        request.LoadResource(level);
        request.OnLoaded -= OnLevelBundleLoaded;

        StartCoroutine(LevelLoadCoroutine());
    }

    private IEnumerator LevelLoadCoroutine()
    {
        GameManager.isLoadingLevel = true;
        if (Application.isPlaying && !string.IsNullOrEmpty(level))
        {
            // Load the level
            yield return Application.LoadLevelAdditiveAsync(level);

            yield return Resources.UnloadUnusedAssets();
            System.GC.Collect();
        }
        // done turns true as soon as the scene load finishes, before the batching wait and the
        // renderer setup below.
        done = true;

        yield return null;//wait a frame

        // Polls each frame until PrefabLoader.AmountOfBatchers drops below zero.
        while (PrefabLoader.AmountOfBatchers >= 0)
        {
            yield return null;
        }

        yield return Resources.UnloadUnusedAssets();
        System.GC.Collect();

        yield return null;//wait a frame

        SetupForRenderer();

        yield return Resources.UnloadUnusedAssets();
        System.GC.Collect();

        yield return null;//wait a frame

        // Set only on the bundle path; the plain path skips this step.
        if (HandledRequest != null)
        {
            HandledRequest.Unload(false);
            Destroy(HandledRequest);
        }

        yield return Resources.UnloadUnusedAssets();
        System.GC.Collect();

        yield return null;//wait a frame

        GameManager.isLoadingLevel = false;
        GUIManager.Instance.HideLoadingScreen();
    }

    /// <summary>
    /// Groups LightmapDataPrototype objects by name with "(Clone)" removed, so "Rock(Clone)" and
    /// "Rock" share the key "Rock". Only the first prototype for each name is kept, and the other
    /// objects are collected as copies under their key.
    /// </summary>
    void SetupForRenderer()
    {
        LightmapDataPrototype[] data = GameObject.FindObjectsOfType<LightmapDataPrototype>();
        allKeyVals.Clear();
        allProtoVals.Clear();
        foreach (LightmapDataPrototype dataProto in data)
        {
            string name = dataProto.gameObject.name.Replace("(Clone)", "");
            if (dataProto.isProto)
            {
                if (allProtoVals.ContainsKey(name))
                    continue;
                allProtoVals.Add(name, dataProto.gameObject);
            }
            else
            {
                if (allKeyVals.ContainsKey(name))
                {
                    allKeyVals[name].Add(dataProto.gameObject);
                }
                else
                {
                    allKeyVals.Add(name, new List<GameObject>());
                    allKeyVals[name].Add(dataProto.gameObject);
                }
            }
        }
        foreach (KeyValuePair<string, GameObject> kvp in allProtoVals)
        {
            if (!allKeyVals.ContainsKey(kvp.Key))
            {
                continue;
            }
            foreach (GameObject GO in allKeyVals[kvp.Key])
            {
                // Renderers, inactive ones included, are matched by their order in the hierarchy.
                // A copy whose renderer count differs from its prototype's is skipped.
                Renderer[] protoRenderers = kvp.Value.GetComponentsInChildren<Renderer>(true);
                Renderer[] meshRenderers = GO.GetComponentsInChildren<Renderer>(true);

                int protoCount = protoRenderers.Length;
                if (meshRenderers.Length != protoRenderers.Length)
                {
                    continue;
                }
                for (int i = 0; i < protoCount; i++)
                {
                    Renderer r = meshRenderers[i];
                    r.lightmapIndex = protoRenderers[i].lightmapIndex;
                    r.lightmapScaleOffset = protoRenderers[i].lightmapScaleOffset;
                }
                // Each updated copy is moved under the loader's own transform.
                GO.transform.parent = transform;//remove from scene
            }
        }
        Renderer[] rs = GameObject.FindObjectsOfType<Renderer>();
        foreach (Renderer r in rs)
        {
            //EX-6327
            r.reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.Off;
        }
        if (!QualitySetter.Instance.MetalSupported)
        {
            Light[] lights = GameObject.FindObjectsOfType<Light>();
            foreach (Light l in lights)
            {
                l.enabled = false;
            }
        }
    }
}
