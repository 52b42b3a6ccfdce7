/*
 * Lets animation events start or stop this object's AudioSource, which is cached in Awake.
 */
using UnityEngine;

public class AudioAnimationEvent : MonoBehaviour {

AudioSource aSource;

	// Use this for initialization
	void Awake () {
		aSource = gameObject.GetComponent<AudioSource>();
	}
	
public void StopMusic()
{

	aSource.Stop();
}

public void PlayMusic()
{

	aSource.Play();
}
}
