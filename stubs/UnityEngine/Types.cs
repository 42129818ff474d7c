// Stand-in for the Unity engine's plain types and services, not the engine itself: only the members
// that src/ and the start call.
using System.Collections.Generic;

namespace UnityEngine {

	public struct Vector3 {
		public float x, y, z;

		public Vector3 (float x, float y, float z) {
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public override string ToString () {
			return "(" + x + ", " + y + ", " + z + ")";
		}
	}

	public class Transform {
		public Vector3 position;
		public Vector3 localEulerAngles;
	}

	public class Rigidbody : Component {
		public bool isKinematic;
	}

	public class AudioSource : Component {
		public bool isPlaying { get; private set; }

		public void Play () {
			isPlaying = true;
		}

		public void Stop () {
			isPlaying = false;
		}
	}

	public class WheelCollider : Component {
		public bool enabled = true;
	}

	public class Sprite {
		public string name;
	}

	// Kept in memory for the life of the process, across scene loads.
	public static class PlayerPrefs {
		public static readonly SortedDictionary<string, object> saved = new SortedDictionary<string, object> ();

		public static int GetInt (string key, int defaultValue = 0) {
			return saved.TryGetValue (key, out object value) ? (int)value : defaultValue;
		}

		public static void SetInt (string key, int value) {
			saved [key] = value;
		}

		public static string GetString (string key) {
			return saved.TryGetValue (key, out object value) ? (string)value : "";
		}

		public static void SetString (string key, string value) {
			saved [key] = value;
		}
	}

	public static class Time {
		public static float deltaTime { get; internal set; }
		public static float timeScale = 1;
	}

	public static class Application {
		public static string loadedLevelName;
		public static int loadedLevel;
		// The scene that LoadLevel asked for, which the host loads.
		public static string levelToLoad;

		public static void LoadLevel (string name) {
			levelToLoad = name;
		}

		// Only the loaded scene's index is known here.
		public static void LoadLevel (int index) {
			LoadLevel (index == loadedLevel ? loadedLevelName : "scene " + index);
		}
	}
}

namespace UnityEngine.UI {

	public class Text : Component {
		public string text;
	}

	public class Image : Component {
		public Sprite sprite;
	}
}
