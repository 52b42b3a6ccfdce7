/*
 * Tints this object's "Silhouette Fade" materials to match the background behind it and pulses a
 * hit effect on them. Start collects those materials from child renderers and sets their
 * _HitPower. Each Update raycasts backward against layer 10, averages four texture samples around
 * the hit point on objects tagged "back", and eases the ambient colour toward that average.
 * Holding Space sets a random hit power, which then decays toward zero every frame.
 */
using UnityEngine;
using System.Collections.Generic;

public class BackgroundSamplerDebug : MonoBehaviour {

public Color sampleColor;
	private Color targetColor;
	public float lerpColorSpeed;
	private Transform VRCamT;
	public float sampleDistance;

	public Texture SampleTexture;
	List<Material> listMats = new List<Material>();
	// Use this for initialization
	void Start () {
		foreach (SkinnedMeshRenderer sh in gameObject.GetComponentsInChildren<SkinnedMeshRenderer>())
		{
			// Reading .material gives each renderer its own material instance, so the collected
			// materials affect only these objects.
			if (sh.material.shader.name == "Silhouette Fade")
			{
				listMats.Add(sh.material );
			}
		}

		foreach (MeshRenderer mr in gameObject.GetComponentsInChildren<MeshRenderer>())
		{
			if (mr.material.shader.name == "Silhouette Fade")
			{
				listMats.Add(mr.material);
			}
		}

		for (int i = 0; i < listMats.Count; i++)
		{
			listMats[i].SetFloat("_HitPower", 0.5f);
		}
	}

	/// <summary>
	/// Mask that selects physics layer 10 only.
	/// </summary>
	int layerMask = 1 << 10;


	public float targetHit;
	// Update is called once per frame
	void Update () {

		Vector3 fwd = transform.TransformDirection(-Vector3.forward);
		RaycastHit hit;
		if (Physics.Raycast(transform.position + new Vector3(0,0.85f,0), fwd, out hit ,10000,layerMask))
		{
			GameObject target = hit.collider.gameObject;

			if (target.tag == "back")
			{
				
				Texture2D t = SampleTexture as Texture2D;
				// Samples above, below, right and left of the hit UV, each offset by
				// sampleDistance in UV units. GetPixel needs SampleTexture to be a readable
				// Texture2D.
				Color c1 =  t.GetPixel((int)(hit.textureCoord.x * t.width),(int)((hit.textureCoord.y+sampleDistance) * t.height));
				Color c2 =  t.GetPixel((int)(hit.textureCoord.x * t.width),(int)((hit.textureCoord.y-sampleDistance) * t.height));
				Color c3 =  t.GetPixel((int)((hit.textureCoord.x+sampleDistance) * t.width),(int)(hit.textureCoord.y * t.height));
				Color c4 =  t.GetPixel((int)((hit.textureCoord.x-sampleDistance) * t.width),(int)(hit.textureCoord.y * t.height));

				targetColor = new Color((c1.r + c2.r + c3.r + c4.r) / 4f , (c1.g + c2.g + c3.g + c4.g) / 4f  , (c1.b + c2.b + c3.b + c4.b) / 4f , 1f );

			}
		}

		sampleColor = Color.Lerp(sampleColor, targetColor, Time.deltaTime * lerpColorSpeed);

		for (int i = 0; i < listMats.Count; i++)
		{
			listMats[i].SetColor("_AmbientColor", sampleColor);
		}


		if (Input.GetKey(KeyCode.Space))
		{
			float targetRandHit = UnityEngine.Random.Range(2f,6f);
			targetHit = targetRandHit;
			for (int i = 0; i < listMats.Count; i++)
			{
				listMats[i].SetFloat("_HitPower", targetRandHit);
			}
		}

		for (int i = 0; i < listMats.Count; i++)
		{
			// This runs after the Space branch, so a new spike already starts decaying this frame,
			// easing toward 0 at a rate of 3 per second.
			listMats[i].SetFloat("_HitPower", Mathf.Lerp(listMats[i].GetFloat("_HitPower"), 0f, Time.deltaTime * 3f));
		}

	}
}
