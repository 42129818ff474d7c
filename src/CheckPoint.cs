using UnityEngine;

public class CheckPoint : MonoBehaviour {

	// Set when the loaded track starts from its saved checkpoint.
	public static bool IsCheckPoint;
}
