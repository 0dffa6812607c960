/*
 * Deals fixed damage to every object with `TakeDamage` inside the radius, pulsing once on `Awake`
 * and then every `interval` seconds from a coroutine. Overlap results are cached and refreshed at
 * most once per second.
 */
using UnityEngine;
using System;
using System.Collections;

[Serializable]
public class SplashDamage : MonoBehaviour
{
	public int   	radius 			= 5000;
	public int   	damageAmount 		= 500;
	public float 	interval 		= 1.5F;
	private float	rescanTime;
	private Collider[] colliders;

	public virtual void Awake() 		{ Pulse(); }
	public virtual void OnEnable()
	{
		StartCoroutine(SlowUpdate());
	}

	private IEnumerator SlowUpdate()
	{
		while(true)
		{
			_SlowUpdate();

			// Clamps the interval to at least 0.125 s.
			if (!(interval >= 0.125F)) interval = 0.125F;

			yield return new WaitForSeconds(interval);
		}
	}

	private void      _SlowUpdate()         		{ Pulse(); }

	public virtual void Pulse()
	{
		// With an interval under one second, several pulses reuse the same cached colliders.
		if (!(Time.time <= rescanTime))
		{
			colliders 	= Physics.OverlapSphere(transform.position, radius, Zigfrak.game.mainCamera.cullingMask);
			rescanTime 	= Time.time + 1F;
		}

		if (colliders == null) return;

		foreach (Collider collider in colliders)
		{
			if (!collider || !collider.gameObject.activeInHierarchy) continue;
			ApplyDamage(collider.transform);
		}
	}
	public virtual void ApplyDamage(Transform them)
	{
		var takeDamage = them.GetComponent<TakeDamage>();

		if (takeDamage == null) return;

		takeDamage.TakeDamageLite(damageAmount, DamageScope.HealthAndShield, "Splash", Zigfrak.game.orange);
	}
}
