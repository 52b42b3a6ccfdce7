// Components of other scenes, each in a small scene that the test builds as a host would.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ComponentTests
{
	/// <summary>
	/// Builds a quad whose renderer uses the Sprite shader, the material on which the tests below
	/// read the textures, tiling and offsets that the components set.
	/// </summary>
	static GameObject Quad(string name)
	{
		GameObject quad = new GameObject(name, typeof(MeshRenderer));
		quad.GetComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Sprite"));
		return quad;
	}

	static Material Mat(GameObject quad) => quad.GetComponent<MeshRenderer>().material;

	/// <summary>A 1024 x 512 sheet of 256 px frames, four a row from the top, registered at path.</summary>
	static Sprite[] Sheet(string path, int count, Vector2 pivot)
	{
		Texture2D sheet = new Texture2D(1024, 512) { name = "sheet" };
		// Frame i sits in column i % 4 and in row i / 4 counted from the top of the 512 px sheet,
		// so frame 0 starts at (0, 256) and frame 5 at (256, 0).
		Sprite[] sprites = Enumerable.Range(0, count).Select(i => Sprite.Create(sheet, new Rect(256 * (i % 4), 256 * (1 - i / 4), 256, 256), pivot)).ToArray();
		foreach (Sprite s in sprites) Engine.AddResource(path, s);
		return sprites;
	}

	/// <summary>The value read after each change, over the given seconds.</summary>
	static List<int> Changes(System.Func<int> read, float seconds)
	{
		List<int> seen = new List<int>();
		// Runs about seconds / World.Step engine frames and records a value only when a frame
		// changes it, so frames that leave the value alone add nothing to the list.
		for (float t = 0; t < seconds; t += World.Step)
		{
			int before = read();
			Engine.Frame(World.Step);
			if (read() != before) seen.Add(read());
		}
		return seen;
	}

	[Fact]
	public void TheSpriteCollectorLoadsFramesAndTheScrollerCyclesThem()
	{
		World.Launch();
		Texture2D[] diffuse = Enumerable.Range(0, 3).Select(i => new Texture2D(2, 2) { name = "d" + i }).ToArray();
		Texture2D[] normal = Enumerable.Range(0, 3).Select(i => new Texture2D(2, 2) { name = "n" + i }).ToArray();
		for (int i = 0; i < 3; i++)
		{
			Engine.AddResource("Sprites/Enemies/Clawmob/Move/Diffuse/" + diffuse[i].name, diffuse[i]);
			Engine.AddResource("Sprites/Enemies/Clawmob/Move/Normal/" + normal[i].name, normal[i]);
		}
		GameObject quad = null;
		Engine.LoadScene(() =>
		{
			new GameObject("Sprites", typeof(SpriteCollector));
			quad = new GameObject("Quad", typeof(MeshRenderer), typeof(SpriteScroller));
			quad.GetComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Sprite"));
		});
		// One step runs the scene's components once before the test reads their state.
		World.Run(World.Step);
		Texture2D[][] move = SpriteCollector.Instance.ClawmobSprites["Move"];
		Assert.Equal(diffuse, move[0]);
		Assert.Equal(normal, move[1]);
		// No Snowman textures were registered, so its Die set is expected to be present but empty.
		Assert.Empty(SpriteCollector.Instance.SnowmanSprites["Die"][0]);

		SpriteScroller scroller = quad.GetComponent<SpriteScroller>();
		scroller.SetSpriteSets(move[0], move[1]);
		scroller.BeginCycleSprites(false);
		// Without looping, the index climbs to the last of the three frames and stays there, which
		// leaves frame 2's diffuse and normal textures on the material.
		Assert.Equal(new[] { 1, 2 }, Changes(() => scroller.spriteIndex, 0.5f));
		Assert.Equal((diffuse[2], normal[2]), (Mat(quad).GetTexture("_MainTex"), Mat(quad).GetTexture("_BumpMap")));
		scroller.BeginCycleSprites(true);
		// With looping, the index wraps from 2 back to 0; only the first four changes are
		// compared.
		Assert.Equal(new[] { 1, 2, 0, 1 }, Changes(() => scroller.spriteIndex, 0.2f).Take(4));
		Assert.Equal(diffuse[0], Mat(quad).GetTexture("_MainTex"));
	}

	[Fact]
	public void TheAtlasScrollerStepsLoopingOrPingPongAndPlacesTheFrame()
	{
		World.Launch();
		Sheet("Sheets/ghost", 4, new Vector2(0.5f, 0.5f));
		GameObject quad = null;
		SpriteAtlasScroller scroller = null;
		Engine.LoadScene(() =>
		{
			quad = Quad("Quad");
			scroller = new GameObject("Scroller", typeof(SpriteAtlasScroller)).GetComponent<SpriteAtlasScroller>();
			(scroller.Quad, scroller.SpriteSheetPath, scroller.ScrollTime) = (quad, "Sheets/ghost", 0.1f);
		});
		// With ScrollTime 0.1, the index is expected to change about every 0.1 s and to wrap from
		// 3 to 0 over the four frames.
		Assert.Equal(new[] { 1, 2, 3, 0, 1, 2 }, Changes(() => scroller.spriteIndex, 0.65f));
		scroller.PingPongScroll = true;
		// Ping-pong reverses at both ends: from index 2 it runs down to 0, up to 3 and back down.
		Assert.Equal(new[] { 1, 0, 1, 2, 3, 2, 1 }, Changes(() => scroller.spriteIndex, 0.75f));
		// Each frame covers 256/1024 = 0.25 of the sheet's width and 256/512 = 0.5 of its height;
		// the last index is 1, the second column of the top row, so its offset is (0.25, 0.5).
		Assert.Equal((0.25f, 0.5f, 0.25f, 0.5f), (Mat(quad).GetTextureScale("_MainTex").x, Mat(quad).GetTextureScale("_MainTex").y, Mat(quad).GetTextureOffset("_BumpMap").x, Mat(quad).GetTextureOffset("_BumpMap").y));
		Assert.True(new Vector3(0.5f, 0.5f, 1) == quad.transform.localScale);
		Assert.True(Vector3.zero == quad.transform.localPosition);
	}

	[Fact]
	public void TheBlendTestCrossFadesEvenAndOddFrames()
	{
		World.Launch();
		Sheet("Sheets/blend", 6, new Vector2(0.5f, 0.5f));
		SpriteBlendTest blend = null;
		Engine.LoadScene(() =>
		{
			blend = new GameObject("Blend", typeof(SpriteBlendTest)).GetComponent<SpriteBlendTest>();
			(blend.FrontQuad, blend.BackQuad, blend.SpriteSheetPath, blend.ScrollTime, blend.spriteIndexBack, blend.alphaLerpTime) = (Quad("Front"), Quad("Back"), "Sheets/blend", 0.1f, 1, 1f);
		});
		World.Run(World.Step);
		// The front quad takes the even frames of the six, stepping by two and wrapping 4 to 0,
		// while the back quad takes the odd ones.
		Assert.Equal(new[] { 2, 4, 0, 2 }, Changes(() => blend.spriteIndexFront, 0.85f));
		Assert.All(Changes(() => blend.spriteIndexBack, 0.85f), i => Assert.Equal(1, i % 2));
		foreach (bool swap in new[] { true, false })
		{
			// Waits for each value of Swap in turn, then checks that the material being faded in
			// gains alpha within 0.05 s.
			Assert.True(World.Until(() => blend.Swap == swap));
			Material fading = swap ? blend.FrontSpriteMat : blend.BackSpriteMat;
			float alpha = fading.GetColor("_Color").a;
			World.Run(0.05f);
			Assert.True(fading.GetColor("_Color").a > alpha);
		}
	}

	[Fact]
	public void TestMRShowsTheCurrentSpriteOnTheQuad()
	{
		World.Launch();
		GameObject quad = null;
		Texture2D sheet = new Texture2D(1024, 1024);
		Engine.LoadScene(() =>
		{
			quad = Quad("Quad");
			GameObject sprite = new GameObject("Sprite", typeof(SpriteRenderer), typeof(TestMR));
			// A 256 x 128 region at (256, 256) of the 1024 x 1024 sheet, with the pivot at its
			// bottom-left corner.
			sprite.GetComponent<SpriteRenderer>().sprite = Sprite.Create(sheet, new Rect(256, 256, 256, 128), new Vector2(0, 0));
			sprite.GetComponent<TestMR>().quadObj = quad;
		});
		World.Run(World.Step);
		Assert.Equal(sheet, Mat(quad).GetTexture("_MainTex"));
		Assert.True(new Vector3(0.5f, 0.25f, 1) == quad.transform.localScale);
		// With the pivot at a corner, the quad's centre is expected to sit half its scale up and
		// right: 0.5 / 2 = 0.25 and 0.25 / 2 = 0.125.
		Assert.True(new Vector3(0.25f, 0.125f, 0) == quad.transform.localPosition);
		// The tiling is the region's share of the sheet, 256/1024 = 0.25 by 128/1024 = 0.125, and
		// the offset is its corner over the sheet size, 256/1024 = 0.25 on both axes.
		Assert.Equal((0.25f, 0.125f, 0.25f, 0.25f), (Mat(quad).GetTextureScale("_MainTex").x, Mat(quad).GetTextureScale("_MainTex").y, Mat(quad).GetTextureOffset("_MainTex").x, Mat(quad).GetTextureOffset("_MainTex").y));
	}

	[Fact]
	public void TheBackgroundSamplerTintsSilhouettesAndFlashesOnSpace()
	{
		World.Launch();
		// The sample is green all over, so a tinted ambient colour should end near (0, 1, 0).
		Texture2D sample = new Texture2D(8, 8);
		for (int x = 0; x < 8; x++)
			for (int y = 0; y < 8; y++)
				sample.SetPixel(x, y, new Color(0, 1, 0));
		GameObject ghost = null;
		Engine.LoadScene(() =>
		{
			GameObject back = new GameObject("Back", typeof(MeshFilter), typeof(MeshCollider), typeof(SphereCreatorScript)) { layer = 10, tag = "back" };
			ghost = new GameObject("Ghost", typeof(BackgroundSamplerDebug));
			(ghost.GetComponent<BackgroundSamplerDebug>().SampleTexture, ghost.GetComponent<BackgroundSamplerDebug>().lerpColorSpeed) = (sample, 5f);
			new GameObject("Body", typeof(SkinnedMeshRenderer)).transform.SetParent(ghost.transform);
			ghost.transform.GetChild(0).GetComponent<SkinnedMeshRenderer>().sharedMaterial = new Material(Shader.Find("Silhouette Fade"));
			new GameObject("Eyes", typeof(MeshRenderer)).transform.SetParent(ghost.transform);
			ghost.transform.GetChild(1).GetComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard"));
		});
		World.Run(2);
		Material body = ghost.transform.GetChild(0).GetComponent<SkinnedMeshRenderer>().material, eyes = ghost.transform.GetChild(1).GetComponent<MeshRenderer>().material;
		Assert.True(body.GetColor("_AmbientColor").g > 0.9f && body.GetColor("_AmbientColor").r < 0.1f);
		// The eyes use the Standard shader rather than Silhouette Fade and are expected to stay
		// untinted.
		Assert.Equal(0f, eyes.GetColor("_AmbientColor").g);
		Assert.True(body.GetFloat("_HitPower") < 0.01f);
		Engine.Press(KeyCode.Space);
		World.Run(World.Step);
		// Space is expected to raise _HitPower to a flash between 1.8 and 6 within one step; the
		// next check expects it to fade below 0.1 within two seconds.
		Assert.InRange(body.GetFloat("_HitPower"), 1.8f, 6f);
		World.Run(2);
		Assert.True(body.GetFloat("_HitPower") < 0.1f);
	}

	[Fact]
	public void SmoothPositionFollowsAPointCirclingTheTarget()
	{
		World.Launch();
		SmoothPosition_test follower = null;
		Engine.LoadScene(() =>
		{
			follower = new GameObject("Follower", typeof(SmoothPosition_test)).GetComponent<SmoothPosition_test>();
			(follower.TargetTransform, follower.rad, follower.RotSpeeed) = (new GameObject("Target").transform, 5f, 10f);
		});
		World.Run(20);
		// end repeats the circling point's formula at the current time, radius 5 in the horizontal
		// plane, so the follower is checked against where that point is now.
		Vector3 p = follower.transform.position, end = new Vector3(5 * Mathf.Cos(Time.time * follower.speed), Mathf.Sin(Time.time * follower.AmplitudeY) * follower.MultHeight, 5 * Mathf.Sin(Time.time * follower.speed));
		// The follower should keep to the circle: its horizontal distance from the target, which
		// stays at the origin, must lie between 3 and 5.2.
		Assert.InRange(new Vector3(p.x, 0, p.z).magnitude, 3f, 5.2f);
		Assert.True(Vector3.Distance(p, end) < 2.5f);
		Assert.True(Vector3.Angle(follower.transform.forward, end - p) < 30f);
	}

	[Fact]
	public void SmallComponentsDoTheirOneThing()
	{
		World.Launch();
		GameObject shown = null, cube = null, particle = null;
		Engine.LoadScene(() =>
		{
			shown = new GameObject("Accel", typeof(Text), typeof(AccelerometerMove));
			shown.GetComponent<AccelerometerMove>().TextCurrentAccel = shown.GetComponent<Text>();
			cube = new GameObject("Cube", typeof(Animation), typeof(AnimSpeed));
			cube.GetComponent<Animation>().AddClip(new AnimationClip(), "cubeMove");
			particle = new GameObject("Smoke", typeof(ParticleSystem), typeof(DestroyParticle));
		});
		// Input.acceleration is static and shared with the other tests, which is why it is set
		// back to zero at the end.
		Input.acceleration = new Vector3(0.1f, -0.9f, 0.2f);
		World.Run(0.45f);
		// The text relies on the stub's Vector3.ToString, which prints one decimal in the
		// invariant culture.
		Assert.Equal("Current acceleration: (0.1, -0.9, 0.2)", shown.GetComponent<Text>().text);
		Assert.Equal(0.1f, cube.GetComponent<Animation>()["cubeMove"].speed);
		Assert.True(particle != null);
		// The smoke object is expected to be destroyed between 0.45 and 0.55 s; the null
		// comparison depends on a destroyed object comparing equal to null.
		World.Run(0.1f);
		Assert.True(particle == null);
		Input.acceleration = Vector3.zero;
	}

	[Fact]
	public void TheLanguageCodeFollowsTheSystemLanguage()
	{
		// The UI culture is ambient state that Application.systemLanguage reads, so the previous
		// culture is restored in finally whether or not an assertion fails.
		CultureInfo ui = CultureInfo.CurrentUICulture;
		try
		{
			// af-ZA steps up to its neutral parent af, whose English name Afrikaans parses to
			// SystemLanguage.Afrikaans.
			CultureInfo.CurrentUICulture = new CultureInfo("af-ZA");
			Assert.Equal("af", SyranexAPILocalization.LanguageCode);
			CultureInfo.CurrentUICulture = new CultureInfo("de-DE");
			// German is expected to map to an empty code.
			Assert.Equal("", SyranexAPILocalization.LanguageCode);
		}
		finally { CultureInfo.CurrentUICulture = ui; }
	}

	[Fact]
	public void TheRigTurnsAfterTheCameraAndStopsNearIt()
	{
		World.Launch();
		Transform rig = null, cam = null;
		Engine.LoadScene(() =>
		{
			rig = new GameObject("Rig").transform;
			cam = new GameObject("Camera", typeof(AtrCam)).transform;
			cam.SetParent(rig);
			// The camera starts turned 90 degrees away from its rig.
			cam.localRotation = Quaternion.Euler(0, 90, 0);
		});
		World.Run(World.Step);
		Assert.True(cam.GetComponent<AtrCam>().is_active);
		World.Run(5);
		Assert.False(cam.GetComponent<AtrCam>().is_active);
		float yaw = rig.eulerAngles.y;
		// The camera's world yaw must end within 5 degrees of 0; DeltaAngle maps 357 to -3, so a
		// yaw just under 360 also passes.
		Assert.InRange(Mathf.DeltaAngle(0, cam.eulerAngles.y), -5f, 5f);
		World.Run(1);
		// Once the camera is inactive, the rig's yaw must stay exactly the same for another
		// second.
		Assert.Equal(yaw, rig.eulerAngles.y);
	}
}
