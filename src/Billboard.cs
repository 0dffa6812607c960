/*
 * Turns this object toward a target each physics step, defaulting to the main camera, then adds 90
 * degrees to its x Euler angle.
 */
using System;
using UnityEngine;

[Serializable]
public class Billboard : MonoBehaviour
{
    public Transform target;
    private Transform myTransform;

    public virtual void Awake()
    {
        myTransform = transform;
        if (!target)
            target = Zigfrak.game.mainCamera.transform;
    }

    public virtual void FixedUpdate()
    {
        if (!target)
            return;
        // Uses the target's up vector so the roll follows the target.
        myTransform.LookAt(target, target.up);
        var rotation = myTransform.rotation;
        var eulerAngles = rotation.eulerAngles;
        eulerAngles.x = eulerAngles.x + 90f;
        rotation.eulerAngles = eulerAngles;
        myTransform.rotation = rotation;
    }
}
