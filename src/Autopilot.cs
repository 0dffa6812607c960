/*
 * Steers a unit by choosing a target, a behavior and an intercept pattern, then turning them into
 * a point for Guidance to fly at. Planning runs in the SlowUpdate coroutine every sleepTimer
 * seconds (0.125 to 1.25 s). LateUpdate runs every frame: it feeds the VelocityCalculator and
 * recomputes nextPos from whatever planning last chose. Both halves share target, behavior,
 * interceptFunction, avoiding and avoidancePosition. The raycast checks take turns, one per slow
 * tick, to set avoiding and pick an escape point, and thrusters fire only while Guidance reports
 * it is looking at nextPos.
 */
using System;
using System.Collections;
using UnityEngine;

[Serializable]
public class Autopilot : MonoBehaviour
{
	[NonSerialized]
	public static string berserkText = "Berserk!";
	public bool engaged = true ;
	private bool wasEngaged ;
	public Transform target ;
	public float minFollowDistance = 1250 ;
	public float maxFollowDistance = 2500 ;
	/// <summary>
	/// Radius of the random escape offset and the lower bound for maxFollowDistance; it becomes
	/// 125000 for large units once SlowUpdate starts.
	/// </summary>
	private float spacing = 50000 ;
	/// <summary>
	/// A quarter of the time needed to stop at full thrust; ChooseInterceptFunction compares it
	/// with calculator.time.
	/// </summary>
	private float brakingTime ;
	/// <summary>
	/// Delay between planning ticks, and also the step by which a projectile's boostTimer grows.
	/// </summary>
	private float sleepTimer ;
	private Rigidbody parentRigidbody ;
	private Transform myTransform ;
	private Dock dock ;
	private TakeDamage td ;
	private TargetAcquire ta ;
	private TargetAcquire targetTA ;
	private VectorThrust targetThrust ;
	private Guidance guidance ;
	private VelocityCalculator calculator ;
	private VectorThrust vectorThrust ;
	/// <summary>
	/// Fixed random point in the unit sphere, scaled by minFollowDistance, so each follower holds
	/// its own spot around the target.
	/// </summary>
	private Vector3 followOffset ;
	public bool useAvoidance = true ;
	public bool avoiding ;
	private Transform avoidanceTarget ;
	private Vector3 nextPos ;
	private Vector3 avoidancePosition ;
	private float raycastTimer ;
	private int raycastIndex ;
	private float hitTimer ;
	private float avoidanceTimer;
	/// <summary>
	/// While Time.time is below this, ToggleEngaged forces engaged to false; nothing in this class
	/// sets engaged back to true.
	/// </summary>
	public float holdTimer ;
	public AutopilotBehavior behavior ;
	public InterceptFunction interceptFunction ;
	private float boostTimer ;
	private bool isLarge ;
	public PetController petController ;
	private bool targetingPet ;

	/// <summary>
	/// Crosshairs behavior survives a reset; every other behavior returns to None.
	/// </summary>
	public virtual void ResetStates()
	{
		if ( behavior != AutopilotBehavior.Crosshairs )
			behavior = AutopilotBehavior.None ;
		
		target = null ;
	}
	
	/// <summary>
	/// Caches sibling components and adds a VelocityCalculator that measures from this transform
	/// and rigidbody.
	/// </summary>
	public virtual void Start()
	{
		myTransform = transform ;
		followOffset = UnityEngine.Random.insideUnitSphere ;
		parentRigidbody = myTransform.GetComponent<Rigidbody>() ;
		dock = myTransform.GetComponent<Dock>() ;
		td = myTransform.GetComponent<TakeDamage>() ;
		ta = myTransform.GetComponent<TargetAcquire>() ;
		guidance = myTransform.GetComponent<Guidance>() ;
		vectorThrust = myTransform.GetComponent<VectorThrust>() ;
		calculator = gameObject.AddComponent<VelocityCalculator>() ;
		calculator.sourceTransform = myTransform ;
		calculator.sourceRigidbody = parentRigidbody ;
	}
	
	/// <summary>
	/// Each enable starts a fresh planning coroutine and clears any boost build-up.
	/// </summary>
	public virtual void OnEnable()
	{
		boostTimer = 0 ;
		StartCoroutine ( SlowUpdate ( ) ) ;
	}
	
	private IEnumerator SlowUpdate()
	{
		// OnEnable runs before Start on the first enable, so this wait keeps _SlowUpdate from
		// using the components Start has not cached yet. isLarge is read only here, so SetIsLarge
		// changes spacing only if it is called before this point.
		yield return new WaitForSeconds ( .05f ) ;
		
		if ( isLarge )
			spacing = 125000 ;
		
		while ( true )
		{
			_SlowUpdate ( ) ;
			// sleepTimer is recomputed in LateUpdate, so the tick rate follows how long the
			// calculator expects the intercept to take.
			yield return new WaitForSeconds ( sleepTimer ) ;
		}
	}
	
	/// <summary>
	/// Order matters. The target is chosen before the collision checks, which aim at it. The
	/// behavior is set before the follow distances, which Docking overrides. The intercept function
	/// comes last because it reads the new distances and avoiding. Pet behavior skips all planning.
	/// </summary>
	private void _SlowUpdate()
	{
		ToggleEngaged ( ) ;
		ToggleThrusters ( ) ;
		
		if ( ! engaged || behavior == AutopilotBehavior.Pet )
			return ;
		
		SelectTarget ( ) ;
		CheckForCollisions ( ) ;
		SelectBehavior ( ) ;
		UpdateFollowDistance ( ) ;
		ChooseInterceptFunction ( ) ;
	}
	
	public virtual void LateUpdate()
	{
		if ( behavior == AutopilotBehavior.Pet )
			return ;
		
		if ( behavior == AutopilotBehavior.Docking && dock.dockingState != DockingState.Docking && behavior != AutopilotBehavior.Crosshairs )
			behavior = AutopilotBehavior.None ;
		
		// On the frame the autopilot becomes engaged, the checks run at once instead of waiting
		// for a slow tick, and raycastTimer is cleared so the next tick is not held back.
		if ( useAvoidance && ! wasEngaged && engaged )
		{
			raycastTimer = 0 ;
			CheckForLineOfSight ( ) ;
			CheckForCollision ( ) ;
		}
		
		wasEngaged = engaged ;
		
		if ( ! engaged )
			return ;
		
		CalculateVelocity ( ) ;
		Intercept ( ) ;
		guidance.targetPosition = nextPos ;
	}
	
	/// <summary>
	/// For a non-player unit, guidance input is off and auto-acquire is on. For the player's unit
	/// with sticky weapons, both are off. Otherwise the player steers manually while disengaged and
	/// auto-acquire runs while engaged.
	/// </summary>
	private void ToggleEngaged()
	{
		if ( Time . time < holdTimer )
			engaged = false ;
		
		if ( Zigfrak . IsPlayerDelegate ( myTransform ) )
		{
			if ( Zigfrak . game.cameraController.stickyWeapons )
			{
				guidance.useInput = false ;
				ta.autoAcquire = false ;
			}
			else
			{
				guidance.useInput = ! engaged ;
				ta.autoAcquire = engaged ;
			}
		}
		else
		{
			guidance.useInput = false ;
			ta.autoAcquire = true ;
		}
	}
	
	/// <summary>
	/// Target priority: the dock while docking, then the combat target, then the acquired target,
	/// then the last damage dealer (only when minFollowDistance is nonzero and the dealer is not
	/// this unit). Every candidate must be active in the hierarchy.
	/// </summary>
	private void SelectTarget()
	{
		if ( behavior == AutopilotBehavior.Docking && dock.targetDock && dock.targetDock.gameObject.activeInHierarchy )
			target = dock.targetDock.transform ;
		else if ( ta.combatTarget && ta.combatTarget.gameObject.activeInHierarchy )
			target = ta.combatTarget ;
		else if ( ta.target && ta.target.gameObject.activeInHierarchy )
			target = ta.target ;
		else if ( minFollowDistance != 0 && td.dealer && td.dealer.gameObject.activeInHierarchy && td.dealer != myTransform )
			target = td.dealer ;
		else
			target = null ;
		
		// ChooseInterceptFunction uses this flag so the unit never backs away from one of its own
		// pets.
		targetingPet = false ;
		if ( target != null && petController != null )
		{
			foreach ( CombatUnit unit in petController.activePets )
			{
				if ( unit == null )
					continue ;
				else if ( unit.transform == target )
				{
					targetingPet = true ;
					break ;
				}
			}
		}
		
		// A dock this unit is already docked to is not chased.
		if ( target != null && dock != null && dock.dockingState == DockingState.Docked && dock.targetDock == target )
			target = null ;
		
		if ( target != null )
		{
			// Components are fetched again only when the target has changed.
			if ( ! targetTA || targetTA.transform != target )
			{
				targetTA = target.GetComponent<TargetAcquire>() ;
				targetThrust = target.GetComponent<VectorThrust>() ;
			}
		}
		else
		{
			targetTA = null ;
			targetThrust = null ;
		}
	}
	
	private void SelectBehavior()
	{
		if ( behavior == AutopilotBehavior.Crosshairs )
			return ;
		
		// Crosshairs is never overridden here. Berserk is dropped as soon as the target is no
		// longer the combat target.
		if ( target == null || ! target.gameObject.activeInHierarchy || behavior == AutopilotBehavior.Berserk && target != ta.combatTarget )
			behavior = AutopilotBehavior.None ;
		else if ( dock != null && dock.targetDock != null && dock.dockingState == DockingState.Docking )
		{
			behavior = AutopilotBehavior.Docking ;
			target = dock.targetDock.transform ;
		}
		else if ( td.ShouldBerserk ( ) )
			SetBehaviorToBerserk ( ) ;
		else
			behavior = AutopilotBehavior.None ;
	}
	
	private void SetBehaviorToBerserk()
	{
		// The console message appears only on entering Berserk and only when a main camera exists;
		// avoidance is cancelled so the unit charges straight in.
		if ( Camera.main && behavior != AutopilotBehavior.Berserk )
			CombatConsole.Write ( berserkText , Zigfrak . game.orange , myTransform , TakeDamage . hitStyle ) ;
		
		avoiding = false ;
		behavior = AutopilotBehavior.Berserk ;
	}
	
	/// <summary>
	/// Source acceleration is the thrust output divided by mass, and only while thrusters fire. The
	/// player's Crosshairs mode accepts the target under the crosshair only when that target's
	/// faction reputation is Hated; otherwise the aim point is the unit's own position. With
	/// nothing under the crosshair, the aim point is the crosshair position. With no target at all,
	/// the aim point is 50000 units straight ahead.
	/// </summary>
	private void CalculateVelocity()
	{
		if ( vectorThrust && vectorThrust.thrustersFiring )
			calculator.sourceAcceleration = vectorThrust.output / parentRigidbody.mass ;
		else
			calculator.sourceAcceleration = 0 ;
		
		bool canceled = false ;
		if ( behavior == AutopilotBehavior.Crosshairs && td.dealer != null )
		{
			if ( Zigfrak . IsPlayerDelegate ( td.dealer ) )
			{
				if ( TargetAcquireUI . lowestCenterTarget != null )
				{
					target = TargetAcquireUI . lowestCenterTarget ;
					// This local shadows the targetTA field, which stays unchanged.
					TargetAcquire targetTA = target.GetComponent<TargetAcquire> ( ) ;
					if ( targetTA == null || targetTA.ReputationForFaction ( ta.faction ) != Reputation.Hated )
					{
						target = null ;
						calculator.targetTransform = null ;
						calculator.targetPosition = transform . position ;
						calculator.targetRigidbody = null ;
						calculator.targetAcceleration = 0 ;
						calculator.Compute ( ) ;
						canceled = true ;
					}
				}
				else
				{
					target = null ;
					calculator.targetTransform = null ;
					calculator.targetPosition = TargetAcquireUI . xhairPosition ;
					calculator.targetRigidbody = null ;
					calculator.targetAcceleration = 0 ;
					calculator.Compute ( ) ;
					canceled = true ;
				}
			}
		}
		else if ( target == null )
		{
			calculator.targetTransform = null ;
			calculator.targetPosition = transform . position + transform . forward * 50000 ;
			calculator.targetRigidbody = null ;
			calculator.targetAcceleration = 0 ;
			calculator.Compute ( ) ;
			canceled = true ;
		}
		
		// Reached whenever none of the branches above supplied a fixed point, including Crosshairs
		// with a non-player dealer.
		if ( ! canceled )
		{
			if ( target )
			{
				calculator.targetTransform = target ;
				calculator.targetPosition = target.position ;
				calculator.targetRigidbody = target.GetComponent<Rigidbody>() ;
				if ( targetThrust && targetThrust.thrustersFiring )
					calculator.targetAcceleration = targetThrust.output / calculator.targetRigidbody.mass ;
				else
					calculator.targetAcceleration = 0 ;
				
				calculator.Compute ( ) ;
			}
			else
				calculator.ClearTarget ( ) ;
		}
		
		if ( vectorThrust )
		{
			float inertialAcceleration = vectorThrust.thrust / parentRigidbody.mass ;
			// Example: speed 2000, thrust 1000, mass 1 gives acceleration 1000, a 2 s stop and a
			// brakingTime of 0.5.
			brakingTime = parentRigidbody.velocity.magnitude / inertialAcceleration * .25f ;
		}
		
		// Example: calculator.time 3 gives 1.25 and 0.05 gives 0.125, so ticks are quick near the
		// goal and slow when far away.
		sleepTimer = Mathf . Clamp ( calculator.time , .125f , 1.25f ) ;
	}
	
	private void UpdateFollowDistance()
	{
		// Docking uses a tight 1 to 10 band. Otherwise, with a collider on the target,
		// maxFollowDistance is 25000 (100000 when large), raised to spacing. That gives 50000/5000
		// for a small unit and 125000/12500 for a large one. A minFollowDistance of 0 stays 0,
		// which means direct pursuit.
		if ( behavior == AutopilotBehavior.Docking )
		{
			maxFollowDistance = 10 ;
			minFollowDistance = 1 ;
		}
		else if ( minFollowDistance > 0 && target != null && target.GetComponent<Collider>() )
		{
			maxFollowDistance = isLarge ? 100000 : 25000 ;
			if ( maxFollowDistance < spacing ) maxFollowDistance = spacing ;
			minFollowDistance = maxFollowDistance * .1f ;
		}
	}
	
	/// <summary>
	/// The branches are tried in order. Example with min 5000 and max 50000: a distance of 3000
	/// gives TooClose; 20000 with a relative speed of 12000 gives MatchVelocity, or None at 3000;
	/// 60000 gives Intercept.
	/// </summary>
	private void ChooseInterceptFunction()
	{
		if ( target == null && behavior != AutopilotBehavior.Crosshairs )
			interceptFunction = InterceptFunction.None ;
		else if ( behavior == AutopilotBehavior.Berserk )
			interceptFunction = calculator.distance >= minFollowDistance ? InterceptFunction.Intercept : InterceptFunction.None ;
		else if ( ! avoiding && behavior == AutopilotBehavior.Docking )
			interceptFunction = InterceptFunction.Intercept ;
		else if ( avoiding || calculator.distance < minFollowDistance )
		{
			if ( targetingPet || dock != null && dock.dockingState == DockingState.Docked && dock.targetDock != null && dock.targetDock.transform == target )
				interceptFunction = InterceptFunction.None ;
			else
				interceptFunction = InterceptFunction.TooClose ;
		}
		else if ( minFollowDistance == 0 )
			interceptFunction = InterceptFunction.Intercept ;
		else if ( calculator.distance > minFollowDistance && calculator.distance < maxFollowDistance )
		{
			if ( calculator.relativeVelocity.magnitude > 10000 )
				interceptFunction = InterceptFunction.MatchVelocity ;
			else
				interceptFunction = InterceptFunction.None ;
		}
		else if ( calculator.distance > maxFollowDistance )
			interceptFunction = InterceptFunction.Intercept ;
		else if ( ! isLarge && maxFollowDistance != 0 && brakingTime > calculator.time )
			interceptFunction = InterceptFunction.MatchVelocity ;
		else if ( behavior != AutopilotBehavior.Crosshairs )
			interceptFunction = InterceptFunction.None ;
	}
	
	/// <summary>
	/// Raycast checks take turns through raycastIndex: 0 checks line of sight, 1 checks collision,
	/// 2 checks the recovery path. The next turn comes 0.75 to 1.75 s later and only while not
	/// avoiding. Every 90 s of avoiding, a new escape point is picked: the midpoint between the
	/// unit's position one second ahead and the target, plus a random offset within spacing.
	/// Avoidance ends 2.5 s after the last hit.
	/// </summary>
	private void CheckForCollisions()
	{
		if ( minFollowDistance == 0 )
			return ;
		
		// Clearing a stale avoidanceTarget uses up the whole tick.
		if ( ! avoiding && avoidanceTarget )
			avoidanceTarget = null ;
		else if ( ! useAvoidance || Time.time < raycastTimer )
			avoiding = false ;
		else if ( behavior == AutopilotBehavior.Berserk )
		{
			avoiding = false ;
		}
		else
		{
			if ( avoiding && Time . time > avoidanceTimer )
			{
				Vector3 randomPosition ;
				randomPosition = UnityEngine.Random . insideUnitSphere * spacing ;
				if ( target != null )
					avoidancePosition = ( myTransform.position + parentRigidbody.velocity + target.position ) * .5f + randomPosition ;
				else
					avoidancePosition = myTransform.position + parentRigidbody.velocity + randomPosition ;
				
				avoidanceTimer = Time . time + 90 ;
			}
			
			bool hasRecovered = Time . time > hitTimer + 2.5f ;
			
			// A blocked escape path zeroes avoidanceTimer, so the next tick picks a new point.
			if ( avoiding )
				CheckEscapeVector ( ) ;
			
			if ( ! avoiding || hasRecovered )
			{
				if ( hasRecovered )
					avoiding = false ;
				
				if ( target && raycastIndex == 0 )
					CheckForLineOfSight ( ) ;
				else if ( raycastIndex == 1 )
					CheckForCollision ( ) ;
				else if ( target && raycastIndex == 2 )
					CheckRecoveryVector ( ) ;
			}
			
			if ( ! avoiding )
			{
				raycastTimer = Time . time + .75f + UnityEngine.Random . value ;
				raycastIndex ++ ;
				if ( raycastIndex > 2 )
					raycastIndex = 0 ;
				avoidanceTimer = 0 ;
			}
		}
	}
	
	/// <summary>
	/// Casts a ray from the unit to avoidancePosition against the camera's culling layers. Any
	/// solid hit other than the unit itself forces a new escape point.
	/// </summary>
	public virtual void CheckEscapeVector()
	{
		Vector3 origin = myTransform.position ;
		Debug . DrawRay ( origin , avoidancePosition - origin , Color . yellow ) ;
		RaycastHit[] hits = null ;
		hits = Physics.RaycastAll ( origin , avoidancePosition - origin , Vector3 . Distance (avoidancePosition , origin) , Zigfrak . game . mainCamera.cullingMask ) ;
		foreach ( RaycastHit hit in hits )
		{
			if ( hit.collider.isTrigger )
				continue ;
			if ( hit.transform == myTransform )
				continue ;
			avoidanceTimer = 0 ;
		}
	}
	
	/// <summary>
	/// Same test as CheckEscapeVector, but cast from the target, so the escape point also stays
	/// reachable from the target's side.
	/// </summary>
	public virtual void CheckRecoveryVector()
	{
		if ( target == null || ! target.gameObject.activeInHierarchy )
			return ;
		
		Debug . DrawRay ( target.position , avoidancePosition - target.position , Color . magenta ) ;
		RaycastHit[] hits = null ;
		hits = Physics.RaycastAll ( target.position , avoidancePosition - target.position , Vector3 . Distance (avoidancePosition , target.position) , Zigfrak . game . mainCamera.cullingMask ) ;
		foreach ( RaycastHit hit in hits )
		{
			if ( hit.collider.isTrigger )
				continue ;
			if ( hit.transform == target )
				continue ;
			avoidanceTimer = 0 ;
		}
	}
	
	/// <summary>
	/// The first solid hit that is not this unit, the dock target or the target itself starts
	/// avoidance and stamps hitTimer. A hit counts only while dock and its targetDock are set.
	/// </summary>
	public virtual void CheckForLineOfSight()
	{
		if ( target == null || ! target.gameObject.activeInHierarchy )
			return ;
		
		Vector3 origin = myTransform.position ;
		Debug . DrawRay ( origin , target.position - origin , avoiding ? Color . red : Color . green ) ;
		RaycastHit[] hits = null ;
		hits = Physics.RaycastAll ( origin  , target.position - origin , Vector3 . Distance ( target.position , origin ) , Zigfrak . game . mainCamera.cullingMask ) ;
		foreach ( RaycastHit hit in hits )
		{
			if ( ! hit.collider.isTrigger && hit.transform != myTransform && dock != null && dock.targetDock != null && hit.transform != dock.targetDock.transform && hit.transform != target )
			{
				avoiding = true ;
				avoidanceTarget = hit.transform ;
				hitTimer = Time . time ;
				break ;
			}
		}
	}
	
	/// <summary>
	/// Two stages. First, a ray along the velocity, minFollowDistance long (10000 when that is 0).
	/// Second, if that found nothing, a capsule along the forward axis with ends ±500 and radius
	/// 1500 (12500 and 37500 when large). In both, objects whose TakeDamage dealer is this unit are
	/// ignored.
	/// </summary>
	public virtual void CheckForCollision()
	{
		int mask = Zigfrak . game . mainCamera.cullingMask ;
		Vector3 origin = myTransform.position ;
		float distance = minFollowDistance != 0 ? minFollowDistance : 10000 ;
		
		if ( parentRigidbody.velocity != Vector3.zero )
		{
			RaycastHit[] hits = null ;
			hits = Physics.RaycastAll ( origin , parentRigidbody.velocity , distance , mask ) ;
			foreach ( RaycastHit hit in hits )
			{
				if ( ! hit.collider.isTrigger && hit.transform != myTransform && dock != null && dock.targetDock != null && hit.transform != dock.targetDock.transform )
				{
					TakeDamage npc = hit.transform.GetComponent<TakeDamage> ( ) ;
					if ( npc != null && npc.dealer == transform )
						continue ;
					
					avoiding = true ;
					avoidanceTarget = hit.transform ;
					hitTimer = Time . time ;
					break ;
				}
			}
		}
		
		if ( avoiding )
			return ;
		
		distance *= .5f ;
		Collider[] hitBuffer = null ;
		int halfwayPast = isLarge ? 12500 : 500 ;
		hitBuffer = Physics.OverlapCapsule ( transform.position + transform.forward * halfwayPast , transform.position + transform.forward * -halfwayPast , halfwayPast * 3 , mask ) ;
		foreach ( Collider collider in hitBuffer )
		{
			if ( ! collider.isTrigger && collider.transform != myTransform && dock != null && dock.targetDock != null && collider.transform != dock.targetDock.transform )
			{
				// In direct pursuit (minFollowDistance 0), the target itself does not count as an
				// obstacle.
				if ( target != null && target.gameObject.activeInHierarchy && minFollowDistance == 0 && collider.transform == target )
					continue ;
				
				TakeDamage npc = collider.transform.GetComponent<TakeDamage> ( ) ;
				if ( npc != null && npc.dealer == transform )
					continue ;

				avoiding = true ;
				avoidanceTarget = collider.transform ;
				hitTimer = Time . time ;
				break ;
			}
		}
	}
	
	/// <summary>
	/// Casts a single ray, minFollowDistance long (10000 when 0), and only while moving. The first
	/// solid hit other than the unit or the dock target starts avoidance.
	/// </summary>
	public virtual void CheckForwardVector()
	{
		float distance = minFollowDistance != 0 ? minFollowDistance : 10000 ;
		if ( parentRigidbody.velocity != Vector3.zero )
		{
			RaycastHit[] hits = null ;
			hits = Physics.RaycastAll ( myTransform.position , myTransform.TransformDirection ( myTransform.forward ) , distance , Zigfrak . game . mainCamera.cullingMask ) ;
			foreach ( RaycastHit hit in hits )
			{
				if ( ! hit.collider.isTrigger && hit.transform != myTransform && dock != null && dock.targetDock != null && hit.transform != dock.targetDock.transform )
				{
					avoiding = true ;
					avoidanceTarget = hit.transform ;
					hitTimer = Time . time ;
					break ;
				}
			}
		}
	}
	
	/// <summary>
	/// Priority: avoiding flies to the escape point, then Crosshairs uses the calculator's
	/// intercept, then Berserk rams the target, then interceptFunction decides. Large units with a
	/// target also set guidance.crossPosition, and take lookAngle from the crosshair's parent when
	/// they are the camera's sticky-weapons unit.
	/// </summary>
	public virtual void Intercept()
	{
		guidance.crossPosition = Vector3.zero ;
		Vector3 origin = myTransform.position ;
		bool relation = target != null && isLarge ;
		bool crosshairs = relation ;
		float lookAngle = 90 ;
		if ( crosshairs )
		{
			CombatUnit fighter = Zigfrak . game . cameraController.GetTargetUnit ( ) ;
			if ( fighter != null && fighter.transform == transform && Zigfrak . game . cameraController . stickyWeapons )
			{
				Transform xhairTransform = Zigfrak . game . cameraController.GetTarget ( ) ;
				if ( xhairTransform != null && xhairTransform.parent != null )
					lookAngle = xhairTransform.parent.localRotation.eulerAngles.y ;
			}
			
			guidance.crossPosition = target.position ;
		}
		
		if ( avoiding )
			nextPos = avoidancePosition ;
		else if ( behavior == AutopilotBehavior.Crosshairs )
			nextPos = calculator . interceptPosition ;
		else
		{
			// With no target, nextPos keeps its previous value.
			if ( target == null )
				return ;
			
			if ( behavior == AutopilotBehavior.Berserk )
				nextPos = target.position ;
			else
			{
				InterceptFunction pattern = interceptFunction ;
				if ( pattern == InterceptFunction.TooClose )
				{
					// Example: an intercept at origin + (100,0,0) with min 5000 gives origin +
					// (-5000,0,0).
					Vector3 tcDirection = origin - calculator . interceptPosition ;
					tcDirection . Normalize ( ) ;
					nextPos = origin + tcDirection * minFollowDistance ;
				}
				else if ( pattern == InterceptFunction.None )
				{
					if ( relation && lookAngle != 0 )
						nextPos = transform . position + Quaternion . AngleAxis ( lookAngle , transform . up ) * ( transform . position - target.position ) ;
					else
						nextPos = target.position + calculator . relativeVelocity ;
				}
				else if ( pattern == InterceptFunction.MatchVelocity )
				{
					if ( behavior == AutopilotBehavior.Docking || minFollowDistance == 0 )
						nextPos = origin - calculator . relativeVelocity ;
					else
						nextPos = origin - calculator . relativeVelocity + followOffset * minFollowDistance ;
				}
				else if ( pattern == InterceptFunction.Intercept )
				{
					if ( behavior == AutopilotBehavior.Docking )
						nextPos = target.position ;
					else if ( minFollowDistance == 0 )
						nextPos = calculator . interceptPosition ;
					else
						nextPos = target . position + followOffset * minFollowDistance ;
				}
			}
		}
	}
	
	/// <summary>
	/// Thrusters stay off unless the unit is engaged and either avoiding or following a pattern
	/// other than None. Even then they fire only while Guidance faces nextPos. Example for a
	/// projectile with sleepTimer 0.5: boost turns on at the 4th tick of continuous firing, when
	/// boostTimer reaches 2.
	/// </summary>
	private void ToggleThrusters()
	{
		if ( ! vectorThrust )
			return ;
		
		if ( ! engaged || ( ! avoiding && interceptFunction == InterceptFunction.None ) )
			vectorThrust.thrustersFiring = false ;
		else
		{
			vectorThrust.thrustersFiring = guidance.IsLookingAt ( nextPos ) ;
			if ( vectorThrust.overheatTimer == 0 )
			{
				if ( td.isProjectile )
				{
					if ( vectorThrust.thrustersFiring )
						boostTimer += sleepTimer ;
					else
						boostTimer = 0 ;
					
					vectorThrust.boost = boostTimer >= 2 ;
				}
				else if ( vectorThrust.thrustersFiring && avoiding && engaged )
					vectorThrust.boost = true ;
			}
			else
				boostTimer = 0 ;
		}
	}
	
	/// <summary>
	/// Editor view: a ray and a box at nextPos in direct pursuit, plus a sphere of half the check
	/// distance coloured by state.
	/// </summary>
	public virtual void OnDrawGizmos()
	{
		if ( target && minFollowDistance == 0 )
		{
			Color buffer ;
			if ( vectorThrust && vectorThrust.thrustersFiring )
				buffer = ( Color.green + Color.white ) * .5f ;
			else
				buffer = ( Color.red + Color.white ) * .5f ;
			Debug . DrawRay ( myTransform.position , nextPos - myTransform.position , buffer ) ;
			Gizmos . color = buffer ;
			Gizmos . DrawWireCube ( nextPos , Vector3 . one * 500 ) ;
		}
		
		if ( ! useAvoidance )
			return ;
		
		if ( ! myTransform )
			return ;
		
		float distance = minFollowDistance != 0 ? minFollowDistance : 10000 ;
		distance *= .5f ;
		if ( behavior == AutopilotBehavior.Berserk )
			Gizmos . color = Color . red ;
		else if ( avoiding )
			Gizmos . color = Color . yellow ;
		else
			Gizmos . color = Color . green ;
		Gizmos . DrawWireSphere ( myTransform.position , distance ) ;
	}
	
	public virtual VelocityCalculator GetCalculator()
	{
		return calculator ;
	}
	
	/// <summary>
	/// Also switches on large-unit distances, capsule size and crosshair handling in every later
	/// read.
	/// </summary>
	public virtual void SetIsLarge()
	{
		isLarge = true ;
	}
}
