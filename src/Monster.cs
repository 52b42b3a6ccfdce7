using System;
using UnityEngine;

/// <summary>
/// Base of the ghosts. Start finds the camera rig and enters Move; Update runs whatever movement
/// the current state assigned to CurrentMoveState.
/// </summary>
public abstract class Monster : MonoBehaviour
{
	public enum MonsterState { Move, Attack, Dodge, Die }

	public enum Behaviour { Floating, Engaged }

	public MonsterState CMonsterState;
	public Behaviour CMonsterBehaviour;

	public float Health;
	public float FreezeFactor;
	public float MoveSpeed;
	public float DistanceToAttack;
	public int DamageAmount;
	public int Score;

	public float BehaviourTimer;
	public float EvalTimer;

	public Vector3 PositionToMove;
	public Vector3 targetMovementPos;
	public Vector3 lastHitPos;
	public bool blockMovement;

	public AnimationCurve DodgeAnimationCurveX, DodgeAnimationCurveY, DodgeAnimationCurveZ;
	public AnimationCurve DropAnimationCurveX, DropAnimationCurveY, DropAnimationCurveZ;

	public Transform VRCamT;
	public Animator MonsterAnimator;
	public Animator MonsterAnimatorBase;
	public GameObject BonusPrefab;

	public Action CurrentMoveState;

	void Start()
	{
		VRCamT = FindObjectOfType<VRCamera>().transform;
		ChangeState(MonsterState.Move);
	}

	void Update()
	{
		CurrentMoveState();
	}

	public abstract void ChangeState(MonsterState newState);

	// Reached through SendMessage("TakeDamage", hitPoint), which passes the point as an object.
	public abstract void TakeDamage(object hitPosVector);

	public abstract void MovePosition();

	public abstract void MoveSideways();

	public abstract void TargetPositionReached();

	public abstract void AttackPlayer();

	public abstract void Knockback();

	/// <summary>
	/// Removes the ghost at once, so its OnDestroy has updated the spawner before the caller goes on.
	/// </summary>
	public void Kill()
	{
		DestroyImmediate(gameObject);
	}

	public void PlayerAddScore()
	{
		GameController.Instance.AddScore(Score);
	}
}
