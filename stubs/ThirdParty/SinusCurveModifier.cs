// Stand-in for SinusCurveModifier (from Unity's "Procedural Examples" sample project): the component that waves a
// mesh along a sine curve; here it keeps its settings.
using UnityEngine;

public class SinusCurveModifier : MonoBehaviour
{
	public float scale = 10f;
	public float speed = 1f;
}
