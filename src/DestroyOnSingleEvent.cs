/*
 * Subscribes to one event in Awake; on a match, optionally only when the event's first object has
 * a scenario Mission, destroys this object one frame later.
 */
using System;
using UnityEngine;
//Zigfrak, destroys the game object this is attached to.

[Serializable]
public class DestroyOnSingleEvent : MonoBehaviour{
		public ZigEvent eventName;	
		public DestroyMethod destroyMethod;
		
		public bool requireScenario = false;
		
		public void Awake () {
			Zigfrak.Sub(eventName, this.gameObject);
 		}
 
		public void OnEvent (RegistrarEvent evt) {
			if (evt.eventName == eventName) {
				
				if (requireScenario) {
					Mission m = evt.obj1.GetComponent("Mission") as Mission;
					if (!m || !m.isScenario ) {
						return;
					}
				}
				
				// Started on Zigfrak.game rather than this object, so the coroutine is not tied to
				// this object.
				Zigfrak.game.StartCoroutine(DelayedDestroy());
			}
		}
		
		private System.Collections.IEnumerator DelayedDestroy () {
			// Waiting one frame defers destruction until after OnEvent has returned.
			yield return null;
			
			Zigfrak.DestroyWithMethod(this.gameObject, destroyMethod);
		}
	
}
