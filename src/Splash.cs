/*
 * Shows one randomly picked loading line, waits delay seconds, then loads the "Master Menu" scene
 * asynchronously and resumes once loading has finished.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityScript.Lang;

[Serializable]
public class Splash : MonoBehaviour
{
	public float delay;

	public GUIText gooeyText;

	public string[] lines;

	public Splash()
	{
		delay = 0.5f;
		lines = new string[5]
		{
			"Loading Torpedo Tubes...",
			"Based on a True Story...",
			"Welcome to the BBQ...",
			"Careful what you ask for...",
			"Let's get this shitshow started..."
		};
	}

	public virtual IEnumerator Start()
	{
		// The integer Random.Range excludes its upper bound, so the index runs from 0 to Length −
		// 1.
		gooeyText.text = lines[UnityEngine.Random.Range(0, lines.Length)];
		yield return new WaitForSeconds(delay);
		yield return Application.LoadLevelAsync("Master Menu");
	}
}
