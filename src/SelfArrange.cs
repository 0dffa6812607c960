/*
 * Keeps this object's Magnet registered with SelfArrangeManager only while the object is enabled.
 */
using UnityEngine;
using System;

[Serializable]
public class SelfArrange : MonoBehaviour
{
    private Magnet magnet;

    public void Awake()
    {
        magnet = GetComponent<Magnet>();
    }

    public void OnEnable()
    {
        SelfArrangeManager.Add(magnet);
    }

    public void OnDisable()
    {
        SelfArrangeManager.Remove(magnet);
    }
}
