/*
 * Copies a legacy UI Text's string and enabled flag onto a TextMeshPro text every frame. Unset
 * references fall back to components on this same GameObject. If either is still missing, the
 * component logs its hierarchy path and disables itself, so the check is not repeated each frame.
 */
using UnityEngine;
using UnityEngine.UI;

//this can only set a text to another text

public class SyncTMProText : MonoBehaviour
{
    public Text sourceText;

    public TMPro.TextMeshProUGUI targetText;

    Text SourceText
    {
        get
        {
            if (sourceText == null)
            {
                sourceText = GetComponent<Text>();
            }
            return sourceText;
        }
    }

    TMPro.TextMeshProUGUI TargetText
    {
        get
        {
            if (targetText == null)
            {
                targetText = GetComponent<TMPro.TextMeshProUGUI>();
            }
            return targetText;
        }
    }

    void Update()
    {
        if (TargetText == null)
        {
            SLog.e("SyncTMProText::Update - TargetText is null at " + ElriNex.Transforms.GetPath(transform) + ".");
            enabled = false;
            return;
        }

        if (SourceText == null)
        {
            SLog.e("SyncTMProText::Update - SourceText is null at " + ElriNex.Transforms.GetPath(transform) + ".");
            enabled = false;
            return;
        }

        // Writes enabled only when it differs, while the text is copied every frame.
        if (TargetText.enabled != SourceText.enabled)
        {
            TargetText.enabled = SourceText.enabled;
        }

        TargetText.text = SourceText.text;
    }
}
