// Stand-in for UnityEngine.Camera: keeps the camera's settings and projects world points to the
// screen and back (perspective or orthographic) with its transform, field of view and Screen size.
using System;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		public float fieldOfView { get; set; } = 60f;
		public float nearClipPlane { get; set; } = 0.3f;
		public bool orthographic { get; set; }
		public float orthographicSize { get; set; } = 5f;
		public int cullingMask { get; set; } = -1;
		public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);

		Vector3 lastPosition, lastVelocity;
		float lastTime;
		int lastFrame = -1;

		/// <summary>The first enabled camera on an active object tagged "MainCamera".</summary>
		public static Camera main
		{
			get
			{
				foreach (Object o in FindObjectsOfType(typeof(Camera)))
				{
					var c = (Camera)o;
					if (c.enabled && c.gameObject.tag == "MainCamera") return c;
				}
				return null;
			}
		}

		/// <summary>How fast the camera's transform moved, sampled once a frame when asked.</summary>
		public Vector3 velocity
		{
			get
			{
				if (lastFrame != Time.frameCount)
				{
					Vector3 p = transform.position;
					float t = Time.time;
					lastVelocity = lastFrame >= 0 && t > lastTime ? (p - lastPosition) / (t - lastTime) : Vector3.zero;
					lastPosition = p;
					lastTime = t;
					lastFrame = Time.frameCount;
				}
				return lastVelocity;
			}
		}

		// The camera's pixel rectangle, its aspect and the half-height of the view at distance 1.
		float PixelX { get { return rect.x * Screen.width; } }
		float PixelY { get { return rect.y * Screen.height; } }
		float PixelW { get { return rect.width * Screen.width; } }
		float PixelH { get { return rect.height * Screen.height; } }
		float Aspect { get { return PixelH != 0f ? PixelW / PixelH : 1f; } }
		float TanHalf { get { return (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad); } }

		/// <summary>Pixel coordinates (origin bottom left); z is the distance along the view axis.</summary>
		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 l = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			float hy = orthographic ? orthographicSize : l.z * TanHalf;
			float nx = l.x / (hy * Aspect), ny = l.y / hy;
			return new Vector3(PixelX + (nx + 1f) * 0.5f * PixelW, PixelY + (ny + 1f) * 0.5f * PixelH, l.z);
		}

		/// <summary>The world point at the pixel position.x, y and position.z along the view axis.</summary>
		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			float nx = (position.x - PixelX) / PixelW * 2f - 1f, ny = (position.y - PixelY) / PixelH * 2f - 1f;
			float hy = orthographic ? orthographicSize : position.z * TanHalf;
			return transform.position + transform.rotation * new Vector3(nx * hy * Aspect, ny * hy, position.z);
		}

		/// <summary>A ray from the near plane through the pixel.</summary>
		public Ray ScreenPointToRay(Vector3 position)
		{
			Vector3 origin = ScreenToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
			return new Ray(origin, orthographic ? transform.forward : origin - transform.position);
		}
	}
}
