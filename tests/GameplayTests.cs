/*
 * Each test builds a track scene with Track.Load, drives it with SendMessage and Track.Wait, and
 * then checks the dialogs, timer, taxi physics, PlayerPrefs and logged ad calls. Wait advances
 * whole 0.02 s frames, so timer and Invoke deadlines are checked just before and just after they
 * fall due. Everything written to the console, ad lines included, is captured per test and
 * searched.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// Each test loads a track through the start's scene building. The engine stand-in is static, so the
// tests stay in this one class, which xunit runs one test at a time, each from empty PlayerPrefs.
public class GameplayTests {
	/// <summary>
	/// Collects this test's console output, including "ads:" lines and "has no receiver" warnings.
	/// </summary>
	readonly StringWriter output = new StringWriter ();

	/// <summary>
	/// xunit makes a new instance for each test, so these resets run before every test. Pausing
	/// leaves timeScale at 0, and some tests set startRunning.
	/// </summary>
	public GameplayTests () {
		PlayerPrefs.saved.Clear ();
		Time.timeScale = 1;
		DropPassenger.startRunning = false;
		Console.SetOut (output);
	}

	/// <summary>
	/// frozen means both taxis' Rigidbodies are kinematic.
	/// </summary>
	static void AssertFrozen (GameplayScript gameplay, bool frozen) {
		Assert.All (gameplay.Taxi, taxi => Assert.Equal (frozen, taxi.GetComponent<Rigidbody> ().isKinematic));
	}

	[Fact]
	public void LoadingWithNoProgressShowsTheObjective () {
		GameplayScript gameplay = Track.Load ("Track1");

		Assert.True (gameplay.ObjectiveDialog.activeSelf);
		Assert.False (gameplay.TimeBar.activeSelf);
		Assert.All (gameplay.controls, control => Assert.False (control.activeSelf));
		Assert.Equal (new[] { true, false }, gameplay.Taxi.Select (taxi => taxi.activeSelf));
		AssertFrozen (gameplay, true);
	}

	[Fact]
	public void LoadingMovesVehiclesToTheTracksOwnCheckpoint () {
		// The key carries the level number, so Track2 reads ReachedCheckPointLevel2.
		PlayerPrefs.SetInt ("ReachedCheckPointLevel2", 1);
		GameplayScript gameplay = Track.Load ("Track2");

		Vector3 checkpoint = gameplay.CheckPointPostion.position;
		Assert.All (gameplay.Taxi, taxi => Assert.Equal (new Vector3 (checkpoint.x, 931.9998f, checkpoint.z), taxi.transform.position));
		Assert.All (gameplay.Taxi, taxi => Assert.Equal (90, taxi.transform.localEulerAngles.y));
		Assert.True (CheckPoint.IsCheckPoint);

		// Track1 has no level-1 key, so its taxi is expected at (0, 0, 0) with the flag cleared
		// rather than kept from the Track2 load.
		gameplay = Track.Load ("Track1");
		Assert.Equal (new Vector3 (), gameplay.Taxi [0].transform.position);
		Assert.False (CheckPoint.IsCheckPoint);
	}

	[Fact]
	public void OkStartsTheLevel () {
		// Scheme 2 is expected to show controls[1], since the array is indexed from 0.
		PlayerPrefs.SetInt ("SelectedControls", 2);
		GameplayScript gameplay = Track.Load ("Track1");
		gameplay.SendMessage ("okButtonClicked");

		Assert.False (gameplay.ObjectiveDialog.activeSelf);
		Assert.True (gameplay.controls [1].activeSelf);
		Assert.True (gameplay.TimeBar.activeSelf);
		AssertFrozen (gameplay, false);
		Assert.False (gameplay.Map.activeSelf);
		// 25 frames are expected to take the timer from "3 : 00" to "2 : 59".
		Track.Wait (0.5f);
		Assert.Equal ("2 : 59", gameplay.TimeText.text);

		DropPassenger.startRunning = true;
		gameplay = Track.Load ("Track1");
		gameplay.SendMessage ("okButtonClicked");
		Assert.True (gameplay.Map.activeSelf && gameplay.playerdot.activeSelf);
	}

	[Fact]
	public void CountdownEndsInTimeOver () {
		GameplayScript gameplay = Track.Load ("Track1");
		gameplay.SendMessage ("okButtonClicked");
		// After 54.3 s, 125.7 s remain, shown as "2 : 05". A further 125.6 s makes 179.9 s and no
		// fail; another 0.2 s passes 180 s.
		Track.Wait (54.3f);
		Assert.Equal ("2 : 05", gameplay.TimeText.text);
		Track.Wait (125.6f);
		Assert.False (gameplay.LevelFailDialog.activeSelf);

		Track.Wait (0.2f);
		Assert.True (gameplay.LevelFailDialog.activeSelf);
		Assert.True (GameObject.Find ("LevelFailSound").audio.isPlaying);
		Assert.False (GameObject.Find ("GPSound").audio.isPlaying);
		AssertFrozen (gameplay, true);
		// The interstitial is expected only after a delay, within 1.5 s of the failure.
		Assert.DoesNotContain ("getInterestitial(GamePlay1)", output.ToString ());
		Track.Wait (1.5f);
		Assert.Contains ("getInterestitial(GamePlay1)", output.ToString ());
	}

	[Fact]
	public void PauseStopsTheClockAndResumeGoesOn () {
		GameplayScript gameplay = Track.Load ("Track1");
		gameplay.SendMessage ("okButtonClicked");
		Track.Wait (0.5f);
		gameplay.SendMessage ("pauseButtonClicked");

		Assert.Equal (0, Time.timeScale);
		Assert.True (gameplay.pauseDialog.activeSelf);
		AssertFrozen (gameplay, true);
		// 500 frames pass while paused, but with a deltaTime of 0 the timer must still read "2 :
		// 59".
		Track.Wait (10);
		Assert.Equal ("2 : 59", gameplay.TimeText.text);

		gameplay.SendMessage ("resumeButtonClicked");
		Assert.Equal (1, Time.timeScale);
		Assert.False (gameplay.pauseDialog.activeSelf);
		AssertFrozen (gameplay, false);
	}

	[Fact]
	public void RestartGoesBackToTheCheckpointOrReloads () {
		PlayerPrefs.SetInt ("ReachedCheckPointLevel1", 1);
		GameplayScript gameplay = Track.Load ("Track1");
		Vector3 checkpoint = gameplay.Taxi [0].transform.position;
		gameplay.SendMessage ("okButtonClicked");
		Track.Wait (30);
		// The taxi is moved and its wheels are disabled so that the restart's reset can be seen.
		gameplay.Taxi [0].transform.position = new Vector3 (1, 2, 3);
		CarCollisionDetection car = gameplay.Taxi [0].GetComponent<CarCollisionDetection> ();
		Array.ForEach (car.wheelColliders, wheel => wheel.enabled = false);
		gameplay.SendMessage ("pauseButtonClicked");
		gameplay.SendMessage ("Busted");
		gameplay.SendMessage ("restartButtonClicked");

		Assert.Equal (checkpoint, gameplay.Taxi [0].transform.position);
		Assert.All (car.wheelColliders, wheel => Assert.True (wheel.enabled));
		Assert.False (gameplay.pauseDialog.activeSelf || gameplay.LevelFailDialog.activeSelf);
		Assert.Null (Application.levelToLoad);
		// The taxis are expected to be held at 0.4 s and released by 0.6 s. A timer reading of "2
		// : 59" then means the clock restarted despite the earlier 30 s.
		Track.Wait (0.4f);
		AssertFrozen (gameplay, true);
		Track.Wait (0.2f);
		AssertFrozen (gameplay, false);
		Assert.Equal ("2 : 59", gameplay.TimeText.text);

		// Without a checkpoint, restart is expected to ask for a reload of Track1 through
		// LoadLevel instead.
		PlayerPrefs.SetInt ("ReachedCheckPointLevel1", 0);
		gameplay = Track.Load ("Track1");
		gameplay.SendMessage ("restartButtonClicked");
		Assert.Equal ("Track1", Application.levelToLoad);
	}

	[Theory]
	[InlineData ("homeButtonClicked", "MainMenu", 3)]
	[InlineData ("NextButtonClicked", "LevelSelection", 4)]
	public void HomeAndNextClearCheckpointsAndLoadLoading (string button, string nextScene, int currentLevel) {
		// Both buttons lead to Loading: home keeps CurrentLevel at 3, while Next raises it to 4.
		PlayerPrefs.SetInt ("ReachedCheckPointLevel3", 1);
		PlayerPrefs.SetInt ("CurrentLevel", 3);
		DropPassenger.startRunning = true;
		GameplayScript gameplay = Track.Load ("Track3");
		gameplay.SendMessage ("pauseButtonClicked");
		gameplay.SendMessage (button);

		Assert.Equal (0, PlayerPrefs.GetInt ("ReachedCheckPointLevel3"));
		Assert.False (DropPassenger.startRunning);
		Assert.Equal (1, Time.timeScale);
		Assert.Equal ("Loading", Application.levelToLoad);
		Assert.Equal (nextScene, PlayerPrefs.GetString ("NextScene"));
		Assert.Equal (currentLevel, PlayerPrefs.GetInt ("CurrentLevel"));
		// Only home is expected to log the BackToMenu interstitial.
		Assert.Equal (button == "homeButtonClicked", output.ToString ().Contains ("getInterestitial(BackToMenu)"));
	}

	[Theory]
	[InlineData (2, 3)]
	[InlineData (1, 2)]
	public void EvadedCompletesTheLevel (int currentLevel, int unlockedAfter) {
		// XP is expected to go from 100 to 600. TotalLevelsUnlocked rises from 2 to 3 only when
		// CurrentLevel is 2, and stays at 2 when it is 1.
		PlayerPrefs.SetInt ("CurrentLevel", currentLevel);
		PlayerPrefs.SetInt ("TotalLevelsUnlocked", 2);
		PlayerPrefs.SetInt ("XP", 100);
		GameplayScript gameplay = Track.Load ("Track2");
		gameplay.SendMessage ("okButtonClicked");
		gameplay.SendMessage ("Evaded");

		Assert.All (gameplay.EngineSound, sound => Assert.False (sound.audio.isPlaying));
		Assert.Equal (1, PlayerPrefs.GetInt ("Track2"));
		Assert.Equal (600, PlayerPrefs.GetInt ("XP"));
		Assert.Equal (unlockedAfter, PlayerPrefs.GetInt ("TotalLevelsUnlocked"));
		Assert.False (gameplay.LevelCompleteDialog.activeSelf);
		Track.Wait (1.6f);
		Assert.True (gameplay.LevelCompleteDialog.activeSelf);
	}

	[Theory]
	[InlineData (3, true)]
	[InlineData (2, false)]
	public void BustedFailsTheLevel (int failad, bool adQueued) {
		// failad 3 expects an ad to be queued and 2 expects none; in both cases the count goes up
		// by one.
		PlayerPrefs.SetInt ("failad", failad);
		GameplayScript gameplay = Track.Load ("Track1");
		gameplay.SendMessage ("okButtonClicked");
		gameplay.SendMessage ("Busted");

		Assert.True (gameplay.LevelFailDialog.activeSelf);
		AssertFrozen (gameplay, true);
		Track.Wait (1.6f);
		Assert.Equal (adQueued, output.ToString ().Contains ("getInterestitial(GamePlay1)"));
		Assert.Equal (failad + 1, PlayerPrefs.GetInt ("failad"));
	}

	[Fact]
	public void ControlsButtonCyclesTheSchemes () {
		GameplayScript gameplay = Track.Load ("Track1");
		gameplay.SendMessage ("okButtonClicked");

		// Starting from scheme 1, each click moves to the next scheme, wrapping after 3. The
		// button shows the scheme after that: 2 gives control3, 3 gives control1, 1 gives
		// control2.
		foreach (int scheme in new[] { 2, 3, 1 }) {
			gameplay.SendMessage ("ControlSelectedButtonClicked");
			Assert.Equal (new[] { "Controls" + scheme }, gameplay.controlsArr.Where (c => c.activeSelf).Select (c => c.name));
			Assert.Equal ("control" + (scheme % 3 + 1), gameplay.ControlsButton.GetComponent<UnityEngine.UI.Image> ().sprite.name);
			Assert.Equal (scheme, PlayerPrefs.GetInt ("SelectedControls"));
		}
	}

	[Fact]
	public void ApplicationEventsReachTheAdSdk () {
		// The input holds one line, so it ends and OnApplicationQuit is sent. bool.Parse("true")
		// prints as "True".
		Track.Play (new[] { "Track1" }, new StringReader ("OnApplicationPause true\n"));

		Assert.Contains ("ads: onApplicationPause(True)", output.ToString ());
		Assert.Contains ("ads: onApplicationQuit()", output.ToString ());
	}
}
