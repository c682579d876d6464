/*
 * Puts a country flag on this object while the player is in their stronghold. Show removes any
 * existing flag and starts LoadFlag. LoadFlag loads a material named after the country and the
 * flag prefab from Resources across several frames, then parents the flag here and applies the
 * material. A Show during loading is queued and replayed when loading finishes.
 */
using UnityEngine;
using System.Collections;
using System;

public class MansionFlag : MonoBehaviour
{
    GameObject Flag;

    bool isRaising = false;
    bool queuedShow = false;

    void Start()
    {
        Show( false );
    }

    public void Show( bool force = false )
    {
        // Without force nothing happens before the country tutorial is complete; with no tutorials
        // manager nothing happens even when forced.
        if(TutorialsManager.Instance == null || (!TutorialsManager.Instance.IsTutorialComplete(TutorialsManager.Tutorial.CountryBuffSelection) && !force))
            return;

        if(isRaising)
        {
            queuedShow = true;
            return;
        }

        if ( Flag != null )
        {
            Destroy( Flag );
        }

        if( !DeltaDNA.Singleton<GameManager>.Instance.IsInPlayerStronghold() )
        {
            return;
        }

        if ( DeltaDNA.Singleton<GameManager>.Instance.Country == COUNTRY.NONE )
        {
            return;
        }

        // Set only after the stronghold and country checks pass, so a Show that returns early
        // leaves nothing pending.
        isRaising = true;
        queuedShow = false;

        StartCoroutine( LoadFlag() );
    }

    IEnumerator LoadFlag()
    {

        yield return new WaitForSeconds( 0.5f );

        // The country name is lower-cased with "alien_" removed, so an alien variant uses its base
        // country's material; the overlay is applied separately below.
        string location = "FlagMats/" + DeltaDNA.Singleton<GameManager>.Instance.Country.ToString().ToLower().Replace("alien_", string.Empty);

        UnityEngine.Object matObj = Resources.Load( location );
        Material mat = (Material)matObj;

        yield return new WaitForFixedUpdate();
        yield return new WaitForFixedUpdate();

        UnityEngine.Object obj = Resources.Load( "HQFlag" );
        Flag = (GameObject)Instantiate( obj );

        yield return new WaitForFixedUpdate();

        Flag.transform.parent = transform;
        Flag.transform.localScale = Vector3.one;
        Flag.transform.localPosition = Vector3.zero;
        Flag.GetComponentInChildren<SkinnedMeshRenderer>().material = mat;

        // Cleared before the queued replay so that the replayed Show is not queued again.
        isRaising = false;

        Flag.GetComponent<FlagPrefabInfo>().ShowAlienOverlay( DeltaDNA.Singleton<GameManager>.Instance.IsAlien() );

        if(queuedShow)
        {
            Show();
        }
    }
}
