/*
 * Each frame moves this object toward the HUD throw button with iTween. Once its squared distance
 * drops below 0.05 (about 0.22 units), it plays a click and switches to the pressed sprite, only
 * once.
 */
using UnityEngine;
using UnityEngine.UI;

public class AimHandController : MonoBehaviour
{
	public Image handVisu;

	public Sprite pressedHandSprite;

	public AudioClip clickSound;

	private bool pressed;

	private void Update()
	{
		iTween.MoveUpdate(base.gameObject, Dir.hud.throwButton.transform.position, 1.5f);
		if (!pressed && (base.transform.position - Dir.hud.throwButton.transform.position).sqrMagnitude < 0.05f)
		{
			Dir.gm.PlayAudioEffect(clickSound);
			handVisu.sprite = pressedHandSprite;
			pressed = true;
		}
	}
}
