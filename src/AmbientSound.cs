/*
 * Adds a looping, fully 3D AudioSource on Awake, routes it to the game's ambient mixer group,
 * plays the CombatUnit's ambientSound clip and sets the static current to the latest awakened
 * instance.
 */
using System;
using UnityEngine;

[Serializable]
public class AmbientSound : MonoBehaviour
{
	 [NonSerialized]
	public static AmbientSound current ;
	
	public AudioSource audioSource ;

	public virtual void Awake()
	{
		audioSource = (AudioSource) gameObject . AddComponent ( typeof ( AudioSource ) ) ;
		audioSource.loop = true ;
		// The option is a percentage: 80 gives a volume of 0.8.
		audioSource.volume = Options . ambientVolume * .01f ;
		audioSource.dopplerLevel = 0 ;
		audioSource.maxDistance = 25000 ;
		audioSource.rolloffMode = AudioRolloffMode.Linear ;
		audioSource.velocityUpdateMode = AudioVelocityUpdateMode.Fixed ;
		audioSource.spatialBlend = 1 ;
		audioSource.outputAudioMixerGroup = Zigfrak . game . ambientAudioSource.outputAudioMixerGroup ;
		
		CombatUnit combatUnit = GetComponent<CombatUnit> ( ) ;
		audioSource.clip = combatUnit . ambientSound ;
		audioSource . Play ( ) ;
		current = this ;
	}
}
