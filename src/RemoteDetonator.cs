/*
 * On its first Update, arms every Timebomb whose filterName matches this one, searching the
 * children of colliders within maxDistance on the main camera's culling layers, reports the result
 * on the subtitle console, then destroys its own GameObject, so it acts only once.
 */
using UnityEngine;

[System.Serializable]
public class RemoteDetonator : MonoBehaviour
{
	public string filterName = string.Empty;
	public int maxDistance = 25000;
	public string message;
	
	public virtual void Update()
	{
		Collider[] cols = Physics.OverlapSphere(transform.position, (float)maxDistance, Zigfrak.game.mainCamera.cullingMask);
		int armed = 0;
		string lastName = null;
		for (int col = 0, num = cols.Length ; col < num ; col++) {
			if (!cols[col]) continue;
			foreach (Timebomb tb in cols[col].GetComponentsInChildren(typeof(Timebomb))) {
				if (!tb) continue;
				if (tb.filterName != filterName) continue;
				// Bombs that were already armed still count toward armed, so the report covers all
				// matching bombs in range.
				if (!tb.isArmed) tb.isArmed = true;
				armed++;
				lastName = tb.name;
			}
		}
		if (armed == 1) SubtitleConsole.Write("Activated " + lastName, Zigfrak.game.orange);
		else if (armed > 1) SubtitleConsole.Write("Activated " + armed + " remote bombs", Zigfrak.game.orange);
		else SubtitleConsole.Write("No remote bombs in range (" + TargetAcquireUI.ShortNumber(maxDistance) + ")", Zigfrak.game.red);
		if (armed != 0 && ! string.IsNullOrEmpty(message) && message != string.Empty)
		SubtitleConsole.Write(message, Zigfrak.game.red);
		Destroy(gameObject);
	}
}
