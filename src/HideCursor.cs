/*
 * Each frame decides whether the mouse cursor is hidden, using the first rule that matches, and
 * publishes the result in a static flag.
 */
using UnityEngine;

[System.Serializable]
public class HideCursor : MonoBehaviour
{
	[System.NonSerialized]
	public static bool hideCursor;
	
	public void Update()
	{
		// Order matters here: having no game, docking, a paused game or the open map force the
		// cursor visible before jumping, dragging, mouse steering, the cinema camera, location
		// text or a locked cursor can hide it.
		if (!Zigfrak.game)
			hideCursor = false;
		else if (Zigfrak.playerDock && (Zigfrak.playerDock.dockingState == DockingState.Docked || Zigfrak.playerDock.dockingState == DockingState.Confirming))
			hideCursor = false;
		else if (Time.timeScale == 0)
			hideCursor = false;
		else if (PositionManager.current.showMap)
			hideCursor = false;
		else if (PositionManager.current.IsJumping())
			hideCursor = true;
		else if (InventoryUI.isDragging)
			hideCursor = true;
		else if (CameraController.useMouseSteering)
			hideCursor = true;
		else if (Zigfrak.game.cameraController.cameraMode == CameraMode.Cinema)
			hideCursor = true;
		else if (LocationText.current)
			hideCursor = true;
		else if (Cursor.lockState == CursorLockMode.Locked)
			hideCursor = true;
		else
			hideCursor = false;
		
		Cursor.visible = !hideCursor;
	}
	
	public void Main() {}
}
