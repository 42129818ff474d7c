// The start: the host's part of a track scene. It builds in code the objects that the scene holds,
// wires GameplayScript's fields, sends Awake and Start, then plays lines from standard input.
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public static class Track {

	/// <summary>
	/// Play takes any TextReader, so the tests can feed it a StringReader instead of the console.
	/// </summary>
	public static void Main (string[] args) {
		Play (args, Console.In);
	}

	// args: the track, then PlayerPrefs ints as KEY=VALUE. Lines: `wait S`, or a message with an
	// optional bool argument.
	public static void Play (string[] args, TextReader input) {
		// Skip(1) passes over the track name in args[0]. The prefs are set before Load so that
		// Awake and Start can read them. "Level=3" splits into ["Level","3"]. A pair without '='
		// throws IndexOutOfRangeException, and a value that is not an int throws FormatException.
		foreach (string pair in args.Skip (1)) {
			string[] keyValue = pair.Split ('=');
			PlayerPrefs.SetInt (keyValue [0], int.Parse (keyValue [1]));
		}
		GameplayScript gameplay = Load (args [0]);
		Show (gameplay);
		for (string line; (line = input.ReadLine ()) != null;) {
			// A single space separates the words: "OnApplicationPause true" gives two words, and
			// any word after the second is ignored. An empty line sends the message "", which has
			// no receiver.
			string[] words = line.Split (' ');
			if (words [0] == "wait") {
				// For example, "wait 1.6" runs 80 frames.
				Wait (float.Parse (words [1]));
			} else if (words.Length > 1) {
				gameplay.SendMessage (words [0], bool.Parse (words [1]));
			} else {
				gameplay.SendMessage (words [0]);
			}
			// Load calls NewScene, which resets levelToLoad to null. A LoadLevel of the same track
			// therefore reloads in place and the loop goes on. Any other scene ends the run after
			// printing where it was headed.
			if (Application.levelToLoad == args [0]) {
				gameplay = Load (args [0]);
			} else if (Application.levelToLoad != null) {
				Console.WriteLine ("scene " + Application.levelToLoad + ", NextScene " + PlayerPrefs.GetString ("NextScene"));
				break;
			}
			Show (gameplay);
		}
		// OnApplicationQuit is sent only when the input ran out, not when the run left for another
		// scene. It goes to the newest gameplay if the track was reloaded.
		if (Application.levelToLoad == null) {
			gameplay.SendMessage ("OnApplicationQuit");
		}
		// The prefs come out sorted by key, because saved is a SortedDictionary.
		foreach (var pref in PlayerPrefs.saved) {
			Console.WriteLine ("pref " + pref.Key + " = " + pref.Value);
		}
	}

	// Frames of 1/50 s.
	public static void Wait (float seconds) {
		// Math.Round rounds to even, so 0.5 s gives 25 frames, 0.01 s gives 0 frames, and negative
		// times give none.
		for (int frame = (int)Math.Round (seconds * 50); frame > 0; frame--) {
			// Frame scales this by Time.timeScale, so paused frames still pass but each has a
			// deltaTime of 0.
			Engine.Frame (0.02f);
		}
	}

	public static GameplayScript Load (string name) {
		// Clearing the scene drops all objects and pending Invokes from the previous load.
		// PlayerPrefs and static flags such as DropPassenger.startRunning carry over.
		Engine.NewScene (name);
		// These objects are created active and under fixed names, because GameObject.Find only
		// returns active objects matched by name.
		foreach (string sound in new[] { "buttonclick", "GPSound", "LevelCompleteSound", "LevelFailSound" }) {
			new GameObject (sound).AddComponent<AudioSource> ();
		}
		GameObject.Find ("GPSound").audio.Play ();

		GameplayScript gameplay = new GameObject ("GameplayManager").AddComponent<GameplayScript> ();
		// EngineSound is the same array as Taxi, so each taxi's AudioSource, started in Vehicle,
		// is its engine sound.
		gameplay.Taxi = new[] { Vehicle ("Taxi1"), Vehicle ("Taxi2") };
		gameplay.EngineSound = gameplay.Taxi;
		gameplay.ObjectiveDialog = Hidden ("ObjectiveDialog");
		gameplay.pauseDialog = Hidden ("PauseDialog");
		gameplay.LevelFailDialog = Hidden ("LevelFailDialog");
		gameplay.LevelCompleteDialog = Hidden ("LevelCompleteDialog");
		// controls and controlsArr refer to one array, so a change through either one shows in
		// both.
		gameplay.controls = gameplay.controlsArr = new[] { Hidden ("Controls1"), Hidden ("Controls2"), Hidden ("Controls3") };
		gameplay.PauseButton = new GameObject ("PauseButton");
		gameplay.ControlsButton = new GameObject ("ControlsButton");
		// Show reads this Image's sprite name on every status line.
		gameplay.ControlsButton.AddComponent<Image> ();
		gameplay.remainingControls = new[] { gameplay.PauseButton, gameplay.ControlsButton };
		gameplay.control1 = new Sprite { name = "control1" };
		gameplay.control2 = new Sprite { name = "control2" };
		gameplay.control3 = new Sprite { name = "control3" };
		gameplay.Map = Hidden ("Map");
		gameplay.playerdot = Hidden ("playerdot");
		gameplay.TimeBar = new GameObject ("TimeBar");
		gameplay.TimeText = gameplay.TimeBar.AddComponent<Text> ();
		gameplay.TimeText.text = "3 : 00";
		gameplay.CheckPointPostion = new GameObject ("CheckPoint").transform;
		gameplay.CheckPointPostion.position = new Vector3 (250, 0, -40);

		// Awake runs before Start, and both run after every field above is set.
		gameplay.SendMessage ("Awake");
		gameplay.SendMessage ("Start");
		return gameplay;
	}

	static GameObject Hidden (string name) {
		GameObject hidden = new GameObject (name);
		hidden.SetActive (false);
		return hidden;
	}

	static GameObject Vehicle (string name) {
		// Vehicles start inactive; after Start the tests expect Taxi1 active and Taxi2 inactive.
		GameObject vehicle = Hidden (name);
		vehicle.AddComponent<Rigidbody> ();
		// All four wheel colliders sit on the vehicle's own object and start enabled.
		vehicle.AddComponent<CarCollisionDetection> ().wheelColliders = Enumerable.Range (0, 4).Select (wheel => vehicle.AddComponent<WheelCollider> ()).ToArray ();
		vehicle.AddComponent<AudioSource> ().Play ();
		return vehicle;
	}

	static string Active (GameObject[] objects) {
		// Only ObjectiveDialog up gives "ObjectiveDialog"; nothing active gives "none".
		return string.Join (", ", objects.Where (o => o.activeSelf).Select (o => o.name).DefaultIfEmpty ("none"));
	}

	static void Show (GameplayScript gameplay) {
		var dialogs = new[] { gameplay.ObjectiveDialog, gameplay.pauseDialog, gameplay.LevelFailDialog, gameplay.LevelCompleteDialog, gameplay.Map };
		// Prints one summary line, then one line per taxi; "kinematic" means the taxi is held in
		// place.
		Console.WriteLine ("timer " + gameplay.TimeText.text + (gameplay.TimeBar.activeSelf ? "" : " (hidden)")
			+ " | up: " + Active (dialogs) + " | controls: " + Active (gameplay.controls)
			+ " | button: " + gameplay.ControlsButton.GetComponent<Image> ().sprite.name
			+ (Time.timeScale == 0 ? " | paused" : ""));
		foreach (GameObject vehicle in gameplay.Taxi) {
			Console.WriteLine ("  " + vehicle.name + ": " + (vehicle.activeSelf ? "active" : "inactive")
				+ (vehicle.GetComponent<Rigidbody> ().isKinematic ? ", kinematic" : ", released")
				+ " at " + vehicle.transform.position + " heading " + vehicle.transform.localEulerAngles.y);
		}
	}
}
