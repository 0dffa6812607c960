/// <summary>
/// A shared loot bag an ItemSet draws from; the unset value 0 means the set's own items
/// (ItemSet.Items' default branch).
/// </summary>
public enum GrabBagSet
{
	Standard = 1,
	Superior,
	Epic
}
