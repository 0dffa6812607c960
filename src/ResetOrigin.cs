/*
 * Keeps `PositionManager.origin` at this object's position, refreshed by a coroutine started on
 * enable that waits ten times the last frame's duration between updates.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using System;
using UnityEngine.UI;
using UnityScript.Lang;

[Serializable]
public class ResetOrigin : MonoBehaviour
{
    public virtual void OnEnable()
    {
		StartCoroutine(SlowUpdate());
	}

	private IEnumerator SlowUpdate()
	{
		while(true)
		{
			PositionManager.origin = transform.position;

			yield return new WaitForSeconds(Time.deltaTime * 10);
		}
	}
}
