/*
 * A Unity component whose only content is one public, serialized integer, sceneId.
 */
using UnityEngine;

public class SceneScript : MonoBehaviour {

    public int sceneId;
}
