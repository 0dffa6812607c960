/*
 * Steps the zoom one way: the galaxy map's zoomLevel when the map is shown, otherwise the camera
 * controller's sizeFactor. Update also lets the scroll wheel trigger it while the map is open.
 */
using UnityEngine;

public class Zoom : MonoBehaviour {

    public ZoomDirection direction;
    private float nextInput = 0.0f;
    
    public void Update () {
        if (Time.timeScale == 0) return;
        if (Time.time < nextInput) return;
        if (!PositionManager.current.showMap) return;
        float wheel = Input.GetAxis("Mouse Scrollwheel");
        if (wheel == 0) return;
        // Wheel input is throttled to one step per 0.25 s. Each instance checks the sign, so
        // scrolling down zooms out and scrolling up zooms in.
        nextInput = Time.time + 0.25f;
        if ((wheel < 0 && direction == ZoomDirection.Out) || (wheel > 0 && direction == ZoomDirection.In)) OnKeypress();
    }

    public void OnKeypress () {
        if (Time.timeScale == 0) return;
        var pm = PositionManager.current;
        var cc = Zigfrak.game.cameraController;
        switch (direction) {
            case ZoomDirection.In:
                if (pm.showMap) {
                    // Map zoom stays between 0 and orthoSizes.Length-1. Off the map, sizeFactor is
                    // clamped to 0–4, and In lowers it.
                    if (pm.zoomLevel < PositionManager.orthoSizes.Length - 1) {
                        pm.zoomLevel++;
                        pm.SaveStartVars();
                    }
                } else cc.sizeFactor = Mathf.Clamp(cc.sizeFactor - 1, 0f, 4f);
                break;

            case ZoomDirection.Out:
                if (pm.showMap) {
                    if (pm.zoomLevel > 0) {
                        pm.zoomLevel--;
                        pm.SaveStartVars();
                    }
                } else cc.sizeFactor = Mathf.Clamp(cc.sizeFactor + 1, 0f, 4f);
                break;
        }
        if (pm.showMap) {
            // Levels 0 to 3 tilt the map camera's parent to -15 degrees on x; level 4 and up looks
            // straight.
            if (pm.zoomLevel < 4) {
                var eulers = new Vector3(-15, 0, 0);
                var quat = pm.galaxyMapCamera.parent.rotation;
                quat.eulerAngles = eulers;
                pm.galaxyMapCamera.parent.rotation = quat;
            } else {
                var eulers = new Vector3(0, 0, 0);
                var quat = pm.galaxyMapCamera.parent.rotation;
                quat.eulerAngles = eulers;
                pm.galaxyMapCamera.parent.rotation = quat;
            }
        }
    }

}
