using System;
using System.Collections;
using UnityEngine;

[Serializable]
public class MissionTimer : MonoBehaviour
{
	/// <summary>
	/// Compared with Time.time, so the value is game time, which stops while timeScale is 0.
	/// </summary>
	public float expires; // timer expires at this game time. Zero - no expiration.
	public MissionState expireWithState; // missionState to push onto mission at expiration.
	private Mission mission; // the Mission that receives 'expireWithState'.

	public MissionTimer()
	{
		expireWithState = MissionState.Failed;
	}

	public virtual void Awake()
	{
		mission = (Mission) GetComponent(typeof(Mission));
	}

	public virtual void OnEnable()
	{
		StartCoroutine(SlowUpdate());
	}

	IEnumerator SlowUpdate()
	{
		while (true)
		{
			yield return new WaitForSeconds(1);
			_SlowUpdate();
		}
	}

	void _SlowUpdate()
	{
		// Zero turns the timer off but keeps it polling once a second.
		if (expires == 0)
			return;

		// If mission failed, scrap this timer
		if (mission.missionState == MissionState.Failed)
		{
			// Destroy(this) removes only this component, not the mission.
			Destroy(this);
			return;
		}

		// Point at which timer expires when > is satisfied.
		if (Time.time > expires)
		{
			mission.missionState = expireWithState;		// Set mission state so it fails or completes

			if (expireWithState == MissionState.Failed)
				Zigfrak.Throw(ZigEvent.FailedMission, mission.gameObject, null);
			else if (expireWithState == MissionState.Completed)
			{
				Zigfrak.Throw(ZigEvent.CompletedMissionObjectives, mission.gameObject, null);
				mission.progressString = mission.completionHint;
				// Auto-complete hands in right away, which can still fail if the rewards do not
				// fit.
				if (mission.autocomplete)
					MissionEndpoint.HandinMission(mission);
				else
					InventoryUI.SetInspectMission(mission);		// Notifies of mission state
			}

			// The timer fires only once.
			Destroy(this);	// Timer is done counting down, so stop the countdown itself, and stop counting in general.
		}
	}

	public virtual void Main()
	{
	}
}
