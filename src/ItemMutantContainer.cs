/*
 * Keeps one instance across scene loads: the first to wake becomes current, and any later copy
 * destroys itself.
 */
using UnityEngine;

[System.Serializable]
public class ItemMutantContainer : MonoBehaviour {

	[System.NonSerialized]
	public static ItemMutantContainer current;
	
	#region Awake
	public void Awake() {
		if(current) {
			Destroy(gameObject);
			return;
		}

		current = this;
		DontDestroyOnLoad(gameObject);
		DontDestroyOnLoad(this);			
	}
	#endregion
}
