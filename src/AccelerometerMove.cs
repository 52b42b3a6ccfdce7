/*
 * Shows a smoothed accelerometer reading on a UI text every frame. Update calls lowpass, which
 * moves the stored filter value toward Input.acceleration by a fraction of the gap, and writes the
 * result into TextCurrentAccel.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class AccelerometerMove : MonoBehaviour {

public Text TextAverageAccel;
public Text TextCurrentAccel;
public Text TextDeltaAccel;
	/// <summary>
	/// Queue capped at Limit items: Enqueue drops the oldest item when Count has reached Limit, so
	/// with Limit 3 a fourth Enqueue first removes the first item. Because Enqueue is hidden with
	/// new rather than overridden, the cap applies only when called through a LimitedQueue
	/// reference.
	/// </summary>
	public class LimitedQueue<T> : Queue<T>
	{
		private int limit = -1;
		
		public LimitedQueue(int limit) : base(limit)
		{
			this.Limit = limit;
		}
		
		public int Limit
		{
			get { return this.limit; }
			set { this.limit = value; }
		}
		
		new public void Enqueue(T item)
		{
			if (this.Count >= this.Limit)
			{
				base.Dequeue();
			}
			base.Enqueue(item);
		}
	}
	
	private Vector3 averageAccel = Vector3.zero;
	private Vector3 currentAccel = Vector3.zero;
	private Vector3 deltaAccel = Vector3.zero;
	
	public static int measurmentsCount = 10000;
	private LimitedQueue<Vector3> accelMeauserments = new LimitedQueue<Vector3>(measurmentsCount);
	
	public float AccelerometerUpdateInterval = 1.0f / 100.0f;
	public float LowPassKernelWidthInSeconds = 0.001f;
	private Vector3 lowPassValue = Vector3.zero;

	// Use this for initialization
	void Start () {
	
	}
	

	Vector3 lowpass()
	{
	    // With the defaults, 0.01 / 0.001 gives a factor of 10. Vector3.Lerp clamps t to 0..1, so
	    // any ratio of 1 or more sets the value straight to the new reading.
	    float LowPassFilterFactor = AccelerometerUpdateInterval / LowPassKernelWidthInSeconds; // tweakable
	    lowPassValue = Vector3.Lerp(lowPassValue, Input.acceleration, LowPassFilterFactor);
	    return lowPassValue;
	}

	// Update is called once per frame
	void Update () {
	
	TextCurrentAccel.text = "Current acceleration: " + lowpass().ToString();
	}

}
