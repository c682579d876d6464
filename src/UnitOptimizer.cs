/*
 * Waits until every Attachment found under this object at Start reports attached, then merges the
 * child meshes once through a MeshMerger it adds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UnitOptimizer : MonoBehaviour
{
    void Start()
    {
        StartCoroutine(AttachLoop());
    }

    IEnumerator AttachLoop()
    {
        MeshMerger merger = gameObject.AddComponent<MeshMerger>();
        Attachment[] allAttachments = GetComponentsInChildren<Attachment>();

        bool isDone = false;
        bool allPrepared = true;
        WaitForSeconds waitforit = new WaitForSeconds(0.1f);

        // Polls every 0.1 s; with no attachments found, the first pass merges at once, and the
        // loop still yields one more wait before ending.
        while (isDone == false)
        {
            allPrepared = true;

            foreach (var attachment in allAttachments)
            {
                if (attachment.IsAttached() == false)
                {
                    allPrepared = false;
                }
            }

            if (allPrepared)
            {
                merger.OptimizeChildren(true);
                isDone = true;
            }

            yield return waitforit;
        }
    }
}
