/*
 * Steps a material's _MainTex and _BumpMap through the frame arrays given to SetSpriteSets, about
 * one frame every 0.033 seconds, either looping or stopping on the last frame.
 */
using UnityEngine;
using System.Collections;

public class SpriteScroller : MonoBehaviour {
	
	Texture2D[] spritesDiffuse;
	Texture2D[] spritesNormal;
	
	Material cMat;
	
	public int spriteIndex;

	// Use this for initialization
	void Start () {
		cMat = gameObject.GetComponent<MeshRenderer>().material;
	}
	
	public void SetSpriteSets(Texture2D[] arrdiffuse, Texture2D[] arrnormals)
	{
		spritesDiffuse = arrdiffuse; spritesNormal = arrnormals;
	}
	
	public void BeginCycleSprites(bool loop)
	{
		spriteIndex = 0;
		// Stopping running coroutines first keeps repeated calls from leaving two cycles advancing
		// the same index.
		StopAllCoroutines();
		StartCoroutine(CycleSprites(loop));
	}
	
	IEnumerator CycleSprites(bool loop)
	{
		while(true){

			yield return new WaitForSeconds(0.033f);
			// The first wait moves straight to index 1, so frame 0 appears only if it is already
			// on the material. A non-looping run ends showing the last frame.
			if(spriteIndex < spritesDiffuse.Length - 1){
				spriteIndex++;
			} 
			else if(loop) {
				spriteIndex = 0;
			}
			else {
				yield break;
			}
			cMat.SetTexture("_MainTex", spritesDiffuse[spriteIndex]);
			cMat.SetTexture("_BumpMap", spritesNormal[spriteIndex]);
		}
	}
}
