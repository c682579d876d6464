/*
 * Copies the first renderer's lightmap index and scale offset onto the other renderers in
 * allRenderers. In play mode the static fields coordinate all instances: each one either records
 * its parent or moves under a shared parent object. The call that brings alreadyProcessed up to
 * count then static-batches the shared parent and each recorded parent and resets the counters.
 */
using UnityEngine;
using System.Collections.Generic;
public class LODLightmapCopy : MonoBehaviour
{
    public MeshRenderer[] allRenderers;
    public bool MergeOnParent;
    static GameObject parent = null;
    /// <summary>
    /// Number of instances found by the first call of a cycle; every instance's Start must call
    /// CopyLightmapData for alreadyProcessed to reach it.
    /// </summary>
    static int count = 0;
    static int alreadyProcessed = 0;
    static HashSet<GameObject> parentList;
    public void CopyLightmapData()
    {
        if (Application.isPlaying)
        {
            if (count == 0)
                count = FindObjectsOfType<LODLightmapCopy>().Length;
            if (parent == null)
                parent = new GameObject("LODLightmapCopy Parent");
            // A fresh set starts each cycle, before any instance has been processed.
            if (parentList == null || alreadyProcessed == 0)
                parentList = new HashSet<GameObject>();
        }
        if (allRenderers.Length > 1)
        {
            MeshRenderer first = allRenderers[0];
            if (first)
            {//copy all children
                for (int i = 1; i < allRenderers.Length; i++)
                {
                    MeshRenderer meshRenderer = allRenderers[i];
                    if (!meshRenderer)
                        continue;
                    else
                    {
                        meshRenderer.lightmapIndex = first.lightmapIndex;
                        meshRenderer.lightmapScaleOffset = first.lightmapScaleOffset;
                    }
                }
            }
            if (Application.isPlaying)
            {
                if (MergeOnParent)
                {
                    // MergeOnParent needs this object to have a parent.
                    parentList.Add(transform.parent.gameObject);
                }
                else
                {
                    transform.parent = parent.transform;
                }
            }
        }
        if (Application.isPlaying)
        {
            alreadyProcessed++;
            // With three instances, count is 3 and the third call triggers the combine. Instances
            // with fewer than two renderers still count toward it.
            if (alreadyProcessed == count)
            {
                StaticBatchingUtility.Combine(parent);//<-there can be only one
                //combine parents
                foreach (GameObject po in parentList)
                {
                    StaticBatchingUtility.Combine(po);
                }
                //reset
                count = 0;
                alreadyProcessed = 0;
            }
        }
    }
    // Use this for initialization
    void Start()
    {
        CopyLightmapData();
    }
}
