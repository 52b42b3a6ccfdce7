/*
 * Drives a basic enemy through spawn, wander, chase, attack and death. ChangeState sets up each
 * MonsterState and swaps in the movement routine held in CurrentMoveState. In Move, MovePosition
 * wanders between random waypoints until BehaviourTimer expires, then chases the player and
 * switches to Attack within DistanceToAttack. TakeDamage drains Health while the ghost is hit, and
 * Knockback forces a launch with heavy damage; either can end in Die. Attack and Die both schedule
 * destruction after three seconds, and OnDestroy removes the ghost from EnemySpawner's count and
 * list.
 */
using UnityEngine;
using System.Collections;

public class SimpleGhost : Monster
{
    public float MinBehaviourTime, MaxBehaviourTime;

    /// <summary>
    /// Runs on every destruction path (attack, death, animation event), keeping EnemySpawner's
    /// count and list in step with live ghosts.
    /// </summary>
    private void OnDestroy()
    {
        EnemySpawner.Instance.CurrentEnemyCount--;
        EnemySpawner.Instance.Enemies.Remove(this);
        Debug.Log("<color=red>Prisoner destroyed</color>");
    }

    public void SetBehaviour(Behaviour newBehaviour)
    {
        CMonsterBehaviour = newBehaviour;

        switch (newBehaviour)
        {
            case Behaviour.Floating:
                StartCoroutine(GetRandomPosition());
                break;
            case Behaviour.Engaged:
                // The target is the player's horizontal position at a fixed height of 1.3. Once
                // BehaviourTimer has passed, MovePosition calls this every frame, so the target
                // keeps following the camera.
                PositionToMove = new Vector3(VRCamT.position.x, 1.3f, VRCamT.position.z);
                break;
        }
    }

    IEnumerator GetRandomPosition()
    {
        MonsterAnimator.ResetTrigger("run");
        MonsterAnimator.ResetTrigger("idle");
        MonsterAnimator.SetTrigger("idle");

        // Setting blockMovement before the wait stops MovePosition from moving the ghost or
        // starting another copy of this coroutine while it idles for 1 to 3 seconds.
        blockMovement = true;
        yield return new WaitForSeconds(UnityEngine.Random.Range(1f, 3f));
        // The new waypoint lies up to 4 units away on X and Z from where the ghost stopped, at the
        // same height.
        PositionToMove = transform.position + new Vector3(UnityEngine.Random.Range(-4f, 4f), 0, UnityEngine.Random.Range(-4f, 4f));
        blockMovement = false;
        MonsterAnimator.SetTrigger("run");
    }

    public override void ChangeState(MonsterState newState)
    {
        CMonsterState = newState;

        switch (CMonsterState)
        {
            // Move towards the random postion for a specific tine
            case MonsterState.Move:
                AudioSource.PlayClipAtPoint(AudioBank.Instance.ClipsEnemyShared[0], transform.position);
                AudioSource.PlayClipAtPoint(AudioBank.Instance.GetAudioClip(AudioBank.Instance.EnemyAudioList[0].ClipsApperance), transform.position);

                MonsterAnimatorBase.SetTrigger("spawn");

                Debug.Log("State: Move");
                // The wander phase lasts a random MinBehaviourTime to MaxBehaviourTime seconds
                // from now; e.g. 5 and 10 make the ghost engage somewhere between 5 and 10 seconds
                // after spawning.
                BehaviourTimer = Time.time + UnityEngine.Random.Range(MinBehaviourTime, MaxBehaviourTime);
                SetBehaviour(Behaviour.Floating);
                CurrentMoveState = MovePosition;
                break;

            case MonsterState.Attack:
                // Attacking ends this ghost: movement stops and the object is destroyed after
                // three seconds, which also runs OnDestroy.
                WeaponController.Instance.lastEnemy = null;
                Debug.Log("State: Attack");
                MonsterAnimator.SetTrigger("attack");
                MonsterAnimatorBase.SetTrigger("attack");
                CurrentMoveState = MoveStateEmpty;
                AudioSource.PlayClipAtPoint(AudioBank.Instance.GetAudioClip(AudioBank.Instance.EnemyAudioList[0].ClipsAttack), transform.position);
                Destroy(gameObject, 3);
                break;

            // Dodge from the weapon impact
            case MonsterState.Dodge:
                Debug.Log("State: Dodge");
                float distanceMovement = UnityEngine.Random.Range(2f, 6f);
                // lastHitPos is in the ghost's local space, so a hit with negative x (its left
                // side) sends it 2 to 6 units to its right, and the reverse for the other side,
                // with up to 1 unit of vertical drift.
                targetMovementPos = new Vector3(transform.position.x, transform.position.y, transform.position.z)
                                  + (lastHitPos.x < 0 ? transform.right * distanceMovement : -transform.right * distanceMovement)
                                  + (transform.up * UnityEngine.Random.Range(-1f, 1f));
                float animationCurveDuration = 0.6f;
                // The curves are keyed on absolute Time.time, so they must be evaluated with
                // Time.time itself, and they finish 0.6 seconds after the dodge starts.
                DodgeAnimationCurveX = AnimationCurve.EaseInOut(Time.time, transform.position.x, Time.time + animationCurveDuration, targetMovementPos.x);
                DodgeAnimationCurveY = AnimationCurve.EaseInOut(Time.time, transform.position.y, Time.time + animationCurveDuration, targetMovementPos.y);
                DodgeAnimationCurveZ = AnimationCurve.EaseInOut(Time.time, transform.position.z, Time.time + animationCurveDuration, targetMovementPos.z);
                CurrentMoveState = MoveSideways;
                break;

            // Die
            case MonsterState.Die:
                CompassController.Instance.UpdateCompassTargets();
                AudioSource.PlayClipAtPoint(AudioBank.Instance.GetAudioClip(AudioBank.Instance.EnemyAudioList[0].ClipsDeath), transform.position);
                AudioSource.PlayClipAtPoint(AudioBank.Instance.GetAudioClip(AudioBank.Instance.ClipsEnemyBurns), transform.position);
                WeaponController.Instance.BlockMonsterAttack = gameObject;
                WeaponController.Instance.lastEnemy = null;
                Debug.Log("State: Die");
                MonsterAnimator.SetTrigger("die");
                MonsterAnimatorBase.SetTrigger("die");
                CurrentMoveState = MoveStateEmpty;
                // Disabling the collider stops further hits and raycasts from reaching the dying
                // ghost.
                gameObject.GetComponent<BoxCollider>().enabled = false;
                GameController.Instance.SessionMartyrKills++;
                PlayerAddScore();
                // Random.Range with int arguments excludes the maximum, so ran is 0 or 1 and a
                // bonus drops half of the time.
                int ran = UnityEngine.Random.Range(0, 2);
                if (ran > 0)
                {
                    Instantiate(BonusPrefab, transform.position, Quaternion.identity);
                }
                // This is a fallback destruction; OnDeathAnimationEnd may destroy the object
                // sooner.
                Destroy(gameObject, 3f);
                break;
        }
    }

    // Function is called by animation event
    public void OnDeathAnimationEnd()
    {
        Debug.Log("Animation end, destroying gameobject");

        Destroy(gameObject);
    }

    void MoveStateEmpty()
    {
    }

    // Taking weapon impact damage
    public override void TakeDamage(object hitPosVector)
    {
        if (CMonsterState == MonsterState.Die)
        {
            return;
        }

        // Damage scales with frame time, so continuous hits remove DamageFactor health per second;
        // e.g. Health 300 with DamageFactor 100 dies after about three seconds of exposure.
        Health -= Time.deltaTime * GameController.Instance.DamageFactor;
        // hitPosVector must box a Vector3, or the cast throws.
        lastHitPos = transform.InverseTransformPoint((Vector3)hitPosVector);

        // Death triggers when Health drops below 1, not at zero, and the Die guard above keeps
        // later hits from running the death setup again.
        if (Health < 1)
        {
            ChangeState(MonsterState.Die);
        }
    }

    public override void MovePosition()
    {
        // After the timer expires, SetBehaviour(Engaged) runs every frame, refreshing
        // PositionToMove to the player's current position.
        if(Time.time > BehaviourTimer)
        {
            SetBehaviour(Behaviour.Engaged);
        }

        switch (CMonsterBehaviour)
        {
            // Random destination, follow player if near
            case Behaviour.Floating:
                if (blockMovement)
                {
                    break;
                }

                // Within 0.5 units of the waypoint the ghost pauses and picks a new one. Otherwise
                // it Slerps toward the waypoint by deltaTime*MoveSpeed each frame, slowing as it
                // nears.
                if (Vector3.Distance(transform.position, PositionToMove) < 0.5f)
                {
                    StartCoroutine(GetRandomPosition());
                }
                else
                {
                    transform.position = Vector3.Slerp(transform.position, PositionToMove, Time.deltaTime * MoveSpeed);
                }
                break;

            case Behaviour.Engaged:
                float distanceToPlayer = Vector3.Distance(VRCamT.position, transform.position);
                if (distanceToPlayer > DistanceToAttack)
                {
                    // Chasing uses Lerp at double speed; e.g. MoveSpeed 1 at 60 fps covers about
                    // 3% of the remaining distance each frame.
                    transform.position = Vector3.Lerp(transform.position, PositionToMove, Time.deltaTime * MoveSpeed * 2);
                }
                else
                {
                    ChangeState(MonsterState.Attack);
                }
                break;
        }
    }

    public override void AttackPlayer()
    {
        AudioSource.PlayClipAtPoint(AudioBank.Instance.GetAudioClip(AudioBank.Instance.PlayerSounds.ClipsPlayerHits), transform.position);
        GameController.Instance.TakeDamage(DamageAmount, transform.forward, VRCamT.GetChild(0));
    }

    public override void MoveSideways()
    {
    }

    public override void TargetPositionReached()
    {
    }

    public override void Knockback()
    {
        // The launch point is 5 units straight away from the camera. Only its X and Z are used,
        // while the Y curve hops and lands back at the start height.
        Vector3 newTargetPosition = transform.position + ((transform.position - VRCamT.position).normalized * 5); 

        DropAnimationCurveX = new AnimationCurve();
        DropAnimationCurveX.AddKey(0, transform.position.x);
        // X and Z reach the target after a random 1 to 1.5 seconds, chosen separately per axis,
        // and Y peaks 0.5 to 1.5 units up at 0.4 to 0.7 seconds.
        DropAnimationCurveX.AddKey(UnityEngine.Random.Range(1f, 1.5f), newTargetPosition.x);

        DropAnimationCurveY = new AnimationCurve();
        DropAnimationCurveY.AddKey(0, transform.position.y);

        float jumpHeight = UnityEngine.Random.Range(0.5f, 1.5f);
        DropAnimationCurveY.AddKey(UnityEngine.Random.Range(0.4f, 0.7f), transform.position.y + jumpHeight);

        DropAnimationCurveY.AddKey(UnityEngine.Random.Range(1f, 1.5f), transform.position.y);
        DropAnimationCurveZ = new AnimationCurve();
        DropAnimationCurveZ.AddKey(0, transform.position.z);
        DropAnimationCurveZ.AddKey(UnityEngine.Random.Range(1f, 1.5f), newTargetPosition.z);

        DropAnimationCurveX.SmoothTangents(1, 100);
        DropAnimationCurveY.SmoothTangents(2, 100);
        DropAnimationCurveZ.SmoothTangents(1, 100);

        EvalTimer = Time.time;
        // Subtracting 1000 to 1200 and then calling TakeDamage runs its Health < 1 check at once;
        // e.g. Health 800 minus 1100 leaves -300 and enters Die. The Vector3.zero argument only
        // sets lastHitPos.
        Health -= UnityEngine.Random.Range(1000f, 1200f);
        TakeDamage(Vector3.zero);        

        // This is assigned after TakeDamage, so it replaces the MoveStateEmpty set by Die and the
        // body still flies back.
        CurrentMoveState = UpdateKnockback;
    }

    public void UpdateKnockback()
    {
        // The curves are keyed from zero, so time is measured from EvalTimer. After two seconds
        // control returns to MovePosition unless the ghost is dying, in which case this routine
        // keeps driving it until it is destroyed.
        transform.position = new Vector3(DropAnimationCurveX.Evaluate(Time.time - EvalTimer), DropAnimationCurveY.Evaluate(Time.time - EvalTimer), DropAnimationCurveZ.Evaluate(Time.time - EvalTimer));
        if (Time.time > EvalTimer + 2 && CMonsterState != MonsterState.Die)
        {
            CurrentMoveState = MovePosition;
        }
    }
}
