/*
 * Drives a horizontal compass bar that places a marker for each tracked enemy, plus one for the
 * pause button, by its horizontal angle from the VR camera's forward direction. InitCompass sizes
 * the bar images and creates a fixed pool of hidden marker images, and ClearCompass destroys them.
 * Once initialised, Update calls UpdateCompass every frame, which also scrolls the ruler texture
 * as the camera's yaw changes. UpdateCompassTargets shows, hides and re-skins markers by enemy
 * type. Marker i follows EnemySpawner.Instance.Enemies[i].
 */
using UnityEngine;
using UnityEngine.UI;

public class CompassController : MonoBehaviour {

public Transform PauseButton;
public Image PauseCompassTarget;
	private int maxTargets;
	public GameObject TargetPrefab;
	public Transform TargetsRoot;
	public Image[] ArrTargetImages;
	private bool isInit = false;
	public float CompassWidth;
	public Image CompassRulerImage;
	public Image CompassBackImage;
public Vector3 lastAngle = Vector3.zero;
	public static CompassController Instance;
	public RawImage CompassRotRuler;

	public Sprite TargetBagSprite;
	public Sprite TargetBossSprite;
	public Sprite TargetFastSprite;
	public Sprite TargetTankSprite;

	void Awake()
	{
		// Awake runs before any Start, so Instance is ready for other scripts' Start methods.
		Instance = this.gameObject.GetComponent<CompassController>();
	}

	public void InitCompass(int targetsCount)
	{
		CompassBackImage.rectTransform.sizeDelta = new Vector2(CompassWidth, CompassBackImage.rectTransform.sizeDelta.y);
		CompassRulerImage.rectTransform.sizeDelta = new Vector2(CompassWidth, CompassRulerImage.rectTransform.sizeDelta.y);
		CompassRotRuler.rectTransform.sizeDelta = new Vector2(CompassWidth, CompassRotRuler.rectTransform.sizeDelta.y);


		maxTargets = targetsCount;
		// One marker per index up to targetsCount. Enemies at higher indices never get a marker.
		ArrTargetImages = new Image[maxTargets];

		for (int i = 0; i < maxTargets; i++)
		{
			GameObject target = Instantiate(TargetPrefab) as GameObject;

			target.transform.SetParent(TargetsRoot);

			// The local transform is reset after parenting so markers start centred at scale 1
			// under TargetsRoot.
			target.transform.localPosition = Vector3.zero;
			target.transform.rotation = Quaternion.identity;
			target.transform.localRotation = Quaternion.identity;
			target.transform.localScale = Vector3.one;

			ArrTargetImages[i] = target.GetComponent<Image>();

			ArrTargetImages[i].enabled = false;
		}

		isInit =true;
	}

	public void ClearCompass()
	{
		// Clearing isInit first stops Update from touching markers being destroyed. InitCompass
		// must run again before the compass updates.
		isInit = false;
		Debug.Log("Clearing Compass");
for (int i = 0; i < maxTargets; i++)
{
Destroy(ArrTargetImages[i].gameObject);
}

	}

	public void Update () 
	{

		if (!isInit)
		{
			return;
		}

		UpdateCompass();
	}

	public void UpdateCompassTargets()
	{
		for (int i = 0; i < maxTargets; i++)
		{
			// Only a live enemy at this index gets a visible marker; a dead or missing one hides
			// it.
			if (EnemySpawner.Instance.Enemies.Count > i && EnemySpawner.Instance.Enemies[i].CMonsterState != Monster.MonsterState.Die)
			{
			ArrTargetImages[i].enabled = true;

			// The sprite is chosen by runtime class name. Any other class name keeps whatever
			// sprite the marker already had.
			System.Type t = EnemySpawner.Instance.Enemies[i].GetType().UnderlyingSystemType;

				string typeName = t.Name;

				switch(typeName)
				{
				case "BossGhost":
				ArrTargetImages[i].sprite = TargetBossSprite;
				// The marker is sized to the sprite texture's pixel dimensions.
				ArrTargetImages[i].rectTransform.sizeDelta = new Vector2(TargetBossSprite.texture.width,TargetBossSprite.texture.height);
				break;

				case "FastGhost":
				ArrTargetImages[i].sprite = TargetFastSprite;
				ArrTargetImages[i].rectTransform.sizeDelta = new Vector2(TargetFastSprite.texture.width,TargetFastSprite.texture.height);
				break;

				case "TankGhost":
				ArrTargetImages[i].sprite = TargetTankSprite;
				ArrTargetImages[i].rectTransform.sizeDelta = new Vector2(TargetTankSprite.texture.width,TargetTankSprite.texture.height);
				break;

				case "SimpleGhost":
				ArrTargetImages[i].sprite = TargetBagSprite;
				ArrTargetImages[i].rectTransform.sizeDelta = new Vector2(TargetBagSprite.texture.width,TargetBagSprite.texture.height);
				break;

				default:
				break;
				}

			}

			else
			{
				ArrTargetImages[i].enabled = false;
			}
		}
	}
	
    public void UpdateCompass()
    {


		// Yaw change since the last frame. DeltaAngle wraps it: going from 359 to 1 degrees gives
		// shift.y 358, wrapped to -2, which raises uvRect.x by 0.022.
		Vector3 shift = lastAngle - WeaponController.Instance.VrCamTransform.localEulerAngles;


		CompassRotRuler.uvRect = new Rect(CompassRotRuler.uvRect.x -Mathf.DeltaAngle(0, shift.y)*0.011f, 0 , CompassRotRuler.uvRect.width , CompassRotRuler.uvRect.height);

		// Forward and position are flattened to y=0, so angles are measured in the horizontal
		// plane only.
		Vector3 camForward = new Vector3(WeaponController.Instance.VrCamTransform.forward.x, 0, WeaponController.Instance.VrCamTransform.forward.z);
		Vector3 camPos = new Vector3(WeaponController.Instance.VrCamTransform.position.x, 0, WeaponController.Instance.VrCamTransform.position.z);

		for (int i = 0; i < maxTargets; i++)
		{
			if (EnemySpawner.Instance.Enemies.Count > i && EnemySpawner.Instance.Enemies[i].CMonsterState != Monster.MonsterState.Die)
			{
			    bool leftTarget = true;
			    Vector3 targetPoint = new Vector3(EnemySpawner.Instance.Enemies[i].transform.position.x, 0, EnemySpawner.Instance.Enemies[i].transform.position.z);

			    // The sign of the target's local x tells left from right, because Vector3.Angle is
			    // unsigned.
			    Vector3 forwardDir = WeaponController.Instance.VrCamTransform.InverseTransformPoint(targetPoint);

			    if (forwardDir.x > 0f)
			    {
			        leftTarget = false;
			    }

				float angle = Vector3.Angle(camForward, (targetPoint - camPos).normalized);
			    
			    // Maps 0..180 degrees to 0..CompassWidth/2 from the centre. For example,
			    // CompassWidth 800 and a target 90 degrees to the right gives x = 200.
			    ArrTargetImages[i].rectTransform.localPosition = new Vector3(angle * (CompassWidth / 2f) / 180f  * (leftTarget == true ? -1 : 1), 0, 0);
				
			}
		}

		// Stored after use so the next frame's shift is the per-frame yaw change.
		lastAngle = WeaponController.Instance.VrCamTransform.localEulerAngles;

		{
			bool leftTarget = true;
			Vector3 targetPoint = new Vector3(PauseButton.position.x, 0, PauseButton.position.z);

			// Same mapping for the pause button, but its side test uses the button's unflattened
			// position.
			Vector3 forwardDir = WeaponController.Instance.VrCamTransform.InverseTransformPoint(PauseButton.position);

			if (forwardDir.x > 0f)
			{
				leftTarget = false;
			}

			float angle = Vector3.Angle(camForward, (targetPoint - camPos).normalized);
			
			PauseCompassTarget.rectTransform.localPosition = new Vector3(angle * (CompassWidth / 2f) / 180f  * (leftTarget == true ? -1 : 1), 0, 0);
			
		}
    }

}
