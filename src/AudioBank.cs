/*
 * Holds sound clips for enemies, the player and the UI as inspector-filled arrays, and exposes
 * them through a static Instance assigned in Start. Callers pass one of these arrays to
 * GetAudioClip to get a random clip from it.
 */
using UnityEngine;
using System.Collections.Generic;

public class AudioBank : MonoBehaviour {

	public static AudioBank Instance;

	[System.Serializable]
	public class EnemyAudio
	{
		public string EnemyType;
		public AudioClip[] ClipsApperance;
		public AudioClip[] ClipsAttack;
		public AudioClip[] ClipsDeath;
		public AudioClip[] ClipsOther;
	}

	[System.Serializable]
	public class PlayerAudio
	{
		public AudioClip[] ClipsPlayerHits;
		public AudioClip[] ClipsWeaponStart;
		public AudioClip[] ClipsWeaponEnd;
		public AudioClip[] ClipsBonuses;
		public AudioClip[] ClipsDeath;


	}


	public List<EnemyAudio> EnemyAudioList = new List<EnemyAudio>();

	public PlayerAudio PlayerSounds = new PlayerAudio();


	public AudioClip[] ClipsEnemyBurns;


	public AudioClip[] ClipsEnemyShared;


	public AudioClip[] ClipsUI;


	/// <summary>
	/// Returns a uniformly random element, since the int overload of Random.Range excludes its
	/// upper bound and keeps the index below Length. An empty array gives null.
	/// </summary>
	public AudioClip GetAudioClip(AudioClip[] sourceClips)
	{


		if (sourceClips.Length>0)
		{

			int randIndex = UnityEngine.Random.Range(0,sourceClips.Length);

			return sourceClips[randIndex];
		}
		else
		{
			return null;
		}
		

	}

		// Use this for initialization
		void Start () {
		Instance = this.gameObject.GetComponent<AudioBank>();		
		}




}
