/*
 * Keeps one persistent instance that emits particles from particle-system prefabs loaded by
 * resource path. The first request for a path loads and instantiates the prefab, then caches its
 * ParticleSystem. Later requests emit straight from the cached system. The cache is emptied on
 * every level load.
 */
using UnityEngine;
using System.Collections.Generic;

public class ParticleManager : MonoBehaviour
{
    private static ParticleManager s_Instance;

    /// <summary>
    /// The ordinal comparer makes cache keys match resource paths exactly and case-sensitively.
    /// </summary>
    private Dictionary<string, ParticleSystem> m_AllParticles = new Dictionary<string, ParticleSystem>(System.StringComparer.Ordinal);

    public ParticleManager() { }

    public static ParticleManager sharedInstance
    {
        get { return s_Instance; }
    }

    private void Awake()
    {
        // A later copy destroys its own GameObject, so the first instance stays the shared one.
        if (s_Instance != null)
        {
            Destroy(this.gameObject);
            return;
        }

        s_Instance = this;
        ToolKit.DontDestroyOnLoad(this.gameObject);
    }

    private void SpawnParticle(ParticleSystem system, Vector3 location, Vector3 velocity, float size = -1)
    {
        // A negative size means the system's own start size is used.
        float particleSize = size < 0 ? system.startSize : size;
        // Each particle lives one second longer than the system's duration, so a duration of 2
        // gives 3-second particles.
        system.Emit(location, velocity, particleSize, system.duration + 1.0f, system.startColor);
    }

    void OnLevelWasLoaded(int level)
    {
        // After this, the next request for a path loads and instantiates its prefab again.
        m_AllParticles.Clear();
    }

    public bool SpawnParticle(string filename, Vector3 location, Vector3 velocity, float scale = -1)
    {
        ParticleSystem system = null;
        // On a cache hit, the particle is emitted without loading anything.
        if (m_AllParticles.TryGetValue(filename, out system))
        {
            SpawnParticle(system, location, velocity, scale);
            return true;
        }
        else
        {
            Object resource = Resources.Load(filename);
            if (resource == null)
            {
                Debug.LogError("filename points to a missing resource! " + filename);
                return false;
            }

            // do the spawn as the particle was not found
            GameObject go = Instantiate(resource, Vector3.zero, Quaternion.identity) as GameObject;
            if (go == null)
            {
                return false;
            }

            system = go.GetComponent(typeof(ParticleSystem)) as ParticleSystem;

            if (go.GetComponent<ParticleManagerReady>() == false)
            {
                Debug.LogWarning("Creating a particle that isnt Particle Manager ready! " + filename);
            }

            if (system != null)
            {
                // A negative scale is resolved here already, so the private overload always
                // receives a non-negative size.
                float particleSize = scale < 0 ? system.startSize : scale;
                SpawnParticle(system, location, velocity, particleSize);
                // This runs only on a cache miss, so Add never meets an existing key.
                m_AllParticles.Add(filename, system);
                return true;
            }
        }

        return false;
    }
}
