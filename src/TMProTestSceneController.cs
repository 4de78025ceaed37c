/*
 * Cycles main-camera effects None, Bloom, Vignetting and back to None on each ToggleEffect call.
 * Both effects are fetched lazily from Camera.main and cached. Both must exist there, since
 * ToggleEffect and the coroutines use them without null checks. Entering Bloom starts a coroutine
 * that fades bloom in, holds it and fades it out. Entering Vignetting starts one that also slows
 * time and lowers every AudioSource's pitch.
 */
using UnityEngine;
using System.Collections;
using TMPro;

public class TMProTestSceneController : MonoBehaviour
{
    FastBloom _bloomEffect;

    Vignetting _vignettingEffect;

    FastBloom BloomEffect
    {
        get
        {
            if (_bloomEffect == null && Camera.main != null)
            {
                _bloomEffect = Camera.main.GetComponent<FastBloom>();
            }
            return _bloomEffect;
        }
    }

    Vignetting VignettingEffect
    {
        get
        {
            if (_vignettingEffect == null && Camera.main != null)
            {
                _vignettingEffect = Camera.main.GetComponent<Vignetting>();
            }
            return _vignettingEffect;
        }
    }

    public enum EffectMode
    {
        None,
        Bloom,
        Vignetting,
    }

    public EffectMode CurrentMode
    {
        get;
        private set;
    }

    public void ToggleEffect()
    {
        // Both effects are switched off before the mode advances, so returning to None leaves
        // neither on.
        BloomEffect.enabled = false;
        VignettingEffect.enabled = false;

        switch (CurrentMode)
        {
            case EffectMode.None:
                StartCoroutine(ControlRageBloomIntensity());
                CurrentMode = EffectMode.Bloom;
                break;
            case EffectMode.Bloom:
                StartCoroutine(ControlZenIntensity());
                CurrentMode = EffectMode.Vignetting;
                break;
            case EffectMode.Vignetting:
                CurrentMode = EffectMode.None;
                break;
        }
    }

    IEnumerator ControlRageBloomIntensity()
    {
        BloomEffect.enabled = true;        

        float fadeInTime = 1f;
        float fadeInStartTime = Time.time;

        float rageTime = 3f;

        float bloomMaxIntensity = 0.5f;

        while (Time.time - fadeInStartTime < fadeInTime)
        {
            // Bloom rises linearly to 0.5 over one second: half a second in, Lerp gives 0.5 and
            // the intensity is 0.25.
            BloomEffect.intensity = Mathf.Min(Mathf.Lerp(0f, 1f, (Time.time - fadeInStartTime) / fadeInTime) * bloomMaxIntensity, bloomMaxIntensity);

            yield return true;
        }

        // Holds until three seconds after the fade-in began, checking every 0.1 s, so the hold
        // itself lasts about two seconds.
        while (Time.time - fadeInStartTime < rageTime)
        {
            yield return new WaitForSeconds(0.1f);
        }
        
        float fadeOutStartTime = Time.time;
        while (Time.time - fadeOutStartTime < fadeInTime)
        {
            BloomEffect.intensity = Mathf.Min(Mathf.Lerp(1f, 0f, (Time.time - fadeOutStartTime) / fadeInTime) * bloomMaxIntensity, bloomMaxIntensity);

            yield return true;
        }

        BloomEffect.enabled = false;
    }

    IEnumerator ControlZenIntensity()
    {
        float zenTimeScale = 0.8f;

        // Time.time and WaitForSeconds follow timeScale, so at 0.8 each scaled second of the fades
        // takes 1.25 real seconds.
        Time.timeScale = zenTimeScale; 

        AudioSource[] audioSources = FindObjectsOfType<AudioSource>();
        foreach (AudioSource source in audioSources)
        {
            // Lowers the pitch of every active AudioSource in the scene to 0.6.
            source.pitch = 0.6f;
        }        

        VignettingEffect.intensity = 0f;
        VignettingEffect.enabled = true;

        yield return new WaitForSeconds(0.1f);

        float fadeInTime = 1f;
        float fadeInStartTime = Time.time;

        float zenTime = 3f;

        float zenMaxIntensity = 5f;

        while (Time.time - fadeInStartTime < fadeInTime)
        {
            // Vignetting rises to 5 over one second; at 0.4 s it is 2.
            VignettingEffect.intensity = Mathf.Min(Mathf.Lerp(0f, 1f, (Time.time - fadeInStartTime) / fadeInTime) * zenMaxIntensity, zenMaxIntensity);
            yield return true;
        }

        float throwTime = 0f;

        while (Time.time - fadeInStartTime < zenTime)
        {
            yield return new WaitForSeconds(0.1f);
        }

        float fadeOutStartTime = Time.time;
        while (Time.time - fadeOutStartTime < fadeInTime)
        {
            VignettingEffect.intensity = Mathf.Min(Mathf.Lerp(1f, 0f, (Time.time - fadeOutStartTime) / fadeInTime) * zenMaxIntensity, zenMaxIntensity);
            // Time scale returns from 0.8 toward 1 alongside the fade-out; halfway through it is
            // 0.9.
            Time.timeScale = Mathf.Lerp(zenTimeScale, 1f, (Time.time - fadeOutStartTime) / fadeInTime);
            yield return true;
        }
        VignettingEffect.enabled = false;
    }    
}
