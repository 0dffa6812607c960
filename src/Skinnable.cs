/*
 * Lets the player restyle a unit: pick one of several textures for its first material and edit
 * three colours (main, highlight, reflection), kept in a keyed preference store. Start reads the
 * current colours from the renderer's materials, builds three solid swatch textures and then
 * applies any saved settings. Draw uses GUILayout, so it must run inside an OnGUI pass; it shows
 * one colour tab at a time and writes slider or random values into the pending colours newColor,
 * newColor2 and newColor3. Highlight and reflection changes go straight to the materials, while
 * Update fades the first material toward the pending main colour. SaveTextureToPrefs writes the
 * committed values under the same slot key that loading searches for.
 */
using System;
using UnityEngine;
using Boo.Lang.Runtime;
using UnityScript.Lang;

[Serializable]
public class Skinnable : MonoBehaviour
{
	/// <summary>
	/// Candidate textures for the first material's _MainTex; the Prev and Next buttons keep
	/// textureIndex within 0..Length-1.
	/// </summary>
	public Texture[] textures;
	public Color mainColor;
	public Color highlightColor;
	public Color reflectionColor;
	public int textureIndex;
	public int meshIndex;

	/// <summary>
	/// Shared by every instance; Start sets it to a 320x160 rect centred on Zigfrak.guiWidth, e.g.
	/// width 1024 gives x = 512 - 160 = 352.
	/// </summary>
	[NonSerialized]
	private static Rect skinRect;
	private int buttonHeight = 25;
	private Pulsate pulse;
	/// <summary>
	/// Per-renderer material copies: index 0 takes the texture, main and reflection colours, and
	/// indexes 1 and 2, when present, take the highlight as _TintColor.
	/// </summary>
	private Material[] mats;
	private Texture2D tex1;
	private Texture2D tex2;
	private Texture2D tex3;
	private int swatchWidth = 32;
	private int swatchHeight = 48;
	private MeshFilter filter;

	/// <summary>
	/// Pending colours set by the sliders or the randomiser; DrawSkinWindow commits each one when
	/// it differs from its committed colour.
	/// </summary>
	private Color newColor;
	private Color newColor2;
	private Color newColor3;

	/// <summary>
	/// Static, so the open tab stays the same when another unit's window is drawn.
	/// </summary>
	[NonSerialized]
	private static SkinnableColor skinnableColor = SkinnableColor.Main;

	public void Start()
	{
		skinRect = new Rect(Zigfrak.guiWidth * 0.5f - 160, 15, 320, 160);
		pulse = (Pulsate)transform.GetComponent(typeof(Pulsate));
		mats = GetComponent<Renderer>().materials;
		// Colours are read only when the first material has _Color; otherwise the serialized
		// values are kept.
		if (mats[0].HasProperty("_Color"))
		{
			mainColor = mats[0].color;
			if (mats.Length > 1)
			{
				// The highlight colour is read from the second material, and its alpha is
				// forced to 1 so it is fully opaque.
				highlightColor = mats[1].GetColor("_TintColor");
				highlightColor.a = 1;
			} 
		}

		if (mats[0].HasProperty("_ReflectColor")) reflectionColor = mats[0].GetColor("_ReflectColor");
		if (mats.Length > 2) mats[2].SetColor("_TintColor",highlightColor);

		tex1 = new Texture2D(swatchWidth,swatchHeight);
		tex2 = new Texture2D(swatchWidth,swatchHeight);
		tex3 = new Texture2D(swatchWidth,swatchHeight);
		// Seeding the pending colours keeps Update from fading the main colour toward a default
		// black before any edit.
		newColor = mainColor;
		newColor2 = highlightColor;
		newColor3 = reflectionColor;
		// Loading runs after seeding, so saved values replace both committed and pending colours,
		// and the swatches are painted afterwards to show them.
		LoadTextureFromPrefs();
		SetPixels(tex1,mainColor);
		SetPixels(tex2,highlightColor);
		SetPixels(tex3,reflectionColor);
	}

	/// <summary>
	/// Finds the slot whose "shipyard.i" value equals the CombatUnit's originalName, then reads
	/// settings under that prefix. Only the presence of textureIndex is checked; without it the
	/// method returns and the values from Start stay. Only r, g and b are stored, so alpha channels
	/// keep their current values.
	/// </summary>
	public void LoadTextureFromPrefs()
	{
		CombatUnit cu = GetComponent<CombatUnit>();
		string prefName = null;
		string str = null;
		// The scan covers slots 0 to 24 and the first match wins; e.g. a match at slot 3 gives
		// keys like "shipyard.3.mainColor.r".
		for (int i=0;i<25;i++)
		{
			str = "shipyard."+i;
			if (!GhettoPrefs.HasKey(str)) continue;
			str = GhettoPrefs.GetString(str);
			if (str!=cu.originalName) continue;
			prefName = "shipyard."+i;
			break;
		}
		str = prefName+".textureIndex";
		if (!GhettoPrefs.HasKey(str)) return;
		textureIndex = GhettoPrefs.GetInt(str);
		str = prefName+".mainColor.r";
		mainColor.r = GhettoPrefs.GetFloat(str);
		str = prefName+".mainColor.g";
		mainColor.g = GhettoPrefs.GetFloat(str);
		str = prefName+".mainColor.b";
		mainColor.b = GhettoPrefs.GetFloat(str);
		newColor = mainColor;
		str = prefName+".highlightColor.r";
		highlightColor.r = GhettoPrefs.GetFloat(str);
		str = prefName + ".highlightColor.g";
		highlightColor.g = GhettoPrefs.GetFloat(str);
		str = prefName+".highlightColor.b";
		highlightColor.b = GhettoPrefs.GetFloat(str);
		newColor2 = highlightColor;
		str = prefName+".reflectionColor.r";
		reflectionColor.r = GhettoPrefs.GetFloat(str);
		str = prefName+".reflectionColor.g";
		reflectionColor.g = GhettoPrefs.GetFloat(str);
		str = prefName+".reflectionColor.b";
		reflectionColor.b = GhettoPrefs.GetFloat(str);	
		newColor3 = reflectionColor;	
		str = prefName+".name";
		// The GameObject's name is replaced by the saved one.
		name = GhettoPrefs.GetString(str);

		mats[0].SetTexture("_MainTex",textures[textureIndex]);
		mats[0].SetColor("_Color",mainColor);
		if (mats.Length > 1) mats[1].SetColor("_TintColor",highlightColor);
		if (mats.Length > 2) mats[2].SetColor("_TintColor",highlightColor);
		// Mirrors DrawSkinWindow's highlight commit, handing the loaded highlight to Pulsate as
		// originalColor.
		var comp = GetComponent<Pulsate>();
		if (comp) comp.originalColor = newColor2;
	}

	/// <summary>
	/// Uses the same slot search and key layout as LoadTextureFromPrefs, and also resyncs the
	/// pending colours with the committed ones.
	/// </summary>
	public void SaveTextureToPrefs()
	{
		CombatUnit cu = GetComponent<CombatUnit>();
		string prefName = null;
		string str = null;
		for (int i=0;i<25;i++)
		{
			str = "shipyard."+i;
			if (!GhettoPrefs.HasKey(str)) continue;
			str = GhettoPrefs.GetString(str);
			if (str!=cu.originalName) continue;
			prefName = "shipyard."+i;
			break;
		}
		str = prefName+".textureIndex";
		GhettoPrefs.SetInt(str, textureIndex);
		str = prefName+".mainColor.r";
		GhettoPrefs.SetFloat(str,mainColor.r);
		str = prefName+".mainColor.g";
		GhettoPrefs.SetFloat(str,mainColor.g);
		str = prefName+".mainColor.b";
		GhettoPrefs.SetFloat(str,mainColor.b);
		newColor = mainColor;
		str = prefName+".highlightColor.r";
		GhettoPrefs.SetFloat(str,highlightColor.r);
		str = prefName + ".highlightColor.g";
		GhettoPrefs.SetFloat(str,highlightColor.g);
		str = prefName+".highlightColor.b";
		GhettoPrefs.SetFloat(str,highlightColor.b);		
		newColor2 = highlightColor;
		str = prefName+".reflectionColor.r";
		GhettoPrefs.SetFloat(str,reflectionColor.r);
		str = prefName+".reflectionColor.g";
		GhettoPrefs.SetFloat(str,reflectionColor.g);
		str = prefName+".reflectionColor.b";
		GhettoPrefs.SetFloat(str,reflectionColor.b);
		newColor3 = reflectionColor;		
		str = prefName+".name";
		GhettoPrefs.SetString(str,name);

	}
		
	public void Draw()
	{
		if (textures == null) return;
		if (mats == null) return;
		DrawSkinWindow();		
	}
	
	/// <summary>
	/// The player's own transform is skipped, and the first material must exist before any material
	/// is touched.
	/// </summary>
	public void Update()
	{
		if (transform == Zigfrak.player) return;
		if (mats == null) return;
		if (mats.Length==0) return;
		if (!mats[0]) return;

		if (mats != null && mats.Length > 2)
		{
			// Fractional part of the time, e.g. 12.75 s gives 0.75, so _Offset ramps from 0 to 1
			// each second and wraps.
			float tt = Time.time - Mathf.Floor(Time.time);
			mats[2].SetFloat("_Offset",tt);
		}
		// With t = deltaTime * 3 the colour moves about 5% of the gap per frame at 60 fps, an
		// eased fade.
		if (mats != null && mats.Length > 0 && mats[0].HasProperty("_Color")) mats[0].color = Color.Lerp(mats[0].color,newColor,Time.deltaTime*3);
	}
	
	/// <summary>
	/// Fills every pixel with one colour; Apply is needed afterwards for SetPixel changes to reach
	/// the GPU texture.
	/// </summary>
	public void SetPixels(Texture2D tex, Color color)
	{
		for (int i=0;i<swatchWidth;i++)
		{
			for (int j=0;j<swatchHeight;j++) tex.SetPixel(i,j,color);
		}
		tex.Apply();
	}

	public void DrawSkinWindow()
	{
		if (mats == null || mats.Length == 0) return;
		if (textures == null || textures.Length == 0) return;
		if (!mats[0]) return;
		if (!textures[0]) return;
		
		var numTex = textures.Length;	
		GUILayout.Space(4);
		GUILayout.BeginHorizontal();
		GUILayout.Space(4);
		GUILayout.Label("Select Texture:","Header",GUILayout.Height(32));
		GUILayout.FlexibleSpace();
		if (GUILayout.Button("Prev",GUILayout.Width(48),GUILayout.Height(buttonHeight)))
		{
			textureIndex--;
			// Wraps backwards, e.g. index 0 with 5 textures becomes -1 + 5 = 4.
			if (textureIndex < 0) textureIndex += numTex;
			mats[0].SetTexture("_MainTex",textures[textureIndex]);
		}
		if (GUILayout.Button("Next",GUILayout.Width(48),GUILayout.Height(buttonHeight)))
		{
			// Wraps forwards, e.g. 4 becomes 5 % 5 = 0.
			textureIndex = (textureIndex +1 ) % numTex;
			mats[0].SetTexture("_MainTex",textures[textureIndex]);
		}
		GUILayout.Space(4);
		var randomTex = false;
		if (GUILayout.Button("Random",GUILayout.Width(64),GUILayout.Height(buttonHeight)))
		{
			// Scales Random.value by the texture count and truncates, e.g. 0.62 * 5 gives 3;
			// randomTex also makes all three colours randomise below in this same pass.
			textureIndex = (int)(UnityEngine.Random.value * numTex);
			mats[0].SetTexture("_MainTex",textures[textureIndex]);		
			randomTex = true;
		}
		GUILayout.EndHorizontal();
		
		GUILayout.Space(4);
		GUILayout.BeginHorizontal();
		GUILayout.Space(4);
		
		float a;
		Color c;
		// The tabs that are not selected are drawn at alpha 0.625, and GUI alpha is set back to 1
		// after each button.
		if (skinnableColor != SkinnableColor.Main)
		{
			a = 0.625f;
			c = GUI.color;
			c.a = a;
			GUI.color = c;
		}
		
		if (GUILayout.Button("Main Color","Header",GUILayout.Height(32))) skinnableColor = SkinnableColor.Main;
		GUILayout.Space(4);

		a = 1;
		c = GUI.color;
		c.a = a;
		GUI.color = c;
		if (skinnableColor != SkinnableColor.Reflection)
		{
			a = 0.625f;
			c = GUI.color;
			c.a = a;
			GUI.color = c;
		}

		if (GUILayout.Button("Reflection","Header",GUILayout.Height(32))) skinnableColor = SkinnableColor.Reflection;
		
		a = 1;
		c = GUI.color;
		c.a = a;
		GUI.color = c;
		
		GUILayout.Space(4);
		if (skinnableColor != SkinnableColor.Highlight)
		{
			a = 0.625f;
			c = GUI.color;
			c.a = a;
			GUI.color = c;
		}
		
		if (GUILayout.Button("Highlight","Header",GUILayout.Height(32))) skinnableColor = SkinnableColor.Highlight;

		a = 1;
		c = GUI.color;
		c.a = a;
		GUI.color = c;
		
		GUILayout.EndHorizontal();	
		
		if (skinnableColor == SkinnableColor.Main)
		{
			GUILayout.BeginHorizontal ();
			GUILayout.BeginVertical();
			GUILayout.BeginHorizontal();
			GUILayout.Label("C","OptionLabel",GUILayout.Width(32));
			// Each scrollbar starts from the committed colour, so the slider shows what is applied
			// and its result lands in the pending colour.
			newColor.r = GUILayout.HorizontalScrollbar(mainColor.r,0,0,1);
			GUILayout.Label("R","OptionValue",GUILayout.Width(32));
			GUILayout.EndHorizontal();
			GUILayout.BeginHorizontal();
			GUILayout.Label("M","OptionLabel",GUILayout.Width(32));
			newColor.g = GUILayout.HorizontalScrollbar(mainColor.g,0,0,1);
			GUILayout.Label("G","OptionValue",GUILayout.Width(32));
			GUILayout.EndHorizontal();
			GUILayout.BeginHorizontal();
			GUILayout.Label("Y","OptionLabel",GUILayout.Width(32));
			newColor.b = GUILayout.HorizontalScrollbar(mainColor.b,0,0,1);
			GUILayout.Label("B","OptionValue",GUILayout.Width(32));
			GUILayout.EndHorizontal();
			GUILayout.EndVertical();
			GUILayout.Label(tex1,GUILayout.Width(swatchWidth));
			GUILayout.Space(4);
			GUILayout.EndHorizontal();
		}
		if (randomTex)
		{
			// Random main components fall between 0.33 and 0.66 (mid tones), while highlight and
			// reflection use the full 0..1.
			newColor.r = UnityEngine.Random.value*0.33f+0.33f;
			newColor.g = UnityEngine.Random.value*0.33f+0.33f;
			newColor.b = UnityEngine.Random.value*0.33f+0.33f;
		}
		// The committed main colour gets alpha 0.5 and its swatch is repainted; the material
		// itself follows through Update's fade.
		if (newColor != mainColor)
		{
			mainColor = newColor;
			mainColor.a = 0.5f;
			SetPixels(tex1,mainColor);
		}
		
		if (skinnableColor == SkinnableColor.Highlight)
		{
			GUILayout.BeginHorizontal ();
			GUILayout.BeginVertical();
			GUILayout.BeginHorizontal();
			GUILayout.Label("C","OptionLabel",GUILayout.Width(32));
			// With a thumb size of 0.25 over 0..1, the highlight components can reach at most
			// 0.75.
			newColor2.r = GUILayout.HorizontalScrollbar(highlightColor.r,0,0.25f,1);
			GUILayout.Label("R","OptionValue",GUILayout.Width(32));
			GUILayout.EndHorizontal();
			GUILayout.BeginHorizontal();
			GUILayout.Label("M","OptionLabel",GUILayout.Width(32));
			newColor2.g = GUILayout.HorizontalScrollbar(highlightColor.g,0,0.25f,1);
			GUILayout.Label("G","OptionValue",GUILayout.Width(32));
			GUILayout.EndHorizontal();
			GUILayout.BeginHorizontal();
			GUILayout.Label("Y","OptionLabel",GUILayout.Width(32));
			newColor2.b = GUILayout.HorizontalScrollbar(highlightColor.b,0,0.25f,1);
			GUILayout.Label("B","OptionValue",GUILayout.Width(32));
			GUILayout.EndHorizontal();
			GUILayout.EndVertical();
			GUILayout.Label(tex2,GUILayout.Width(swatchWidth));
			GUILayout.Space(4);
			GUILayout.EndHorizontal();
		}
		if (randomTex)
		{
			newColor2.r = UnityEngine.Random.value;
			newColor2.g = UnityEngine.Random.value;
			newColor2.b = UnityEngine.Random.value;
		}
		// The highlight commit updates Pulsate, forces alpha 1 and tints materials 1 and 2 when
		// they exist.
		if (randomTex || newColor2!=highlightColor)
		{
			if (pulse) pulse.originalColor = newColor2;
			highlightColor = newColor2;
			highlightColor.a = 1;
			if (mats.Length > 1) mats[1].SetColor("_TintColor",highlightColor);
			if (mats.Length > 2) mats[2].SetColor("_TintColor",highlightColor);
			SetPixels(tex2,highlightColor);
		}
		
		if (skinnableColor == SkinnableColor.Reflection)
		{
			GUILayout.BeginHorizontal ();
			GUILayout.BeginVertical();
			GUILayout.BeginHorizontal();
			GUILayout.Label("C","OptionLabel",GUILayout.Width(32));
			newColor3.r = GUILayout.HorizontalScrollbar(reflectionColor.r,0f,0.25f,1);
			GUILayout.Label("R","OptionValue",GUILayout.Width(32));
			GUILayout.EndHorizontal();
			GUILayout.BeginHorizontal();
			GUILayout.Label("M","OptionLabel",GUILayout.Width(32));
			newColor3.g = GUILayout.HorizontalScrollbar(reflectionColor.g,0f,0.25f,1);
			GUILayout.Label("G","OptionValue",GUILayout.Width(32));
			GUILayout.EndHorizontal();
			GUILayout.BeginHorizontal();
			GUILayout.Label("Y","OptionLabel",GUILayout.Width(32));
			newColor3.b = GUILayout.HorizontalScrollbar(reflectionColor.b,0f,0.25f,1);
			GUILayout.Label("B","OptionValue",GUILayout.Width(32));
			GUILayout.EndHorizontal();
			GUILayout.EndVertical();
			GUILayout.Label(tex3,GUILayout.Width(swatchWidth));
			GUILayout.Space(4);
			GUILayout.EndHorizontal();
		}
		if (randomTex)
		{
			newColor3.r = UnityEngine.Random.value;
			newColor3.g = UnityEngine.Random.value;
			newColor3.b = UnityEngine.Random.value;
		}		
		// The reflection colour is applied only if the first material has _ReflectColor, but the
		// swatch is always repainted.
		if (randomTex || newColor3!=reflectionColor)
		{
			reflectionColor = newColor3;
			reflectionColor.a = 1;
			if (mats.Length > 0 && mats[0].HasProperty("_ReflectColor")) mats[0].SetColor("_ReflectColor",reflectionColor);
			SetPixels(tex3,reflectionColor);
		}		
	}
}
