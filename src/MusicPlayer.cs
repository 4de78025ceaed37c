/*
 * Keeps one music track per level id, reused across level changes, and plays them through an
 * AudioPlayer created on first use as a child that persists across scene loads. Once
 * RegisterCallbacks hooks OnLevelReady, each ready level either starts a random track from its
 * list or resumes the one it already has. Special music fades the level's track to silence, and
 * StopSpecialMusic fades it back to MusicVolume.
 */
using UnityEngine;
using System.Collections.Generic;
using ElriNex;

public class MusicPlayer : MonoBehaviour {

    public AudioPlayer audioPlayerPrefab;
    private AudioPlayer _audio;
    public float defaultMusicVolume = 0.4f;
    public float musicFadeTime = 1f;

    //These musics will keep running in between level states.
    private Dictionary<string,AudioSource> backgroundAudios = new Dictionary<string, AudioSource>();

    /// <summary>
    /// A value of -1 means no volume has been set yet, so MusicVolume returns defaultMusicVolume.
    /// </summary>
    private float _musicVolume = -1f;
    public float MusicVolume {
        get {
            if (_musicVolume == -1f) return defaultMusicVolume;
            return _musicVolume;
        } 
        set {
            // The volume applies to every level's track, but only the current level's track is
            // paused or resumed, and only when the volume crosses zero. From the unset value -1,
            // setting 0 does not pause.
            foreach(KeyValuePair<string,AudioSource> ba in backgroundAudios) ba.Value.volume = value;
            if (BackgroundAudio != null) {
                if (value <= 0f && _musicVolume > 0f) BackgroundAudio.Pause();
                else if (value > 0f && _musicVolume == 0f) BackgroundAudio.UnPause();
            }
            _musicVolume = value;
        }
    }

    public AudioPlayer Audio {
        get {
            if (_audio == null) {
                _audio = Instantiate(audioPlayerPrefab) as AudioPlayer;
                DontDestroyOnLoad(_audio);
                _audio.transform.parent = transform;
            }
            return _audio;
        }
    }
    
    public AudioSource BackgroundAudio {
        // Null when no level is loaded or the level has no track yet, which OnLevelReady treats as
        // needing a new one.
        get { return Dir.lev == null || !backgroundAudios.ContainsKey(Dir.lev.levelId) ? null : backgroundAudios[Dir.lev.levelId]; }
        private set {
            if (Dir.lev == null) {
                SLog.e("MusicPlayer::BackgroundAudio_set - tried to set BackgroundAudio while level is null. No-op.");
                return;
            }
            backgroundAudios[Dir.lev.levelId] = value;
        }
    }

    public void RegisterCallbacks() {
        Dir.gm.LevelReadyCallbacks += OnLevelReady;
    }

    public bool IsMusicAudioSource(AudioSource audio) {
        if (backgroundAudios.ContainsValue(audio)) return true;
        return false;
    }

    private void OnLevelReady() {
        foreach(var kvp in backgroundAudios) {
            if (Audio != BackgroundAudio) Audio.Pause(kvp.Value, musicFadeTime);
        }
        
        if (BackgroundAudio == null) {
            // Loops a random pick at the current volume and stores it under the level id. At zero
            // volume it is paused at once, so the MusicVolume setter can resume it later.
            BackgroundAudio = Audio.Play(Dir.lev.backgroundMusics.RandomSelect(), true, MusicVolume, musicFadeTime);
            if (MusicVolume <= 0f) BackgroundAudio.Pause();
        } else if (MusicVolume > 0f) Audio.UnPause(BackgroundAudio, MusicVolume, musicFadeTime);
    }
    
    public AudioSource PlaySpecialMusic(AudioClip clip, bool loop, float volume = 1f, float fadeInTime = 0f) {
        var audio = Audio.Play(clip, loop, volume, fadeInTime);
        // The background fades out over the same time the special music fades in.
        if (BackgroundAudio != null) Audio.Fade(BackgroundAudio, 0f, fadeInTime);
        return audio;
    }
    
    public void StopSpecialMusic(AudioSource audio, float fadeOutTime = 0f) {
        Audio.Stop(audio, fadeOutTime, true);
        if (BackgroundAudio != null) Audio.Fade(BackgroundAudio, MusicVolume, fadeOutTime);
    }

}
