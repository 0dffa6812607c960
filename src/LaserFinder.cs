/*
 * Swings a blinking beam toward the target of an autopilot or targeting component, and back to its
 * starting rotation when there is none. On its first run LateUpdate records that rotation. Each
 * frame it then toggles the line dark or lit every blinkSpeed seconds and, for a live target
 * within scanRange, stretches the line to it and turns toward it. ResetStates restores the
 * recorded rotation and makes the next LateUpdate record it again. With neither source set, it
 * borrows the owning combat unit's targeting component through the parent Item.
 */
using UnityEngine;

[System.Serializable]
public  class LaserFinder : MonoBehaviour {
	private Item item;
	private Quaternion origRot;
	private LineRenderer line;
	private bool fired;

	public Color[] colors;
	public float beamRange = 40000f;
	public float scanRange = 200000f;
	
	public bool useLocalRotation;
	public TargetAcquire ta; //If left as null, use owner target 
	public Autopilot autopilot;

	public float blinkSpeed = 0.125f;
	private float blinkTime = 0.0f;
	private bool on = true;

	public void ResetStates () {
		fired = false;
		if (useLocalRotation)
			this.transform.localRotation = origRot;
		else
			this.transform.rotation = origRot;
	}

	public void Awake () {
		item = this.transform.parent.GetComponent(typeof(Item)) as Item;
		line = this.GetComponent(typeof(LineRenderer)) as LineRenderer;
	}

	public void LateUpdate () {
		
		// useLocalRotation decides whether local or world rotation is saved here and restored
		// later.
		if (!fired) {
			fired = true;
			if (useLocalRotation)
				origRot = this.transform.localRotation;
			else
				origRot = this.transform.rotation;
		}
		
		if (blinkSpeed != 0) {
			blinkTime += Time.deltaTime;
			if (blinkTime > blinkSpeed) {
				on = !on;
				blinkTime = 0;
			}
			if (!on) {
				line.SetColors(Color.black, Color.black);
				return;
			}
		}
		
		if (!ta && !autopilot) { 
			if (item && item.ownerInventory && item.ownerInventory.combatUnit) {
				CombatUnit parent = item.ownerInventory.combatUnit;
				ta = parent.ta;
			}
			else return;
		}

		//find target
		Transform t = null;
		if (autopilot) t = autopilot.target;
		else if (ta) t = ta.combatTarget;
		
		bool foundTarget = false;
		if (t && t.gameObject.activeInHierarchy) {
			// A scanRange of 0 accepts a target at any distance and leaves the beam length
			// unchanged.
			if (scanRange == 0)
				foundTarget = true;
			else {
				float d = Vector3.Distance(this.transform.position, t.position);
				if (d <= scanRange) {
					line.SetPosition(1, new Vector3(0,0,d));
					foundTarget = true;
				}
			}
		}

		//apply rotation
		if (foundTarget) {
			// Turns at most 360 degrees per second (45*8 times frame time), e.g. 6 degrees in a
			// 1/60 s frame.
			this.transform.rotation = Quaternion.RotateTowards(
				this.transform.rotation,
				Quaternion.LookRotation(t.position - this.transform.position),
				45*8 * Time.deltaTime
			);
			line.SetColors(colors[0], Color.black);
			
		}
		else {
			line.SetPosition(1, new Vector3(0,0,beamRange));
			if (useLocalRotation)
				this.transform.localRotation = Quaternion.RotateTowards(
					this.transform.localRotation, 
					origRot, 
					45*8 * Time.deltaTime
				);
			else
				this.transform.rotation = Quaternion.RotateTowards(this.transform.rotation, origRot, 45*8 * Time.deltaTime);
			line.SetColors(colors[1], Color.black);
		}
		
	}
}
