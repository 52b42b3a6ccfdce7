/*
 * Cross-fades two stacked quads that show sprites from one sheet. At each tick a toggle advances
 * one quad's index by two and sets fade targets and speeds, and both quads are then re-cropped to
 * their current sprites. Every frame, each material's _Color eases toward its target, so one
 * sprite fades in while the other fades out.
 */
using UnityEngine;

public class SpriteBlendTest : MonoBehaviour {

	public GameObject FrontQuad;
	public GameObject BackQuad;

	public Sprite CSprite;
	public Texture curSpriteSheetDiffuse;
	public Texture curSpriteSheetNormal;
	
	public float targetX;
	public float targetY;
	

	
	// Atlas Sheet Spit stuff
	
	public Sprite[] ArrSprites;
	
	public string SpriteSheetPath;
	
	public float NextSpriteFront;
	public float NextSpriteBack;
	public float ScrollTime;
	public int spriteIndexFront;
	public int spriteIndexBack;
	
	public Material FrontSpriteMat;
	public Material BackSpriteMat;
	
	public Color fSpriteTargetColor;
	public Color bSpriteTargetColor;
	
	
	float spriteOriginalSize = 512f;
	
	public float alphaLerpTime;
	public bool Swap;
	
	public float TimeOffset;
	
	public float backAlphaLerpSpeed;
	public float frontAlphaLerpSpeed;

	// Use this for initialization
	void Awake () {
		
		
		ArrSprites = Resources.LoadAll<Sprite>(SpriteSheetPath);
		Debug.Log(ArrSprites.Length);
		curSpriteSheetDiffuse = ArrSprites[0].texture;
	
	}
	
	void Start () {
		Swap = false;

		FrontSpriteMat = FrontQuad.GetComponent<MeshRenderer>().material;
		FrontSpriteMat.SetTexture("_MainTex", curSpriteSheetDiffuse);
		BackSpriteMat = BackQuad.GetComponent<MeshRenderer>().material;
		BackSpriteMat.SetTexture("_MainTex", curSpriteSheetDiffuse);
		// Both timers start one ScrollTime out, so the first switch waits a full interval. Because
		// they start equal and are reset in the same frame, the two blocks in Update fire
		// together.
		NextSpriteFront = Time.time + ScrollTime;
		NextSpriteBack = Time.time + ScrollTime;
	}
	
	// Update is called once per frame
	void Update () {
		if(Time.time > NextSpriteFront){
			Debug.Log ("Updating");
			// Flipping at each tick makes the front and back indices advance on alternate ticks.
			Swap = !Swap;
			
			NextSpriteFront = Time.time + ScrollTime;
		
		
			if(Swap){
				Debug.Log ("Swap is true, front gets index + 2");
				// With 10 sprites the front index runs 0,2,4,6,8 and then returns to 0, because 8
				// + 2 is not below 9. The back index below, started from 1, runs 1,3,5,7,1.
				if(spriteIndexFront  + 2 < ArrSprites.Length - 1){ 
					spriteIndexFront += 2;
				} else { 
					spriteIndexFront = 0;
				}

				// These targets and speeds are read crosswise at the bottom of Update. On this
				// branch the front material therefore fades to opaque at speed 2 while the back
				// material fades to transparent at speed 1.
				fSpriteTargetColor = new Color(1,1,1,0);
				bSpriteTargetColor = new Color(1,1,1,1);
				
				frontAlphaLerpSpeed = 1f;
				backAlphaLerpSpeed = 2f;
		
			} else {
				Debug.Log ("Swap is false, back gets index + 2");
				if(spriteIndexBack + 2 < ArrSprites.Length - 1){ 
					spriteIndexBack += 2;
				} else { 
					spriteIndexBack = 1;
				}
				
				fSpriteTargetColor = new Color(1,1,1,1);
				bSpriteTargetColor = new Color(1,1,1,0);
				
				frontAlphaLerpSpeed = 2f;
				backAlphaLerpSpeed = 1f;
			}
		
			// The front quad is re-cropped on every tick, including the ticks where only the back
			// index advanced.
			Sprite spr = ArrSprites[spriteIndexFront];
		
			float scaleXbmp = spr.rect.width / curSpriteSheetDiffuse.width;
			float scaleYbmp = spr.rect.height / curSpriteSheetDiffuse.height;
		
			float offsetXbmp = spr.rect.x / curSpriteSheetDiffuse.width;
			// Equal to rect.y / height, which is the sprite's bottom edge in UV space.
			float offsetYbmp = 1 - (curSpriteSheetDiffuse.height - spr.rect.y) / curSpriteSheetDiffuse.height;
		
			float scaleFactorX = spr.rect.width / (spriteOriginalSize);
			float scaleFactorY = spr.rect.height / (spriteOriginalSize);
		
			float invX = scaleFactorX / spr.rect.width; 
			float invY = scaleFactorY / spr.rect.height;
		
			FrontQuad.transform.localScale = new Vector3(scaleFactorX, scaleFactorY, 1);
		
			float pivotOffsetLeft = (spriteOriginalSize / 2) - spr.pivot.x;
			float pivotOffsetRight = spriteOriginalSize - (pivotOffsetLeft + spr.rect.width);
		
			float pivotOffsetDown = (spriteOriginalSize / 2) - (spr.rect.height - spr.pivot.y);
			float pivotOffsetUp = spriteOriginalSize - (pivotOffsetDown + spr.rect.height);
		
			// Shifts the quad by (w/2 - pivot.x, h/2 - pivot.y)/512 so that the sprite's pivot
			// sits at the parent's origin.
			FrontQuad.transform.localPosition = new Vector3((pivotOffsetLeft - pivotOffsetRight) * invX / 2, (pivotOffsetUp - pivotOffsetDown) * invY / 2, 0);
		
			FrontSpriteMat.SetTextureScale("_MainTex", new Vector2(scaleXbmp, scaleYbmp));
			FrontSpriteMat.SetTextureOffset("_MainTex", new Vector2(offsetXbmp, offsetYbmp));
		}
		
		// This uses the same per-sprite math as the front block, applied to the back quad and its
		// index.
		if(Time.time > NextSpriteBack){

			NextSpriteBack = Time.time + ScrollTime;
		
			Sprite spr = ArrSprites[spriteIndexBack];
		
			float scaleXbmp = spr.rect.width / curSpriteSheetDiffuse.width;
			float scaleYbmp = spr.rect.height / curSpriteSheetDiffuse.height;
		
			float offsetXbmp = spr.rect.x / curSpriteSheetDiffuse.width;
			float offsetYbmp = 1 - (curSpriteSheetDiffuse.height - spr.rect.y) / curSpriteSheetDiffuse.height;
		
			float scaleFactorX = spr.rect.width / (spriteOriginalSize);
			float scaleFactorY = spr.rect.height / (spriteOriginalSize);
		
			float invX = scaleFactorX / spr.rect.width; 
			float invY = scaleFactorY / spr.rect.height;
		
			BackQuad.transform.localScale = new Vector3(scaleFactorX, scaleFactorY, 1);
		
			float pivotOffsetLeft = (spriteOriginalSize / 2) - spr.pivot.x;
			float pivotOffsetRight = spriteOriginalSize - (pivotOffsetLeft + spr.rect.width);
		
			float pivotOffsetDown = (spriteOriginalSize / 2) - (spr.rect.height - spr.pivot.y);
			float pivotOffsetUp = spriteOriginalSize - (pivotOffsetDown + spr.rect.height);
		
			BackQuad.transform.localPosition = new Vector3((pivotOffsetLeft - pivotOffsetRight) * invX / 2, (pivotOffsetUp - pivotOffsetDown) * invY / 2, 0);
		
		
			// Set the sprite to the back quad
			BackSpriteMat.SetTextureScale("_MainTex", new Vector2(scaleXbmp, scaleYbmp));
			BackSpriteMat.SetTextureOffset("_MainTex", new Vector2(offsetXbmp, offsetYbmp));
		}
		
			// The step is deltaTime * speed * alphaLerpTime. At 60 fps with speed 2 and
			// alphaLerpTime 1, each frame closes about 3% of the gap, so the colour approaches its
			// target without exactly reaching it. Both targets are white, so only alpha changes.
			FrontSpriteMat.SetColor("_Color", Color.Lerp(FrontSpriteMat.GetColor("_Color"), bSpriteTargetColor, Time.deltaTime * backAlphaLerpSpeed * alphaLerpTime));
			BackSpriteMat.SetColor("_Color", Color.Lerp(BackSpriteMat.GetColor("_Color"), fSpriteTargetColor, Time.deltaTime * frontAlphaLerpSpeed * alphaLerpTime));
	}
}
