// Stand-in for the Unity engine's objects and scripts, not the engine itself: only the members that
// src/ and the start call, each doing for its caller what the engine does.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {

	public class GameObject {
		// The objects of the loaded scene; Engine.NewScene replaces them.
		internal static readonly List<GameObject> scene = new List<GameObject> ();

		public string name;
		public readonly Transform transform = new Transform ();
		readonly List<Component> components = new List<Component> ();

		public GameObject (string name) {
			this.name = name;
			scene.Add (this);
		}

		public bool activeSelf { get; private set; } = true;

		public void SetActive (bool value) {
			activeSelf = value;
		}

		public T AddComponent<T> () where T : Component, new() {
			T component = new T { gameObject = this };
			components.Add (component);
			return component;
		}

		public T GetComponent<T> () where T : Component {
			return components.OfType<T> ().FirstOrDefault ();
		}

		internal IEnumerable<T> GetComponents<T> () {
			return components.OfType<T> ();
		}

		public AudioSource audio {
			get { return GetComponent<AudioSource> (); }
		}

		public static GameObject Find (string name) {
			return scene.Find (o => o.activeSelf && o.name == name);
		}
	}

	public class Component {
		public GameObject gameObject { get; internal set; }

		public Transform transform {
			get { return gameObject.transform; }
		}
	}

	public class MonoBehaviour : Component {
		// Pending Invoke calls and the scaled time they fall due at.
		internal static readonly List<(MonoBehaviour target, string method, float due)> invokes = new List<(MonoBehaviour, string, float)> ();
		internal static float time;

		public void SendMessage (string methodName) {
			Send (methodName);
		}

		public void SendMessage (string methodName, object value) {
			Send (methodName, value);
		}

		void Send (string methodName, params object[] args) {
			bool received = false;
			foreach (MonoBehaviour behaviour in gameObject.GetComponents<MonoBehaviour> ().ToList ()) {
				received |= behaviour.Call (methodName, args);
			}
			if (!received) {
				Console.WriteLine ("SendMessage " + methodName + " has no receiver!");
			}
		}

		// Calls the method of that name, public or not, that takes as many arguments as given.
		internal bool Call (string methodName, params object[] args) {
			MethodInfo method = GetType ().GetMethods (BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
				.FirstOrDefault (m => m.Name == methodName && m.GetParameters ().Length == args.Length);
			method?.Invoke (this, BindingFlags.DoNotWrapExceptions, null, args, null);
			return method != null;
		}

		public void Invoke (string methodName, float time) {
			invokes.Add ((this, methodName, MonoBehaviour.time + time));
		}

		public static void print (object message) {
			Console.WriteLine (message);
		}

		public static T FindObjectOfType<T> () where T : Component {
			return GameObject.scene.Where (o => o.activeSelf).Select (o => o.GetComponent<T> ()).FirstOrDefault (c => c != null);
		}
	}

	// The host's side: what the engine does between scenes and frames.
	public static class Engine {
		public static void NewScene (string name) {
			GameObject.scene.Clear ();
			MonoBehaviour.invokes.Clear ();
			Application.loadedLevelName = name;
			Application.levelToLoad = null;
		}

		// Runs one frame of that many seconds: Update on every script of an active object, then the
		// Invokes that fell due.
		public static void Frame (float seconds) {
			Time.deltaTime = seconds * Time.timeScale;
			MonoBehaviour.time += Time.deltaTime;
			foreach (GameObject o in GameObject.scene.Where (o => o.activeSelf).ToList ()) {
				foreach (MonoBehaviour behaviour in o.GetComponents<MonoBehaviour> ().ToList ()) {
					behaviour.Call ("Update");
				}
			}
			foreach (var call in MonoBehaviour.invokes.Where (c => c.due <= MonoBehaviour.time).ToList ()) {
				MonoBehaviour.invokes.Remove (call);
				call.target.Call (call.method);
			}
		}
	}
}
