using UnityEngine;

public class BossHandArrows : MonoBehaviour {

	// Update is called once per frame
	void Update () {

		// Target scale swings between 0.75 and 1.25. Lerp eases toward it instead of snapping.
		float scale = (Mathf.Sin(Time.time * 6f) + 4f) / 4f;
		transform.localScale = Vector3.Lerp(transform.localScale, new Vector3(scale,scale,scale), Time.deltaTime * 3f);
	}
}
