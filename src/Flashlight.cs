/*
 * Toggles the object's light, line renderer and camera on each UsedItem event for this object,
 * playing onSound or offSound to match. A nonzero destroyTimer makes the first switch-on start a
 * countdown. When the countdown ends, it tries to add a spawned copy of spawnItemOnDestroy to the
 * player's inventory and then destroys the object.
 */
using UnityEngine;
using System.Collections;

[System.Serializable]
public class Flashlight : MonoBehaviour
{
    public AudioClip onSound;
    public AudioClip offSound;
    public Transform child;
    public float destroyTimer;
    public Item spawnItemOnDestroy;
    private bool isDestroying;
    private Item item;
    private bool isActive;
    private LineRenderer line;
	
    public virtual void Awake()
    {
        item = GetComponent<Item>();
        line = child.GetComponent<LineRenderer>();
        Zigfrak.Sub(ZigEvent.UsedItem, gameObject);
    }
	
    public virtual void OnEvent(RegistrarEvent @event)
    {
        if (@event.eventName != ZigEvent.UsedItem || @event.obj1 != gameObject) return;
        isActive = !isActive;
        // isDestroying limits the countdown to one run, and the countdown keeps going even if the
        // light is switched off again.
        if (isActive && !isDestroying && destroyTimer != 0)
        {
            isDestroying = true;
            StartCoroutine(DeactivateFlashlight());
        }
        if (GetComponent<Light>()) GetComponent<Light>().enabled = isActive;
        if (line) line.enabled = isActive;
        if (GetComponent<Camera>()) GetComponent<Camera>().enabled = isActive;
        AudioClip clip = isActive ? onSound : offSound;
        Zigfrak.PlayClip(clip);
    }
	
    public virtual IEnumerator DeactivateFlashlight()
    {
        yield return new WaitForSeconds(destroyTimer);
        if (spawnItemOnDestroy && Zigfrak.playerInventory != null)
        {
            Item clone = Item.Spawn(spawnItemOnDestroy.name);
            // A clone that the inventory does not accept is recycled.
            if (!Zigfrak.playerInventory.AddItem(clone)) clone.Recycle();
        }
        Destroy(gameObject);
    }
}
