/*
 * Swaps scene objects for prefabs that share a replacementTag. Every replacer registers in the
 * static instances list on Start and acts by role two frames after each enable. One with no
 * replaceWithObject is a target and adopts the prefab of the first active source with its tag,
 * while a source replaces every registered target with its own prefab. Replace records that prefab
 * as originalPrefab on the new copy's replacer, which both paths check so an object is not swapped
 * for the prefab it already came from.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityScript.Lang;
using Boo.Lang.Runtime;

[Serializable]
public class ObjectReplacer : MonoBehaviour
{
    [NonSerialized] public static List<ObjectReplacer> instances = new List<ObjectReplacer>();
    public Transform replaceWithObject;
    public String replacementTag;
    public Transform originalPrefab;
    public bool updateCubemap;

    public virtual void Start()
    {
        // Entries are never removed; destroyed ones fail the null checks below.
        instances.Add(this);
    }

    public virtual void OnEnable()
    {
        StartCoroutine(Swap());
    }

    // NOTE: Since creating the objects might be expensive, we want to wait a couple
    // of frames after being enabled before creating them.
    public virtual IEnumerator Swap()
    {
        yield return null;
        yield return null;
        if (replaceWithObject == null) ReplaceFromInstances();  // If we replace the active object.
        else ReplaceInstances();                                // If the active object is the replacement.
    }

    public virtual void ReplaceFromInstances()
    {
        foreach (ObjectReplacer replacer in instances) {
            if (!replacer || !replacer.gameObject.activeInHierarchy) continue;
            if (!replacer.replaceWithObject) continue;
            if (replacer.replacementTag != replacementTag) continue;
            if (originalPrefab && replacer.replaceWithObject == originalPrefab) continue;
            Replace(transform, replacer.replaceWithObject);
            // Only the first matching source is used.
            break;
        }
    }

    public static void Replace(Transform oldTransform, Transform newTransform)
    {
        // Deactivated first because Destroy takes effect later in the frame, so the old object
        // stops acting at once.
        oldTransform.gameObject.SetActive(false);
        GameObject.Destroy(oldTransform.gameObject);
        Transform newTransform2 = (Transform)GameObject.Instantiate(newTransform, oldTransform.position, oldTransform.rotation);
        newTransform2.name = oldTransform.name;
        newTransform2.parent = oldTransform.parent;
        ObjectReplacer replacer = newTransform2.GetComponent<ObjectReplacer>();
        if (replacer) replacer.originalPrefab = newTransform;
    }

    public virtual void ReplaceInstances()
    {
        // We have to copy the list of instances because we modify it in Replace.
        List<ObjectReplacer> newInstances = new List<ObjectReplacer>(instances);
        bool replaced = false;
        foreach (ObjectReplacer replacer in newInstances) {
            if (!replacer) continue;
            if (replacer.replaceWithObject) continue;
            if (replacer.replacementTag != replacementTag) continue;
            if (replacer.originalPrefab == replaceWithObject) continue;
            Replace(replacer.transform, replaceWithObject);
            replaced = true;
        }
        // The cubemap is refreshed only when something was replaced and this source asks for it.
        if (replaced && updateCubemap && PositionManager.current)
            StartCoroutine(PositionManager.current.UpdateCubemap());
    }

    public virtual void Main()
    {
    }
}
