/*
 * Every frame, takes the sprite currently on this object's SpriteRenderer and mirrors it onto a
 * separate quad's material. Both the sheet texture and the normal map are cropped to the sprite's
 * rect. The quad is sized and shifted for a 512-pixel reference size and the sprite's pivot.
 */
using UnityEngine;

public class TestMR : MonoBehaviour {

	private SpriteRenderer sr;

	public GameObject quadObj;

	Material mat;

	public Sprite CSprite;
	public Texture curSpriteSheetDiffuse;
	public Texture curSpriteSheetNormal;
	
	public float targetX;
	public float targetY;
	
	float spriteOriginalSize = 512f;
	
	
	// Use this for initialization
	void Start () {
	
		sr = gameObject.GetComponent<SpriteRenderer>();	
		
		// The sheet texture is read once here, and Update divides every later sprite's rect by its
		// size. Sprites swapped in later must therefore come from this same sheet.
		curSpriteSheetDiffuse = sr.sprite.texture;
		
		mat = quadObj.GetComponent<MeshRenderer>().material;
		mat.SetTexture("_MainTex", curSpriteSheetDiffuse);
		mat.SetTexture("_BumpMap", curSpriteSheetNormal);
	}
	
	// Update is called once per frame
	void Update () {
		
		Sprite spr = sr.sprite;
		
		float scaleXbmp = spr.rect.width / curSpriteSheetDiffuse.width;
		float scaleYbmp = spr.rect.height / curSpriteSheetDiffuse.height;
		
		float offsetXbmp = spr.rect.x / curSpriteSheetDiffuse.width;
		// Equal to rect.y / height. For example, a rect at y 256 on a 1024-high sheet gives an
		// offset of 0.25.
		float offsetYbmp = 1 - (curSpriteSheetDiffuse.height - spr.rect.y) / curSpriteSheetDiffuse.height;
		
		float scaleFactorX = spr.rect.width / (spriteOriginalSize);
		float scaleFactorY = spr.rect.height / (spriteOriginalSize);
		
		float invX = scaleFactorX / spr.rect.width; 
		float invY = scaleFactorY / spr.rect.height;
		
		quadObj.transform.localScale = new Vector3(scaleFactorX, scaleFactorY, 1);
		
		float pivotOffsetLeft = (spriteOriginalSize / 2) - spr.pivot.x;
		float pivotOffsetRight = spriteOriginalSize - (pivotOffsetLeft + spr.rect.width);
		
		float pivotOffsetDown = (spriteOriginalSize / 2) - (spr.rect.height - spr.pivot.y);
		float pivotOffsetUp = spriteOriginalSize - (pivotOffsetDown + spr.rect.height);
		
		// Works out to ((w/2 - pivot.x)/512, (h/2 - pivot.y)/512). A 256-wide sprite with its
		// pivot on the left edge shifts 0.25 right, which puts the pivot at the origin of a
		// centred unit quad.
		quadObj.transform.localPosition = new Vector3((pivotOffsetLeft - pivotOffsetRight) * invX / 2, (pivotOffsetUp - pivotOffsetDown) * invY / 2, 0);
		
		
		// Set the sprite to the quad
		mat.SetTextureScale("_MainTex", new Vector2(scaleXbmp, scaleYbmp));
		mat.SetTextureOffset("_MainTex", new Vector2(offsetXbmp, offsetYbmp));
		
		// The normal map gets the same scale and offset, so its layout has to match the diffuse
		// sheet.
		mat.SetTextureScale("_BumpMap", new Vector2(scaleXbmp, scaleYbmp));
		mat.SetTextureOffset("_BumpMap", new Vector2(offsetXbmp, offsetYbmp));
	}
}
