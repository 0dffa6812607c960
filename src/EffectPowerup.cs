/*
 * Applies its effect item to a given inventory for ttl seconds, 10 by default, passing this
 * object's name.
 */
using UnityEngine;
using Boo.Lang.Runtime;
using UnityScript.Lang;

[System.Serializable]
public class EffectPowerup : MonoBehaviour
{
	public Item effect;
	public float ttl;

	public EffectPowerup()
	{
		ttl = 10f;
	}

	public virtual void Apply(Inventory inventory)
	{
		effect.ApplyEffect(inventory, ttl, name);
		return;
	}

	public virtual void Main()
	{
	}

}
