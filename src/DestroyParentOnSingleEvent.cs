using System;
using UnityEngine;
//Zigfrak, destroys the parent of the game object this is attached to.

[Serializable]
public class DestroyParentOnSingleEvent : MonoBehaviour{
		public ZigEvent eventName;	
		public GameObject target;
		public DestroyMethod destroyMethod;
		

		public void Awake () {
			Zigfrak.Sub(eventName, this.gameObject);
 		}
 
		public void OnEvent (RegistrarEvent evt) {
			if (evt.eventName == eventName) {
				// With a target set, only an event whose obj1 has the same name counts; a missing
				// obj1 is ignored.
				if (target) {
					if (!evt.obj1 || (evt.obj1.name != target.name)) {
						return;
					}
				}

				// Needs a parent transform.
				Zigfrak.DestroyWithMethod(transform.parent.gameObject, destroyMethod);
			}
		}
	
	
}
