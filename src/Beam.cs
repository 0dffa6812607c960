/*
 * Draws a LineRenderer beam from this transform to a target and any extra targets, optionally
 * looped back, with shaped displacement and fading of materials and audio. Each LateUpdate builds
 * a chain of transforms, MakeBeam turns each consecutive pair into sample points through
 * MakeSegment, and the points are pushed to the renderer. The chain and point lists are then
 * cleared, so they hold data only during that frame. Alpha comes from the erratic shape timer and
 * from a duration set by UpdateStartTime.
 */
using UnityEngine;
using System.Collections.Generic;


[System.Serializable]
public class Beam : MonoBehaviour {
	
	public Transform 	target;
	public bool 		reverse;

	[System.NonSerialized]
	static string colorKey = "_TintColor"; // global
	LineRenderer 	lineRenderer;
	Transform		_transform;

	float origVolume;

	public BeamShape shape = BeamShape.None;
	public float shapeRange = 1250;
	public float shapeSpeed = 1;
	public float shapeFreq = 1;
	public float shapeChangeTime;
	public float shapeMultiplier = 1;	
	/// <summary>
	/// erraticSpan is a random span of one to two shapeChangeTime, erraticTimer its end, and
	/// erraticOffset a random shift of the shape's time input.
	/// </summary>
	float erraticSpan;
	float erraticTimer;
	float erraticOffset;

	public int vertexCount = 2;
	public List<Transform> extraTargets = new List<Transform>();
	List<Transform> chain = new List<Transform>();
	List<Vector3> points = new List<Vector3>();

	public int loopCount;
	public bool fadeMaterials;
	public bool reverseFade;
	/// <summary>
	/// Alphas of materials that have the tint key, in material order, captured only when
	/// fadeMaterials is set.
	/// </summary>
	List<Color> originalColors;
	float duration;
	float startTime;
	AudioSource audioSource;
	
	public void Awake() {
		_transform = transform;

		//
		audioSource = GetComponent<AudioSource>();
		if(audioSource && Zigfrak.game != null) {
			audioSource.outputAudioMixerGroup = Zigfrak.game.worldAudioSource.outputAudioMixerGroup;
			origVolume = audioSource.volume;
		}
		
		if(fadeMaterials) {
			originalColors = new List<Color>();
			// The renderer is cached here only when fading; otherwise LateUpdate fetches it.
			foreach(Material m in (lineRenderer = GetComponent<LineRenderer>()).materials)
				if(m.HasProperty(colorKey)) originalColors.Add(m.GetColor(colorKey));
		}
	}

	public void LateUpdate () {
		if(!lineRenderer) { 
			lineRenderer = GetComponent<LineRenderer>();			
			if(lineRenderer)
				lineRenderer.SetVertexCount(vertexCount);
			else
				return;
		}
		int materialIndex = 0;
		float alpha = 1;
		if(erraticSpan != 0) {
			// Falls from 1 to 0 across the current erratic span.
			alpha = (erraticTimer - Time.time) / erraticSpan;
		}
		if(duration != 0) alpha = Mathf.Min(alpha, Mathf.Clamp01((startTime + duration - Time.time) / duration));
		if(reverseFade) alpha = 1 - alpha;
		// Stays fully opaque until the raw alpha drops below 1/3; 0.2 becomes 0.6.
		alpha = Mathf.Clamp01(alpha * 3);
		if(fadeMaterials) {
			foreach(Material m in lineRenderer.materials)
				if(m.HasProperty(colorKey) && materialIndex < originalColors.Count) {
					Color material = originalColors[materialIndex];
					material.a = material.a * alpha;
					m.SetColor(colorKey, material);
					materialIndex++;
				}
		}
		if(audioSource && audioSource.volume < 0.01f && audioSource.isPlaying)
			audioSource.Stop();
		if(target && target.gameObject.activeInHierarchy && !lineRenderer.enabled) {
			lineRenderer.enabled = true;
			if(audioSource) {
				audioSource.volume = origVolume;
				audioSource.Play();
			}
		}
			
		// beam changes
		if((shape == BeamShape.Jagged && shapeChangeTime != 0) && Time.time < erraticTimer) 
			return;			
		if(target && target.gameObject.activeInHierarchy) {
			if(shapeChangeTime != 0 && Time.time > erraticTimer) {
				erraticSpan = Random.value * shapeChangeTime + shapeChangeTime;
				erraticTimer = Time.time + erraticSpan;
				erraticOffset = Random.value * 100;
			}
			// loopCount 0 gives self, target, extras; loopCount 2 gives self, target, extras,
			// self, target, extras, self.
			if(loopCount == 0) {
				chain.Add(_transform); chain.Add(target);
				chain.AddRange(extraTargets);
			} else {
				for(materialIndex = 0; materialIndex < loopCount; materialIndex++) {
					chain.Add(_transform); chain.Add(target);
					chain.AddRange(extraTargets);
				}
				chain.Add(_transform);
			}
			if(reverse) chain.Reverse();
			
			
			// Each pair appends its own points, so shared endpoints are repeated in the list.
			for(materialIndex = 0; materialIndex < chain.Count-1; materialIndex++) MakeBeam(chain[materialIndex], chain[materialIndex+1]);
			
			lineRenderer.SetVertexCount(points.Count);
	
			for(materialIndex = 0; materialIndex < points.Count; materialIndex++) {
				lineRenderer.SetPosition(materialIndex, points[materialIndex]);
				
			}
			chain.Clear();
			points.Clear();
			if(audioSource)
				audioSource.volume = origVolume * alpha;
		} else {
			lineRenderer.enabled = false;
			if(audioSource)
				audioSource.volume = Mathf.Lerp(audioSource.volume, 0, Time.deltaTime*4);
		}
	}
	
	public void MakeBeam(Transform _source, Transform _target) {
		if(!(_source != null && _source.gameObject.activeInHierarchy && _target != null && _target.gameObject.activeInHierarchy))
			return;
		
		// range control shorter beams
		float dist = Vector3.Distance(_source.position, _target.position);
		// Under 2500 gives 2 points, under 5000 half of vertexCount, under 25000 all, beyond that
		// double; at least 2, so vertexCount 3 at 3000 gives 2.
		int vertex = vertexCount;
		if(dist < 2500) vertex = 2;
		else if(dist < 5000) vertex = vertexCount / 2;
		else if(dist < 25000) vertex = vertexCount;
		else vertex *= 2;
		if(vertex < 2) vertex = 2;
		
		// short versions fade
		float fade = 1;
		// Displacement scales from 0 at 2500 to 1 at 25000, so 13750 gives 0.5; outside that range
		// it stays 1.
		if(dist >= 2500 && dist <= 25000) fade = (dist - 2500)/22500;
		
		float time = (Time.time + erraticOffset) * shapeSpeed;
		for(int i = 0; i < vertex; i++) MakeSegment(i, vertex, time, fade, _source, _target);
	}
	
	public void MakeSegment(int i, int c, float t, float fade, Transform _source, Transform _target) {
		//calculate linespoint
		float gradient = i * 1f / ((c * 1f) - 1f);			
		Vector3 pos = Vector3.Lerp(_source.position, _target.position, gradient);
		Vector3 offset = Vector3.zero;
		switch(shape) {
		case BeamShape.Sine:
			offset = _source.right * _Sin(gradient, t) * shapeRange;
			// PingPong makes gradient 0 at both ends and 1 at the middle, pinning the ends.
			gradient = Mathf.PingPong(gradient * 2, 1);
			break;
		case BeamShape.Perlin:
			offset = new Vector3(_Perlin(gradient,t), _Perlin(gradient + .62f, t), _Perlin(gradient + 1.74f, t)) * shapeRange;
			gradient = Mathf.PingPong(gradient * 2, 1);
			break;
		case BeamShape.DoublePerlin:
			offset = new Vector3(_Perlin(_Perlin(gradient,t) + 1.5f, t), _Perlin(_Perlin(gradient + .62f, t) + 2.3f, t), _Perlin(_Perlin(gradient + 1.74f, t) + 4.2f, t)) * shapeRange;
			gradient = Mathf.PingPong(gradient * 2, 1);
			break;
		case BeamShape.Jagged:
			offset = Random.insideUnitSphere * shapeRange;
			break;
		case BeamShape.Sweep:
			// Sweeps across -1 to 1 every 4 units of t, eased by SmoothStep.
			float s = Mathf.PingPong(t, 2) - 1;
			s = Mathf.SmoothStep(-1, 1, s);
			offset = _target.right * s * shapeRange;
			break;
		}
		if(fade != 1) offset *= fade;
		// Offsets are scaled by gradient * shapeMultiplier except where gradient is exactly 1;
		// jagged and sweep keep a linear gradient.
		if(gradient != 1) offset *= gradient * shapeMultiplier;
		points.Add(pos + offset);
	}
	
	public float _Sin(float gradient, float t) { return Mathf.Sin(gradient * shapeFreq + t); }
	/// <summary>
	/// Maps Perlin noise from 0..1 to -1..1.
	/// </summary>
	public float _Perlin(float gradient, float t) { return (Mathf.PerlinNoise(gradient * shapeFreq, t)*2) - 1; }
	
	/// <summary>
	/// Starts the duration fade in LateUpdate, which reaches zero after d seconds.
	/// </summary>
	public void UpdateStartTime(float d) {
		startTime = Time.time;
		duration = d;
	}
	
} // Beam
