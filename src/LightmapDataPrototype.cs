/*
 * Marks an object as a lightmap source (isProto true) or as a copy for
 * LevelLoader.SetupForRenderer.
 */
using UnityEngine;

public class LightmapDataPrototype : MonoBehaviour {
    public bool isProto = false;
}
