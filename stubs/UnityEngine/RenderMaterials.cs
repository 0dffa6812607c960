// Stand-in for UnityEngine.Material, Shader, Texture, Texture2D and RenderTexture: data only.
// A material keeps its properties by name; a Texture2D keeps real pixels.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Shader : Object { }

	public class Material : Object
	{
		internal Dictionary<string, object> props = new Dictionary<string, object>();
		internal Renderer owner;

		internal Material() { }
		/// <summary>A copy of source, named as the engine names a renderer's instance.</summary>
		internal Material(Material source)
		{
			props = new Dictionary<string, object>(source.props);
			name = source.name + " (Instance)";
		}

		T Get<T>(string key) { object v; return props.TryGetValue(key, out v) && v is T ? (T)v : default(T); }

		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public bool HasProperty(string propertyName) { return props.ContainsKey(propertyName); }
		public Color GetColor(string propertyName) { return Get<Color>(propertyName); }
		public void SetColor(string propertyName, Color color) { props[propertyName] = color; }
		public float GetFloat(string propertyName) { return Get<float>(propertyName); }
		public void SetFloat(string propertyName, float value) { props[propertyName] = value; }
		public Texture GetTexture(string propertyName) { return Get<Texture>(propertyName); }
		public void SetTexture(string propertyName, Texture value) { props[propertyName] = value; }
		public void SetTextureOffset(string propertyName, Vector2 offset) { props[propertyName + "_Offset"] = offset; }
	}

	public class Texture : Object
	{
		public virtual int width { get; set; }
		public virtual int height { get; set; }
	}

	public class RenderTexture : Texture { }

	public class Texture2D : Texture
	{
		/// <summary>Rows from the bottom, width * height (a different length is reset to white).</summary>
		internal Color[] pixels = new Color[0];

		internal Texture2D() { }
		public Texture2D(int width, int height)
		{
			this.width = width;
			this.height = height;
		}

		Color[] Pixels
		{
			get
			{
				if (pixels.Length != width * height) { pixels = new Color[Math.Max(width * height, 0)]; Array.Fill(pixels, Color.white); }
				return pixels;
			}
		}
		/// <summary>Coordinates outside the texture repeat it (the default wrap mode).</summary>
		int Index(int x, int y) { return Wrap(y, height) * width + Wrap(x, width); }
		static int Wrap(int v, int n) { return n <= 0 ? 0 : ((v % n) + n) % n; }

		public Color GetPixel(int x, int y) { Color[] p = Pixels; return p.Length == 0 ? Color.clear : p[Index(x, y)]; }
		public void SetPixel(int x, int y, Color color) { Color[] p = Pixels; if (p.Length > 0) p[Index(x, y)] = color; }
		/// <summary>Nothing is uploaded: the pixels are already stored.</summary>
		public void Apply() { }
	}
}
