using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class SelfArrangeManager : MonoBehaviour
{
    // These are all Transforms for our self-arranging objects
    [NonSerialized]
    private static Dictionary<Transform, Magnet> all = new Dictionary<Transform, Magnet>();

    // Add it to the pool
    public static void Add(Magnet obj)
    {
        // Entries are keyed by transform, so adding the same object again overwrites it rather
        // than duplicating it.
        all[obj.transform] = obj;
    }

    // Remove it from the pool
    public static void Remove(Magnet obj)
    {
        all.Remove(obj.transform);
    }

    public float radius = 15000f;
    // Objects just outside the attractor radius will be repelled
    public float repelRadius = 10000f;
    public float rescanInterval = 2.5f;
    public float force = 250.0f;

    public void OnEnable()
    {
        StartCoroutine(SlowUpdate());
    }

    private IEnumerator SlowUpdate()
    {
        // 2.5s delay on tests for better performance
        while (true)
        {
            yield return new WaitForSeconds(rescanInterval);
            // The whole pass finishes before the next wait starts. The real period is
            // rescanInterval plus about one frame per magnet.
            yield return StartCoroutine(_SlowUpdate());
        }
    }

    private IEnumerator _SlowUpdate()
    {
        // Work on a snapshot, because Add and Remove can change the dictionary during the frames
        // this coroutine yields.
        HashSet<Magnet> temp = new HashSet<Magnet>(all.Values);

        foreach (Magnet obj in temp)
        {
            // It's dead or disabled, skip ahead
            if (!obj || !obj.gameObject.activeInHierarchy)
                continue;

            // This Magnet is already attracting somewhere.  Don't compete
            if (obj.attracting)
                continue;

            UpdatePosition(obj);
            // Only one magnet is handled per frame, which spreads the physics queries over time.
            yield return null; // Allow the application to yield after each obj.
        }
    }

    // Check for another magnet with the same name nearby.
    public void UpdatePosition(Magnet obj)
    {
        // Check to see if a similar item is within that radius
        Transform objT = obj.transform;

        Collider[] hitColliders = Physics.OverlapSphere(objT.position, radius);
        // This holds the distance to the nearest neighbour followed so far. -1 means none has been
        // followed yet.
        float highestSpeed = -1.0f;
        // The flag is cleared on every scan, so it stays true only while a moving match is within
        // radius.
        obj.following = false;
        foreach (Collider hit in hitColliders)
        {
            // Make sure it's a real collider and has a RB
            if (!hit)
                continue;

            // Wrong type
            if (!hit.GetComponent<Rigidbody>())
                continue;

            // yourself
            if (hit.transform == objT)
                continue;

            // Its a magnet but it doesn't match yours
            if (hit.name != objT.name)
                continue;

            // It's not in the magnet... list?
            // This is how we are detecting similar magnets
            if (!all.ContainsKey(hit.transform))
                continue;

            // normal points from the neighbour toward obj. The final impulse of -force along it
            // pulls obj toward the neighbour. Inside repelRadius it is flipped and scaled by 6,
            // which pushes obj away at six times the force.
            float dist = Vector3.Distance(objT.position, hit.transform.position);
            Vector3 normal = (objT.position - hit.transform.position);
            normal.Normalize();

            Magnet other = all[hit.transform];

            if (other != null)
            {
                // Only neighbours that are already attracting or following are followed, so chains
                // can form. Each nearer match found later adds another pair of impulses on top of
                // the earlier ones.
                if (other.attracting || other.following)
                {
                    // Drift toward the closest of them
                    if (highestSpeed == -1 || dist < highestSpeed)
                    {
                        // Clone its velocity
                        obj.GetComponent<Rigidbody>().AddForce(hit.GetComponent<Rigidbody>().velocity.normalized * force, ForceMode.Impulse);

                        // Move toward it
                        obj.GetComponent<Rigidbody>().AddForce(normal * -force, ForceMode.Impulse);
                        obj.following = true;

                        // For next time
                        highestSpeed = dist;
                    }
                }
            }

            // Too far - don't push any more
            // This allows the Similar magnets to find each other
            if (dist < repelRadius)
                normal *= -6;

            // Repel yourself
            objT.GetComponent<Rigidbody>().AddForce(normal * -force, ForceMode.Impulse);
        }
    }
}
