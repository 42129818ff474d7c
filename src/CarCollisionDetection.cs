/*
 * Holds a car's wheel colliders and turns each one back on.
 */
using UnityEngine;

public class CarCollisionDetection : MonoBehaviour {

	public WheelCollider[] wheelColliders;

	public void EnableWheelCollider(){
		foreach (WheelCollider wheel in wheelColliders) {
			wheel.enabled = true;
		}
	}
}
