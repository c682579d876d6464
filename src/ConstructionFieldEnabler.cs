/*
 * Waits disableDelay seconds after Start, then deactivates the start particle's object through
 * NGUITools and turns on the looping mesh renderer; either reference may be left unassigned.
 */
using UnityEngine;
using System.Collections;

public class ConstructionFieldEnabler : MonoBehaviour {


    public MeshRenderer loopMesh;
    public ParticleSystem startParticle;

    public float disableDelay = 3f;

    void Start() {
        StartCoroutine(Pauser());
    }

    System.Collections.IEnumerator Pauser() {
        yield return new WaitForSeconds(disableDelay);

        if(startParticle != null && startParticle.gameObject != null) {
            NGUITools.SetActive(startParticle.gameObject, false);
        }
        if(loopMesh != null)
            loopMesh.enabled = true;
        yield return null;
    }
}
