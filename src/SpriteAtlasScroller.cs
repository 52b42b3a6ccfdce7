/*
 * Loads the sprites under SpriteSheetPath, puts their sheet texture and a normal map on the Quad's
 * material, and every ScrollTime seconds moves to another sprite, either wrapping around or
 * bouncing back and forth. Each step crops both textures to the sprite's rect through texture
 * scale and offset. It also resizes and shifts the quad so that 512 pixels span one unit and the
 * sprite's pivot stays at the parent's origin.
 */
using UnityEngine;

public class SpriteAtlasScroller : MonoBehaviour {

	public GameObject Quad;

	Texture spriteSheetDiffuse;
	public Texture spriteSheetNormal;

	Sprite[] ArrSprites;

	public string SpriteSheetPath;

	float NextSprite;
	public float ScrollTime;
	public int spriteIndex;

	Material SpriteMat;
	float spriteOriginalSize = 512f;
	public bool PingPongScroll;
	bool pingPongDir;

	// Use this for initialization
	void Awake () {
		ArrSprites = Resources.LoadAll<Sprite>(SpriteSheetPath);
		Debug.Log(ArrSprites.Length);
		// The UV math in Update divides every sprite's rect by this texture's size, so all sprites
		// are expected to come from this one sheet. If nothing loads, this index throws.
		spriteSheetDiffuse = ArrSprites[0].texture;
	}
	void Start () {
		SpriteMat = Quad.GetComponent<MeshRenderer>().material;
		SpriteMat.SetTexture("_MainTex", spriteSheetDiffuse);
		SpriteMat.SetTexture("_BumpMap", spriteSheetNormal);
		
		Shader.WarmupAllShaders();
	}
	
	// Update is called once per frame
	void Update () {
		if(Time.time > NextSprite){
			NextSprite = Time.time + ScrollTime;
		
			if(!PingPongScroll){
				// Loops over indices 0 to Length-1. With 5 sprites it shows 0,1,2,3,4,0.
				if(spriteIndex + 1 < ArrSprites.Length){ 
					spriteIndex ++;
				} else { 
					spriteIndex = 0;
				}
			} else {
				// Direction turns forward at index 0 and backward at the last index, so with 4
				// sprites, starting from 0, the order is 1,2,3,2,1,0,1.
				if(spriteIndex == 0) {
					pingPongDir = true;
				}
				if(spriteIndex == ArrSprites.Length - 1){
					pingPongDir = false;
				}
				
				if(pingPongDir){
					spriteIndex ++;
				} else {
					spriteIndex --;
				}
			}
		
			Sprite spr = ArrSprites[spriteIndex];
		
			float scaleX = spr.rect.width / spriteSheetDiffuse.width;
			float scaleY = spr.rect.height / spriteSheetDiffuse.height;
		
			float offsetX = spr.rect.x / spriteSheetDiffuse.width;
			// This reduces to rect.y / height, which is the sprite's bottom edge in UV space.
			float offsetY = 1 - (spriteSheetDiffuse.height - spr.rect.y) / spriteSheetDiffuse.height;
		
			// A 256x128 sprite gives a quad scale of 0.5 by 0.25. invX and invY below both come
			// out to 1/512, whatever the sprite's size.
			float scaleFactorX = spr.rect.width / (spriteOriginalSize);
			float scaleFactorY = spr.rect.height / (spriteOriginalSize);
		
			float invX = scaleFactorX / spr.rect.width; 
			float invY = scaleFactorY / spr.rect.height;
		
			Quad.transform.localScale = new Vector3(scaleFactorX, scaleFactorY, 1);
		
			float pivotOffsetLeft = (spriteOriginalSize / 2) - spr.pivot.x;
			float pivotOffsetRight = spriteOriginalSize - (pivotOffsetLeft + spr.rect.width);
		
			float pivotOffsetDown = (spriteOriginalSize / 2) - (spr.rect.height - spr.pivot.y);
			float pivotOffsetUp = spriteOriginalSize - (pivotOffsetDown + spr.rect.height);
		
			// This reduces to ((w/2 - pivot.x)/512, (h/2 - pivot.y)/512). For example, a 256-wide
			// sprite with its pivot on the left edge moves 0.25 right, which puts the pivot at the
			// origin of a centred unit quad.
			Quad.transform.localPosition = new Vector3((pivotOffsetLeft - pivotOffsetRight) * invX / 2, (pivotOffsetUp - pivotOffsetDown) * invY / 2, 0);
		
			SpriteMat.SetTextureScale("_MainTex", new Vector2(scaleX, scaleY));
			SpriteMat.SetTextureOffset("_MainTex", new Vector2(offsetX, offsetY));
			
			SpriteMat.SetTextureScale("_BumpMap", new Vector2(scaleX, scaleY));
			SpriteMat.SetTextureOffset("_BumpMap", new Vector2(offsetX, offsetY));
		}
	}

}
