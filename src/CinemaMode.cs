/*
 * Toggles between the player camera and cinema camera, hiding the player object in cinema mode and
 * showing it again on return; both directions resume the game.
 */
using UnityEngine;

[System.Serializable]
public class CinemaMode : MonoBehaviour {
	bool on;
	
	public virtual void OnKeypress () {
		CameraModeToggler toggler = CameraModeToggler.current;
		CameraController cameraController = Zigfrak.game.cameraController;
		if (cameraController.cameraMode == CameraMode.Player) {
			cameraController.SetTarget(null);
			toggler.SetToCinema();
			Zigfrak.player.gameObject.SetActive(false);
			Zigfrak.ResumeGame();
			on = true;
		}
		else {
			Zigfrak.player.gameObject.SetActive(true);
			toggler.SetToPlayer();
			Zigfrak.ResumeGame();
			on = false;
		}
	}
	
	/// <summary>
	/// While cinema mode is on, Escape also leaves it.
	/// </summary>
	public virtual void LateUpdate () {
		if (!on) return;
		if (Input.GetKeyDown(KeyCode.Escape)) OnKeypress();
	}
}
