/*
 * A dropped pickup that arcs beside the camera, takes a random bonus type, and is handed to
 * GameController once it comes within 1 unit of the camera. Start builds the path and type through
 * InitBonus and destroys the object after 5 seconds. Update waits for InitBonus, enables the
 * collider after half a second, pulses the scale, and places the object on the path curves, pulled
 * toward the camera by DistFactor squared. IsConsumed keeps ConsumeBonus from being called twice.
 */
using UnityEngine;

public class BonusItem : MonoBehaviour {

	// Use this for initialization
	void Start () {
		
		InitBonus();
		Destroy(this.gameObject, 5f);
	}
	Transform VRCamT;
	public bool IsConsumed = false;

	public void InitBonus()
	{
		DistFactor = 1f;
		VRCamT = GameObject.FindObjectOfType<VRCamera>().gameObject.transform;

		// A VRCamera must exist in the scene, or the chained .gameObject access fails.
		Vector3 distToCam = VRCamT.position - transform.position;

		// Horizontal axis perpendicular to the line to the camera, used to push the landing point
		// 1 to 2 units to a random side.
		Vector3 rightDir =  Vector3.Cross(distToCam.normalized,Vector3.up);

		Vector3 horizontalMoveShift = rightDir * (UnityEngine.Random.Range(1f, 2f) * Mathf.Sign(UnityEngine.Random.Range(-1f, 1f)));

		// Landing point is the sideways shift plus 1 to 2 units further from the camera, for
		// example 1.5 units right and 1.2 units back.
		Vector3 endPos = transform.position + horizontalMoveShift - (distToCam.normalized * UnityEngine.Random.Range(1f, 2f));

		DropAnimationCurveX = new AnimationCurve();
		DropAnimationCurveX.AddKey(0f, transform.position.x);
		DropAnimationCurveX.AddKey(1f, endPos.x);

		DropAnimationCurveY = new AnimationCurve();
		DropAnimationCurveY.AddKey(0f, transform.position.y);
		float heightShift = UnityEngine.Random.Range(1f, 2f);
		// Y rises 1 to 2 units at t=0.5 and returns to the start height at t=1, which forms the
		// arc. All three curves span one second of Time.time - EvalTimer.
		DropAnimationCurveY.AddKey(0.5f, transform.position.y + heightShift);
		DropAnimationCurveY.AddKey(1f, transform.position.y);

		DropAnimationCurveZ = new AnimationCurve();
		DropAnimationCurveZ.AddKey(0f, transform.position.z);
		DropAnimationCurveZ.AddKey(1f, endPos.z);

		// The int Range excludes 4, so each of the four cases has equal chance.
		int bonusIndex = UnityEngine.Random.Range(0,4);

		switch (bonusIndex)
		{
			case 0:
			{
				CBonusType  = BonusType.HealthBonus;
				this.gameObject.GetComponent<MeshRenderer>().material = BonusHealthMat;
				this.gameObject.GetComponent<MeshRenderer>().enabled = true;
				break;
			}

			case 1:
			{
				CBonusType   = BonusType.AttackBonus;
				this.gameObject.GetComponent<MeshRenderer>().material = BonusDamageMat;
				this.gameObject.GetComponent<MeshRenderer>().enabled = true;
				break;
			}

			case 2:
			{
				CBonusType   = BonusType.Explosion;
				this.gameObject.GetComponent<MeshRenderer>().material = BonusExplosionMat;
				this.gameObject.GetComponent<MeshRenderer>().enabled = true;

				break;
			}

			case 3:
			{
				CBonusType   = BonusType.ScoreX2Bonus;
				this.gameObject.GetComponent<MeshRenderer>().material = BonusExpX2Mat;
				this.gameObject.GetComponent<MeshRenderer>().enabled = true;
				break;
			}
		}

		EvalTimer = Time.time;

		isInit = true;
	}

		public bool isInit = false;

	public enum BonusType {HealthBonus, AttackBonus, Explosion, ScoreX2Bonus}

	private bool isActive = false;

		public Material BonusHealthMat;
		public Material BonusDamageMat;
		public Material BonusExplosionMat;
		public Material BonusExpX2Mat;

		AnimationCurve DropAnimationCurveX;
    	AnimationCurve DropAnimationCurveY;
    	AnimationCurve DropAnimationCurveZ;

		float EvalTimer;
        public float DistFactor;

        public BonusType CBonusType;

	// Update is called once per frame
	void Update () {

			if (!isInit)
			{
				return;
			}


			

			// The collider is enabled only 0.5 s after init, so the bonus has no collisions at its
			// spawn point.
			if(Time.time > EvalTimer + 0.5f && !isActive)
			{
				isActive = true;
				this.gameObject.GetComponent<BoxCollider>().enabled = true;
			}

			// Scale oscillates between 0.8 and 1.2 with a period of pi seconds.
			float deformScale = Mathf.Sin(Time.time * 2f) * 0.2f + 1f;
			transform.localScale = new Vector3(deformScale,deformScale,deformScale);

		if (VRCamT != null )
		{



			Vector3 toCamDir = transform.position - VRCamT.position;

			Vector3 pos = new Vector3(DropAnimationCurveX.Evaluate(Time.time - EvalTimer), DropAnimationCurveY.Evaluate(Time.time - EvalTimer) , DropAnimationCurveZ.Evaluate(Time.time - EvalTimer));

			// With DistFactor 1, as set in InitBonus, the object sits 1 unit from the curve point
			// toward the camera; larger values pull it in by their square.
			transform.position = pos + (VRCamT.position - pos).normalized * (DistFactor * DistFactor);
			transform.rotation = Quaternion.Lerp(transform.rotation, Quaternion.LookRotation(toCamDir.normalized, Vector3.up), Time.deltaTime * 10f);

			float distToCam = Vector3.Distance(VRCamT.position, transform.position);
			// IsConsumed limits ConsumeBonus to one call, even though this check repeats every
			// frame.
			if (distToCam < 1f && !IsConsumed)
			{
				Debug.Log("Consumed!");
				IsConsumed = true;
				GameController.Instance.ConsumeBonus(this);
			}
		}
	}
}
