// Stand-in for the GssAdSdk ad SDK: shows no ad, only writes a line that names each call.
using System;

namespace GssAdSdk {

	public static class MelrovikAds {
		public static void logScreen (string screen) {
			Log ("logScreen", screen);
		}

		public static void getInterestitial (string placement) {
			Log ("getInterestitial", placement);
		}

		public static void onApplicationQuit () {
			Log ("onApplicationQuit", "");
		}

		public static void onApplicationPause (bool isPaused) {
			Log ("onApplicationPause", isPaused);
		}

		public static void onApplicationResume () {
			Log ("onApplicationResume", "");
		}

		static void Log (string call, object argument) {
			Console.WriteLine ("ads: " + call + "(" + argument + ")");
		}
	}
}
