/*
 * Drives a heavier enemy that wanders, engages the player when hurt or when its timer expires, and
 * becomes stunned under sustained fire. ChangeState sets up each MonsterState and picks the
 * movement routine stored in CurrentMoveState. MovePosition detects damage by comparing
 * whole-number Health between frames, while TakeDamage itself only drains health and plays a hit
 * reaction. Knockback launches the body 5 units and deals heavy damage, whereas KnockbackShot only
 * pushes it 2 units. OnDestroy releases the tank's place in EnemySpawner and clears TankSpawned.
 */
using UnityEngine;
using System.Collections;

public class TankGhost : Monster
{
    public GameObject StunFX;
    public float MinBehaviourTime, MaxBehaviourTime;
    public AnimationEventController AnimEventController;

    /// <summary>
    /// This stays false until the first waypoint pause completes, so the pause that starts right
    /// after spawning skips the attack animation.
    /// </summary>
    bool allowAttack;
    public bool Attacked;
    public bool Freezed;
    public float AttackTime;
    /// <summary>
    /// Holds Health from the previous MovePosition call; its integer part is compared with the
    /// current one to detect incoming damage.
    /// </summary>
    public float lastHealth;

    public float EvalTimerShot;
    public bool ShotKnockback;

    public void SetBehaviour(Behaviour newBehaviour)
    {
        CMonsterBehaviour = newBehaviour;

        switch (newBehaviour)
        {
            case Behaviour.Floating:
                StartCoroutine(GetRandomPosition());
                break;
            case Behaviour.Engaged:
                PositionToMove = new Vector3(VRCamT.position.x, 1.3f, VRCamT.position.z);
                break;
        }
    }

    IEnumerator GetRandomPosition()
    {
        if (allowAttack)
        {
            // From the second waypoint on, each pause plays the attack animation for its 0.5 to 1
            // second duration and then resets the trigger.
            MonsterAnimator.SetTrigger("attack");
        }

        blockMovement = true;
        yield return new WaitForSeconds(UnityEngine.Random.Range(0.5f, 1f));
        MonsterAnimator.ResetTrigger("attack");
        PositionToMove = transform.position + new Vector3(UnityEngine.Random.Range(-4f, 4f), 0, UnityEngine.Random.Range(-4f, 4f));
        blockMovement = false;
        allowAttack = true;
    }

    private void OnDestroy()
    {
        EnemySpawner.Instance.CurrentEnemyCount--;
        EnemySpawner.Instance.Enemies.Remove(this);
        // Besides the shared count and list, the spawner's TankSpawned flag is cleared whichever
        // way this object is destroyed.
        EnemySpawner.Instance.TankSpawned = false;
        Debug.Log("<color=red>Blacksmith destroyed</color>");
    }

    public override void ChangeState(MonsterState newState)
    {
        CMonsterState = newState;

        switch (CMonsterState)
        {
            // Random destination, delay before attack, attack if went near
            case MonsterState.Move:
                // Seeding lastHealth here stops the first MovePosition call from reading the spawn
                // as a hit.
                lastHealth = Health;
                AudioSource.PlayClipAtPoint(AudioBank.Instance.ClipsEnemyShared[0], transform.position);
                AudioSource.PlayClipAtPoint(AudioBank.Instance.GetAudioClip(AudioBank.Instance.EnemyAudioList[2].ClipsApperance), transform.position);

                // BlockAttack stays true while the tank wanders and is cleared only on entering
                // Attack.
                AnimEventController.BlockAttack = true;

                MonsterAnimatorBase.SetTrigger("spawn");

                Debug.Log("State: Move");                
                BehaviourTimer = Time.time + UnityEngine.Random.Range(MinBehaviourTime, MaxBehaviourTime);
                SetBehaviour(Behaviour.Floating);
                CurrentMoveState = MovePosition;
                break;

            // Attack
            case MonsterState.Attack:
                AnimEventController.BlockAttack = false;
                AudioSource.PlayClipAtPoint(AudioBank.Instance.GetAudioClip(AudioBank.Instance.EnemyAudioList[2].ClipsAttack), transform.position);

                CurrentMoveState = MoveStateEmpty;
                MonsterAnimatorBase.SetTrigger("attack");
                MonsterAnimator.SetTrigger("attack");
                Debug.Log("State: Attack");
                // Entering Attack schedules destruction after three seconds, and OnDestroy then
                // updates the spawner.
                Destroy(gameObject, 3);
                break;

            // Dodge
            case MonsterState.Dodge:
                break;

            // Die
            case MonsterState.Die:
                CompassController.Instance.UpdateCompassTargets();
                // The stun effect is hidden in case death interrupts a freeze.
                if (StunFX.activeSelf)
                {
                    StunFX.SetActive(false);
                }
                AudioSource.PlayClipAtPoint(AudioBank.Instance.GetAudioClip(AudioBank.Instance.EnemyAudioList[2].ClipsDeath), transform.position);
                WeaponController.Instance.BlockMonsterAttack = gameObject;
                WeaponController.Instance.lastEnemy = null;

                MonsterAnimator.SetTrigger("die");
                MonsterAnimatorBase.SetTrigger("die");
                Debug.Log("State: Die");
                CurrentMoveState = MoveStateEmpty;
                gameObject.GetComponent<BoxCollider>().enabled = false;
                GameController.Instance.SessionBlacksmithKills++;
                PlayerAddScore();
                // Random.Range with int arguments excludes 2, so a bonus drops half of the time.
                int ran = UnityEngine.Random.Range(0, 2);
                if (ran > 0)
                {
                    Instantiate(BonusPrefab, transform.position, Quaternion.identity);
                }

                Destroy(gameObject, 3f);
                break;
        }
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
        // The hit reaction plays only at the start of a damage streak and never during the attack
        // state. Once MovePosition sets Attacked, the reaction is suppressed until the streak
        // ends.
        if (!Attacked)
        {
            if(CMonsterState != MonsterState.Attack)
            {
                MonsterAnimator.SetTrigger("hit");
            }
        }

        // Health falls by DamageFactor per second of exposure, while FreezeFactor grows at twice
        // the elapsed time; e.g. 0.5 s of hits adds 1 to FreezeFactor.
        Health -= Time.deltaTime * GameController.Instance.DamageFactor;
        FreezeFactor += Time.deltaTime * 2;
        lastHitPos = transform.InverseTransformPoint((Vector3)hitPosVector);

        if (Health < 1)
        {
            ChangeState(MonsterState.Die);
        }
    }

    public override void MovePosition()
    {
        // A hit counts only when the integer part changes: 250.7 to 249.9 sets Attacked, but 250.7
        // to 250.2 does not, so light damage may register on a later frame. The first registered
        // hit switches the tank to Engaged.
        if((int)lastHealth != (int)Health)
        {
            Attacked = true;
            if (CMonsterBehaviour != Behaviour.Engaged)
            {
                SetBehaviour(Behaviour.Engaged);
            }
        }
        else
        {
            // The first frame whose whole-number Health matches the previous one ends the streak:
            // reactions reset, the stun clears and AttackTime restarts from zero.
            if (Attacked)
            {
                MonsterAnimator.ResetTrigger("hit");
                MonsterAnimator.ResetTrigger("freeze");
                StunFX.SetActive(false);
                Freezed = false;
                Attacked = false;
                MonsterAnimator.SetTrigger("idle");
                AttackTime = 0;
            }
        }

        lastHealth = Health;

        if (Attacked)
        {
            // A streak longer than one second freezes the tank once; Freezed stops the sound and
            // effect from replaying each frame.
            AttackTime += Time.deltaTime;
            if (AttackTime > 1)
            {
                if (!Freezed)
                {
                    AudioSource.PlayClipAtPoint(AudioBank.Instance.GetAudioClip(AudioBank.Instance.EnemyAudioList[2].ClipsOther), transform.position);
                    Debug.Log("Freeze!!!");
                    StunFX.SetActive(true);
                    Freezed = true;
                    MonsterAnimator.SetTrigger("freeze");
                }
            }
        }

        // Because of the Engaged guard, PositionToMove is captured once when the tank engages and
        // not refreshed, so it heads for where the player stood at that moment.
        if(Time.time > BehaviourTimer && CMonsterBehaviour != Behaviour.Engaged)
        {
            SetBehaviour(Behaviour.Engaged);
        }

        switch (CMonsterBehaviour)
        {
            // Random destination, follow player if near
            case Behaviour.Floating:
                // While Attacked, the tank holds still in either behaviour, which together with
                // the freeze pins it in place under fire.
                if (blockMovement || Attacked)
                {
                    break;
                }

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
                if (Attacked)
                {
                    break;
                }

                float distanceToPlayer = Vector3.Distance(VRCamT.position, transform.position);
                if (distanceToPlayer > DistanceToAttack)
                {
                    // Chasing uses plain MoveSpeed; e.g. MoveSpeed 1 at 60 fps covers about 1.7%
                    // of the remaining distance per frame.
                    transform.position = Vector3.Lerp(transform.position, PositionToMove, Time.deltaTime * MoveSpeed * 1f);
                }
                else
                {
                    ChangeState(MonsterState.Attack);
                }
                break;
        }
    }

    public override void MoveSideways()
    {

    }

    public override void TargetPositionReached()
    {

    }

    public override void AttackPlayer()
    {
        AudioSource.PlayClipAtPoint(AudioBank.Instance.GetAudioClip(AudioBank.Instance.PlayerSounds.ClipsPlayerHits), transform.position);
        GameController.Instance.TakeDamage(DamageAmount, transform.forward, VRCamT.GetChild(0));
    }

    public void KnockbackShot()
    {
        // This is a short fixed push: 2 units away from the camera over exactly one second,
        // hopping 0.2 to 0.4 units at 0.5 s. Unlike Knockback, it deals no damage and leaves the
        // tangents unsmoothed.
        Vector3 newTargetPosition = transform.position + ((transform.position - VRCamT.position).normalized * 2);

        DropAnimationCurveX = new AnimationCurve();
        DropAnimationCurveX.AddKey(0, transform.position.x);
        DropAnimationCurveX.AddKey(1, newTargetPosition.x);

        DropAnimationCurveY = new AnimationCurve();
        DropAnimationCurveY.AddKey(0, transform.position.y);

        float jumpHeight = UnityEngine.Random.Range(0.2f, 0.4f);
        DropAnimationCurveY.AddKey(0.5f, transform.position.y + jumpHeight);

        DropAnimationCurveY.AddKey(1f, transform.position.y);
        DropAnimationCurveZ = new AnimationCurve();
        DropAnimationCurveZ.AddKey(0, transform.position.z);
        DropAnimationCurveZ.AddKey(1f, newTargetPosition.z);
        
        // This push runs on its own clock in EvalTimerShot, apart from EvalTimer.
        EvalTimerShot = Time.time;

        CurrentMoveState = UpdateKnockbackShot;
    }

    public override void Knockback()
    {
        // The launch goes 5 units away from the camera. X and Z land after a random 1 to 1.5 s per
        // axis, and Y hops 0.2 to 0.5 units at 0.4 to 0.7 s before returning to its start height.
        Vector3 newTargetPosition = transform.position + ((transform.position - VRCamT.position).normalized * 5);

        DropAnimationCurveX = new AnimationCurve();
        DropAnimationCurveX.AddKey(0, transform.position.x);
        DropAnimationCurveX.AddKey(UnityEngine.Random.Range(1f, 1.5f), newTargetPosition.x);

        DropAnimationCurveY = new AnimationCurve();
        DropAnimationCurveY.AddKey(0, transform.position.y);

        float jumpHeight = UnityEngine.Random.Range(0.2f, 0.5f);
        DropAnimationCurveY.AddKey(UnityEngine.Random.Range(0.4f, 0.7f), transform.position.y + jumpHeight);

        DropAnimationCurveY.AddKey(UnityEngine.Random.Range(1f, 1.5f), transform.position.y);
        DropAnimationCurveZ = new AnimationCurve();
        DropAnimationCurveZ.AddKey(0, transform.position.z);
        DropAnimationCurveZ.AddKey(UnityEngine.Random.Range(1f, 1.5f), newTargetPosition.z);

        DropAnimationCurveX.SmoothTangents(1, 100);
        DropAnimationCurveY.SmoothTangents(2, 100);
        DropAnimationCurveZ.SmoothTangents(1, 100);

        EvalTimer = Time.time;
        // Subtracting 1000 to 1200 and then calling TakeDamage applies the Health < 1 check at
        // once. A tank with 1500 health survives at about 300 to 500, and when MovePosition
        // resumes it reads the drop as a hit.
        Health -= UnityEngine.Random.Range(1000f, 1200f);
        TakeDamage(Vector3.zero);

        // This is set after TakeDamage, so a fatal knockback still overrides Die's MoveStateEmpty
        // and carries the body.
        CurrentMoveState = UpdateKnockback;
    }

    public void UpdateKnockback()
    {
        transform.position = new Vector3(DropAnimationCurveX.Evaluate(Time.time - EvalTimer), DropAnimationCurveY.Evaluate(Time.time - EvalTimer), DropAnimationCurveZ.Evaluate(Time.time - EvalTimer));
        // The two-second window outlasts the latest key at 1.5 s, and a dying tank stays on this
        // routine until it is destroyed.
        if (Time.time > EvalTimer + 2 && CMonsterState != MonsterState.Die)
        {
            CurrentMoveState = MovePosition;
        }
    }

    public void UpdateKnockbackShot()
    {
        transform.position = new Vector3(DropAnimationCurveX.Evaluate(Time.time - EvalTimerShot), DropAnimationCurveY.Evaluate(Time.time - EvalTimerShot), DropAnimationCurveZ.Evaluate(Time.time - EvalTimerShot));
        // The keys end at 1 s, so the last second holds the tank at its landing point before
        // MovePosition resumes.
        if (Time.time > EvalTimerShot + 2)
        {
            ShotKnockback = false;
            CurrentMoveState = MovePosition;
        }
    }
}
