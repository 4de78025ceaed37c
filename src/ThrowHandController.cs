/*
 * After 1.5 s, tweens this object for 1.5 s to a point one Screen.height below the HUD throw
 * button. As the tween starts, it plays the release sound and switches to the released-hand
 * sprite.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class ThrowHandController : MonoBehaviour
{
    public Image handVisu;
    public Sprite releasedHandSprite;
    public AudioClip releaseSound;

    void Start()
    {
        StartCoroutine(ReleaseRoutine());
    }

    IEnumerator ReleaseRoutine()
    {
        float moveTime = 1.5f;

        yield return new WaitForSeconds(moveTime);

        Vector3 handPos = Dir.hud.throwButton.transform.position - new Vector3(0f, Screen.height, 0f);

        Hashtable args = new Hashtable();
        args.Add("time", moveTime);
        args.Add("position", handPos);
        iTween.MoveTo(gameObject, args);

        Dir.gm.PlayAudioEffect(releaseSound);

        handVisu.sprite = releasedHandSprite;
    }
}
