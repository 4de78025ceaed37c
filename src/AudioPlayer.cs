/*
 * Spawns a new AudioSource per Play call and fades, stops or pauses sources over real time with
 * coroutines. Each fading call stores a fresh random 8-character token for the source, and running
 * coroutines quit silently once a newer call replaces it, so the latest request on a source wins.
 * Only root routines remove the token when done. Nested fades inside StopRoutine and PauseRoutine
 * leave it in place so the wrapper can still act.
 */
using System.Collections;
using System.Collections.Generic;
using ElriNex;
using UnityEngine;

public class AudioPlayer : MonoBehaviour
{
	public AudioSource audioSourcePrefab;

	/// <summary>
	/// Latest routine token per source; having no entry means no fade owns the source.
	/// </summary>
	private Dictionary<AudioSource, string> activeRoutines = new Dictionary<AudioSource, string>();

	public AudioSource Play(AudioClip clip, bool loop, float volume, float fadeInTime = 0f)
	{
		AudioSource audioSource = Object.Instantiate(audioSourcePrefab);
		// The object survives scene loads, so the caller must Stop it with destroyObject to free
		// it.
		Object.DontDestroyOnLoad(audioSource.gameObject);
		audioSource.gameObject.SetActive(true);
		audioSource.transform.parent = base.transform;
		audioSource.name = clip.name + "@" + Time.time;
		audioSource.loop = loop;
		audioSource.clip = clip;
		audioSource.Play();
		if (fadeInTime <= 0f)
		{
			audioSource.volume = volume;
		}
		else
		{
			audioSource.volume = 0f;
			string routineId = SetActiveRoutine(audioSource);
			StartCoroutine(FadeRoutine(audioSource, volume, fadeInTime, routineId, true));
		}
		return audioSource;
	}

	public void Stop(AudioSource audio, float fadeOutTime = 0f, bool destroyObject = false)
	{
		if (fadeOutTime <= 0f)
		{
			audio.Stop();
			if (destroyObject)
			{
				Object.Destroy(audio.gameObject);
			}
		}
		else
		{
			string routineId = SetActiveRoutine(audio);
			StartCoroutine(StopRoutine(audio, fadeOutTime, destroyObject, routineId, true));
		}
	}

	public void Pause(AudioSource audio, float fadeOutTime = 0f)
	{
		if (fadeOutTime <= 0f)
		{
			audio.Pause();
		}
		else
		{
			string routineId = SetActiveRoutine(audio);
			StartCoroutine(PauseRoutine(audio, fadeOutTime, routineId, true));
		}
	}

	public void UnPause(AudioSource audio, float volume, float fadeInTime = 0f)
	{
		audio.UnPause();
		if (fadeInTime <= 0f)
		{
			// Dropping the token cancels any running fade, stop or pause, so that routine can't
			// overwrite this volume.
			activeRoutines.Remove(audio);
			audio.volume = volume;
		}
		else
		{
			audio.volume = 0f;
			string routineId = SetActiveRoutine(audio);
			StartCoroutine(FadeRoutine(audio, volume, fadeInTime, routineId, true));
		}
	}

	public void Fade(AudioSource audio, float targetVolume, float fadeTime)
	{
		string routineId = SetActiveRoutine(audio);
		StartCoroutine(FadeRoutine(audio, targetVolume, fadeTime, routineId, true));
	}

	private IEnumerator StopRoutine(AudioSource audio, float fadeOutTime, bool destroyObject, string routineId, bool root)
	{
		// root false keeps the token alive through the fade so the Stop below still runs.
		yield return StartCoroutine(FadeRoutine(audio, 0f, fadeOutTime, routineId, false));
		if (IsActiveRoutine(audio, routineId))
		{
			audio.Stop();
			if (destroyObject)
			{
				Object.Destroy(audio.gameObject);
			}
			if (root)
			{
				RemoveActiveRoutine(audio, routineId);
			}
		}
	}

	private IEnumerator PauseRoutine(AudioSource audio, float fadeOutTime, string routineId, bool root)
	{
		yield return StartCoroutine(FadeRoutine(audio, 0f, fadeOutTime, routineId, false));
		if (IsActiveRoutine(audio, routineId))
		{
			audio.Pause();
			if (root)
			{
				RemoveActiveRoutine(audio, routineId);
			}
		}
	}

	private IEnumerator FadeRoutine(AudioSource audio, float targetVolume, float fadeTime, string routineId, bool root)
	{
		float startTime = Time.realtimeSinceStartup;
		float startVolume = audio.volume;
		// Ends early once the token is replaced. Fading from 1 to 0 over 2 s gives volume 0.75 at
		// 0.5 s.
		while (IsActiveRoutine(audio, routineId) && Time.realtimeSinceStartup - startTime < fadeTime)
		{
			audio.volume = Mathf.Lerp(startVolume, targetVolume, (Time.realtimeSinceStartup - startTime) / fadeTime);
			// A plain non-null value makes the coroutine resume next frame.
			yield return true;
		}
		if (IsActiveRoutine(audio, routineId))
		{
			audio.volume = targetVolume;
			if (root)
			{
				RemoveActiveRoutine(audio, routineId);
			}
		}
	}

	private string SetActiveRoutine(AudioSource audio)
	{
		// Overwriting the token cancels whatever routine held the old one.
		activeRoutines[audio] = Strings.RandomAlphaNum(8);
		return activeRoutines[audio];
	}

	private void RemoveActiveRoutine(AudioSource audio, string routineId)
	{
		if (activeRoutines.ContainsKey(audio) && activeRoutines[audio] == routineId)
		{
			activeRoutines.Remove(audio);
		}
	}

	private bool IsActiveRoutine(AudioSource audio, string routineId)
	{
		return activeRoutines.ContainsKey(audio) && activeRoutines[audio] == routineId;
	}

	private string GetActiveRoutine(AudioSource audio)
	{
		if (activeRoutines.ContainsKey(audio))
		{
			return activeRoutines[audio];
		}
		return null;
	}
}
