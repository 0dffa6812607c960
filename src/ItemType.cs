/// <summary>
/// What an item is; sorted by name (Item.cs), not by value.
/// </summary>
public enum ItemType
{
	None,
	Ammo,
	Armor,
	Cargo,
	Cloak,
	Command,
	Component,
	Container,
	Currency,
	Disruptor,
	Document,
	Drill,
	Effect,
	Engine,
	Fuel,
	Hyperdrive,
	Memento,
	Mission,
	Modifier,
	Overshield,
	Payload,
	Pet,
	Powerup,
	Resource,
	Shield,
	Ship,
	Template,
	Toy,
	Tractor,
	Weapon
}
