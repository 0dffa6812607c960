/*
 * Registers this transform as the projectile parent and fixes frame rate and physics step at about
 * 60 Hz.
 */
using UnityEngine;

[System.Serializable]
public  class MakeProjectileContainer : MonoBehaviour {
	public void Start () {
		Gunner.projectiles = this.transform;
		Application.targetFrameRate = 60;
		Time.fixedDeltaTime = 0.016666f;
	}
}
