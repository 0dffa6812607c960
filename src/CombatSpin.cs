/// <summary>
/// While the item has an owner, it spins that owner with a random torque that fades linearly to
/// zero over the item's lifetime. The first FixedUpdate after each enable records the time window,
/// may disable the unit for that lifetime, and may clear its target.
/// </summary>
[System.Serializable]
public class CombatSpin : UnityEngine.MonoBehaviour
{
	public float force;
	public bool disable;
	public bool dropTarget;
	private Item item;
	private TakeDamage targetTD;
	private float startTime;
	private float endTime;
	private bool unitWasDisabled;
	private CombatUnit unit;
	private UnityEngine.Vector3 torque;
	public CombatSpin()
	{
		this.force = 1000f;
		this.disable = true;
		this.dropTarget = true;
	}
	public virtual void Awake()
	{
		this.item = ((Item)this.transform.GetComponent(typeof(Item)));
		// One random axis and strength is chosen per Awake and reused on every enable.
		torque = UnityEngine.Random.insideUnitSphere;
	}
	public virtual void OnEnable() => this.unitWasDisabled = false;
	public virtual void FixedUpdate()
	{
		if (this.item.owner == null) return;
		if (!unitWasDisabled)
		{
			this.startTime = UnityEngine.Time.time;
			this.endTime = UnityEngine.Time.time + this.item.timeToLive;
			this.unit = ((CombatUnit)this.item.owner.GetComponent(typeof(CombatUnit)));
			if (disable) this.unit.td.Disable(this.item.timeToLive);
			if (dropTarget) this.unit.ta.SetTarget(null);
			this.unitWasDisabled = true;
		}
		// Fraction of the lifetime left: with timeToLive 4, one second in gives 0.75, and it
		// clamps to 0 afterwards.
		float ratio = UnityEngine.Mathf.Clamp01((this.endTime - UnityEngine.Time.time) / this.item.timeToLive);
		// A rigidbody with frozen rotation ignores angular velocity, so the transform is rotated
		// directly; otherwise the torque is set as a world-space angular velocity in radians.
		if (this.item.owner.GetComponent<UnityEngine.Rigidbody>().freezeRotation)
		{
			this.item.owner.transform.Rotate(this.torque * ratio * this.force * UnityEngine.Time.deltaTime);
		}
		else
		{
			this.item.owner.GetComponent<UnityEngine.Rigidbody>().angularVelocity = this.item.owner.transform.TransformDirection(this.torque * ratio * this.force * UnityEngine.Mathf.Deg2Rad);
		}
	}
}
