/// <summary>
/// Once per enable, after the item has an owner, clears the cooldown of the MiningLaserEffect on
/// the owner's disruptor port item. OnDisable resets the run flag, so reusing the item arms it
/// again.
/// </summary>
[System.Serializable]
public class ClearDisruptorCooldown : UnityEngine.MonoBehaviour
{
	private bool didRun;
	private Item item;
	public ClearDisruptorCooldown()
	{
	}
	public virtual void Awake() => this.item = ((Item)this.GetComponent(typeof(Item)));
	public virtual void OnDisable() => this.didRun = false;
	public virtual void Update()
	{
		if (this.item == null || this.item.owner == null) return;
		if (this.didRun) return;
		// The flag is set before the unit lookup, so a missing unit or port item is not retried
		// until the next enable.
		this.didRun = true;
		CombatUnit unit = ((CombatUnit)this.item.owner.GetComponent(typeof(CombatUnit)));
		if (null == unit) return;
		if (null != unit.disruptorPort.item)
		{
			MiningLaserEffect mle = ((MiningLaserEffect)unit.disruptorPort.item.GetComponent(typeof(MiningLaserEffect)));
			if (null != mle) mle.ClearCooldown();
		}
	}
}
