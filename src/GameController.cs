/*
 * Acts as the single session controller. It keeps player health, session score and kill counts,
 * timed damage and score bonuses, and the highscore stored in PlayerPrefs. Awake publishes
 * Instance, loads the highscore and records whether an earlier launch happened. Start captures
 * maxHealth and registers for API start-up, where a session event is sent. Update expires bonuses,
 * drives their countdown UI and handles debug keys. Monsters, bonuses and the UI call in through
 * TakeDamage, AddScore and ConsumeBonus, which push changes to UIController, EnemySpawner and
 * WeaponController.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Facebook.Unity;
using UnityEngine;

public class GameController : MonoBehaviour
{
	public enum GameState
	{
		MainMenu = 0,
		Game = 1,
		GameEnd = 2
	}

	/// <summary>
	/// Set in Awake, so other scripts must not use it before this Awake has run.
	/// </summary>
	public static GameController Instance;

	public int PlayerHealth;

	/// <summary>
	/// Taken from the inspector PlayerHealth in Start; StartNewGame and health bonuses restore or
	/// cap to it.
	/// </summary>
	public int maxHealth;

	public bool GameEnd;

	public int GameSessionScore;

	public int LastHighscore;

	public Transform DebugPlayerTransform;

	public Animator SFXMusicAnimator;

	public float DamageBonusTimeStarted;

	/// <summary>
	/// The bonus Timer fields hold absolute expiry times, while the TimeStarted fields record
	/// activation time for the countdown fill.
	/// </summary>
	public float DamageBonusTimer;

	public float DamageBonusDuration;

	public bool DamageBonusActive;

	public float ScoreBonusTimeStarted;

	public float ScoreX2BonusTimer;

	public float ScoreX2BonusDuration;

	public bool ScoreX2BonusActive;

	public ParticleSystem BonusWaveParticle;

	public float BonusSpeed;

	public bool Pause;

	public int SessionBonusesTotal;

	public int SessionMartyrKills;

	public int SessionCountessKills;

	public int SessionBlacksmithKills;

	public int SessionWitchKills;

	public GameObject VRCamera;

	public bool Session;

	public GameState CurrentGameState;

	/// <summary>
	/// Current per-frame damage multiplier: DamageBase normally, and DamageBase × 2 during an
	/// attack bonus.
	/// </summary>
	public float DamageFactor;

	public float DamageBase;

	/// <summary>
	/// Score multiplier of 1 or 2; AddScore casts it to int.
	/// </summary>
	public float ScoreFactor;

	public float GameStartTime;

	private void Awake()
	{
		GameController.Instance = this.gameObject.GetComponent<GameController>();
		if (PlayerPrefs.HasKey("highscore"))
		{
			// A stored highscore always wins over the inspector value.
			LastHighscore = PlayerPrefs.GetInt("highscore", 0);
		}
		else
		{
			PlayerPrefs.SetInt("highscore", 0);
			LastHighscore = this.GameSessionScore;
		}
		// On the very first launch the key is absent, so Session is false; writing 1 makes every
		// later launch read true.
		this.Session = Convert.ToBoolean(PlayerPrefs.GetInt("Session", 0));
		PlayerPrefs.SetInt("Session", 1);
	}

	private IEnumerator playParticleSystem()
	{
		this.BonusWaveParticle.Play();
		yield return 0;
		this.BonusWaveParticle.enableEmission = true;
	}

	private void Update()
	{
		// F10 toggles pause via timeScale, F11 wipes all PlayerPrefs, F12 writes a fixed highscore
		// and K deals 100 damage.
		if (Input.GetKeyDown(KeyCode.F10))
		{
			this.Pause = !this.Pause;
			Time.timeScale = ((!this.Pause) ? 1f : 0f);
		}
		if (Input.GetKeyDown(KeyCode.F11))
		{
			Debug.Log("Clearing playerprefs");
			PlayerPrefs.DeleteAll();
		}
		if (Input.GetKeyDown(KeyCode.F12))
		{
			PlayerPrefs.SetInt("highscore", 20000);
		}
		// Expiry resets the factor to DamageBase rather than halving it, so the result is right
		// even if the base changed.
		if (Time.time > this.DamageBonusTimer && this.DamageBonusActive)
		{
			this.DamageBonusActive = false;
			this.DamageFactor = this.DamageBase;
			UIController.Instance.BonusDamage.SetActive(false);
			WeaponController.Instance.SetAttackGlowTexture(true);
		}
		if (this.DamageBonusActive)
		{
			// The ring drains over the duration: with a 10 s duration started at t = 100, at t =
			// 104 the fill is 1 − 0.4 = 0.6 and the text shows 6.
			UIController.Instance.BonusDamageCircleImage.fillAmount = 1f - Mathf.Clamp((Time.time - this.DamageBonusTimeStarted) / this.DamageBonusDuration, 0f, 1f);
			UIController.Instance.BonusDamageTimerText.text = ((int)(this.DamageBonusTimer - Time.time)).ToString();
		}
		if (this.ScoreX2BonusActive)
		{
			UIController.Instance.BonusScoreCircleImage.fillAmount = 1f - Mathf.Clamp((Time.time - this.ScoreBonusTimeStarted) / this.ScoreX2BonusDuration, 0f, 1f);
			UIController.Instance.BonusScoreTimerText.text = ((int)(this.ScoreX2BonusTimer - Time.time)).ToString();
		}
		if (Time.time > this.ScoreX2BonusTimer && this.ScoreX2BonusActive)
		{
			this.ScoreX2BonusActive = false;
			this.ScoreFactor = 1f;
			UIController.Instance.BonusScore.SetActive(false);
		}
		if (Input.GetKeyDown(KeyCode.K))
		{
			this.TakeDamage(100, Vector3.forward, UIController.Instance.VRCam.GetChild(0));
		}
	}

	public void Unpause()
	{
		this.Pause = false;
		Time.timeScale = 1f;
	}

	private void Start()
	{
		this.DamageFactor = this.DamageBase;
		this.ScoreFactor = 1f;
		// Start must run before StartNewGame, which restores health from this value.
		this.maxHealth = this.PlayerHealth;
		this.SFXMusicAnimator.ResetTrigger("fade in");
		this.SFXMusicAnimator.ResetTrigger("fade out");
		this.SFXMusicAnimator.SetTrigger("fade in");
		// OnAPIInitialized removes itself, so the start-up event is sent once.
		SyranexAPI.Instance.APIInitialized += OnAPIInitialized;
		this.GameStartTime = Time.time;
	}

	public void OnAPIInitialized(object sender, EventArgs e)
	{
		SyranexAPI.Instance.APIInitialized -= OnAPIInitialized;
		string[] eventParams = new string[10];
		// Slot 0 labels the launch as the first or a later one, using the flag read in Awake.
		eventParams[0] = (!this.Session) ? "FirstSession" : "NextSession";
		SyranexAPI.Instance.SendCustomEvent(5, eventParams);
	}

	private void OnApplicationQuit()
	{
		string[] eventParams = new string[10];
		eventParams[0] = (!this.Session) ? "FirstSession" : "NextSession";
		// Slot 1 carries the seconds elapsed since Start.
		eventParams[1] = (Time.time - this.GameStartTime).ToString();
		SyranexAPI.Instance.SendCustomEvent(6, eventParams);
	}

	public void StartNewGame()
	{
		this.SFXMusicAnimator.ResetTrigger("fade in");
		this.SFXMusicAnimator.ResetTrigger("fade out");
		this.SFXMusicAnimator.SetTrigger("fade out");
		Debug.Log("Starting game");
		this.SessionMartyrKills = 0;
		this.SessionCountessKills = 0;
		this.SessionBlacksmithKills = 0;
		this.SessionWitchKills = 0;
		this.SessionBonusesTotal = 0;
		this.GameSessionScore = 0;
		// Resets health, score, kill counts and both bonuses so a new round starts clean.
		this.PlayerHealth = this.maxHealth;
		UIController.Instance.SetPlayerHealth();
		UIController.Instance.SetPlayerScore();
		UIController.Instance.UpdateHPBar();
		UIController.Instance.BonusDamage.SetActive(false);
		UIController.Instance.BonusScore.SetActive(false);
		this.DamageBonusActive = false;
		this.ScoreX2BonusActive = false;
		this.DamageFactor = this.DamageBase;
		this.ScoreFactor = 1f;
		if (FBHolder.Instance.shouldFireEvent)
		{
			FBHolder.Instance.shouldFireEvent = false;
		}
	}

	public void TakeDamage(int damageAmount, Vector3 monsterPos, Transform playerTransform)
	{
		// Once the game has ended, hits are ignored, which avoids repeated death handling.
		if (this.CurrentGameState != GameState.GameEnd)
		{
			this.PlayerHealth -= damageAmount;
			UIController.Instance.SetPlayerHealth();
			this.GetHitDirection(monsterPos, playerTransform);
			UIController.Instance.UpdateHPBar();
			// Death is handled only from the Game state; it stops spawning and switches the UI to
			// GameEnd.
			if (this.PlayerHealth < 1 && this.CurrentGameState == GameState.Game)
			{
				AudioSource.PlayClipAtPoint(AudioBank.Instance.GetAudioClip(AudioBank.Instance.PlayerSounds.ClipsDeath), base.transform.position);
				Debug.Log("Player is dead!");
				EnemySpawner.Instance.StopSpawn();
				UIController.Instance.ChangeUIState(GameState.GameEnd);
			}
		}
	}

	public void GetHitDirection(Vector3 monsterPos, Transform playerTransform)
	{
		// Picks the dominant local axis: a local result of (-3, 0, 1) has |x| > |z| and x < 0, so
		// Right is shown.
		Vector3 localDirection = playerTransform.InverseTransformDirection(monsterPos);
		if (Mathf.Abs(localDirection.x) > Mathf.Abs(localDirection.z))
		{
			if (localDirection.x < 0f)
			{
				UIController.Instance.ShowHit(UIController.HitDirection.Right);
			}
			else
			{
				UIController.Instance.ShowHit(UIController.HitDirection.Left);
			}
		}
		else if (localDirection.z < 0f)
		{
			UIController.Instance.ShowHit(UIController.HitDirection.Front);
		}
		else
		{
			UIController.Instance.ShowHit(UIController.HitDirection.Back);
		}
	}

	public void AddScore(int monsterScore)
	{
		// Score is base × factor × (difficulty + 1): 100 × 2 × (1 + 1) = 400.
		this.GameSessionScore += monsterScore * (int)this.ScoreFactor * (UIController.Instance.cDifficultyLvl + 1);
		UIController.Instance.SetPlayerScore();
	}

	public int GetTotalSessionKills()
	{
		return this.SessionMartyrKills + this.SessionCountessKills + this.SessionBlacksmithKills + this.SessionWitchKills;
	}

	public bool CheckForNewRecord()
	{
		// Only a strictly higher score is saved, mirrored to DBConnection and, if logged in to
		// Facebook and online, followed by a GetData call.
		if (this.GameSessionScore > this.LastHighscore)
		{
			PlayerPrefs.SetInt("highscore", this.GameSessionScore);
			this.LastHighscore = this.GameSessionScore;
			DBConnection.Instance.UserScore = this.LastHighscore;
			if (FB.IsLoggedIn && DBConnection.Instance.NetworkAvailable)
			{
				DBConnection.Instance.GetData();
			}
			return true;
		}
		return false;
	}

	public void KillAllMonsters()
	{
		// Kills every Monster found in the scene, then resets the spawner's count and list
		// directly.
		List<Monster> monsters = UnityEngine.Object.FindObjectsOfType<Monster>().ToList();
		monsters.ForEach(monster => monster.Kill());
		EnemySpawner.Instance.CurrentEnemyCount = 0;
		EnemySpawner.Instance.Enemies.Clear();
	}

	public void ConsumeBonus(BonusItem bonus)
	{
		// The 500 points are added before the switch, so picking up a ScoreX2 bonus does not
		// double its own points.
		this.AddScore(500);
		this.SessionBonusesTotal++;
		switch (bonus.CBonusType)
		{
		case BonusItem.BonusType.HealthBonus:
			AudioSource.PlayClipAtPoint(AudioBank.Instance.PlayerSounds.ClipsBonuses[1], base.transform.position);
			// Heals 15, capped at maxHealth.
			this.PlayerHealth += 15;
			if (this.PlayerHealth > this.maxHealth)
			{
				this.PlayerHealth = this.maxHealth;
			}
			UIController.Instance.SetPlayerHealth();
			UIController.Instance.UpdateHPBar();
			break;
		case BonusItem.BonusType.AttackBonus:
			AudioSource.PlayClipAtPoint(AudioBank.Instance.PlayerSounds.ClipsBonuses[3], base.transform.position);
			this.DamageBonusTimer = Time.time + this.DamageBonusDuration;
			// Doubles from DamageBase, so stacking attack bonuses only extends the timer.
			this.DamageFactor = this.DamageBase * 2f;
			WeaponController.Instance.SetAttackGlowTexture(false);
			this.DamageBonusActive = true;
			UIController.Instance.BonusDamage.SetActive(true);
			this.DamageBonusTimeStarted = Time.time;
			break;
		case BonusItem.BonusType.Explosion:
			AudioSource.PlayClipAtPoint(AudioBank.Instance.PlayerSounds.ClipsBonuses[0], base.transform.position);
			// Knocks back every enemy in the spawner's list and restarts the wave particles from
			// time 0.
			EnemySpawner.Instance.Enemies.ForEach(monster => monster.Knockback());
			this.BonusWaveParticle.time = 0f;
			this.BonusWaveParticle.Play(true);
			break;
		case BonusItem.BonusType.ScoreX2Bonus:
			AudioSource.PlayClipAtPoint(AudioBank.Instance.PlayerSounds.ClipsBonuses[2], base.transform.position);
			this.ScoreX2BonusTimer = Time.time + this.ScoreX2BonusDuration;
			this.ScoreFactor = 2f;
			this.ScoreX2BonusActive = true;
			UIController.Instance.BonusScore.SetActive(true);
			this.ScoreBonusTimeStarted = Time.time;
			break;
		}
		// The bonus object is destroyed after any type, including types not matched by the switch.
		UnityEngine.Object.Destroy(bonus.gameObject);
	}
}
