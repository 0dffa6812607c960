/*
 * Draws a fixed crosshair box at the centre of the screen and, every quarter second, collects the
 * targetable units whose screen positions fall inside it. The sweep also drives the player's
 * target-lock state. OnGUI rebuilds the box rectangle each frame, and the sweep reads it. The
 * sweep writes targets and rep, and OnGUI reads them to tint the box. Because the rectangle starts
 * empty, no units are collected until OnGUI has drawn at least once. The statics current,
 * targetLockTarget and activeProjectiles expose the latest instance, the locked transform and the
 * projectiles seen in the last sweep.
 */
using Boo.Lang.Runtime;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

[Serializable]
public class TargetBox : MonoBehaviour
{
	public Texture2D tex;

	public Texture2D smallTex;

	public GUISkin mySkin;

	[NonSerialized]
	public static float alpha;

	/// <summary>
	/// Full opacity of the outer box, 0.875. When nothing is shown it eases to 0.875 * 3/4 =
	/// 0.65625, or to 0 if crosshairs auto-hide.
	/// </summary>
	private static float defaultAlpha = 7f / 8f;

	private Color fadedColor;

	public Color color;

	[NonSerialized]
	public static TargetBox current;

	/// <summary>
	/// Sweep interval in seconds. It is also the amount the lock timer advances on each tick.
	/// </summary>
	private static float tickTime = 0.25f;

	/// <summary>
	/// Units found in the box on the last sweep, narrowed to those sharing the lowest reputation
	/// found. It is empty when nothing was in the box.
	/// </summary>
	public TakeDamage[] targets;

	private Rect box;

	private Rect smallBox;

	/// <summary>
	/// Lowest reputation among the last non-empty sweep. An empty sweep leaves it unchanged.
	/// </summary>
	private Reputation rep;

	[NonSerialized]
	public static Transform targetLockTarget;

	/// <summary>
	/// Seconds of lock accumulated on targetLockTarget, clamped to 0..requireTargetLockTime.
	/// </summary>
	private float targetLockTimer;

	/// <summary>
	/// Lock duration of 0.75 s. At 0.25 s per tick, that is three ticks after acquiring starts.
	/// </summary>
	private float requireTargetLockTime;

	/// <summary>
	/// Cleared and refilled on every sweep with the projectiles that fell inside the box.
	/// </summary>
	[NonSerialized]
	public static HashSet<Transform> activeProjectiles = new HashSet<Transform>();

	public TargetBox()
	{
		fadedColor = Color.gray;
		color = fadedColor;
		requireTargetLockTime = 0.75f;
	}

	public virtual void Awake()
	{
		// The most recently awakened instance becomes the shared one.
		current = this;
		return;
	}

	public virtual void OnGUI()
	{
		if (!Zigfrak.game)
		{
			return;
		}
		if (!Zigfrak.playerDelegate)
		{
			return;
		}
		if (Zigfrak.game.cameraController.cameraMode == CameraMode.Cinema)
		{
			return;
		}
		if (Zigfrak.game.positionManager.showMap)
		{
			return;
		}
		if (Time.timeScale == 0f)
		{
			return;
		}
		if (LocationText.current)
		{
			return;
		}
		// The box is 192x192 GUI units around the screen centre, and the centre mark is 24x24.
		// Both are recomputed each frame so that the sweep tests against the current centre.
		Zigfrak.UpdateGUIMatrix();
		box = new Rect(TargetAcquireUI.screenCenter.x - 96f, TargetAcquireUI.screenCenter.y - 96f, 192f, 192f);
		smallBox = new Rect(TargetAcquireUI.screenCenter.x - 12f, TargetAcquireUI.screenCenter.y - 12f, 24f, 24f);
		GUI.skin = mySkin;
		TargetAcquire tA = Zigfrak.playerDelegate.ta;
		bool hasTargets = targets != null && targets.Length != 0;
		// With nothing to show, the box fades toward grey and its idle alpha. Otherwise it is
		// tinted by rep: green for Friendly, red for Hated, white for anything else. It stays grey
		// if stats are shown but the box is empty.
		if (!(tA.ShouldShowStats() || hasTargets))
		{
			// Lerping by deltaTime * 2 covers a fixed fraction of the remaining gap each frame. At
			// 60 fps that is about 1/30, which gives a smooth exponential fade instead of a snap.
			color = Color.Lerp(color, fadedColor, Time.deltaTime * 2f);
			alpha = ((!Options.autoHideXHairs) ? Mathf.Lerp(alpha, defaultAlpha * 3f / 4f, Time.deltaTime * 2f) : Mathf.Lerp(alpha, 0f, Time.deltaTime * 2f));
		}
		else
		{
			if (!hasTargets)
			{
				color = Color.Lerp(color, fadedColor, Time.deltaTime * 2f);
			}
			else if (rep == Reputation.Friendly)
			{
				color = Color.Lerp(color, Zigfrak.game.green, Time.deltaTime * 2f);
			}
			else if (rep == Reputation.Hated)
			{
				color = Color.Lerp(color, Zigfrak.game.red, Time.deltaTime * 2f);
			}
			else
			{
				color = Color.Lerp(color, Color.white, Time.deltaTime * 2f);
			}
			alpha = Mathf.Lerp(alpha, defaultAlpha, Time.deltaTime * 2f);
		}
		GUI.color = color;
		// The outer box takes the faded alpha, while the centre mark keeps the same hue at full
		// opacity.
		Color boxColor = GUI.color;
		boxColor.a = alpha;
		GUI.color = boxColor;
		GUI.Label(box, tex);
		Color centerColor = GUI.color;
		centerColor.a = 1f;
		GUI.color = centerColor;
		GUI.Label(smallBox, smallTex);
		// Reset so that later GUI drawing is not tinted.
		GUI.color = Color.white;
	}

	public virtual void OnEnable()
	{
		StartCoroutine(SlowUpdate());
		return;
	}

	private IEnumerator SlowUpdate()
	{
		do
		{
			// Waits before the first sweep, so targets stays unset for the first 0.25 s after
			// enabling.
			yield return new WaitForSeconds(tickTime);
			_SlowUpdate();
		}
		while (true);
	}

	private void _SlowUpdate()
	{
		if (!Zigfrak.game || !Zigfrak.playerDelegate)
		{
			return;
		}
		if (Zigfrak.game.cameraController.cameraMode == CameraMode.Cinema)
		{
			return;
		}
		if (Zigfrak.game.positionManager.showMap)
		{
			return;
		}
		// While docked, the sweep runs only if weapons stay active through stickyWeapons.
		if (Zigfrak.playerDock.dockingState == DockingState.Docked && !Zigfrak.game.cameraController.stickyWeapons)
		{
			return;
		}
		// Keeps the smallest Reputation value seen, starting from Friendly. Only units with that
		// value end up in targets.
		Reputation lowestRep = Reputation.Friendly;
		List<TakeDamage> found = new List<TakeDamage>();
		Camera cam = Zigfrak.game.mainCamera;
		bool locking = false;
		TargetAcquire playerTA = Zigfrak.playerDelegate.ta;
		// Normally a lock grows by one tick's worth. If the combat target is a projectile inside
		// the box, the step becomes the full lock time, so the lock completes on the next tick.
		float lockStep = tickTime;
		activeProjectiles.Clear();
		foreach (TargetAcquire ta in TargetAcquire.allTargets)
		{
			if (!ta || !ta.gameObject.activeInHierarchy)
			{
				continue;
			}
			if (!ta.targetable)
			{
				continue;
			}
			if (ta.isImposter)
			{
				continue;
			}
			TakeDamage td = ta.GetTakeDamage();
			if (!td)
			{
				continue;
			}
			if (td == Zigfrak.playerTD)
			{
				continue;
			}
			if (td.isProjectile && !ta.targetable)
			{
				continue;
			}
			Vector3 screenPos;
			// For the centre target with a known intercept point, the predicted point is
			// projected. Otherwise the unit's position is projected and y is flipped from
			// bottom-up screen space into the top-down GUI space that box uses.
			if (ta.transform == TargetAcquireUI.lowestCenterTarget && TargetAcquireUI.lowestCenterInfo.interceptPos != Vector3.zero)
			{
				screenPos = cam.WorldToScreenPoint(TargetAcquireUI.lowestCenterInfo.interceptPos) / Zigfrak.guiScale;
			}
			else
			{
				screenPos = cam.WorldToScreenPoint(ta.transform.position) / Zigfrak.guiScale;
				screenPos.y = Zigfrak.guiHeight - screenPos.y;
			}
			// In a perspective view, z <= 0 means the point is behind the camera and its
			// projection is meaningless.
			if (!Zigfrak.game.mainCamera.orthographic && screenPos.z <= 0f)
			{
				continue;
			}
			if (!box.Contains(screenPos))
			{
				continue;
			}
			if (td.isProjectile)
			{
				activeProjectiles.Add(td.transform);
			}
			found.Add(td);
			Reputation targetRep = ta.ReputationForFaction(playerTA.faction);
			if (targetRep < lowestRep)
			{
				lowestRep = targetRep;
			}
			if (Options.requireTargetLock && !Zigfrak.game.mainCamera.orthographic)
			{
				// Lock starts automatically only if several conditions hold. There must be no
				// current target, the unit must be Hated, at least 8 s must have passed since the
				// last cancel, and there must be line of sight. Otherwise the player's existing
				// combat target keeps the lock going while it is visible.
				if (!playerTA.combatTarget && !playerTA.target && targetRep == Reputation.Hated && Time.time > Cancel.cancelTime + 8f
					&& (td.skipLineOfSightCheck || Guidance.HaveLineOfSight(Zigfrak.playerDelegate.transform, ta.transform, null)))
				{
					if (Options.autotarget)
					{
						playerTA.SetTarget(ta.transform);
					}
					locking = true;
				}
				else if (ta.transform == playerTA.combatTarget
					&& (td.skipLineOfSightCheck || Guidance.HaveLineOfSight(Zigfrak.playerDelegate.transform, ta.transform, null)))
				{
					locking = true;
				}
				if (playerTA.combatTarget == ta.transform && td.isProjectile)
				{
					lockStep = requireTargetLockTime;
				}
			}
		}
		if (Options.requireTargetLock && !Zigfrak.game.mainCamera.orthographic)
		{
			// A disabled player ship drops any lock at once, with the lost sound played only if
			// something was locked.
			if (Zigfrak.playerDelegate.td.IsUnitDisabled())
			{
				targetLockTimer = 0f;
				playerTA.lockStatus = LockStatus.None;
				if (targetLockTarget != null)
				{
					Zigfrak.PlayClip(Zigfrak.game.lockLostSound);
					targetLockTarget = null;
				}
			}
			else if (locking)
			{
				// On the same target, the timer climbs 0 → 0.25 → 0.5 → 0.75. Clamp returns
				// exactly 0.75, so the equality test fires on the third tick, plays the acquired
				// sound once and flips the status to Acquired.
				if (targetLockTarget == playerTA.combatTarget)
				{
					targetLockTimer = Mathf.Clamp(targetLockTimer + lockStep, 0f, requireTargetLockTime);
					if (playerTA.lockStatus == LockStatus.Acquiring)
					{
						if (targetLockTimer == requireTargetLockTime)
						{
							Zigfrak.PlayClip(Zigfrak.game.lockAcquiredSound);
							playerTA.lockStatus = LockStatus.Acquired;
						}
						else
						{
							Zigfrak.PlayClip(Zigfrak.game.lockAcquiringSound);
						}
					}
				}
				else
				{
					Zigfrak.PlayClip(Zigfrak.game.lockAcquiringSound);
					// A new or changed combat target restarts the lock from zero in the Acquiring
					// state.
					targetLockTarget = playerTA.combatTarget;
					targetLockTimer = 0f;
					playerTA.lockStatus = LockStatus.Acquiring;
				}
			}
			else if (targetLockTarget && targetLockTarget == playerTA.combatTarget && targetLockTarget.gameObject.activeInHierarchy && targetLockTimer > tickTime)
			{
				// If the target is momentarily not lockable but still the active combat target,
				// the timer decays by only 0.25 * 0.125 = 0.03125 per tick. The status is left as
				// it was.
				targetLockTimer = Mathf.Clamp(targetLockTimer - tickTime * 0.125f, 0f, requireTargetLockTime);
			}
			else
			{
				// Any other case drops the lock completely. The lost sound plays only if the old
				// target still exists and is active.
				targetLockTimer = 0f;
				if (playerTA.lockStatus != LockStatus.None)
				{
					if (targetLockTarget && targetLockTarget.gameObject.activeInHierarchy)
					{
						Zigfrak.PlayClip(Zigfrak.game.lockLostSound);
					}
					playerTA.lockStatus = LockStatus.None;
				}
				if (targetLockTarget != null)
				{
					targetLockTarget = null;
				}
			}
		}
		else
		{
			// Without the lock requirement, weapons are always treated as locked.
			playerTA.lockStatus = LockStatus.Acquired;
		}
		if (found.Count == 0)
		{
			targets = found.ToArray();
		}
		else
		{
			List<TakeDamage> sameRep = new List<TakeDamage>();
			foreach (TakeDamage candidate in found)
			{
				// Units without a TargetAcquire count as Neutral here, whatever rank they had
				// during the sweep.
				Reputation candidateRep = !candidate.ta ? Reputation.Neutral : candidate.ta.ReputationForFaction(playerTA.faction);
				if (candidateRep == lowestRep)
				{
					sameRep.Add(candidate);
				}
			}
			if (playerTA.target != null)
			{
				TargetAcquire targetTA = playerTA.GetTargetTA();
				if (targetTA != null)
				{
					// IndexOf gives -1 when the player's current target is not among the
					// same-reputation units.
					playerTA.targetIndex = sameRep.IndexOf(targetTA.GetTakeDamage());
				}
			}
			targets = sameRep.ToArray();
			rep = lowestRep;
		}
	}

	public virtual void Main()
	{
	}
}
