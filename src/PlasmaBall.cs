/*
 * Drains health or shield from up to beamCount nearby units whose reputation toward the owner's
 * faction matches the configured value, with one child beam drawn to each victim. Awake builds the
 * beams once, and ApplyToUnit must supply the owning unit before Update does anything. Update
 * rescans for targets every quarter second and each frame colours the beams and deals damage
 * scaled by closeness. Beams left over lose their target, and the item is hidden while no target
 * is held.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class PlasmaBall : MonoBehaviour {

	public float maxDistance = 40000f;
	public float minDistance = 25000f;
	public float amount = 0.05f;
	public DamageScope scope;
	public Reputation reputation = Reputation.Hated;
	public Beam beamPrefab;
	public int beamCount;

	Beam[] beams;

	static string tint = "_TintColor";

	Item item;

	/// <summary>
	/// Beams are created once and parented at the item's origin, and Update fills them in the same
	/// order as the targets.
	/// </summary>
	public virtual void Awake() {
		item = GetComponent<Item>();

		List<Beam> _beams = new List<Beam>();
		for (int k = 0; k < beamCount; k++) {
			Beam _beam = (Beam)Instantiate(beamPrefab);
			_beam.transform.parent = transform;
			_beam.transform.localPosition = Vector3.zero;
			_beam.transform.localRotation = Quaternion.identity;
			_beam.fadeMaterials = false;
			_beams.Add(_beam);
		}
		beams = _beams.ToArray();
		_beams.Clear();
		_beams = null;
	}

	CombatUnit unit;
	public virtual void ApplyToUnit(CombatUnit _unit) {
		unit = _unit;
	}

	TakeDamage[] tds;
	float rescanTime;

	public virtual void Update () {
		if (unit == null) return;

		int beamIndex = 0;
		if (Time.time > rescanTime) {
			List<TakeDamage> tdList = new List<TakeDamage>();
			Collider[] colliders = Physics.OverlapSphere(transform.position, maxDistance, Zigfrak.game.mainCamera.cullingMask);
			foreach (Collider c in colliders) {
				CombatUnit cu = c.GetComponent<CombatUnit>();
				if (cu == null) continue;
				if (cu.ta.ReputationForFaction(unit.ta.faction) != reputation) continue;
				tdList.Add(cu.td);
				beamIndex++;
				if (beamIndex >= beamCount) break;
			}
			tds = tdList.ToArray();
			tdList.Clear();
			tdList = null;
			rescanTime = Time.time + 0.25f;
		}

		beamIndex = 0;
		foreach (TakeDamage td in tds) {
			if (td == null || !td.gameObject.activeInHierarchy) continue;

			Beam beam = beams[beamIndex];
			float distance = Vector3.Distance(transform.position, td.transform.position);
			// Closeness runs from 0 at maxDistance or beyond to 1 at minDistance or nearer; with
			// the defaults, a target 32500 away gives 1 - 7500/15000 = 0.5.
			distance = 1f - Mathf.Clamp01((distance - minDistance) / (maxDistance - minDistance));
			Color targetColor;

			// Below 0.5 the tint rises from black to half indigo, and above it from half indigo to
			// full cyan, so the two halves meet at half indigo.
			if (distance < 0.5f) targetColor = Color.Lerp(Color.black, Zigfrak.game.indigo, distance * 2f) * 0.5f;
			else targetColor = Color.Lerp(Zigfrak.game.indigo * 0.5f, Zigfrak.game.cyan, (distance - 0.5f) * 2f);

			beam.GetComponent<Renderer>().material.SetColor(tint, targetColor);
			beam.target = td.transform;

			float actualAmount = 0;
			switch(scope) {
			case DamageScope.Health: actualAmount = td.maxHealth; break;
			case DamageScope.Shield: actualAmount = td.maxShield; break;
			case DamageScope.HealthAndShield:
			default:
				actualAmount = td.maxHealth + td.maxShield;
				break;
			}

			// Damage per second is the chosen maximum pool times amount times closeness: 1000 max
			// health, amount 0.05, closeness 1 and a 0.02 s frame give 1, and the int cast drops
			// any fraction.
			td.TakeDamageLite((int)(actualAmount * amount * distance * Time.deltaTime), scope, transform.name, targetColor);
			beamIndex++;
		}
		for (int k = beamIndex; k < beamCount; k++) beams[k].target = null;

		item.hidden = tds.Length == 0;
	}
}
