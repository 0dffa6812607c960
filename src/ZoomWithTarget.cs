/*
 * Moves a camera that keeps a randomly chosen nearby unit in frame. Each fixed step, it narrows
 * the field of view as the target gets farther away and turns smoothly toward a point slightly
 * ahead of the target's motion. A new target is drawn every 10 s, or sooner if the current one is
 * missing or inactive.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class ZoomWithTarget : MonoBehaviour
{
	public Transform target ;
	public string ignoreTargetName ;
	private float nextTargetSelection ;

	public virtual void FixedUpdate()
	{
		if ( ! target || ! target . gameObject . activeInHierarchy || Time . time > nextTargetSelection )
		{
			SelectTarget ( ) ;
			nextTargetSelection = Time . time + 10 ;
		}
		
		if ( ! target )
			return ;
		
		// Bands: beyond 50000 ease toward a field of view of 5, then 10, 15, 20 and 30 for the
		// nearest. Farther bands ease more slowly; for example, 30000 eases toward 15 at rate
		// deltaTime × 3.
		int dist = (int)Vector3 . Distance ( target.position , transform.position ) ;
		
		if ( dist > 50000 )
			GetComponent < Camera > ( ) . fieldOfView = Mathf . Lerp ( GetComponent<Camera> ( ) . fieldOfView , 5 , Time . deltaTime * 1 ) ;
		else if ( dist > 35000 )
			GetComponent < Camera > ( ) . fieldOfView = Mathf . Lerp ( GetComponent<Camera> ( ) . fieldOfView , 10 , Time . deltaTime * 2 ) ;
		else if ( dist > 25000 )
			GetComponent < Camera > ( ) . fieldOfView = Mathf . Lerp ( GetComponent<Camera> ( ) . fieldOfView , 15 , Time . deltaTime * 3 ) ;
		else if ( dist > 12500 )
			GetComponent < Camera > ( ) . fieldOfView = Mathf . Lerp ( GetComponent<Camera> ( ) . fieldOfView , 20 , Time . deltaTime * 4 ) ;
		else
			GetComponent < Camera > ( ) . fieldOfView = Mathf . Lerp ( GetComponent<Camera> ( ) . fieldOfView , 30 , Time . deltaTime * 5 ) ;
		
		Quaternion targetRotation ;
		// Aims ahead by ten frames' worth of velocity. SelectTarget keeps only units with a
		// Rigidbody, so the velocity read has a body to use.
		targetRotation = Quaternion . LookRotation ( target.position + target.GetComponent<Rigidbody> ( ) . velocity * Time . deltaTime * 10 - transform . position ) ;
		transform . rotation = Quaternion . Slerp ( transform.rotation , targetRotation , Time . deltaTime * 4 ) ;
	}
	
	/// <summary>
	/// Looks within 25000 of the parent on the camera's culling layers and keeps active,
	/// non-trigger units that have a Rigidbody and a TargetAcquire and are not named
	/// ignoreTargetName. If none qualify, the old target is kept.
	/// </summary>
	public virtual void SelectTarget()
	{
		List < Transform > broadcasters = new List < Transform > ( ) ;
		foreach ( Collider targetObject in Physics . OverlapSphere ( transform . parent . position , 25000 , Zigfrak . game . mainCamera.cullingMask ) )
		{
			if ( targetObject == null || ! targetObject.gameObject.activeInHierarchy || ! targetObject.GetComponent<Rigidbody>() || targetObject.GetComponent<Collider>().isTrigger )
				continue ;
			
			if ( targetObject.name == ignoreTargetName )
				continue ;
			
			if ( ! targetObject.GetComponent<TargetAcquire>() )
				continue ;
			
			broadcasters . Add ( targetObject.transform ) ;
		}
		
		if ( broadcasters.Count == 0 )
			return ;
		
		target = broadcasters [ UnityEngine.Random . Range ( 0 , broadcasters . Count ) ] ;
		transform . LookAt ( target ) ;
	}
}
