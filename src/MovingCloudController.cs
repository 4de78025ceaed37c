using UnityEngine;

/// <summary>
/// A background cloud that drifts right across the level and starts again from the left edge.
/// Positions are local to the level object that holds it.
/// </summary>
public class MovingCloudController : MonoBehaviour2D
{
	public float minX = -100f, maxX = 300f;
	public float minY = 20f, maxY = 60f;
	public float minSpeed = 0.5f, maxSpeed = 2f;

	float speed;

	/// <summary>
	/// Places the cloud at random in its area and gives it a random speed.
	/// </summary>
	public void Init()
	{
		LocalPosition = new Vector2(Random.Range(minX, maxX), Random.Range(minY, maxY));
		speed = Random.Range(minSpeed, maxSpeed);
	}

	void Update()
	{
		Vector2 pos = LocalPosition;
		pos.x += speed * Time.deltaTime;
		if (pos.x > maxX)
			pos.x = minX;
		LocalPosition = pos;
	}
}
