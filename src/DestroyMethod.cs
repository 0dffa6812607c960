/// <summary>
/// How Zigfrak.DestroyWithMethod removes an object. RecycleObject, the default, deactivates it for
/// reuse, as Recycler.Deactivate's timers do.
/// </summary>
public enum DestroyMethod
{
	RecycleObject,
	Destroy,
	RecycleUnit,
	RecycleItem,
	Debris,
	DontRespawn
}
