/*
 * Waits DelayInSecs after Start, then loads the scene named by Scene from a coroutine.
 */
using UnityEngine;
using System.Collections;


public class DelayedLoadScene : MonoBehaviour
{
    public float DelayInSecs = 0.2f;
    public string Scene = string.Empty;

    void Start()
    {
        StartCoroutine(DelayedLoad());
    }

    IEnumerator DelayedLoad()
    {
        yield return new WaitForSeconds( DelayInSecs );
        Application.LoadLevel( Scene );
    }
}
