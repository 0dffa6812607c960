/*
 * Draws a yaw strip along the top of the GUI and a pitch strip down its right edge, with one
 * colored marker pair per tracked transform. LateUpdate turns this object's rotation into texture
 * offsets and picks normal or inverted textures, and OnGUI draws with those cached values on
 * repaint events only. Other code fills the static dictionaries, and OnGUI looks up every
 * hPositions key in vPositions and colors.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class ZigCompass : MonoBehaviour
{
	public Texture2D horizontalTexture;
	public Texture2D horizontalTextureInverted;
	public Texture2D verticalTexture;
	public Texture2D verticalTextureInverted;
	public Texture2D upArrow;
	public Texture2D sideArrow;
	public Texture2D horizontalMarker;
	public Texture2D verticalMarker;

	/// <summary>
	/// Shared by every instance and keyed by marker transform; positions are in degrees, scaled
	/// against 360 when drawn.
	/// </summary>
	[NonSerialized]
	public static Dictionary<Transform, float> hPositions = new Dictionary<Transform, float>();
	[NonSerialized]
	public static Dictionary<Transform, float> vPositions = new Dictionary<Transform, float>();
	[NonSerialized]
	public static Dictionary<Transform, Color> colors = new Dictionary<Transform, Color>();

	private Texture2D htex;
	private Texture2D vtex;
	private Transform _transform;

	private float hOffset;
	private float vOffset;
	private float full;
	private float semi;
	private float quarter;
	private int hwidth;
	private int hhalf;
	private int hheight;
	private int vwidth;
	private int vhalf;
	private int vheight;
	
	private int screenHalfWidth;
	private int screenHalfHeight;
	private int screenWidth;
	
	private Transform fakeTransform;
	private float yRot;
	private float xRot;

	public ZigCompass()
	{
		this.full = 360f;
		this.semi = 180f;
		this.quarter = 90f;
		this.hwidth = 512;
		this.hhalf = (this.hwidth / 2);
		this.hheight = 16;
		this.vwidth = 16;
		this.vhalf = 256;
		this.vheight = 512;
	}

	public virtual void Awake() { _transform = this.transform; }

	public virtual void LateUpdate()
	{
		if (!Options.showHeading) return;
		
		screenWidth = Zigfrak.guiWidth;
		screenHalfWidth = (int) (screenWidth * 0.5f);
		screenHalfHeight = (int) (Zigfrak.guiHeight * 0.5f);
		
		yRot = _transform.rotation.eulerAngles.y % full;
		// Yaw as a fraction of a turn, used as the horizontal UV offset: 90 degrees gives 0.25.
		hOffset = yRot / full;
		
		Vector3 v = _transform.rotation * Vector3.forward;
		// Pitch in degrees from the forward vector's y and z; Atan2 ranges from -180 to 180, so
		// the offset can be negative.
		float r = Mathf.Atan2(v.y, v.z);
		xRot = (r * 57.29578f) % full;
		vOffset = xRot / full;
		
		// When the object is upside down, the offset becomes 360 minus the fraction and the
		// inverted strip is drawn.
		if (!(_transform.up.y >= 0))
		{
			hOffset = full - hOffset;
			htex = this.horizontalTextureInverted;
		}
		else htex = this.horizontalTexture;
		
		if (!(_transform.right.x <= 0))
		{
			vOffset = full - vOffset;
			vtex = this.verticalTextureInverted;
		}
		else vtex = this.verticalTexture;
	}

	public virtual void OnGUI()
	{
		// Drawing only on repaint keeps the textures from being drawn again for layout and input
		// events.
		if (!Event.current.type.Equals(EventType.Repaint)) return;
		
		if (!Options.showHeading) return;
		if (InventoryUI.captureShip) return;
		if (!Zigfrak.player) return;
		if (Zigfrak.hideGUI) return;
		if (LocationText.current) return;
		if (PositionManager.current.showMap) return;
		if (PositionManager.current.IsJumping()) return;
		if (Zigfrak.playerDock.dockingState != DockingState.None) return;
		if (Time.timeScale == 0) return;
		
		Zigfrak.UpdateGUIMatrix();

		// up arrow
		GUI.DrawTexture(new Rect(screenHalfWidth - 4, 20, 8, 16), upArrow);

		// horizontal compass
		Graphics.DrawTexture(new Rect(screenHalfWidth - hhalf, 4, hwidth, hheight), htex, new Rect(hOffset, 0, 1, 1), 0, 0, 0, 0);

		// side up
		GUI.DrawTexture(new Rect(screenWidth - 36, screenHalfHeight - 4, 16, 8), sideArrow);

		// vertical compass
		Graphics.DrawTexture(new Rect(screenWidth - 20, screenHalfHeight - vhalf, vwidth, vheight), vtex, new Rect(0, vOffset, 1, 1), 0, 0, 0, 0);

		foreach (Transform marker in hPositions.Keys)
		{
			GUI.color = colors[marker];

			Color color = GUI.color;
			color.a = 0.5f;
			GUI.color = color;

			// Marker x within the strip: a heading of 90 gives 90 / 360 * 512 = 128, or 384 when
			// upside down.
			int px = (int) ((hPositions[marker] / full) * hwidth);
			if (!(_transform.up.y >= 0)) px = hwidth - px;
			// HORIZONTAL
			GUI.DrawTexture(new Rect((screenHalfWidth - (hhalf + 4)) + px, 4, 8, 16), horizontalMarker);
			
			int py = (int) ((vPositions[marker] / full) * vheight);
			if (!(_transform.right.x <= 0)) py = vheight - py;
			// SIDE
			GUI.DrawTexture(new Rect(screenWidth - 20, (screenHalfHeight - (vhalf + 4)) + py, 16, 8), verticalMarker);
			
			// Reset so the tint does not carry into later GUI drawing.
			GUI.color = Color.white;
		}
	}
}
