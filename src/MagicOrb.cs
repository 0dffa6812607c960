/*
 * Shows a sequence of subtitles and then finishes. The awake line appears on Awake, and the reveal
 * line half a second before waitTime ends. Last comes a random quoted line from strings, after
 * which it gives the player a copy of spawnItem and destroys itself. With requireStealth set, the
 * finish is put off frame by frame while the player is still targetable.
 */
using System;
using UnityEngine;
using Boo.Lang;
using UnityScript.Lang;

[System.Serializable]
public class MagicOrb : MonoBehaviour
{
    public Color awakeColor;
    public string awakeString;
    public float waitTime;
    public Color revealColor;
    public string revealString;
    public Color stringColor;
    public String[] strings;
    private float revealTime;
    private float destroyTime;
    public Item spawnItem;
    public bool requireStealth;

    public MagicOrb()
    {
        awakeColor = Color.gray;
        waitTime = 3.5f;
        revealColor = Color.gray;
        stringColor = Color.white;
    }

    public virtual void Awake()
    {
        SubtitleConsole.Clear();
        SubtitleConsole.Write(awakeString, awakeColor);
        destroyTime = Time.time + waitTime;
        revealTime = destroyTime - 0.5f;
    }
    
    public virtual void Update()
    {
        // Setting revealTime to zero marks the reveal as shown.
        if (revealTime != 0 && Time.time > revealTime) {
            revealTime = 0;
            SubtitleConsole.Clear();
            SubtitleConsole.Write(revealString, revealColor);
        }
        if (Time.time < destroyTime) {
            return;
        }
        if (requireStealth && Zigfrak.playerTA.targetable) {
            // Pushing destroyTime forward by each frame's delta holds the finish until the player
            // can no longer be targeted.
            revealTime += Time.deltaTime;
            destroyTime += Time.deltaTime;
        } else {
            String str = strings[UnityEngine.Random.Range(0, strings.Length)];
            SubtitleConsole.Write("\"" + str + "\"", stringColor);
            if (spawnItem) {
                // A fresh copy is spawned by name rather than handing over the referenced item
                // itself.
                Item matchedItem = Item.Spawn(spawnItem.name);
                if (!Zigfrak.playerInventory.AddItem(matchedItem)) {
                    matchedItem.Recycle();
                }
            }
            UnityEngine.Object.Destroy(gameObject);
        }
    }

    public virtual void Main()
    {
    }

}
