/*
 * Swallows pickups that touch its trigger and, after time seconds, spits them back out with an
 * explosion. Each contact must pass a chance roll; the pickup is then handed straight to the
 * player, or deactivated and held in consumedBodies. Explode, started on enable, spawns the
 * explosion effect, writes a word sized by how many were held, scatters and pushes each held
 * pickup outward and recycles this object; ResetStates clears the list for reuse.
 */
using UnityEngine;
using System.Collections; 
using System.Collections.Generic;

[System.Serializable]
public  class LootSingularity : MonoBehaviour {
    private List<Pickup> consumedBodies = new List<Pickup>();
    public float time = 10.0f;
    public Transform explosionPrefab;
    public float explosionForce = 2500f;
    public float chance = .05f;
    public bool channelToPlayer;

    private bool exploding = false;
	
	[System.NonSerialized]
	private static string[] suck = new string[]  {
	"Suck",
	"Shlorp",
	"Shloop",
	"Shhlllip",
	"Yum","Mmmmm", "Yummy",
	"Ssshhhlunk",
	"Slurp","Schlmp",
	"Nom", "Mmmnomnom"
	};

	[System.NonSerialized]
	private static string[] blow = new string[] {
	"Blow",
	"Spleh",
	"Sblueh",
	"Huuuu",
	"Hurrr",
	"Bleh",
	"Hörk",
	"Pbbbt",
	"Spew","P'tew",
	"Blarg",
	"Sploosh"
	};
	
	public void ResetStates () { 
		exploding = false;
		consumedBodies.Clear();
	}

    public void OnEnable () {
        // With time 0 the coroutine never starts, so held pickups stay held.
        if (time != 0) StartCoroutine(Explode());
	}

	public IEnumerator Explode () {
		yield return new WaitForSeconds(time);
		exploding = true;

		Transform explosion = Recycler.Activate(explosionPrefab, this.transform.position, this.transform.rotation);
		Recycler.Deactivate(explosion.gameObject,2.5f);
		
		int count = consumedBodies.Count;
		if (count!=0) {
			string style = null;
	        // More than 8 held pickups give the largest text style, 5 to 8 the middle one, 1 to 4
	        // the smallest.
	        if (count>8) style = "Critical Hit";
	        else if (count>4) style = "Hit";
	        else style = "Lesser Hit";
		
			CombatConsole.Write(blow[Random.Range(0,blow.Length)], Color.yellow, this.transform, style);
		}
		
		foreach (Pickup pickup in consumedBodies) {
            if (pickup == null) continue; //probably already cleaned itself
            pickup.transform.position = this.transform.position + (Random.insideUnitSphere * 250f);
            Rigidbody body = pickup.GetComponent<Rigidbody>();
            body.gameObject.SetActive(true);
            pickup.destroyOnDisable = true;
            Vector3 direction = body.transform.position - this.transform.position;
            direction.Normalize();
            body.AddForce(direction * explosionForce, ForceMode.VelocityChange);
        }
		
		Recycler.Deactivate(this.gameObject);
    }

    public void OnTriggerEnter (Collider collider) {
        if (exploding) return;
        if (Random.value > chance) return;
		
		Pickup pickup = collider.GetComponent<Pickup>();
		if (!pickup) return;
		
		if (channelToPlayer) pickup.HandleCollision(Zigfrak.player);
        else {
            consumedBodies.Add(pickup);
            // Turned off so deactivating the pickup keeps it for release; Explode turns it back on
            // when throwing it out.
            pickup.destroyOnDisable = false;
            pickup.gameObject.SetActive(false);
			// Only the first catch writes a word, so a burst of pickups gives one message.
			if (consumedBodies.Count == 1)
            	CombatConsole.Write(suck[Random.Range(0,suck.Length)], Zigfrak.game.indigo, pickup.transform, "Lesser Hit");
        }
    }
}
