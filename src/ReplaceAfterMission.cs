/*
 * Once the player's mission history contains requireMission's name, Start swaps this object for
 * replacementPrefab at the same position, rotation and parent and destroys the original.
 */
using System;
using UnityEngine;
using Boo.Lang.Runtime;

[Serializable]
public class ReplaceAfterMission : MonoBehaviour
{
    public Transform replacementPrefab;
    public Mission requireMission;

    public virtual void Start()
    {
        if (Zigfrak.playerKC && Zigfrak.playerKC.missionHistory.ContainsKey(requireMission.name)) {
            Transform newTransform = (Transform)GameObject.Instantiate(replacementPrefab, transform.position, transform.rotation);
            newTransform.parent = transform.parent;
            Destroy(gameObject);
        }
    }

    public virtual void Main()
    {
    }
}
