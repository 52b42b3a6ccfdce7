// Builds the game's scene in code, as Unity would load it: the objects, components and inspector
// values of the scene and its prefabs. Art and sounds are blank placeholders.
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public static class GameScene
{
	/// <summary>
	/// Handed to the API component in Populate. A GameServer checks a request's clientId and
	/// signature against the pair it was built with, so a server built with any other pair answers
	/// every /v3/ request with 401.
	/// </summary>
	public const string ClientId = "ghost-shooter";
	public const string ClientSecret = "local-secret";

	/// <summary>
	/// Each of these helpers makes a new object on every call, so no two fields below share a
	/// texture, sprite, material or clip.
	/// </summary>
	static Texture2D BlankTexture() => new Texture2D(4, 4) { name = "blank" };
	static Sprite BlankSprite() => Sprite.Create(BlankTexture(), new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f));
	static Material BlankMaterial() => new Material(Shader.Find("Standard"));
	static AudioClip[] Clips(int count) => Enumerable.Range(0, count).Select(i => new AudioClip { name = "blank" }).ToArray();

	/// <summary>
	/// SetParent with false keeps the new object's local position, rotation and scale relative to
	/// the parent rather than its world pose; with a null parent the object stays at the scene
	/// root.
	/// </summary>
	static GameObject Make(string name, Transform parent, params System.Type[] components)
	{
		GameObject go = new GameObject(name, components);
		go.transform.SetParent(parent, false);
		return go;
	}

	/// <summary>
	/// RectTransform goes first in the component list, so the object's transform is already a
	/// RectTransform when Image, Text or the other UI components are added.
	/// </summary>
	static GameObject UI(string name, Transform parent, params System.Type[] components) =>
		Make(name, parent, components.Prepend(typeof(RectTransform)).ToArray());

	static Text Label(string name, Transform parent) => UI(name, parent, typeof(Text)).GetComponent<Text>();

	/// <param name="server">the server stand-in's address, such as http://127.0.0.1:8765/</param>
	public static void Build(string server)
	{
		Engine.LoadScene(() => Populate(server));
	}

	static void Populate(string server)
	{
		// Camera rig and head, weapon and gun.
		GameObject rig = Make("VRCamera", null, typeof(VRCamera));
		rig.transform.position = new Vector3(0, 1.3f, 0);
		// Head must stay the rig's first child: BossHand finds the player's head as the VRCamera's
		// GetChild(0), and the weapon, the turn command and the aim command all move or read this
		// transform.
		Transform head = Make("Head", rig.transform).transform;
		WeaponController weapon = Make("Weapon", head, typeof(WeaponController)).GetComponent<WeaponController>();
		weapon.VrCamTransform = head;
		weapon.WeaponMaterial = BlankMaterial();
		weapon.GlowTexture = BlankTexture();
		weapon.DamageBonusGlowTexture = BlankTexture();
		GunMaterialController gun = Make("Gun", head, typeof(GunMaterialController)).GetComponent<GunMaterialController>();
		// This offset is in the head's space, because Make leaves local values untouched, so the
		// gun follows the head as it turns.
		gun.transform.localPosition = new Vector3(0.2f, -0.3f, 0.4f);
		gun.TargetMaterial = BlankMaterial();
		gun.lerpColorSpeed = 0.05f;
		gun.sampleDistance = 0.05f;

		// The back sphere that shows the camera image.
		GameObject back = Make("Back", null, typeof(MeshFilter), typeof(MeshRenderer), typeof(MeshCollider), typeof(SphereCreatorScript), typeof(WebCam));
		// WeaponController's layer mask leaves out layer 10, so the beam's raycast passes through
		// the sphere and can hit things behind it.
		back.layer = 10;
		back.tag = "back";
		back.GetComponent<MeshRenderer>().sharedMaterial = BlankMaterial();

		// Sounds.
		AudioBank bank = Make("AudioBank", null, typeof(AudioBank)).GetComponent<AudioBank>();
		foreach (string type in new[] { "Prisoner", "Countess", "Blacksmith", "Boss" })
		{
			bank.EnemyAudioList.Add(new AudioBank.EnemyAudio { EnemyType = type, ClipsApperance = Clips(2), ClipsAttack = Clips(2), ClipsDeath = Clips(2), ClipsOther = Clips(2) });
		}
		bank.PlayerSounds = new AudioBank.PlayerAudio { ClipsPlayerHits = Clips(2), ClipsWeaponStart = Clips(1), ClipsWeaponEnd = Clips(1), ClipsBonuses = Clips(4), ClipsDeath = Clips(1) };
		bank.ClipsEnemyBurns = Clips(2);
		bank.ClipsEnemyShared = Clips(1);
		bank.ClipsUI = Clips(1);

		// Game controller, its music and its bonus wave.
		GameController game = Make("GameController", null, typeof(GameController)).GetComponent<GameController>();
		GameObject music = Make("Music", game.transform, typeof(AudioSource), typeof(Animator), typeof(AudioAnimationEvent));
		Engine.Tie(music.GetComponent<Animator>(), "fade out", "StopMusic", 1f);
		Engine.Tie(music.GetComponent<Animator>(), "fade in", "PlayMusic", 0f);
		game.SFXMusicAnimator = music.GetComponent<Animator>();
		game.BonusWaveParticle = Make("BonusWave", game.transform, typeof(ParticleSystem)).GetComponent<ParticleSystem>();
		game.VRCamera = rig;
		game.PlayerHealth = 100;
		game.DamageBase = 100f;
		game.DamageBonusDuration = 10f;
		game.ScoreX2BonusDuration = 10f;
		// Each frame the beam holds a bonus, WeaponController adds Time.deltaTime times this to
		// the bonus's DistFactor; at 3 and 60 frames a second that is 0.05 a frame, or 3 for each
		// second of steady fire.
		game.BonusSpeed = 3f;

		// The bonus that a dying ghost may drop.
		GameObject bonus = Make("Bonus", null, typeof(MeshRenderer), typeof(BoxCollider), typeof(BonusItem));
		// A disabled collider is skipped by Physics.Raycast, so a bonus made from this prefab can
		// be neither seen nor hit by the beam until something enables both components.
		bonus.GetComponent<MeshRenderer>().enabled = false;
		bonus.GetComponent<BoxCollider>().enabled = false;
		BonusItem bonusItem = bonus.GetComponent<BonusItem>();
		bonusItem.BonusHealthMat = BlankMaterial();
		bonusItem.BonusDamageMat = BlankMaterial();
		bonusItem.BonusExplosionMat = BlankMaterial();
		bonusItem.BonusExpX2Mat = BlankMaterial();
		Engine.MakePrefab(bonus);

		// Ghost prefabs: a simple ghost, a faster one, a tank and a boss with its hands.
		SimpleGhost simple = Ghost<SimpleGhost>("SimpleGhost", bonus, 100, 0.5f, 10, 100);
		simple.MinBehaviourTime = 8f;
		simple.MaxBehaviourTime = 15f;
		SimpleGhost fast = Ghost<SimpleGhost>("FastGhost", bonus, 60, 1.2f, 10, 150);
		fast.MinBehaviourTime = 4f;
		fast.MaxBehaviourTime = 8f;
		TankGhost tank = Ghost<TankGhost>("TankGhost", bonus, 300, 0.3f, 25, 300);
		tank.MinBehaviourTime = 10f;
		tank.MaxBehaviourTime = 18f;
		// Ghost adds exactly one AnimationEventController, on its model child, and nothing added
		// before this line has another, so index 0 is that one.
		tank.AnimEventController = tank.GetComponentsInChildren<AnimationEventController>()[0];
		tank.StunFX = Make("StunFX", tank.transform);
		tank.StunFX.SetActive(false);
		Engine.MakePrefab(simple.gameObject);
		Engine.MakePrefab(fast.gameObject);
		Engine.MakePrefab(tank.gameObject);

		GameObject hand = Make("BossHand", null, typeof(BoxCollider), typeof(BossHand));
		Make("Arrows", hand.transform, typeof(BossHandArrows));
		BossHand bossHand = hand.GetComponent<BossHand>();
		// An attacking hand loses Time.deltaTime times GameController.DamageFactor each frame the
		// beam is on it and is shot down once below 1; at a factor of 100, about 0.29 seconds of
		// steady fire takes 30 under 1.
		bossHand.Health = 30f;
		bossHand.MoveSpeed = 4f;
		// While waiting, the hand lerps toward WaitOffset taken in the boss's local space, here
		// 1.5 units to the boss's right, by Time.deltaTime times MoveSpeed each frame. When
		// attacking, it flies at MoveSpeed units a second until it is within DistanceToAttack of
		// the head, then calls the boss's AttackPlayer.
		bossHand.DistanceToAttack = 1f;
		bossHand.WaitOffset = new Vector3(1.5f, 0, 0);
		// TargetTransform, HandIndex and IsLastHand are left unset on the prefab. BossHand.Start
		// reads TargetTransform, so each instance needs it set before its first frame.
		Engine.MakePrefab(hand);
		BossGhost boss = Ghost<BossGhost>("BossGhost", bonus, 500, 0.5f, 20, 1000);
		boss.MinBehaviourTime = 3f;
		boss.MaxBehaviourTime = 6f;
		boss.HandsCount = 3;
		boss.BossHandPrefab = hand;
		boss.TimeToExit = 10f;
		// Builds the chain boss@idle, then health_1, then handsnum under the boss, with the
		// TextMesh on the innermost object.
		Make("handsnum", Make("health_1", Make("boss@idle", boss.transform).transform).transform, typeof(TextMesh));
		Engine.MakePrefab(boss.gameObject);

		// Compass, part of the HUD on the game panel.
		GameObject ui = UI("UI", null, typeof(UIController));
		GameObject gamePanel = UI("GamePanel", ui.transform);
		CompassController compass = UI("Compass", gamePanel.transform, typeof(CompassController)).GetComponent<CompassController>();
		compass.PauseButton = Make("PauseButton", null).transform;
		// Made with Make rather than UI, so it is a world object, not part of the HUD. It sits at
		// the rig's height, five units behind it, opposite the spawner's forward view direction.
		compass.PauseButton.position = new Vector3(0, 1.3f, -5f);
		compass.PauseCompassTarget = UI("PauseTarget", compass.transform, typeof(Image)).GetComponent<Image>();
		compass.TargetsRoot = UI("Targets", compass.transform).transform;
		compass.TargetPrefab = UI("Target", null, typeof(Image));
		Engine.MakePrefab(compass.TargetPrefab);
		compass.CompassWidth = 800f;
		compass.CompassRulerImage = UI("Ruler", compass.transform, typeof(Image)).GetComponent<Image>();
		compass.CompassBackImage = UI("CompassBack", compass.transform, typeof(Image)).GetComponent<Image>();
		compass.CompassRotRuler = UI("RotRuler", compass.transform, typeof(RawImage)).GetComponent<RawImage>();
		compass.TargetBagSprite = BlankSprite();
		compass.TargetBossSprite = BlankSprite();
		compass.TargetFastSprite = BlankSprite();
		compass.TargetTankSprite = BlankSprite();

		EnemySpawner spawner = Make("EnemySpawner", null, typeof(EnemySpawner)).GetComponent<EnemySpawner>();
		// The prefabs are listed in the same order as the four spawn percentages below.
		spawner.EnemyPrefabs = new[] { simple.gameObject, fast.gameObject, tank.gameObject, boss.gameObject };
		spawner.SimpleGhostSpawnPercent = 10f;
		spawner.FastGhostSpawnPercent = 5f;
		spawner.TankGhostSpawnPercent = 3f;
		spawner.BossGhostSpawnPercent = 2f;
		spawner.FillTime = 100f;
		spawner.SpawnDelayEasy = 4;
		spawner.SpawnDelayMedium = 3;
		spawner.SpawnDelayHard = 2;
		spawner.EnemyCount = 1000;
		spawner.PlayerViewDirection = Vector3.forward;
		spawner.CompassC = compass;

		// HUD, hit indicators and panels.
		UIController uic = ui.GetComponent<UIController>();
		uic.VRCam = rig.transform;
		// ChangeUIState passes this value to EnemySpawner.SetupSpawner each time a game starts.
		uic.cDifficultyLvl = 1;
		uic.MenuPanel = UI("MenuPanel", ui.transform);
		uic.GamePanel = gamePanel;
		// Only the menu panel starts active, which matches the MainMenu state. Hiding the game
		// panel also hides the compass built under it.
		uic.GamePanel.SetActive(false);
		uic.EndPanel = UI("EndPanel", ui.transform);
		uic.EndPanel.SetActive(false);
		Transform hud = uic.GamePanel.transform;
		uic.PlayerHealthText = Label("Health", hud);
		uic.PlayerScoreText = Label("Score", hud);
		uic.HPBarImage = UI("HPBar", hud, typeof(Image)).GetComponent<Image>();
		uic.BonusDamage = UI("BonusDamage", hud);
		uic.BonusDamageCircleImage = UI("Circle", uic.BonusDamage.transform, typeof(Image)).GetComponent<Image>();
		uic.BonusDamageTimerText = Label("DamageBonusTimer", uic.BonusDamage.transform);
		uic.BonusScore = UI("BonusScore", hud);
		uic.BonusScoreCircleImage = UI("Circle", uic.BonusScore.transform, typeof(Image)).GetComponent<Image>();
		uic.BonusScoreTimerText = Label("ScoreBonusTimer", uic.BonusScore.transform);
		// This order must match UIController.HitDirection (Right, Left, Front, Back), because
		// ShowHit indexes the array with (int)direction. Each indicator starts inactive; ShowHit
		// activates it and sets its "hit" trigger.
		uic.HitIndicators = new[] { "HitRight", "HitLeft", "HitFront", "HitBack" }.Select(name =>
		{
			GameObject indicator = UI(name, hud, typeof(Image), typeof(Animator), typeof(UIAnimationEvent));
			Engine.Tie(indicator.GetComponent<Animator>(), "hit", "OnUIAnimationEvent", 0.5f);
			indicator.SetActive(false);
			return indicator;
		}).ToArray();
		uic.EndScoreText = Label("EndScore", uic.EndPanel.transform);
		uic.EndKillsText = Label("EndKills", uic.EndPanel.transform);
		uic.EndRecordText = Label("EndRecord", uic.EndPanel.transform);

		// Leaderboard.
		LeaderboardUIController board = UI("Leaderboard", ui.transform, typeof(LeaderboardUIController)).GetComponent<LeaderboardUIController>();
		board.ErrorText = UI("Error", board.transform, typeof(Text));
		board.LoadingCircle = UI("Loading", board.transform, typeof(Image));
		board.UserSelector = UI("Selector", board.transform, typeof(Image));
		// Range(0, 9) yields nine rows, Row0 to Row8, with indices matching the row roles that
		// LeaderboardUIController gives ListRows.
		board.ListRows = Enumerable.Range(0, 9).Select(i =>
		{
			LeaderboardRow row = UI("Row" + i, board.transform, typeof(LeaderboardRow)).GetComponent<LeaderboardRow>();
			row.RankAndNameText = Label("Row" + i + "Name", row.transform);
			row.ScoreText = Label("Row" + i + "Score", row.transform);
			return row;
		}).ToArray();

		// Analytics, leaderboard client and sign-in.
		SyranexAPI api = Make("SyranexAPI", null, typeof(SyranexAPI)).GetComponent<SyranexAPI>();
		api.appName = "Ghost Shooter";
		api.clientId = ClientId;
		api.clientSecret = ClientSecret;
		// The trailing slash is removed because each path below begins with one. NetworkCheckURL
		// keeps the address as given, and GameServer answers the root path "/" with 200.
		api.serverURL = server.TrimEnd('/');
		api.NetworkCheckURL = server;
		api.InstallationsPath = "/v3/installations";
		api.UserInfoPath = "/v3/users";
		api.SignupSilentPath = "/v3/users/signup/silent";
		api.EventPath = "/v3/events";
		api.EventPathBatch = "/v3/events/batch";
		api.EventBatchSendRate = 5f;

		DBConnection db = Make("DBConnection", null, typeof(DBConnection)).GetComponent<DBConnection>();
		// These URLs append to server directly, so server must end in a slash, as the default
		// does. A URL ending in "?" takes a query: GameServer reads id for rank; id, name and
		// score for add; and pscore and case for var.
		db.GetRankByIDURL = server + "leaderboard/rank?";
		db.AddScoreURL = server + "leaderboard/add?";
		db.GetScoresTotalURL = server + "leaderboard/total";
		db.GetScoresMMURL = server + "leaderboard/maxmin";
		db.GetScoresVarURL = server + "leaderboard/var?";
		db.UserID = 1;
		db.UserName = "Player";

		// Creation order does not matter here: FBHolder's Start polls each frame until
		// DBConnection's Start has set its Instance.
		Make("FBHolder", null, typeof(FBHolder));
	}

	/// <summary>
	/// A ghost for a prefab: collider, sound and base animator on the root, the model's animator and
	/// animation events on a child, and (but for the boss) a spawn particle. The tank has no death
	/// animation event; its own delayed Destroy removes it.
	/// </summary>
	static T Ghost<T>(string name, GameObject bonus, float health, float speed, int damage, int score) where T : Monster
	{
		GameObject root = Make(name, null, typeof(BoxCollider), typeof(AudioSource), typeof(Animator), typeof(T));
		// This box is the ghost's only collider, so it is what the beam's raycast can hit on the
		// root.
		root.GetComponent<BoxCollider>().size = new Vector3(1.5f, 2f, 1.5f);
		GameObject model = Make("model", root.transform, typeof(Animator), typeof(AnimationEventController));
		T ghost = root.GetComponent<T>();
		model.GetComponent<AnimationEventController>().CMonster = ghost;
		ghost.MonsterAnimator = model.GetComponent<Animator>();
		ghost.MonsterAnimatorBase = root.GetComponent<Animator>();
		Engine.Tie(ghost.MonsterAnimator, "attack", "OnAnimationEvent", 0.5f);
		if (typeof(T) != typeof(TankGhost)) Engine.Tie(ghost.MonsterAnimatorBase, "die", "OnDeathAnimationEnd", 1f);
		ghost.Health = health;
		ghost.MoveSpeed = speed;
		// Every ghost, the boss included, attacks from 3 units, while a boss hand closes to its
		// own DistanceToAttack of 1.
		ghost.DistanceToAttack = 3f;
		ghost.DamageAmount = damage;
		ghost.Score = score;
		ghost.BonusPrefab = bonus;
		if (typeof(T) != typeof(BossGhost))
		{
			Make("SpawnFX", root.transform, typeof(ParticleSystem), typeof(SpawnParticleController)).GetComponent<ParticleSystem>().startLifetime = 2f;
		}
		return ghost;
	}
}
