using UnityEngine;

public class AnimSpeed : MonoBehaviour {

	// Use this for initialization
	void Start () {
		// Plays the clip named cubeMove at a tenth of normal speed. This needs an Animation
		// component that holds that clip.
		gameObject.GetComponent<Animation>()["cubeMove"].speed = 0.1f;	
	}
}
