/*
 * Follows TrackedObject in FixedUpdate and does nothing while it is null. Each axis moves only
 * when its gap exceeds that axis's margin; the move is a lerp, then the position is clamped to the
 * min/max box with z kept.
 */
using UnityEngine;

public class CameraFollow : MonoBehaviour
{
	public Transform TrackedObject { get; set; }

	public Vector2 maxXAndY;

	public Vector2 minXAndY;

	public float xMargin = 1f;

	public float yMargin = 1f;

	public float xSmooth = 8f;

	public float ySmooth = 8f;

	private bool CheckXMargin()
	{
		return Mathf.Abs(base.transform.position.x - TrackedObject.position.x) > xMargin;
	}

	private bool CheckYMargin()
	{
		return Mathf.Abs(base.transform.position.y - TrackedObject.position.y) > yMargin;
	}

	private void FixedUpdate()
	{
		if (TrackedObject == null)
		{
			return;
		}
		float x = base.transform.position.x;
		float y = base.transform.position.y;
		if (CheckXMargin())
		{
			// Inside FixedUpdate, deltaTime is the fixed step; with xSmooth 8 and a 0.02 s step,
			// the camera covers 16% of the gap per step.
			x = Mathf.Lerp(base.transform.position.x, TrackedObject.position.x, xSmooth * Time.deltaTime);
		}
		if (CheckYMargin())
		{
			y = Mathf.Lerp(base.transform.position.y, TrackedObject.position.y, ySmooth * Time.deltaTime);
		}
		x = Mathf.Clamp(x, minXAndY.x, maxXAndY.x);
		y = Mathf.Clamp(y, minXAndY.y, maxXAndY.y);
		base.transform.position = new Vector3(x, y, base.transform.position.z);
	}
}
