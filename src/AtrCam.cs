using UnityEngine;

public class AtrCam : MonoBehaviour {

float ang;
public bool is_active;

// Use this for initialization
void Start () {
	
}

// Update is called once per frame
void Update () {

	ang = Mathf.DeltaAngle(transform.eulerAngles.y, transform.parent.rotation.y);

	// Hysteresis: turning starts past 60 degrees and stops only below 5.
	if(Mathf.Abs(ang)>60){
		is_active = true;
	}
	if(Mathf.Abs(ang)<5){
		is_active = false;
	}

	if(is_active){
		// The step grows with ang squared and keeps its sign: ang 60 gives 3.6 per frame.
		transform.parent.Rotate(0, ang*Mathf.Abs(ang)*0.001f, 0);
	}

}
}
