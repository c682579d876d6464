/*
 * Binds this object's renderer to a target model's skeleton. Attach runs once, from Start when
 * startOnInitialize is set or from another caller. A plain mesh object is moved onto the target
 * bone named like its current parent. A skinned mesh has its bone array remapped by name onto the
 * target's bones, its parent moved under the target renderer, and its particle systems moved onto
 * matching bones. Particles moved this way are tracked, so RemoveAttachedParticles can destroy
 * them.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

public class Attachment : MonoBehaviour
{
    public GameObject target;
    public Transform parent;
    public bool startOnInitialize;

    private bool IsDone;
    private List<Transform> attachedParticles = new List<Transform> ();

    private void Start ()
    {
        if (startOnInitialize)
            Attach ();
    }

    public bool IsAttached ()
    {
        return IsDone;
    }

    public void Attach ()
    {
        // IsDone is set at the end whatever path ran, so an attach that logged an error or matched
        // nothing is not retried.
        if (IsDone)
            return;

        if (target == null)
            return;

        if (GetComponent<SkinnedMeshRenderer> () == null)
            MeshRendererAttach ();

        else
            SkinnedRendererAttach ();

        IsDone = true;
    }

    private void MeshRendererAttach ()
    {
        var skinnedRenderer = target.GetComponentInChildren<SkinnedMeshRenderer> ();
        var meshRenderer = gameObject.GetComponent<MeshRenderer>();

        // Expects a SkinnedMeshRenderer under the target and a MeshRenderer with a parent here;
        // bones are matched by name only.
        foreach (var bone in skinnedRenderer.bones)
        {
            if (bone.name == meshRenderer.transform.parent.name)
                meshRenderer.transform.parent = bone;
        }

        meshRenderer.transform.localPosition = Vector3.zero;
    }

    private void SkinnedRendererAttach ()
    {
        var skinnedRenderer = GetComponent<SkinnedMeshRenderer> ();

        if (skinnedRenderer == null)
            return;

        var skin = transform;

        if (parent == null)
            parent = skin.parent;

        if (parent == null)
        {
            Debug.LogError ("Attachment doesn't have parent", this);
            return;
        }

        // Particles moved by an earlier bind are destroyed first, so they do not remain on the old
        // bones.
        RemoveAttachedParticles ();
        var allTransformsFound = false;
        var root = target.transform;

        var targetRenderers = target.GetComponentsInChildren <SkinnedMeshRenderer> ();
        // Every target renderer that is not skipped is processed, so with several renderers the
        // last successful one decides the final parent and bones.
        foreach (var targetRenderer in targetRenderers)
        {
            if (targetRenderer.name.Contains ("Plane001")) // The front is always the correct one
                continue;

            var nameToBoneMap = new Dictionary<string, Transform> (StringComparer.Ordinal);
            foreach (var bonePart in targetRenderer.bones)
                nameToBoneMap [bonePart.gameObject.name] = bonePart;

            {
                // transforms[i] must line up with skinnedRenderer.bones[i] because the mesh's bone
                // weights index into that array; a bone missing from the map is searched for by
                // name under the target root and cached.
                var transforms = new Transform[skinnedRenderer.bones.Length];
                allTransformsFound = true;
                for (var i = 0; i < skinnedRenderer.bones.Length; ++i)
                {
                    var bone = skinnedRenderer.bones [i];
                    if (!nameToBoneMap.TryGetValue (bone.name, out transforms [i]))
                    {
                        var found = root.FindChildByName (bone.name);
                        if (found)
                        {
                            nameToBoneMap [bone.name] = found;
                            transforms [i] = found;
                        }
                        else
                            allTransformsFound = false;
                    }
                }

                // If even one bone has no match, nothing is changed for this renderer.
                if (!allTransformsFound)
                    Debug.LogError ("Failure attaching skinned renderer", targetRenderer);

                else
                {
                    // Set root
                    Transform newRoot;
                    if (nameToBoneMap.TryGetValue (skinnedRenderer.rootBone.name, out newRoot))
                        skinnedRenderer.rootBone = newRoot;

                    // Set parent
                    parent.parent = targetRenderer.transform;
                    parent.localPosition = Vector3.zero;
                    parent.localRotation = Quaternion.identity;
                    
                    // Only particle systems whose direct parent is named like a target bone are
                    // moved, and their saved local pose keeps the same offset from that bone.
                    foreach (var par in parent.GetComponentsInChildren <ParticleSystem> ())
                    {
                        var particle = par.transform;
                        Transform boneParent;
                        if (nameToBoneMap.TryGetValue (particle.parent.name, out boneParent))
                        {
                            var position = particle.localPosition;
                            var rotation = particle.localRotation;
                            particle.parent = boneParent;
                            particle.localPosition = position;
                            particle.localRotation = rotation;

                            attachedParticles.Add (particle);
                        }
                    }

                    skinnedRenderer.bones = transforms;
                    allTransformsFound = true;
                }
            }
        }
    }

    public void RemoveAttachedParticles ()
    {
        // Null entries, from particles already destroyed elsewhere, are skipped before the list is
        // cleared.
        if (attachedParticles == null)
            return;

        for (var i = 0; i < attachedParticles.Count; ++i)
        {
            var particle = attachedParticles [i];
            if (particle != null)
                Destroy (particle.gameObject);
        }

        attachedParticles.Clear ();
    }
}
