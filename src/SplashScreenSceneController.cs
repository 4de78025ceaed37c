/*
 * Freezes time for the splash and saves a double-size screenshot on each primary mouse press.
 */
using UnityEngine;

public class SplashScreenSceneController : MonoBehaviour
{
	void Start()
	{
        Time.timeScale = 0f; // freeze time while splashing
	}

	void Update()
	{
        if (Input.GetMouseButtonDown(0))
        {
            Application.CaptureScreenshot(Application.persistentDataPath + "/screenshot.png", 2);
        }
	}
}
