/*
 * A plain record of a position and rotation captured at a time.
 */
using UnityEngine;

public class StateRecord {
	public float recordTime;
	public Vector3 position;
	public Quaternion rotation;
}
