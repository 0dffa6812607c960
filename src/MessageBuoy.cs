/*
 * Shows a fixed subtitle message when its conditions hold, either once shortly after being enabled
 * or repeatedly on a timer. Awake caches the sibling Item and Mission components and resolves
 * tokens in the text. OnEnable picks the schedule, and every scheduled call goes through Write,
 * which checks the mission, the owner and the last jump target before posting to SubtitleConsole.
 */
using System;
using System.Collections;
using UnityEngine;

[Serializable]
public class MessageBuoy : MonoBehaviour
{
    public string message = string.Empty;
    public Color color = Color.white;
    public bool onLoad = false;
    public int interval = 0;
    public bool isAlert = false;
    public string requireJumpTargetName = string.Empty;
    public bool requirePlayer = false;
    private Item item;
    private Mission mission;

    public void Awake()
    {
        item = GetComponent<Item>();
        mission = GetComponent<Mission>();
        // The substituted text is stored once here, so each later write shows the token values as
        // they were at Awake.
        message = Inventory.ReplaceTokens(message);
    }

    public void OnEnable()
    {
        if (onLoad)
            StartCoroutine(CoroWrite());
        else
            StartCoroutine(SlowUpdate());
    }

    private IEnumerator SlowUpdate()
    {
        while (true)
        {
            // The interval is rechecked on each pass, so setting it to 0 at runtime ends the loop
            // after the current wait and write.
            if (interval == 0)
                yield break;
            yield return new WaitForSeconds((float)interval);
            Write();
        }
    }

    public IEnumerator CoroWrite()
    {
        // Waits about two frames at the current frame time, e.g. 2 × 0.0167 s ≈ 0.033 s at 60 fps.
        yield return new WaitForSeconds(Time.deltaTime * 2f);
        Write();
    }

    public void Write()
    {
        if (mission && !Inventory.IsPlayerOnMission(mission))
            return;
        if (requirePlayer)
        {
            if (!item || !item.owner || item.owner != Zigfrak.player)
                return;
        }
        bool targetMatches;
        if (requireJumpTargetName != string.Empty)
            targetMatches = requireJumpTargetName == Zigfrak.game.positionManager.lastTarget.name;
        else
            targetMatches = true;
        if (targetMatches)
        {
            if (isAlert)
                SubtitleConsole.isAlert = true;
            SubtitleConsole.Write(message, color);
        }
    }
}
