using UnityEngine;

/// <summary>
/// One of a boss's hands. It waits beside its boss until PrepareToAttack, then flies at the player
/// and can be shot. Shot down or arrived, it hands the turn back to the boss and is removed.
/// </summary>
public class BossHand : MonoBehaviour
{
	public Transform TargetTransform;
	public int HandIndex;
	public bool IsLastHand;

	public float Health;
	public float MoveSpeed;
	public float DistanceToAttack;
	public Vector3 WaitOffset;

	bool attacking;
	bool finished;
	BossGhost boss;
	Transform playerHead;

	void Start()
	{
		boss = TargetTransform.GetComponent<BossGhost>();
		playerHead = FindObjectOfType<VRCamera>().transform.GetChild(0);
	}

	public void PrepareToAttack()
	{
		attacking = true;
		gameObject.tag = "enemy";
	}

	void Update()
	{
		// The boss is gone: its waiting hands go with it.
		if (TargetTransform == null)
		{
			Destroy(gameObject);
			return;
		}

		if (!attacking)
		{
			transform.position = Vector3.Lerp(transform.position, TargetTransform.TransformPoint(WaitOffset), Time.deltaTime * MoveSpeed);
			return;
		}

		Vector3 toPlayer = playerHead.position - transform.position;
		if (toPlayer.magnitude > DistanceToAttack)
		{
			transform.position += toPlayer.normalized * Mathf.Min(MoveSpeed * Time.deltaTime, toPlayer.magnitude);
			transform.rotation = Quaternion.LookRotation(toPlayer.normalized, Vector3.up);
		}
		else if (!finished)
		{
			boss.AttackPlayer();
			Finish();
		}
	}

	public void TakeDamage(object hitPosVector)
	{
		if (!attacking || finished)
		{
			return;
		}

		Health -= Time.deltaTime * GameController.Instance.DamageFactor;
		if (Health < 1)
		{
			boss.ListShooted[HandIndex] = true;
			Finish();
		}
	}

	void Finish()
	{
		finished = true;
		boss.SetBehaviour(Monster.Behaviour.Floating);
		if (IsLastHand)
		{
			boss.SetLastHand();
		}
		Destroy(gameObject);
	}
}
