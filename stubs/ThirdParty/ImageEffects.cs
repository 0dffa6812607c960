// Stand-in for camera image effects: BloomAndFlares, BlurEffect, MotionBlur and TwirlEffect (Unity Standard Assets,
// Image Effects) and oatHDR (an HDR tone-mapping effect). Components that keep their settings and enabled state;
// no image is processed.
using UnityEngine;

public class BloomAndFlares : MonoBehaviour { }

public class BlurEffect : MonoBehaviour { }

public class TwirlEffect : MonoBehaviour { }

public class MotionBlur : MonoBehaviour
{
	public float blurAmount = 0.8f;
}

public class oatHDR : MonoBehaviour
{
	public float exposure = 1f;
	public float tone = 1f;
}
