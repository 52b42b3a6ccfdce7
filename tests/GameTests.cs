// What the game does, in the scene that player/ builds.
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Each test starts from World.Game(), a fresh launch with a new PlayerPrefs folder and a fixed
/// random seed. It then drives the game only by running frames of World.Step seconds, so times in
/// the asserts are counted in frames of simulated play, not in wall-clock time. World turns off
/// parallel test runs, so the game's singletons are never shared between two tests at once.
/// </summary>
public class GameTests
{
	/// <summary>
	/// Expression-bodied, so each use reads Instance afresh after every World.Game rebuild instead
	/// of holding one object from an earlier launch.
	/// </summary>
	static GameController Game => GameController.Instance;
	static EnemySpawner Spawner => EnemySpawner.Instance;
	/// <summary>
	/// World.Aim rotates this same transform, so after aiming, Head gives the direction the gun
	/// points and the frame that the compass and the spawner's view checks measure from.
	/// </summary>
	static Transform Head => WeaponController.Instance.VrCamTransform;

	/// <summary>
	/// Switching the UI into the Game state is what starts a run: the first test shows that this
	/// call resets the session and starts the spawner.
	/// </summary>
	static void StartRun() => UIController.Instance.ChangeUIState(GameController.GameState.Game);

	/// <summary>Starts a run in which only the given prefab spawns, and stops the spawner after its first ghost.</summary>
	static T SpawnOne<T>(int type, bool tagged = true) where T : Monster
	{
		World.Game();
		// One weight per prefab type, in the order simple, fast, tank, boss used by the tuple
		// below. For example, type 2 gives (0, 0, 1, 0), so only tanks can be drawn.
		float[] weights = new float[4];
		weights[type] = 1f;
		(Spawner.SimpleGhostSpawnPercent, Spawner.FastGhostSpawnPercent, Spawner.TankGhostSpawnPercent, Spawner.BossGhostSpawnPercent) = (weights[0], weights[1], weights[2], weights[3]);
		StartRun();
		Assert.True(World.Until(() => Spawner.Enemies.Count == 1));
		// Stopping after the first ghost keeps Enemies[0] the only ghost, so later asserts can't
		// be disturbed by a second spawn.
		Spawner.StopSpawn();
		// The cast throws if the prefab at index type is not a T, so each caller's type and index
		// must match.
		T ghost = (T)Spawner.Enemies[0];
		// The "enemy" tag marks when a ghost can be hit in these tests. Boss callers pass tagged:
		// false because the boss stays Untagged while its hands are out.
		Assert.True(!tagged || World.Until(() => ghost.tag == "enemy"));
		return ghost;
	}

	/// <summary>
	/// Holds the trigger and re-aims every frame, because the target moves. Unity's bool conversion
	/// of a destroyed object is false, so aiming stops once the target is gone, while until() is
	/// still checked.
	/// </summary>
	static void Shoot(Component target, System.Func<bool> until, float seconds = 10f)
	{
		Engine.Trigger = true;
		Assert.True(World.Until(() => { if (target) World.Aim(target); return until(); }, seconds));
		Engine.Trigger = false;
	}

	[Fact]
	public void StartingARunResetsTheSessionAndStartsSpawning()
	{
		World.Game();
		(Game.GameSessionScore, Game.PlayerHealth, Game.SessionWitchKills, Game.ScoreFactor, Game.ScoreX2BonusActive) = (700, 20, 3, 2f, true);
		StartRun();
		Assert.Equal(GameController.GameState.Game, Game.CurrentGameState);
		Assert.Equal((0, 100, 0, 1f, false), (Game.GameSessionScore, Game.PlayerHealth, Game.GetTotalSessionKills(), Game.ScoreFactor, Game.ScoreX2BonusActive));
		Assert.Equal("100", UIController.Instance.PlayerHealthText.text);
		// The cap of 4 here matches the four compass slots checked in the compass test, which
		// creates one slot per MaxEnemyCount.
		Assert.Equal(4, Spawner.MaxEnemyCount);
		Assert.True(UIController.Instance.GamePanel.activeSelf && !UIController.Instance.MenuPanel.activeSelf);
		Assert.True(CompassController.Instance.gameObject.activeInHierarchy);
		Assert.True(World.Until(() => Spawner.Enemies.Count == 1));
	}

	[Fact]
	public void TheSpawnerKeepsToItsCapAndPlacesGhostsFacingThePlayer()
	{
		World.Game();
		// A huge health pool keeps ghost attacks over the 25 seconds from ending the run, which
		// would clear the spawner mid-test.
		Game.PlayerHealth = 100000;
		StartRun();
		// planned is kept to show that spawning ghosts never uses up EnemyCount.
		int seen = 0, most = 0, planned = Spawner.EnemyCount;
		for (float t = 0; t < 25; t += World.Step)
		{
			Engine.Frame(World.Step);
			Assert.True(Spawner.Enemies.Count <= Spawner.MaxEnemyCount);
			// A rise in the count means a new ghost, and it is the last one in the list. Each new
			// ghost is checked once: horizontal distance 28 to 32 from the origin, height 1.2 to
			// 1.4, and facing the head within 1 degree.
			if (Spawner.Enemies.Count > seen)
			{
				Monster ghost = Spawner.Enemies.Last();
				Vector3 flat = new Vector3(ghost.transform.position.x, 0, ghost.transform.position.z);
				Assert.InRange(flat.magnitude, 28f, 32f);
				Assert.InRange(ghost.transform.position.y, 1.2f, 1.4f);
				Assert.True(Vector3.Angle(ghost.transform.forward, Head.position - ghost.transform.position) < 1f);
			}
			seen = Spawner.Enemies.Count;
			most = System.Math.Max(most, seen);
		}
		Assert.Equal(Spawner.MaxEnemyCount, most);
		Assert.Equal(planned, Spawner.EnemyCount);
		// The ghost with the smallest x in the head's local frame is the leftmost in view.
		// GetMostToView(true) must return that same ghost.
		float leftmost = Spawner.Enemies.Min(e => Head.InverseTransformPoint(e.transform.position).x);
		Assert.Equal(leftmost, Head.InverseTransformPoint(Spawner.GetMostToView(true).transform.position).x);
		// ToList copies the list first, so the loop is not disturbed when killed ghosts leave
		// Enemies.
		Spawner.Enemies.ToList().ForEach(e => e.Kill());
		Spawner.StopSpawn();
		World.Run(10);
		Assert.Empty(Spawner.Enemies);
	}

	[Fact]
	public void TheTypeRampStartsWithSimpleGhostsAndOpensToAllTypes()
	{
		World.Game();
		// With ResetTime set to now, the type ramp is at its start, and 200 draws must all be type
		// 0.
		Spawner.ResetTime = Time.timeSinceLevelLoad;
		Assert.All(Enumerable.Range(0, 200), i => Assert.Equal(0, Spawner.GetRandomGhostType()));
		// Setting ResetTime two FillTimes in the past puts the ramp past full. With the fixed
		// seed, 400 draws then hit all four types.
		Spawner.ResetTime = Time.timeSinceLevelLoad - 2 * Spawner.FillTime;
		Assert.Equal(new[] { 0, 1, 2, 3 }, Enumerable.Range(0, 400).Select(i => Spawner.GetRandomGhostType()).Distinct().OrderBy(t => t));
	}

	[Fact]
	public void OnlyOneBossAtATime()
	{
		BossGhost boss = SpawnOne<BossGhost>(3, tagged: false);
		// Weights still allow only bosses. The second ghost turning out Simple shows that the boss
		// weight is passed over while BossSpawned is true.
		Spawner.RestartSpawner();
		Assert.True(World.Until(() => Spawner.Enemies.Count == 2));
		Assert.IsType<SimpleGhost>(Spawner.Enemies[1]);
		Assert.True(Spawner.BossSpawned);
	}

	[Fact]
	public void ASimpleGhostAppearsEngagesAttacksAndLeaves()
	{
		World.Game();
		StartRun();
		Assert.True(World.Until(() => Spawner.Enemies.Count == 1));
		Spawner.StopSpawn();
		Monster ghost = Spawner.Enemies[0];
		// One frame in, the spawn animation is running and the ghost is still Untagged, so it
		// can't be hit yet. It is tagged by 1.6 seconds.
		World.Run(World.Step);
		Assert.True(ghost.MonsterAnimatorBase.GetBool("spawn"));
		Assert.Equal("Untagged", ghost.tag);
		World.Run(1.6f);
		Assert.Equal("enemy", ghost.tag);
		Assert.Equal(Monster.Behaviour.Floating, ghost.CMonsterBehaviour);
		Assert.True(World.Until(() => ghost.CMonsterBehaviour == Monster.Behaviour.Engaged, 16));
		Assert.True(World.Until(() => ghost.CMonsterState == Monster.MonsterState.Attack, 10));
		Assert.True(Vector3.Distance(ghost.transform.position, ghost.VRCamT.position) <= ghost.DistanceToAttack);
		// About 0.6 seconds into the attack, one hit lands for 10, taking health from 100 to 90.
		World.Run(0.6f);
		Assert.Equal(90, Game.PlayerHealth);
		World.Run(2.5f);
		// Unity's == null is true for a destroyed object, so this shows the ghost left and was
		// destroyed within 2.5 seconds.
		Assert.True(ghost == null);
		Assert.Empty(Spawner.Enemies);
		Assert.Equal(0, Spawner.CurrentEnemyCount);
	}

	[Fact]
	public void AShotGhostDiesScoresAndIsRemoved()
	{
		SimpleGhost ghost = SpawnOne<SimpleGhost>(0);
		Shoot(ghost, () => ghost.CMonsterState == Monster.MonsterState.Die);
		// The dying ghost is recorded as BlockMonsterAttack, and its collider is switched off so
		// further shots pass through it.
		Assert.Equal(ghost.gameObject, WeaponController.Instance.BlockMonsterAttack);
		Assert.False(ghost.GetComponent<BoxCollider>().enabled);
		// At default factors, a simple ghost is worth 200 points and counts as one martyr kill.
		Assert.Equal((200, 1), (Game.GameSessionScore, Game.SessionMartyrKills));
		Assert.Equal("200", UIController.Instance.PlayerScoreText.text);
		Assert.True(World.Until(() => ghost == null, 3));
		Assert.Empty(Spawner.Enemies);
		Assert.All(CompassController.Instance.ArrTargetImages, image => Assert.False(image.enabled));
	}

	[Fact]
	public void ScoresFollowTheBonusAndDifficultyFactors()
	{
		World.Game();
		StartRun();
		(Game.ScoreFactor, UIController.Instance.cDifficultyLvl) = (2f, 2);
		Game.AddScore(100);
		Assert.Equal(600, Game.GameSessionScore);
		Game.ScoreFactor = 1.5f;
		Game.AddScore(100);
		Assert.Equal(900, Game.GameSessionScore);
	}

	[Fact]
	public void ATankIsHeldAndStunnedUnderFireAndKnockedBackByAShot()
	{
		TankGhost tank = SpawnOne<TankGhost>(2);
		Vector3 start = tank.transform.position;
		// Firing steadily for 1.2 seconds, aimed every frame, stuns and freezes the tank and holds
		// it within 0.5 of where it stood.
		Engine.Trigger = true;
		for (float t = 0; t < 1.2f; t += World.Step)
		{
			World.Aim(tank);
			Engine.Frame(World.Step);
		}
		Engine.Trigger = false;
		Assert.True(tank.StunFX.activeSelf && tank.Freezed && tank.MonsterAnimator.GetBool("freeze"));
		Assert.True(Vector3.Distance(start, tank.transform.position) < 0.5f);
		// The stun effect goes off within 0.1 seconds of releasing the trigger.
		World.Run(0.1f);
		Assert.False(tank.StunFX.activeSelf);
		float distance = Vector3.Distance(tank.transform.position, tank.VRCamT.position);
		// A knockback shot pushes the tank 1.9 to 2.1 further from the camera within 1.1 seconds.
		tank.KnockbackShot();
		World.Run(1.1f);
		Assert.InRange(Vector3.Distance(tank.transform.position, tank.VRCamT.position) - distance, 1.9f, 2.1f);

		// With 1 health left, a plain Knockback kills the tank. After 2.2 seconds its body no
		// longer moves, and it is destroyed within the next second.
		tank.Health = 1;
		tank.Knockback();
		Assert.Equal(Monster.MonsterState.Die, tank.CMonsterState);
		World.Run(2.2f);
		Vector3 fallen = tank.transform.position;
		World.Run(0.5f);
		Assert.True(fallen == tank.transform.position);
		Assert.True(World.Until(() => tank == null, 1));
		// Unity logs "has no receiver" when a SendMessage finds no method. Its absence shows that
		// the death sequence's messages were all handled.
		Assert.False(World.Logged("has no receiver"));
	}

	[Fact]
	public void ABossWhoseHandsAreAllShotCanBeKilled()
	{
		BossGhost boss = SpawnOne<BossGhost>(3, tagged: false);
		Assert.Equal("3", boss.transform.Find("boss@idle/health_1/handsnum").GetComponent<TextMesh>().text);
		// The array keeps the hands in their first order even as they are destroyed, so hands[i]
		// lines up with ListShooted[i].
		GameObject[] hands = boss.ListHands.ToArray();
		for (int i = 0; i < hands.Length; i++)
		{
			GameObject hand = hands[i];
			// Hands come out one at a time: exactly one is tagged, and the boss stays Untagged, so
			// it can't be shot until every hand is gone.
			Assert.True(World.Until(() => hand.tag == "enemy", 10));
			Assert.Equal(1, hands.Count(h => h && h.tag == "enemy"));
			Assert.Equal("Untagged", boss.tag);
			Shoot(hand.transform, () => hand == null);
			Assert.True(boss.ListShooted[i]);
		}
		Assert.True(boss.Exit);
		Assert.Equal("enemy", boss.tag);
		Shoot(boss, () => boss.CMonsterState == Monster.MonsterState.Die);
		// Killing the boss after its hands brings the session score to 2000.
		Assert.Equal(2000, Game.GameSessionScore);
	}

	[Fact]
	public void ArrivingBossHandsHurtThePlayerAndAnUnkilledBossLeaves()
	{
		BossGhost boss = SpawnOne<BossGhost>(3, tagged: false);
		// Unshot hands reach the player and vanish. Up to 60 seconds allows all three to arrive.
		Assert.True(World.Until(() => boss.ListHands.All(h => h == null), 60));
		// Each of the three arriving hands costs DamageAmount. For example, a DamageAmount of 10
		// would leave 70.
		Assert.Equal(100 - 3 * boss.DamageAmount, Game.PlayerHealth);
		Vector3 fromPlayer = boss.transform.position - boss.VRCamT.position;
		// After its hands, the boss circles 3.5 to 6.5 from the player horizontally.
		Assert.InRange(new Vector3(fromPlayer.x, 0, fromPlayer.z).magnitude, 3.5f, 6.5f);
		World.Run(1);
		// A growing moveTimer turns the boss from +x toward +z, where the cross product's y is negative.
		Assert.Equal(-boss.DirMovement, Mathf.Sign(Vector3.Cross(fromPlayer, boss.transform.position - boss.VRCamT.position).y));
		Assert.True(boss.Exit);
		Assert.Equal("Untagged", boss.tag);
		// An unkilled boss leaves within TimeToExit plus 3 seconds and clears BossSpawned, so
		// another boss can spawn.
		Assert.True(World.Until(() => boss == null, boss.TimeToExit + 3));
		Assert.Empty(Spawner.Enemies);
		Assert.False(Spawner.BossSpawned);
	}

	[Fact]
	public void DamageShowsTheHitSideAndDeathInARunEndsIt()
	{
		World.Game();
		// Outside a run, damage still lowers health, here from 100 to -50, but the state stays
		// MainMenu.
		Game.TakeDamage(150, Vector3.forward, Head);
		Assert.Equal((-50, GameController.GameState.MainMenu), (Game.PlayerHealth, Game.CurrentGameState));

		StartRun();
		Assert.True(World.Until(() => Spawner.Enemies.Count == 1));
		// A hit travelling along +x lights the Left indicator, and one along -z lights the Front
		// one. The fill is 70 / 100 = 0.7, and the indicator goes off within 0.6 seconds.
		Game.TakeDamage(30, Vector3.right, Head);
		Assert.Equal("70", UIController.Instance.PlayerHealthText.text);
		Assert.Equal(0.7f, UIController.Instance.HPBarImage.fillAmount, 3);
		GameObject left = UIController.Instance.HitIndicators[(int)UIController.HitDirection.Left];
		Assert.True(left.activeSelf);
		World.Run(0.6f);
		Assert.False(left.activeSelf);

		Game.GameSessionScore = 300;
		// 70 - 80 = -10 ends the run. The score of 300 beats the empty record, so the end panel
		// shows "New record!".
		Game.TakeDamage(80, -Vector3.forward, Head);
		Assert.True(UIController.Instance.HitIndicators[(int)UIController.HitDirection.Front].activeSelf);
		Assert.Equal(GameController.GameState.GameEnd, Game.CurrentGameState);
		Assert.True(UIController.Instance.EndPanel.activeSelf && !CompassController.Instance.gameObject.activeInHierarchy);
		Assert.Equal(("300", "New record!"), (UIController.Instance.EndScoreText.text, UIController.Instance.EndRecordText.text));
		Assert.Empty(Spawner.Enemies);
		// Eight seconds gives any ghosts still dying time to be destroyed.
		World.Run(8);
		Assert.Equal(0, Spawner.CurrentEnemyCount);
		Assert.Empty(Object.FindObjectsOfType<Monster>());
		// Once the run has ended, health reads -10 after one more hit of 10.
		Game.TakeDamage(10, Vector3.forward, Head);
		Assert.Equal(-10, Game.PlayerHealth);
	}

	static BonusItem DropBonus(Vector3 position)
	{
		// The bonus comes from the first enemy prefab's BonusPrefab. One frame is then run, before
		// the test inspects it.
		GameObject prefab = Spawner.EnemyPrefabs[0].GetComponent<Monster>().BonusPrefab;
		BonusItem bonus = ((GameObject)Object.Instantiate(prefab, position, Quaternion.identity)).GetComponent<BonusItem>();
		World.Run(World.Step);
		return bonus;
	}

	[Fact]
	public void ABonusPulledInByTheBeamIsConsumed()
	{
		World.Game();
		StartRun();
		BonusItem bonus = DropBonus(new Vector3(0, 1.3f, 8));
		// A dropped bonus can't be hit at first. Its collider turns on within 0.5 seconds.
		Assert.False(bonus.GetComponent<BoxCollider>().enabled);
		World.Run(0.5f);
		Assert.True(bonus.GetComponent<BoxCollider>().enabled);
		Shoot(bonus, () => bonus == null, 4);
		Assert.True(bonus.IsConsumed);
		// Shooting pulls the bonus in and consumes it, counting one bonus and adding 1000 points.
		Assert.Equal((1, 1000), (Game.SessionBonusesTotal, Game.GameSessionScore));

		BonusItem ignored = DropBonus(new Vector3(0, 1.3f, 8));
		// A bonus left alone is destroyed within 5.1 seconds and is not counted.
		World.Run(5.1f);
		Assert.True(ignored == null);
		Assert.Equal(1, Game.SessionBonusesTotal);
	}

	static void Consume(BonusItem.BonusType type)
	{
		BonusItem bonus = DropBonus(new Vector3(0, 1.3f, 8));
		// The type is set by hand and the bonus is consumed directly, without shooting it.
		bonus.CBonusType = type;
		Game.ConsumeBonus(bonus);
	}

	[Fact]
	public void EachBonusHasItsEffectAndTimedOnesRunOut()
	{
		SimpleGhost ghost = SpawnOne<SimpleGhost>(0);
		// From 95, a health bonus ends at 100.
		Game.PlayerHealth = 95;
		Consume(BonusItem.BonusType.HealthBonus);
		Assert.Equal(100, Game.PlayerHealth);

		float distance = Vector3.Distance(ghost.transform.position, ghost.VRCamT.position);
		// An explosion bonus kills the ghost at once, and within 0.9 seconds throws it more than 2
		// further from the camera.
		Consume(BonusItem.BonusType.Explosion);
		Assert.True(Game.BonusWaveParticle.isPlaying);
		Assert.Equal(Monster.MonsterState.Die, ghost.CMonsterState);
		World.Run(0.9f);
		Assert.True(Vector3.Distance(ghost.transform.position, ghost.VRCamT.position) > distance + 2);

		Consume(BonusItem.BonusType.AttackBonus);
		Consume(BonusItem.BonusType.ScoreX2Bonus);
		// The attack bonus doubles DamageFactor from 100 to 200, and the score bonus doubles
		// ScoreFactor from 1 to 2.
		Assert.Equal((200f, 2f), (Game.DamageFactor, Game.ScoreFactor));
		Assert.Equal(WeaponController.Instance.DamageBonusGlowTexture, WeaponController.Instance.WeaponMaterial.GetTexture("_GlowTex"));
		Assert.True(UIController.Instance.BonusDamage.activeSelf && UIController.Instance.BonusScore.activeSelf);
		// At 3.05 seconds, the damage circle is near 0.7 and the score timer reads "6". By 10.15
		// seconds, both factors, the glow texture and both icons are back to normal.
		World.Run(3.05f);
		Assert.Equal(0.7f, UIController.Instance.BonusDamageCircleImage.fillAmount, 1);
		Assert.Equal("6", UIController.Instance.BonusScoreTimerText.text);
		World.Run(7.1f);
		Assert.Equal((100f, 1f), (Game.DamageFactor, Game.ScoreFactor));
		Assert.Equal(WeaponController.Instance.GlowTexture, WeaponController.Instance.WeaponMaterial.GetTexture("_GlowTex"));
		Assert.False(UIController.Instance.BonusDamage.activeSelf || UIController.Instance.BonusScore.activeSelf);
	}

	[Fact]
	public void ABetterScoreIsARecordThatTheNextLaunchReads()
	{
		World.Game();
		// On a first launch there is no earlier session and the record is 0.
		Assert.False(Game.Session);
		Assert.Equal(0, Game.LastHighscore);
		Game.GameSessionScore = 500;
		// A new record is written to the "highscore" pref and to DBConnection.UserScore. Checking
		// the same score again is not a record.
		Assert.True(Game.CheckForNewRecord());
		Assert.Equal((500, 500), (PlayerPrefs.GetInt("highscore"), DBConnection.Instance.UserScore));
		Assert.False(Game.CheckForNewRecord());

		// With newDevice false, the PlayerPrefs folder is kept, so the next launch sees the
		// session and reads 500 back.
		World.Game(newDevice: false);
		Assert.True(Game.Session);
		Assert.Equal(500, Game.LastHighscore);
	}

	[Fact]
	public void KeysPauseClearAndSetPrefsAndHurt()
	{
		World.Game();
		// F10 pauses: timeScale becomes 0 and Time.time stays fixed through a second of frames,
		// until Unpause.
		Engine.Press(KeyCode.F10);
		World.Run(World.Step);
		float paused = Time.time;
		World.Run(1);
		Assert.Equal((true, 0f, paused), (Game.Pause, Time.timeScale, Time.time));
		Game.Unpause();
		Assert.Equal((false, 1f), (Game.Pause, Time.timeScale));

		// F12 writes a highscore of 20000, F11 deletes it, and F5 deletes a highscore too. K sets
		// health to 0.
		Engine.Press(KeyCode.F12);
		World.Run(World.Step);
		Assert.Equal(20000, PlayerPrefs.GetInt("highscore"));
		Engine.Press(KeyCode.F11);
		World.Run(World.Step);
		Assert.False(PlayerPrefs.HasKey("highscore"));
		PlayerPrefs.SetInt("highscore", 1);
		Engine.Press(KeyCode.F5);
		World.Run(World.Step);
		Assert.False(PlayerPrefs.HasKey("highscore"));

		Engine.Press(KeyCode.K);
		World.Run(World.Step);
		Assert.Equal(0, Game.PlayerHealth);
	}

	[Fact]
	public void TheCompassShowsEachGhostOnItsSide()
	{
		SimpleGhost ghost = SpawnOne<SimpleGhost>(0, tagged: false);
		CompassController compass = CompassController.Instance;
		// The compass holds one target slot per allowed enemy. With one ghost, only the first slot
		// is shown.
		Assert.Equal(Spawner.MaxEnemyCount, compass.TargetsRoot.childCount);
		Assert.Equal(new[] { true, false, false, false }, compass.ArrTargetImages.Select(i => i.enabled));
		Assert.Equal(compass.TargetBagSprite, compass.ArrTargetImages[0].sprite);

		// A no-op move state holds the ghost exactly where it is placed.
		ghost.CurrentMoveState = () => { };
		// At (-10, 1.3, 10), the ghost is 45 degrees left of +z. Its compass image sits at x -100,
		// and the pause target at ±400.
		ghost.transform.position = new Vector3(-10, 1.3f, 10);
		World.Run(World.Step);
		Assert.Equal(-100f, compass.ArrTargetImages[0].rectTransform.localPosition.x, 1);
		Assert.Equal(400f, Mathf.Abs(compass.PauseCompassTarget.rectTransform.localPosition.x), 1);
		float ruler = compass.CompassRotRuler.uvRect.x;
		// Turning the head 10 degrees moves the ruler's uv by 0.11 and the target to -122.2.
		// Turning 20 degrees back puts the ruler 0.11 the other way from where it started.
		Head.Rotate(0, 10, 0);
		World.Run(World.Step);
		Assert.Equal(ruler + 0.11f, compass.CompassRotRuler.uvRect.x, 3);
		Assert.Equal(-122.2f, compass.ArrTargetImages[0].rectTransform.localPosition.x, 1);
		Head.Rotate(0, -20, 0);
		World.Run(World.Step);
		Assert.Equal(ruler - 0.11f, compass.CompassRotRuler.uvRect.x, 3);

		compass.ClearCompass();
		World.Run(World.Step);
		Assert.Equal(0, compass.TargetsRoot.childCount);
	}

	[Fact]
	public void TheGunTakesTheTintOfTheCameraImageItPointsAt()
	{
		World.Game();
		WebCamTexture image = WebCam.Instance.WebCTexture;
		Assert.True(image.isPlaying);
		Assert.Equal(image, WebCam.Instance.GetComponent<MeshRenderer>().material.mainTexture);
		// Every camera pixel is set to pure red. Two seconds later, the gun's ambient tint is near
		// (1.2, 0.2) in red and green.
		for (int x = 0; x < image.width; x++)
			for (int y = 0; y < image.height; y++)
				image.SetPixel(x, y, new Color(1, 0, 0));
		World.Run(2);
		Color tint = Object.FindObjectOfType<GunMaterialController>().TargetMaterial.GetColor("_AmbientColor");
		Assert.Equal(1.2f, tint.r, 1);
		Assert.Equal(0.2f, tint.g, 1);
	}

	[Fact]
	public void TheBackSphereIsAUvSphereOfRadius40()
	{
		World.Game();
		Transform sphere = Object.FindObjectOfType<SphereCreatorScript>().transform;
		Mesh mesh = sphere.GetComponent<MeshFilter>().mesh;
		// 46 × 91 = 4186 vertices and 45 × 90 × 6 = 24300 indices: two triangles per cell of a 45
		// by 90 grid, with one extra row and column of vertices along the seams. Every vertex lies
		// at radius 40 from the origin.
		Assert.Equal(46 * 91, mesh.vertices.Length);
		Assert.Equal(45 * 90 * 6, mesh.triangles.Length);
		Assert.All(mesh.vertices, v => Assert.Equal(40f, sphere.TransformPoint(v).magnitude, 2));
		Assert.Equal(Vector3.zero, sphere.position);
	}

	[Fact]
	public void AnimationEventsDriveTheMusicTheIndicatorsAndGhostAttacks()
	{
		World.Game();
		AudioSource music = Game.SFXMusicAnimator.GetComponent<AudioSource>();
		Assert.True(music.isPlaying);
		StartRun();
		// The menu music is still playing 0.9 seconds into the run and has stopped by 1.1 seconds.
		World.Run(0.9f);
		Assert.True(music.isPlaying);
		World.Run(0.2f);
		Assert.False(music.isPlaying);

		UIAnimationEvent indicator = UIController.Instance.HitIndicators[0].GetComponent<UIAnimationEvent>();
		(indicator.CallingObject, indicator.MethodName) = (music.gameObject, "PlayMusic");
		// CallObject does nothing while CallExternal is false. Once it is set, CallObject calls
		// MethodName on CallingObject.
		indicator.CallObject();
		Assert.False(music.isPlaying);
		indicator.CallExternal = true;
		indicator.CallObject();
		Assert.True(music.isPlaying);

		GameObject ghost = (GameObject)Object.Instantiate(Spawner.EnemyPrefabs[0], new Vector3(0, 1.3f, 10), Quaternion.identity);
		World.Run(World.Step);
		AnimationEventController events = ghost.GetComponentsInChildren<AnimationEventController>()[0];
		// An animation event with BlockAttack set does no damage. Without it, the ghost's hit
		// costs 10.
		events.BlockAttack = true;
		events.OnAnimationEvent();
		Assert.Equal(100, Game.PlayerHealth);
		events.BlockAttack = false;
		events.OnAnimationEvent();
		Assert.Equal(90, Game.PlayerHealth);
	}

	[Fact]
	public void EffectsTagTheirGhostPulseAndPickSounds()
	{
		World.Game();
		GameObject ghost = (GameObject)Object.Instantiate(Spawner.EnemyPrefabs[1], new Vector3(0, 1.3f, 10), Quaternion.identity);
		// The fast ghost's spawn effect tags it between 1.4 and 1.6 seconds, and the SpawnFX child
		// is gone by 2.1 seconds.
		World.Run(1.4f);
		Assert.Equal("Untagged", ghost.tag);
		World.Run(0.2f);
		Assert.Equal("enemy", ghost.tag);
		Assert.NotNull(ghost.transform.Find("SpawnFX"));
		World.Run(0.5f);
		Assert.Null(ghost.transform.Find("SpawnFX"));

		Transform arrows = new GameObject("Arrows", typeof(BossHandArrows)).transform;
		// Both values start at 1, so the asserts need the arrows' scale to swing both below and
		// above 1 within three seconds.
		float smallest = 1f, largest = 1f;
		for (float t = 0; t < 3; t += World.Step)
		{
			Engine.Frame(World.Step);
			(smallest, largest) = (Mathf.Min(smallest, arrows.localScale.x), System.Math.Max(largest, arrows.localScale.x));
		}
		Assert.InRange(smallest, 0.75f, 0.95f);
		Assert.InRange(largest, 1.05f, 1.25f);

		AudioClip[] clips = AudioBank.Instance.ClipsEnemyBurns;
		// An empty clip array gives null. Fifty draws from the burn clips reach every clip.
		Assert.Null(AudioBank.Instance.GetAudioClip(new AudioClip[0]));
		Assert.Equal(clips, Enumerable.Range(0, 50).Select(i => AudioBank.Instance.GetAudioClip(clips)).Distinct().OrderBy(c => System.Array.IndexOf(clips, c)));
	}
}
