/*
 * Destroys its own object after the particle system's start lifetime and, 1.5 seconds after start,
 * tags its parent "enemy". The object needs a parent when that delay ends.
 */
using UnityEngine;
using System.Collections;

public class SpawnParticleController : MonoBehaviour {
	ParticleSystem mSystem;

	void Start () {
		mSystem = GetComponent<ParticleSystem>();
		Destroy (gameObject, mSystem.startLifetime);
		StartCoroutine (SetParentActive ());
	}


	public IEnumerator SetParentActive()
	{

		yield return new WaitForSeconds (1.5f);

		// Set the parent as our enemy's tag 
		gameObject.transform.parent.gameObject.tag = "enemy";
	}



	void OnDestroy(){
	}

}
