/*
 * Removes its own GameObject half a second after the component starts.
 */
using UnityEngine;

public class DestroyParticle : MonoBehaviour
{
	void Start()
	{
		Destroy (gameObject, 0.5f);
	}
}
