/*
 * Replaces the text of the TextMeshProUGUI on the same object with its translation on enable, only
 * when a language is set and differs from the last one applied.
 */
using System;
using ElriNex;
using TMPro;
using UnityEngine;

//Put this class next to any TextMeshProUGUI game object to get it translated automatically
//when the object is enabled.
public class TranslateText : MonoBehaviour 
{
	public string translationKey;
	private string translatedLanguage;

	void OnEnable()
	{
		if (!String.IsNullOrEmpty(LanguageManager.Instance.language)
			&& translatedLanguage != LanguageManager.Instance.language)
		{
			DoTranslate();
			translatedLanguage = LanguageManager.Instance.language;
		}
	}

	void DoTranslate()
	{
		TextMeshProUGUI text = gameObject.GetComponent<TextMeshProUGUI>();
		if (text == null)
		{
			SLog.e("TranslateText::OnEnable - no textmesh pro text component found at "
				+ transform.GetPath());
			return;
		}

		// Without a key, the current text is used as the key, and it is stored so a later language
		// change translates the key rather than the translated text.
		string key = String.IsNullOrEmpty(translationKey) ? text.text : translationKey;
		if (String.IsNullOrEmpty(key))
		{
			SLog.e("TranslateText::OnEnable - no translation key at "
				+ transform.GetPath());
			return;
		}
		translationKey = key;

		string translated = OurTools.Translate(key);
		text.text = translated;
	}
}
