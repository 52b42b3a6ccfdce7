/*
 * Forwards an animation event to CMonster.AttackPlayer unless BlockAttack is set.
 */
using UnityEngine;

public class AnimationEventController : MonoBehaviour {

public Monster CMonster;
public bool BlockAttack;
public void OnAnimationEvent()
{
if (!BlockAttack)
{CMonster.AttackPlayer();}
}

}
