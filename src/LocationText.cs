/*
 * Shows a fading, shadowed location caption near the bottom of the GUI, kept to one instance
 * through the static current field. While alive it turns highlighting off unless a cut scene runs.
 * After fadeTime or on Escape it destroys itself, first restoring highlighting and flashing the
 * fader black unless a cut scene or cinema camera is active.
 */
using UnityEngine;

[System.Serializable]
public  class LocationText : MonoBehaviour {
	public string text		= string.Empty;
	private float startTime;
	private float endTime;

	public string style 	= "Location";
	public Color color 		= Color.white;
	private GUISkin mySkin; // incase the LT is dropped in another scene

	public float fadeTime	= 3.0f;
	
	[System.NonSerialized]
	public static LocationText current;

	public void Awake () {
		
		if(current != null) {
			Destroy(this.gameObject);
			return;
		}
		current 		= this;
		
		startTime 		= Time.time;
		endTime 		= startTime + fadeTime;
		if (mySkin == null)
			mySkin = Zigfrak.game.nameplateSkin;
	}
	
	public void Update () {
		if (Time.time > endTime || Input.GetKeyDown(KeyCode.Escape)) {
			if (!CutScene.current && Zigfrak.game.cameraController.cameraMode != CameraMode.Cinema) {
				Zigfrak.SetHighlight(true);
				if (Fader.current != null) Fader.current.FlashColor(Color.black);
			}
			Destroy(this.gameObject);
		}
		else if (!CutScene.current) Zigfrak.SetHighlight(false);
	}

	public void OnGUI () {
		
		GUI.depth = -10000;
		Zigfrak.UpdateGUIMatrix();
		
		if (mySkin) GUI.skin = mySkin;
		
		float alpha;
		// Alpha moves at 3 per second: with fadeTime 3 it reaches 1 at 0.33 s, holds, then falls
		// to 0 over the last 0.33 s.
		if (Time.time >= startTime + fadeTime * .5f)	alpha = Mathf.Clamp01((endTime-Time.time)*3);
		else 											alpha = Mathf.Clamp01((Time.time-startTime)*3);
		
		GUI.color = Color.black;
		Color col = GUI.color;
		col.a = alpha;
		GUI.color = col;
		GUI.Label(new Rect(3,Zigfrak.guiHeight-147,Zigfrak.guiWidth, 100),text, style);
		
		GUI.color = color;
		col = GUI.color;
		col.a = alpha;
		GUI.color = col;
		GUI.Label(new Rect(0,Zigfrak.guiHeight-150,Zigfrak.guiWidth, 100), text, style);
		
		GUI.color = Color.white;
	}
}
