/*
 * Keeps this object on a game camera picked by whichCamera. OnEnable resolves the target
 * transform, and Update retries that until one exists. Each frame, if this object has a Camera, it
 * copies the main camera's field of view and viewport. It then either parents itself to the target
 * at zero local offset or copies the target's world position, and in both cases also the rotation
 * unless positionOnly is set.
 */
using System;
using UnityEngine;

[Serializable]
public class StickToCamera : MonoBehaviour
{
	public Cameras whichCamera;

	/// <summary>
	/// Only used with Cameras.Player: picks the camera controller instead of the main camera.
	/// </summary>
	public bool stickToController;

	/// <summary>
	/// When set, the object is re-parented to the target every frame rather than copying its pose.
	/// </summary>
	public bool reparent;

	public bool positionOnly;

	private Transform myTransform;

	public StickToCamera()
	{
		whichCamera = Cameras.Player;
		stickToController = true;
	}

	public virtual void OnEnable()
	{
		// With no game present myTransform stays unset, and Update tries again until it is set.
		if (!Zigfrak.game)
		{
			return;
		}
		// A camera value not listed here leaves myTransform as it was.
		switch (whichCamera)
		{
		case Cameras.Galaxy:
			myTransform = Zigfrak.game.galaxyCamera.transform;
			break;
		case Cameras.System:
			myTransform = Zigfrak.game.systemCamera.transform;
			break;
		case Cameras.Transition:
			myTransform = Zigfrak.game.transitionCamera.transform;
			break;
		case Cameras.Player:
			if (stickToController)
			{
				myTransform = Zigfrak.game.cameraController.transform;
			}
			else
			{
				myTransform = Zigfrak.game.mainCamera.transform;
			}
			break;
		}
	}

	public virtual void Update()
	{
		if (!myTransform)
		{
			OnEnable();
			if (!myTransform)
			{
				return;
			}
		}
		if ((bool)transform.GetComponent<Camera>())
		{
			transform.GetComponent<Camera>().fieldOfView = Zigfrak.game.mainCamera.fieldOfView;
			transform.GetComponent<Camera>().rect = Zigfrak.game.mainCamera.rect;
		}
		if (reparent)
		{
			// Local position, and local rotation unless positionOnly, are reset every frame, so
			// any offset set elsewhere is overwritten.
			transform.parent = myTransform;
			transform.localPosition = Vector3.zero;
			if (!positionOnly)
			{
				transform.localRotation = Quaternion.identity;
			}
		}
		else
		{
			transform.position = myTransform.position;
			if (!positionOnly)
			{
				transform.rotation = myTransform.rotation;
			}
		}
	}
}
