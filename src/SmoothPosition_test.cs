/*
 * Each frame computes a point circling TargetTransform at radius rad in the XZ plane, with its
 * height bobbing on a sine wave, and eases the object's position and facing toward that point.
 * Start overwrites speed, MultHeight and AmplitudeY with random values, so copies of this object
 * orbit out of step.
 */
using UnityEngine;

public class SmoothPosition_test : MonoBehaviour {

	public float RndRangeValue;

	private Vector3 GetRandomPosition()
	{
		
		// Each axis gets a random offset of up to RndRangeValue, and Y also gets a fixed 1.5 lift,
		// so with RndRangeValue 0 the result is 1.5 units above the target.
		return TargetTransform.position + new Vector3(Random.Range(-RndRangeValue, RndRangeValue), 1.5f + Random.Range(-RndRangeValue, RndRangeValue), Random.Range(-RndRangeValue, RndRangeValue));
	
	}

	public float speed;
	public Transform TargetTransform;
	public float rad;
 	public float MultHeight;
	public float RotSpeeed;
	public float AmplitudeY;
	
	Vector3 startPos, midPos, targetPos;
	float startDistance;
	Vector3 perp;
	float startTime;
	
	// Use this for initialization
	void Start () {
		speed = Random.Range(.5f, 1.0f);
		targetPos = GetRandomPosition();
		midPos = transform.position + (targetPos - transform.position).normalized * 5;
		startPos = transform.position;
		perp = midPos;
		startTime = Time.time;
		MultHeight = Random.Range(0.1f, 0.5f);
		AmplitudeY = Random.Range(1.0f,2.0f);
	}
	
	// Update is called once per frame
	void Update () {
		Vector3 endPos = new Vector3(TargetTransform.position.x + rad * Mathf.Cos(Time.time * speed), TargetTransform.position.y + Mathf.Sin(Time.time * AmplitudeY) * MultHeight, TargetTransform.position.z + rad * Mathf.Sin(Time.time * speed));
		// A factor of deltaTime * 3 closes about 3 * deltaTime of the gap each frame, so the
		// object trails the orbit point rather than sitting on it.
		transform.position = Vector3.Lerp(transform.position, endPos, Time.deltaTime * 3);
		transform.rotation = Quaternion.Lerp(transform.rotation, Quaternion.LookRotation((endPos - transform.position).normalized), Time.deltaTime * RotSpeeed);
	}
}
