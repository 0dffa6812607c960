/// <summary>
/// Reacts when its own item is used. It tries to open a wormhole 50000 units ahead of the player
/// and throws the owner forward into it. Each failure (docked, space occupied, no wormhole
/// component, no destination, already there, target not found, blocked by scenario) clears the
/// last-used time, so no cooldown is spent. The destination can be random within the current
/// galaxy, a name from destinationNames, or the player's selected jump target.
/// </summary>
[System.Serializable]
public class WormholeGenerator : UnityEngine.MonoBehaviour
{
	private Item item;
	private UnityEngine.Vector3 startPosition;
	private UnityEngine.Vector3 targetPosition;
	public UnityEngine.Transform wormhole;
	public int ttl;
	public string[] destinationNames;
	public GalaxyName galaxyName;
	public UnityEngine.Color color;
	public bool randomDestination;
	public WormholeGenerator()
	{
		this.ttl = 38;
		this.color = UnityEngine.Color.white;
	}
	public virtual void Awake()
	{
		this.item = ((Item)this.transform.GetComponent(typeof(Item)));
		Zigfrak.Sub(ZigEvent.UsedItem, this.gameObject);
	}
	public virtual void OnEvent(RegistrarEvent @event)
	{
		if (@event.eventName != ZigEvent.UsedItem) return;
		if (!@event.obj1) return;
		UnityEngine.GameObject sender = @event.obj1;
		// UsedItem is sent for any item; only events whose sender is this object are handled.
		if (sender.transform != this.transform) return;
		if (Zigfrak.playerDock.dockingState != DockingState.None)
		{
			SubtitleConsole.Write("Can't create wormhole while docked.", Zigfrak.game.yellow);
			this.item.ClearLastUsedTime();
		}
		else
		{
			this.startPosition = Zigfrak.player.position;
			// Starts from the player's position but aims along the item owner's facing.
			this.targetPosition = this.startPosition + (this.item.owner.forward * 50000);
			bool occupied = false;
			// The clearance radius is the diagonal of the owner's collider bounds; any collider
			// found within it blocks the wormhole.
			foreach (UnityEngine.Collider obj in UnityEngine.Physics.OverlapSphere(this.targetPosition, ((UnityEngine.Collider)this.item.owner.GetComponent(typeof(UnityEngine.Collider))).bounds.size.magnitude, Zigfrak.game.mainCamera.cullingMask))
			{
				SubtitleConsole.Write("Wormhole failed: Solid object in the way.", Zigfrak.game.yellow);
				occupied = true;
			}
			if (occupied) this.item.ClearLastUsedTime();
			else
			{
				UnityEngine.Transform wh = null;
				// The item's own prefab wins over the game's default wormhole prefab.
				if (this.wormhole) wh = this.wormhole;
				else wh = Zigfrak.game.wormholePrefab;
				Wormhole wormhole2 = ((Wormhole)wh.GetComponent(typeof(Wormhole)));
				if (!wormhole2)
				{
					SubtitleConsole.Write("Wormhole failed: No wormhole available (bug?)", Zigfrak.game.red);
					this.item.ClearLastUsedTime();
					return;
				}
				UnityEngine.Transform target = null;
				if (this.randomDestination)
				{
					// Random mode always lands in the current galaxy, picking any area key with
					// equal chance.
					this.galaxyName = Zigfrak.currentGalaxy;
					if (null == PositionManager.areaIndex)
					{
						SubtitleConsole.Write("Wormhole failed: No destinations available.", Zigfrak.game.red);
						this.item.ClearLastUsedTime();
						return;
					}
					System.Collections.Generic.List<string> destinations = new System.Collections.Generic.List<string>(PositionManager.areaIndex.Keys);
					if (destinations.Count == 0)
					{
						SubtitleConsole.Write("Wormhole failed: No destinations available.", Zigfrak.game.red);
						this.item.ClearLastUsedTime();
						return;
					}
					target = PositionManager.current.LookupJumpTarget(destinations[UnityEngine.Random.Range(0, destinations.Count)]);
					destinations.Clear();
					destinations = null;
				}
				else if (null == this.destinationNames || this.destinationNames.Length == 0)
				{
					// With no configured names, uses the selected jump target unless it is the
					// place last jumped to; with names, target stays null for now.
					UnityEngine.Transform target2 = PositionManager.current.JumpTarget();
					if (target2 && target2 != PositionManager.current.lastTarget) target = target2;
				}
				if (target == PositionManager.current.lastTarget)
				{
					SubtitleConsole.Write("Wormhole failed: You are already there.", Zigfrak.game.yellow);
					this.item.ClearLastUsedTime();
				}
				else if (this.destinationNames.Length == 0 && !target)
				{
					SubtitleConsole.Write("Wormhole failed: No jump target selected.", Zigfrak.game.yellow);
					this.item.ClearLastUsedTime();
				}
				else
				{
					// Named mode picks one configured name at random and tries to resolve it in
					// the current galaxy.
					if (this.destinationNames.Length > 0 && !target)
						target = PositionManager.current.LookupJumpTarget(this.destinationNames[UnityEngine.Random.Range(0, this.destinationNames.Length)]);
					// An unresolved target only fails in the current galaxy; for another galaxy
					// the wormhole is created using the first configured name.
					if (!target && galaxyName == Zigfrak.currentGalaxy)
					{
						SubtitleConsole.Write("Wormhole failed: Jump target not found.", Zigfrak.game.yellow);
						this.item.ClearLastUsedTime();
					}
					else
					{
						if (target && PositionManager.BlockedByScenario(target.name))
						{
							this.item.ClearLastUsedTime();
							return;
						}
						GalaxyName galaxyName2 = galaxyName;
						// A galaxyName of None means the current galaxy.
						if (galaxyName2 == GalaxyName.None) galaxyName2 = Zigfrak.currentGalaxy;
						UnityEngine.Transform whInstance = Recycler.Activate(wh, this.targetPosition, UnityEngine.Quaternion.identity);
						whInstance.name = wh.name;
						Shrink remover = ((Shrink)whInstance.GetComponent(typeof(Shrink)));
						if (remover) remover.ttl = this.ttl;
						wormhole2 = ((Wormhole)whInstance.GetComponent(typeof(Wormhole)));
						wormhole2.galaxyName = galaxyName2;
						if (this.randomDestination)
						{
							wormhole2.destinationNames = new string[] { target.name };
							whInstance.name = "Unstable Wormhole";
							SubtitleConsole.Write("An unstable wormhole appears...", color);
						}
						else if (this.destinationNames.Length > 0 && !target)
						{
							wormhole2.destinationNames = new string[] { this.destinationNames[0] };
							// Inserts a space before each capital letter inside a word, so
							// "AbcDef" becomes "Abc Def".
							string prettyMapName = System.Text.RegularExpressions.Regex.Replace(galaxyName2.ToString(), "(\\B[A-Z])", " $1");
							whInstance.name += "\n[" + prettyMapName + "]";
							SubtitleConsole.Write("A wormhole to " + prettyMapName + " appears...", color);
						}
						else if (target)
						{
							wormhole2.destinationNames = new string[] { target.name };
							whInstance.name += "\n[" + target.name + "]";
							SubtitleConsole.Write("A wormhole to " + target.name + " appears...", color);
						}
						// The tint uses alpha 0.125 and the field is then set to alpha 1, so the
						// configured alpha of color never survives a use.
						color.a = 0.125f;
						foreach (UnityEngine.Transform x in whInstance)
						{
							// Iterating a Transform visits only its direct children, so deeper
							// renderers keep their tint.
							if (!x.GetComponent<UnityEngine.Renderer>())
							{
								continue;
							}
							// Reading .material gives each renderer its own material copy, so the
							// tint does not change the shared prefab material.
							UnityEngine.Material mat = x.GetComponent<UnityEngine.Renderer>().material;
							if (mat.HasProperty("_TintColor")) mat.SetColor("_TintColor", color);
						}
						color.a = 1f;
						// Velocity is zeroed first, so the 250000 impulse along the owner's facing
						// always gives the same launch speed.
						this.item.owner.GetComponent<UnityEngine.Rigidbody>().velocity = UnityEngine.Vector3.zero;
						this.item.owner.GetComponent<UnityEngine.Rigidbody>().AddForce(this.item.owner.forward * 250000, UnityEngine.ForceMode.Impulse);

						Zigfrak.Flash();
						Zigfrak.Bloom();
						// Lifetime falls back to Recycler only when there is no Shrink component
						// and ttl is positive.
						if (null == remover && ttl > 0) Recycler.Deactivate(whInstance.gameObject, ttl);
					}
				}
			}
		}
	}
}
