/// <summary>
/// Holds the damage amount and the dealer and target of one hit so other components on the same
/// object can read them. It is cleared on disable so a reused object starts empty.
/// </summary>
[System.Serializable]
public class DamageHitInfo : UnityEngine.MonoBehaviour
{
	public float amount;
	public TakeDamage dealerTD;
	public TakeDamage targetTD;
	public DamageHitInfo()
	{
	}
	public virtual void OnDisable()
	{
		amount = 0;
		dealerTD = null;
		targetTD = null;
	}
}
