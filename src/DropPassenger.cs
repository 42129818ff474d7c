using UnityEngine;

public class DropPassenger : MonoBehaviour {

	// Set once the passenger run has started; the map shows only then.
	public static bool startRunning;
}
