/*
 * Loads a galaxy scene additively and attaches its root object under the single loader instance.
 * One galaxy also pulls in six extra scenes while a loading bar reports progress.
 */
using UnityEngine;
using System.Collections;

[System.Serializable]
public class GalaxyLoader : MonoBehaviour
{
	[System.NonSerialized]
	public static GalaxyLoader current;
	[System.NonSerialized]
	public static GameObject galaxyInstance;
	private string basePrefabPath = "_Galaxy Prefabs/";
	public void Awake()
	{
		// LoadGalaxy is static and parents the loaded root to current's transform, so an instance
		// must have run Awake before the coroutine starts.
		current = this;
	}
	
	public static IEnumerator LoadGalaxy(string galaxy)
	{
		AsyncOperation async = Application.LoadLevelAdditiveAsync(galaxy);
		yield return async;

		// GameObject.Find returns null when the loaded scene has no object named exactly like the
		// galaxy, and the next line would then throw.
		galaxyInstance = GameObject.Find(galaxy);
		galaxyInstance.transform.parent = current.transform;

		// For Nautilus the status text steps from 15% to 90% in 15-point steps, one before each of
		// six letter-range scenes; yield return null lets a frame pass so the new text can show
		// before that load begins.
		if (galaxy == "Nautilus")
		{
			PlaceboLoadingBar.statusText = "Loading Map: " + galaxy + ": 15%";
			yield return null;
			async = Application.LoadLevelAdditiveAsync(galaxy + "_A_D");
			yield return async;

			PlaceboLoadingBar.statusText = "Loading Map: " + galaxy + ": 30%";
			yield return null;
			async = Application.LoadLevelAdditiveAsync(galaxy + "_E_H");
			yield return async;

			PlaceboLoadingBar.statusText = "Loading Map: " + galaxy + ": 45%";
			yield return null;
			async = Application.LoadLevelAdditiveAsync(galaxy + "_I_L");
			yield return async;

			PlaceboLoadingBar.statusText = "Loading Map: " + galaxy + ": 60%";
			yield return null;
			async = Application.LoadLevelAdditiveAsync(galaxy + "_M_P");
			yield return async;

			PlaceboLoadingBar.statusText = "Loading Map: " + galaxy + ": 75%";
			yield return null;
			async = Application.LoadLevelAdditiveAsync(galaxy + "_Q_T");
			yield return async;

			PlaceboLoadingBar.statusText = "Loading Map: " + galaxy + ": 90%";
			yield return null;
			async = Application.LoadLevelAdditiveAsync(galaxy + "_U_Z");
			yield return async;
		}
		
		yield return null;
	}
	
	public void Main() {}
}
