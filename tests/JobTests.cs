/*
 * Drives Host the way the console loop does: each test rebuilds the level with Host.Begin, feeds
 * command lines through Host.Do, and checks either the returned screen text or objects found by
 * name in the shared static scene. Positions are compared by At within 0.01 units, and controls
 * are pressed by the style names they were drawn with in the last frame.
 */
using UnityEngine;
using Xunit;

// The engine's state is static: one class, so that the tests never run in parallel.
public class JobTests {
	/// <summary>
	/// Returns only the screen after the last line, or the first frame when no lines are given.
	/// </summary>
	static string Run(params string[] lines) {
		var screen = Host.Begin();
		foreach (var line in lines) screen = Host.Do(line);
		return screen;
	}

	static GameObject Find(string name) => GameObject.Find(name);

	/// <summary>
	/// Fails when the object lies more than 0.01 units from (x, y, z); the name becomes the failure
	/// message.
	/// </summary>
	static void At(string name, float x, float y, float z) => Assert.True((Find(name).transform.position - new Vector3(x, y, z)).magnitude < 0.01f, name);

	[Fact]
	public void SwipeTurnsAndZoomsTheView() {
		Assert.StartsWith("camera (-3.10, 8.20, -4.42)", Run("swipe 100 0"));
		Assert.StartsWith("camera (-2.41, 6.60, -3.44)", Host.Do("swipe 0 -100"));
		// A 2 by 4 pixel swipe is expected to leave the view where the previous swipe put it.
		Assert.StartsWith("camera (-2.41, 6.60, -3.44)", Host.Do("swipe 2 4"));
	}

	[Fact]
	public void ArrowSlidesTheBlockDropsItAndClimbs() {
		Assert.EndsWith("sounds: move", Run("press cuber", "press xm"));
		At("cube1", -0.5f, 2, 0);
		Host.Do("press xm");
		Host.Do("tap 400 100");
		At("cube1", -1, 1, 0);
		Host.Do("press xp");
		At("cube1", -0.5f, 2, 0);
		for (int i = 0; i < 42; i++) Host.Do("press xp");
		At("cube1", 20.5f, 1, 0);
	}

	[Fact]
	public void StackingLaysNewBlocksAWholeUnitAway() {
		Run("press toogleOn", "press zp", "press zp", "press toogleOff", "press zp");
		At("cube0", 0, 1, 0);
		At("cube1", 0, 1, 1);
		At("cube2", 0, 1, 2.5f);
	}

	[Fact]
	public void CubeButtonReleasesTheBlockAndAddsOneOnTop() {
		Assert.EndsWith("undo toogleOn gravity cuber colorr bombr\nlabels: \nsounds: click", Run("press cuber"));
		Assert.Equal(1, Find("cube0").layer);
		At("cube1", 0, 2, 0);
	}

	[Fact]
	public void UndoRemovesTheNewestBlockUntilNoneIsLeft() {
		Run("press gravity", "press cuber", "press cuber", "press undo");
		Assert.False(Find("cube2"));
		Assert.DoesNotContain("undo", Host.Do("press undo"));
		Assert.False(Find("cube1"));
		Assert.Equal(0, Find("cube0").layer);
		Assert.True(Find("cube0").rigidbody.isKinematic);
		At("arrows", 0, 1, 0);
	}

	[Fact]
	public void GravityFreesEveryBlockButTheOneUnderControl() {
		Assert.Contains("nogravity", Run("press cuber", "press gravity"));
		Assert.False(Find("cube0").rigidbody.isKinematic);
		Assert.True(Find("cube1").rigidbody.isKinematic);
		Host.Do("press cuber");
		Assert.False(Find("cube1").rigidbody.isKinematic);
		Host.Do("press nogravity");
		Assert.True(Find("cube0").rigidbody.isKinematic);
	}

	[Fact]
	public void PickerPaintsTheBlockWithThePixelUnderTheTouch() {
		var screen = Run("press colorr", "swipe 100 0");
		Assert.Contains("controls: colorPicker colorShower\n", screen);
		Assert.StartsWith("camera (0.00, 8.20, -5.40)", screen);
		Assert.Equal(Color.blue, Find("cube0").renderer.material.color);
		// Run starts over from a fresh level; the expected colour is the one Level stored at
		// picker pixel (16, 48).
		Run("press colorr", "tap 100 150", "press colorShower", "press cuber");
		Assert.Equal(new Color(16 / 63f, 48 / 63f, 0.5f), Find("cube1").renderer.material.color);
	}

	[Fact]
	public void BombTakesControlAndTheSliderSetsItsPower() {
		var screen = Run("press bombr");
		Assert.DoesNotContain("bombr", screen);
		Assert.Contains("labels: POWER: 50%", screen);
		At("bomb(Clone)", 0, 2, 0);
		Host.Do("tap 500 525");
		Assert.Contains("labels: POWER: 75%", Host.Do("tap 100 525"));
	}

	[Fact]
	public void ArmedBombBlowsThePileAwayOnlyAfterADoubleTap() {
		Assert.Contains("explodertap", Run("press bombr", "tap 500 525", "press explodertap"));
		// Host.Do reads the trailing 2 as the tap count, so this press is a double tap.
		Assert.Contains("controls: exploder\n", Host.Do("press explodertap 2"));
		Assert.False(Find("arrows") || Find("projector"));
		Assert.StartsWith("camera (0.00, 26.00", Host.Do("wait"));
		var bomb = Find("bomb(Clone)");
		Assert.Contains("controls: restartr\n", Host.Do("press exploder"));
		Assert.False(Find("cube0").rigidbody.isKinematic);
		Assert.Equal(-19.2f, Find("cube0").rigidbody.velocity.y, 3);
		At("explosion(Clone)", 0, 2, 0);
		Assert.False(bomb.renderer.enabled || bomb.collider.enabled);
		Host.Do("wait 10");
		Assert.False(Find("explosion(Clone)"));
	}

	[Fact]
	public void RestartLoadsTheLevelAnewOnlyAfterADoubleTap() {
		Run("press cuber", "press restartr");
		Assert.True(Find("cube1"));
		// As above, the 2 makes this press a double tap, while the single press before it must
		// leave cube1 in place.
		Assert.Contains("controls: restartr toogleOn gravity cuber colorr bombr\n", Host.Do("press restartr 2"));
		Assert.False(Find("cube1"));
	}
}
