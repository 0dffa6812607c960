/*
 * Shows exhaust particles and plays a thrust sound when the parent's VectorThrust is pushing
 * sideways or backward. It adds its own AudioSource on first Update and routes it through the
 * ambient mixer group.
 */
using System;
using UnityEngine;

[Serializable]
public class ThrustEffect : MonoBehaviour
{
	private VectorThrust thrust;

	public AudioClip sound;

	public AudioSource audioSource;

	public ThrustEffect()
	{
	}

	public virtual void Update()
	{
		if (!this.audioSource)
		{
			this.audioSource = (AudioSource)this.gameObject.AddComponent(typeof(AudioSource));
			this.audioSource.outputAudioMixerGroup = Zigfrak.game.ambientAudioSource.outputAudioMixerGroup;
			this.audioSource.velocityUpdateMode = AudioVelocityUpdateMode.Fixed;
		}
		if (!this.thrust)
		{
			// The thrust source is looked up on the parent and cached once found.
			this.thrust = (VectorThrust)this.transform.parent.GetComponent(typeof(VectorThrust));
		}
		if (!this.thrust)
		{
			return;
		}
		// No input or pure forward input stops emission. Input with only a y part matches neither
		// branch and leaves emission as it was.
		if (this.thrust.inputVector == Vector3.forward || this.thrust.inputVector == Vector3.zero)
		{
			this.GetComponent<ParticleEmitter>().emit = false;
		}
		else if (this.thrust.inputVector.x != 0f || this.thrust.inputVector.z < 0f)
		{
			// The sound plays only when emission switches from off to on, so holding thrust does
			// not retrigger it.
			if (!this.GetComponent<ParticleEmitter>().emit)
			{
				this.GetComponent<ParticleEmitter>().emit = true;
				this.audioSource.volume = Options.ambientVolume * 0.0025f;
				this.audioSource.PlayOneShot(this.sound);
			}
			// Particles are pushed opposite the input at 500 per unit. For example, input (1,0,0)
			// gives (-500,0,0).
			this.GetComponent<ParticleEmitter>().localVelocity = this.thrust.inputVector * -500f;
		}
	}

	public virtual void Main()
	{
	}
}
