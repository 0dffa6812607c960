/*
 * Hides and reveals this item's owner according to a named counter. Once per second a check
 * submerges the owner when the counter list under counterName is non-empty, and emerges it when
 * that list is missing or empty. The transitional Submerging and Emerging states act as locks:
 * _SlowUpdate acts only on Submerged or Emerged, so overlapping checks cannot start a second
 * transition. While the owner is hidden, an optional toggle prefab instance stands in at this
 * object's position.
 */
using UnityEngine;
using System.Collections;

[System.Serializable]
public class Submerge : MonoBehaviour{
	public string counterName;
    public SubmergeState state;
    public string submergeMessage;
    public string emergeMessage;
    public Transform togglePrefab;
    private Transform togglePrefabInstance;
    private Item item;
	
    public virtual void Awake()
    {
        item = GetComponent<Item>();
        if (togglePrefab)
        {
            // The instance is created once here and kept hidden until a submerge.
            togglePrefabInstance = Recycler.Activate(togglePrefab, this.transform.position, this.transform.rotation);
            togglePrefabInstance.gameObject.SetActive(false);
        }
    }
    public virtual void OnEnable()
    {
        StartCoroutine(SlowUpdate());
    }
    IEnumerator SlowUpdate()
    {
        while (true)
        {
            yield return new WaitForSeconds(1f);
            yield return new WaitForEndOfFrame();
            // Started as its own coroutine, so the tick loop keeps running while a transition
            // waits out its delay.
            StartCoroutine(_SlowUpdate());
        }
    }
    IEnumerator _SlowUpdate()
    {
        if (!item.owner)
        {
            yield break;
        }
        switch (state){
        case SubmergeState.Submerged:
            if (CounterManager.counters == null || !CounterManager.counters.ContainsKey(counterName) || CounterManager.counters[counterName].Count == 0)
            {
                state = SubmergeState.Emerging;
                yield return StartCoroutine(DoEmerge());
            }
            break;
		case SubmergeState.Emerged:
            if (CounterManager.counters != null && CounterManager.counters.ContainsKey(counterName) && CounterManager.counters[counterName].Count != 0)
            {
                state = SubmergeState.Submerging;
                yield return StartCoroutine(DoSubmerge());
            }
            break;
        }
	}
    IEnumerator DoSubmerge(){
		// If this object sits under the owner, detaching it first keeps it and its coroutines
		// active when the owner is deactivated below. DoEmerge reattaches it afterwards.
		this.transform.parent = null;
		yield return new WaitForSeconds(5f);
		if (!string.IsNullOrEmpty(submergeMessage) && submergeMessage != string.Empty)
		{
			SubtitleConsole.isAlert = true;
			SubtitleConsole.Write(submergeMessage, Color.white);
		}
        item.owner.gameObject.SetActive(false);
		if (togglePrefabInstance)
		{
			togglePrefabInstance.gameObject.SetActive(true);
            togglePrefabInstance.transform.position = this.transform.position;
            togglePrefabInstance.transform.rotation = this.transform.rotation;
		}
		state = SubmergeState.Submerged;
	}
    IEnumerator DoEmerge(){
        yield return new WaitForSeconds(2.5f);
		if (!string.IsNullOrEmpty(emergeMessage) && emergeMessage != string.Empty)
		{
			SubtitleConsole.isAlert = true;
			SubtitleConsole.Write(emergeMessage, Color.white);
		}
        // Emerging takes 2.5 seconds against 5 for submerging, and the state returns to Emerged
        // only after the owner is shown again.
        item.owner.gameObject.SetActive(true);
        if (togglePrefabInstance)
        {
            togglePrefabInstance.gameObject.SetActive(false);
        }
        state = SubmergeState.Emerged;
        this.transform.parent = item.owner;
	}
}
