/*
 * Runs a boss enemy that orbits the VR camera and attacks by sending out separate hand objects
 * rather than striking directly. Awake spawns HandsCount hands, and each one gets this boss's
 * transform as its target. While the boss is Floating, each time BehaviourTimer elapses it
 * dispatches the next hand in order and flags the final one. SetLastHand starts an exit countdown
 * and only makes the boss hittable, by retagging it "enemy", once every ListShooted flag is true.
 * If the countdown runs out first, the boss fades and destroys itself without dying. ChangeState
 * drives sound, animation and which per-frame move method runs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BossGhost : Monster
{
	/// <summary>
	/// Looping audio on the boss itself: started on entering Move if not already playing, and
	/// stopped on Die.
	/// </summary>
	private AudioSource aSource;

	public float MinBehaviourTime;

	public float MaxBehaviourTime;

	public GameObject BossHandPrefab;

	/// <summary>
	/// Number of hands created in Awake; it is also written into the boss's TextMesh counter.
	/// </summary>
	public int HandsCount;

	/// <summary>
	/// Index of the next hand to dispatch, advanced by one after each dispatch.
	/// </summary>
	public int CurrentHand;

	/// <summary>
	/// Orbit direction, either -1 or 1; it sets the sign of each moveTimer step.
	/// </summary>
	public float DirMovement;

	/// <summary>
	/// Accumulated orbit phase; both the orbit angle and the radius are derived from it.
	/// </summary>
	private float moveTimer;

	public List<GameObject> ListHands = new List<GameObject>();

	public List<Vector3> HandsAttackPositions = new List<Vector3>();

	/// <summary>
	/// One flag per hand, parallel to ListHands and all false at spawn; SetLastHand requires every
	/// flag to be true before the boss can be attacked.
	/// </summary>
	public List<bool> ListShooted = new List<bool>();

	/// <summary>
	/// Absolute time at which the boss next toggles between idling and running.
	/// </summary>
	public float IdleTimer;

	private Vector3 targetPos;

	public float TimeToExit;

	/// <summary>
	/// Absolute time after which an exiting boss fades out, set by SetLastHand.
	/// </summary>
	public float ExitTimer;

	public bool Exit;

	/// <summary>
	/// Guards the fade-out so that its sound and delayed Destroy run only once.
	/// </summary>
	public bool exitState;

	private void Awake()
	{
		this.SpawnBossHands();
		this.DirMovement = 1f;
		this.SetIdleTimer();
		// ChangeState uses aSource, so the AudioSource must sit on the same GameObject.
		this.aSource = base.GetComponent<AudioSource>();
	}

	private void SpawnBossHands()
	{
		for (int i = 0; i < this.HandsCount; i++)
		{
			GameObject hand = UnityEngine.Object.Instantiate(this.BossHandPrefab) as GameObject;
			hand.transform.position = base.transform.position;
			hand.transform.rotation = Quaternion.identity;
			// Each hand starts at the boss's position with identity rotation and unit scale.
			hand.transform.localScale = Vector3.one;
			hand.GetComponent<BossHand>().TargetTransform = base.gameObject.transform;
			this.ListHands.Add(hand);
			this.ListShooted.Add(false);
		}
		// Transform.Find returns null if this child path is missing, so the prefab must keep this
		// hierarchy or GetComponent throws.
		base.gameObject.transform.Find("boss@idle/health_1/handsnum").GetComponent<TextMesh>().text = this.HandsCount.ToString();
	}

	private void OnDestroy()
	{
		// Keeps the spawner's count, enemy list and boss flag consistent whenever the boss is
		// destroyed, whether by death or by fading out.
		EnemySpawner.Instance.CurrentEnemyCount--;
		EnemySpawner.Instance.Enemies.Remove(this);
		EnemySpawner.Instance.BossSpawned = false;
	}

	public void SetBehaviour(Monster.Behaviour newBehaviour)
	{
		// Only stores the behaviour; neither case adds any side effect.
		this.CMonsterBehaviour = newBehaviour;
		switch (newBehaviour)
		{
		case Monster.Behaviour.Floating:
			break;
		case Monster.Behaviour.Engaged:
			break;
		}
	}

	private IEnumerator GetRandomPosition()
	{
		this.blockMovement = true;
		yield return new WaitForSeconds(Random.Range(1f, 3f));
		// Picks a point within ±4 units on X and Z of the current position, after a pause of 1 to
		// 3 seconds.
		this.PositionToMove = base.transform.position + new Vector3(Random.Range(-4f, 4f), 0f, Random.Range(-4f, 4f));
		this.blockMovement = false;
	}

	public override void ChangeState(Monster.MonsterState newState)
	{
		this.CMonsterState = newState;
		switch (this.CMonsterState)
		{
		case Monster.MonsterState.Move:
			if (!this.aSource.isPlaying)
			{
				this.aSource.Play();
			}
			// Plays the shared enemy clip plus the boss's appearance clip at the spawn point.
			AudioSource.PlayClipAtPoint(AudioBank.Instance.ClipsEnemyShared[0], base.transform.position);
			AudioSource.PlayClipAtPoint(AudioBank.Instance.GetAudioClip(AudioBank.Instance.EnemyAudioList[3].ClipsApperance), base.transform.position);
			this.MonsterAnimatorBase.SetTrigger("spawn");
			this.MonsterAnimator.SetTrigger("idle");
			Debug.Log("State: Move");
			// First hand dispatch happens between MinBehaviourTime and MaxBehaviourTime seconds
			// after entering Move.
			this.BehaviourTimer = Time.time + Random.Range(this.MinBehaviourTime, this.MaxBehaviourTime);
			this.SetBehaviour(Monster.Behaviour.Floating);
			// MovePosition becomes the per-frame move routine.
			this.CurrentMoveState = MovePosition;
			break;
		case Monster.MonsterState.Attack:
			WeaponController.Instance.lastEnemy = null;
			Debug.Log("State: Attack");
			this.CurrentMoveState = MoveStateEmpty;
			break;
		case Monster.MonsterState.Dodge:
		{
			Debug.Log("State: Dodge");
			float distanceMovement = Random.Range(2f, 6f);
			// Moves away from the side that was hit: lastHitPos is in local space, so a hit at x =
			// -0.3 with a distance of 4 moves 4 units along +right, plus up to ±1 vertically.
			this.targetMovementPos = new Vector3(base.transform.position.x, base.transform.position.y, base.transform.position.z) + ((!(this.lastHitPos.x < 0f)) ? (-base.transform.right * distanceMovement) : (base.transform.right * distanceMovement)) + base.transform.up * Random.Range(-1f, 1f);
			float animationCurveDuration = 0.6f;
			// The curves are keyed on absolute time, so evaluating them at Time.time covers the
			// 0.6 s dodge.
			this.DodgeAnimationCurveX = AnimationCurve.EaseInOut(Time.time, base.transform.position.x, Time.time + animationCurveDuration, this.targetMovementPos.x);
			this.DodgeAnimationCurveY = AnimationCurve.EaseInOut(Time.time, base.transform.position.y, Time.time + animationCurveDuration, this.targetMovementPos.y);
			this.DodgeAnimationCurveZ = AnimationCurve.EaseInOut(Time.time, base.transform.position.z, Time.time + animationCurveDuration, this.targetMovementPos.z);
			this.CurrentMoveState = MoveSideways;
			break;
		}
		case Monster.MonsterState.Die:
			CompassController.Instance.UpdateCompassTargets();
			if (this.aSource.isPlaying)
			{
				this.aSource.Stop();
			}
			AudioSource.PlayClipAtPoint(AudioBank.Instance.ClipsEnemyShared[0], base.transform.position);
			AudioSource.PlayClipAtPoint(AudioBank.Instance.EnemyAudioList[3].ClipsDeath[0], base.transform.position);
			WeaponController.Instance.BlockMonsterAttack = base.gameObject;
			WeaponController.Instance.lastEnemy = null;
			Debug.Log("State: Die");
			this.MonsterAnimatorBase.SetTrigger("die");
			this.CurrentMoveState = MoveStateEmpty;
			// Disabling the collider stops further hits during the 2 s before destruction.
			base.gameObject.GetComponent<BoxCollider>().enabled = false;
			// Integer Random.Range excludes the max, so ran is 0 or 1 and a bonus drops half the
			// time.
			int ran = Random.Range(0, 2);
			if (ran > 0)
			{
				UnityEngine.Object.Instantiate(this.BonusPrefab, base.transform.position, Quaternion.identity);
			}
			GameController.Instance.SessionWitchKills++;
			this.PlayerAddScore();
			UnityEngine.Object.Destroy(base.gameObject, 2f);
			break;
		}
	}

	public void OnDeathAnimationEnd()
	{
		Debug.Log("Animation end, destroying gameobject");
		UnityEngine.Object.Destroy(base.gameObject);
	}

	private void MoveStateEmpty()
	{
	}

	public override void TakeDamage(object hitPosVector)
	{
		// Ignoring damage once dying keeps Die from being entered twice.
		if (this.CMonsterState != Monster.MonsterState.Die)
		{
			// Damage is per frame: with DamageFactor 10 at 60 fps, each call removes about 0.17
			// health.
			this.Health -= Time.deltaTime * GameController.Instance.DamageFactor;
			this.lastHitPos = base.transform.InverseTransformPoint((Vector3)hitPosVector);
			if (this.Health < 1f)
			{
				this.ChangeState(Monster.MonsterState.Die);
			}
		}
	}

	public void SetIdleTimer()
	{
		this.IdleTimer = Time.time + Random.Range(4f, 10f);
	}

	public void SetLastHand()
	{
		// Exit always starts the countdown; the code below then decides whether the boss also
		// becomes attackable.
		this.ExitTimer = Time.time + this.TimeToExit;
		this.Exit = true;
		Debug.Log("<color=red>Boss: </color>Last Hand");
		bool allHandsShot = true;
		foreach (bool item in this.ListShooted)
		{
			if (!item)
			{
				allHandsShot = false;
			}
		}
		if (allHandsShot)
		{
			Debug.Log("<color=red>Boss: </color>All hands shooted, enable to attack");
			// Retagging as "enemy" is what makes the boss attackable once all hands are shot.
			base.gameObject.tag = "enemy";
		}
	}

	public override void MovePosition()
	{
		// PositionToMove tracks the camera each frame.
		this.PositionToMove = this.VRCamT.position;
		switch (this.CMonsterBehaviour)
		{
		case Monster.Behaviour.Floating:
			// Hands are dispatched only while not exiting; Engaged marks that a hand is out.
			if (Time.time > this.BehaviourTimer && !this.Exit)
			{
				this.MonsterAnimator.ResetTrigger("runleft");
				this.MonsterAnimator.ResetTrigger("runright");
				this.SetBehaviour(Monster.Behaviour.Engaged);
				this.MonsterAnimator.SetTrigger("attackbegin");
				this.MonsterAnimator.ResetTrigger("idle");
				this.BehaviourTimer = Time.time + Random.Range(this.MinBehaviourTime, this.MaxBehaviourTime);
				this.ListHands[this.CurrentHand].GetComponent<BossHand>().HandIndex = this.CurrentHand;
				this.ListHands[this.CurrentHand].GetComponent<BossHand>().PrepareToAttack();
				this.CurrentHand++;
				// With HandsCount 3, dispatching index 2 makes CurrentHand 3, so hand 2 gets
				// IsLastHand.
				if (this.CurrentHand == this.HandsCount)
				{
					this.ListHands[this.CurrentHand - 1].GetComponent<BossHand>().IsLastHand = true;
				}
			}
			// Fades out once if the exit countdown expires.
			if (this.Exit && Time.time > this.ExitTimer && !this.exitState)
			{
				this.exitState = true;
				this.MonsterAnimatorBase.SetTrigger("fade");
				AudioSource.PlayClipAtPoint(AudioBank.Instance.EnemyAudioList[3].ClipsDeath[1], base.transform.position);
				UnityEngine.Object.Destroy(base.gameObject, 2f);
			}
			// Every 4 to 10 seconds the boss flips between idling in place and running one way
			// around the orbit.
			if (Time.time > this.IdleTimer)
			{
				this.SetIdleTimer();
				if (this.blockMovement)
				{
					this.blockMovement = false;
					// Integer Random.Range(-1, 1) gives -1 or 0, and Mathf.Sign(0) is 1, so the
					// direction is always ±1.
					this.DirMovement = Mathf.Sign(Random.Range(-1, 1));
					if (this.DirMovement < 0f)
					{
						this.MonsterAnimator.SetTrigger("runleft");
					}
					else
					{
						this.MonsterAnimator.SetTrigger("runright");
					}
					this.MonsterAnimator.ResetTrigger("idle");
				}
				else
				{
					this.blockMovement = true;
					this.MonsterAnimator.ResetTrigger("runleft");
					this.MonsterAnimator.ResetTrigger("runright");
					this.MonsterAnimator.SetTrigger("idle");
				}
			}
			if (!this.blockMovement)
			{
				this.moveTimer += Time.deltaTime * this.DirMovement;
				// (sin + 1) × 3 spans 0 to 6 and is clamped to 4 to 6, so when sin is 0 the radius
				// is 3, clamped to 4; the angle turns 10 times slower than the phase.
				float radius = Mathf.Clamp((Mathf.Sin(this.moveTimer) + 1f) * 3f, 4f, 6f);
				this.targetPos = new Vector3(this.VRCamT.position.x + radius * Mathf.Cos(this.moveTimer * 0.1f), this.VRCamT.position.y, this.VRCamT.position.z + radius * Mathf.Sin(this.moveTimer * 0.1f));
			}
			// Lerping even while idle lets the boss settle on its last target instead of stopping
			// dead.
			base.transform.position = Vector3.Lerp(base.transform.position, this.targetPos, Time.deltaTime * this.MoveSpeed);
			break;
		// While Engaged the boss holds its position; ChangeState(Move) is the path in the shown
		// code that returns it to Floating.
		case Monster.Behaviour.Engaged:
			break;
		}
	}

	public override void AttackPlayer()
	{
		// Hits the player for DamageAmount, passing the boss's position so GameController can work
		// out the hit direction.
		GameController.Instance.TakeDamage(this.DamageAmount, base.transform.position, this.VRCamT);
	}

	public override void MoveSideways()
	{
	}

	public override void TargetPositionReached()
	{
	}

	public override void Knockback()
	{
	}
}
