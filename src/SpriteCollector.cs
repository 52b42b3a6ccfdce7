// Script to store references to each sprite sheet and load them for use by the game executables
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// In Start, loads diffuse and normal-map texture sets for two enemy kinds and keeps them in
/// dictionaries keyed by animation name.
/// </summary>
public class SpriteCollector : MonoBehaviour {
	
	/// <summary>
	/// Set only in Start, so it stays null until this component's Start has run. Scripts that read
	/// it earlier get null.
	/// </summary>
	public static SpriteCollector Instance;
	
	/// <summary>
	/// Each value is a two-element jagged array: [0] holds the diffuse frames and [1] the
	/// normal-map frames. The keys are "Move", "Attack" and "Die".
	/// </summary>
	public Dictionary<string,Texture2D[][]> ClawmobSprites = new Dictionary<string,Texture2D[][]>();
	public Dictionary<string,Texture2D[][]> SnowmanSprites = new Dictionary<string,Texture2D[][]>();

	// Use this for initialization
	void Start () {
		Instance = gameObject.GetComponent<SpriteCollector>();
		
		// Clawmob Sprites
		Texture2D[][] ClawmobMove = new Texture2D[2][];
		// The diffuse and normal arrays come from separate folders. Frame i of one matches frame i
		// of the other only if both folders hold corresponding frames.
		ClawmobMove[0] = Resources.LoadAll<Texture2D>("Sprites/Enemies/Clawmob/Move/Diffuse/");
		ClawmobMove[1] = Resources.LoadAll<Texture2D>("Sprites/Enemies/Clawmob/Move/Normal/");
		
		Texture2D[][] ClawmobAttack = new Texture2D[2][];
		ClawmobAttack[0] = Resources.LoadAll<Texture2D>("Sprites/Enemies/Clawmob/Attack/Diffuse/");
		ClawmobAttack[1] = Resources.LoadAll<Texture2D>("Sprites/Enemies/Clawmob/Attack/Normal/");
		
		Texture2D[][] ClawmobDie = new Texture2D[2][];
		ClawmobDie[0] = Resources.LoadAll<Texture2D>("Sprites/Enemies/Clawmob/Die/Diffuse/");
		ClawmobDie[1] = Resources.LoadAll<Texture2D>("Sprites/Enemies/Clawmob/Die/Normal/");
		
		// Dictionary.Add throws on a duplicate key, so each key here must be distinct.
		ClawmobSprites.Add("Move", ClawmobMove);
		ClawmobSprites.Add("Attack", ClawmobAttack);
		ClawmobSprites.Add("Die", ClawmobDie);
		
		// Snowman Sprites
		Texture2D[][] snowmanMove = new Texture2D[2][];
		snowmanMove[0] = Resources.LoadAll<Texture2D>("Sprites/Enemies/Snowman/Move/Diffuse/");
		snowmanMove[1] = Resources.LoadAll<Texture2D>("Sprites/Enemies/Snowman/Move/Normal/");
		
		Texture2D[][] snowmanAttack = new Texture2D[2][];
		snowmanAttack[0] = Resources.LoadAll<Texture2D>("Sprites/Enemies/Snowman/Attack/Diffuse/");
		snowmanAttack[1] = Resources.LoadAll<Texture2D>("Sprites/Enemies/Snowman/Attack/Normal/");
		
		Texture2D[][] snowmanDie = new Texture2D[2][];
		snowmanDie[0] = Resources.LoadAll<Texture2D>("Sprites/Enemies/Snowman/Die/Diffuse/");
		snowmanDie[1] = Resources.LoadAll<Texture2D>("Sprites/Enemies/Snowman/Die/Normal/");
		
		SnowmanSprites.Add("Move", snowmanMove);
		SnowmanSprites.Add("Attack", snowmanAttack);
		SnowmanSprites.Add("Die", snowmanDie);
	}
}
