using UnityEngine;

/// <summary>
/// The weapon beam. While the trigger is held it casts a ray along the head's view: an "enemy" it
/// hits takes damage every frame, a bonus it hits is pulled in.
/// </summary>
public class WeaponController : MonoBehaviour
{
	public static WeaponController Instance;

	public Transform VrCamTransform;

	public GameObject lastEnemy;

	/// <summary>
	/// A dying ghost that the beam no longer hurts.
	/// </summary>
	public GameObject BlockMonsterAttack;

	public Material WeaponMaterial;
	public Texture GlowTexture;
	public Texture DamageBonusGlowTexture;

	public float RayLength = 100f;

	// Everything but the back sphere on layer 10.
	int layerMask = ~(1 << 10);

	void Awake()
	{
		Instance = this.gameObject.GetComponent<WeaponController>();
	}

	/// <summary>
	/// True puts the normal glow on the weapon, false the damage bonus's glow.
	/// </summary>
	public void SetAttackGlowTexture(bool normal)
	{
		WeaponMaterial.SetTexture("_GlowTex", normal ? GlowTexture : DamageBonusGlowTexture);
	}

	void Update()
	{
		if (!Input.GetMouseButton(0))
		{
			return;
		}

		RaycastHit hit;
		if (Physics.Raycast(VrCamTransform.position, VrCamTransform.forward, out hit, RayLength, layerMask))
		{
			GameObject hitObject = hit.collider.gameObject;

			if (hitObject.tag == "enemy" && hitObject != BlockMonsterAttack)
			{
				hitObject.SendMessage("TakeDamage", hit.point);
				lastEnemy = hitObject;
			}

			BonusItem bonus = hitObject.GetComponent<BonusItem>();
			if (bonus != null)
			{
				bonus.DistFactor += Time.deltaTime * GameController.Instance.BonusSpeed;
			}
		}
	}
}
