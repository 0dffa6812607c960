using UnityEngine;

[System.Serializable]
public struct TargetInfo 
{
	public Transform transform;
	public GameObject gameObject;
	public Vector3 position;
	public TakeDamage td;
	public TargetAcquire ta;
	public KillCount kc;
	public float time;
	public float distance;
	public float hated;
	public float angle;
	public float velocity;
	public float health;
	public float healthPct;
	public float smart;
	public string sortName;

	/// <summary>
	/// Chaining to this() zeroes every field first, so position, time, distance, hated, angle,
	/// velocity, health, healthPct and smart all start at zero.
	/// </summary>
	public TargetInfo(GameObject thisGameObject, TakeDamage thisTD, TargetAcquire thisTA, KillCount thisKC) : this()
	{
		gameObject = thisGameObject;
		transform = thisGameObject.transform;
		td = thisTD;
		ta = thisTA;
		kc = thisKC;
		// Appending the instance ID keeps sortName distinct for objects that share a name.
		sortName = thisGameObject.name + " " + thisGameObject.GetInstanceID();
	}
}
