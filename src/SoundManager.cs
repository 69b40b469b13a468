/*
 * Central audio service reached through Instance. It owns the AudioListeners, one MusicAudio child
 * for background music, one AudioSource child for voice, a pool of SoundAudio children for
 * effects, and a cache of AudioClips keyed by URL. LoadSound serves clips from the cache or loads
 * them as asset bundles through LoaderManager, and both PlayMusic and SoundAudio go through it.
 * PlaySound hands out pooled SoundAudio components up to maxSoundCount in use at once, and
 * DestorySound returns them. Voice playback sets voiceClip, which isVoicePlaying exposes so that
 * music and effects duck their volume. Update fires the voice end callback once playback stops.
 * PauseAudio and ResumeAudio save and restore both mute states.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SoundManager : SingletonMonoBehaviour<SoundManager>
{
    public delegate void OnPlayVoiceEnd();

    private float _soundVolume = 1;
    private float _voiceVolume = 1;
    private AudioSource voiceSource;
    private AudioClip voiceClip;
    public float _musicVolume = 0.6f;
    private MusicAudio musicAudio;
    private bool _muteSound;
    /// <summary>
    /// Cap on SoundAudio components in use; PlaySound returns null once soundUsed holds this many.
    /// </summary>
    private uint maxSoundCount = 10;
    /// <summary>
    /// Idle components with disabled sources live here, and handed-out ones live in soundUsed;
    /// GetSoundAudio and DestorySound move a component between the two lists.
    /// </summary>
    private List<SoundAudio> soundSourcePool;
    private List<SoundAudio> soundUsed;
    /// <summary>
    /// Clip cache keyed by bundle URL; LoadSound fills it when cache is true, and ReleaseSounds
    /// empties it.
    /// </summary>
    private Dictionary<string, AudioClip> soundResources;
    public bool isPause = false;

    public bool isVoicePlaying
    {
        get
        {
            // Both checks are needed because voiceClip stays set until Update notices that the
            // source has stopped.
            return voiceClip != null && voiceSource.isPlaying;
        }
    }

    private AudioListener mDefaultAudioListener;
    private AudioListener mActorAudioListener;

    protected override void Awake()
    {
        base.Awake();

        // Default listener on the manager object; AttachAudioListener moves listening to an actor
        // and back.
        mDefaultAudioListener = gameObject.AddComponent<AudioListener>();
        soundSourcePool = new List<SoundAudio>();
        soundUsed = new List<SoundAudio>();
        soundResources = new Dictionary<string, AudioClip>();
        CreateMusicGameObject();
        CreateSoundGameObject();
    }

    protected void ActiveCameraAudioListner()
    {
        if (mActorAudioListener != null)
            mActorAudioListener.enabled = false;

        mDefaultAudioListener.enabled = true;
    }

    public void AttachAudioListener(GameObject actor)
    {
        if (actor != null)
        {
            // The previous actor's listener is disabled only when it is on a different object, so
            // reattaching the same actor re-enables it.
            if (mActorAudioListener != null && actor != mActorAudioListener.gameObject)
            {
                mActorAudioListener.enabled = false;
            }
            // Only one listener, the default or the actor's, stays enabled.
            mDefaultAudioListener.enabled = false;
            mActorAudioListener = actor.GetComponent<AudioListener>();
            if (mActorAudioListener == null)
            {
                mActorAudioListener = actor.AddComponent<AudioListener>();
            }
            else
            {
                mActorAudioListener.enabled = true;
            }
        }
        else
        {
            ActiveCameraAudioListner();
        }
    }

    /// <summary>
    /// Mute states saved by PauseAudio and restored by ResumeAudio.
    /// </summary>
    bool muteSoundBefore;
    bool muteMusicBefore;

    private void CreateMusicGameObject()
    {
        GameObject go = new GameObject("BackMusic");
        go.transform.SetParent(gameObject.transform);
        musicAudio = go.AddComponent<MusicAudio>();
    }

    private void CreateSoundGameObject()
    {
        GameObject soundObj = new GameObject("Sound");
        soundObj.transform.SetParent(gameObject.transform);
        voiceSource = soundObj.AddComponent<AudioSource>();
    }

    public SoundAudio GetSoundAudio()
    {
        SoundAudio go;
        if (soundSourcePool.Count > 0)
        {
            go = soundSourcePool[0];
            // Pooled sources were disabled by DestorySound and must be re-enabled before use.
            go.soundSource.enabled = true;
            soundSourcePool.RemoveAt(0);
            soundUsed.Add(go);
            return go;
        }
        // Pool empty: a new child is created, and its Awake adds the AudioSource.
        GameObject newObj = new GameObject("sound");
        newObj.transform.SetParent(gameObject.transform);
        SoundAudio soundEntity = newObj.AddComponent<SoundAudio>();
        soundUsed.Add(soundEntity);
        return soundEntity;
    }

    public void DestorySound(SoundAudio soundEntity)
    {
        // Calling this twice for one component still leaves it in the pool only once.
        if (soundUsed.Contains(soundEntity))
        {
            soundUsed.Remove(soundEntity);
        }
        soundEntity.soundSource.clip = null;
        soundEntity.soundSource.enabled = false;
        soundEntity.soundSource.mute = false;
        if (!soundSourcePool.Contains(soundEntity))
        {
            soundSourcePool.Add(soundEntity);
        }
    }

    void Update()
    {
        // Fires once per voice, because clearing voiceClip stops the check from matching again; a
        // StopVoice call also ends up here on the next frame.
        if (voiceClip != null && !voiceSource.isPlaying)
        {
            voiceClip = null;
            voiceSource.clip = null;
            if (onPlayVoiceEnd != null)
            {
                onPlayVoiceEnd();
            }
        }
    }

    private string cacheMusicUrl;
    /// <summary>
    /// 播放指定的音轨
    /// </summary>
    /// <param name="musicName">音轨名</param>
    /// <param name="loop">是否循环</param>
    public void PlayMusic(string musicName, bool loop = true, bool fadeInOut = true)
    {
        // With music disabled, the name is remembered, and setting MuteMusic to false later plays
        // it unless another track has played since.
        if (!BaseSettings.musicEnabled)
        {
            cacheMusicUrl = musicName;
            return;
        }
        // A track played now replaces the remembered one.
        cacheMusicUrl = null;

        // The clip is loaded into the cache first because MusicAudio.PlayMusic only reads the
        // cache; if loading fails, this never runs and nothing plays.
        Action<AudioClip> _OnAudioLoaded = delegate (AudioClip resClip)
        {
            musicAudio.musicVolume = MusicVolume;
            musicAudio.PlayMusic(musicName, loop, fadeInOut, delegate ()
            {
                // Rewinds the new track to its start when playback begins.
                musicAudio.audioSource.time = 0f;
            });
        };
        LoadSound(ResUrl.GetMousicAB(musicName), _OnAudioLoaded, true);
    }

    public void PlayVoice(byte[] voiceBytes, float volume)
    {
        // Decodes 16-bit little-endian PCM: each byte pair becomes one sample divided by 32768, so
        // bytes 0x00 and 0x40 give 16384, which becomes 0.5.
        float[] f = new float[voiceBytes.Length / 2];
        int i = 0;
        int n = 0;
        while (i < voiceBytes.Length)
        {
            short ch = (short)(voiceBytes[i + 1] << 8 | voiceBytes[i]);
            f[n] = ch / 32768.0f;
            i += 2;
            n++;
        }
        // Mono, non-streamed clip at 8000 Hz; audio recorded at another rate would play at the
        // wrong speed.
        AudioClip clip = AudioClip.Create("Voice", f.Length, 1, 8000, false);
        clip.SetData(f, 0);
        SingletonMonoBehaviour<SoundManager>.Instance.PlayVoice(clip, volume);
    }

    OnPlayVoiceEnd onPlayVoiceEnd;
    public void PlayVoice(AudioClip clip, float volume, OnPlayVoiceEnd callback = null)
    {
        // A new voice replaces the previous callback, so the callback of an interrupted voice is
        // not called.
        onPlayVoiceEnd = callback;
        voiceClip = clip;
        voiceSource.clip = clip;
        // The volume argument is used as given; VoiceVolume is not applied here.
        voiceSource.volume = volume;
        // spatialBlend 0 plays the voice as 2D, unaffected by the listener's position.
        voiceSource.spatialBlend = 0;
        voiceSource.Play();
    }

    public void StopVoice()
    {
        voiceSource.Stop();
    }

    /// <summary>
    /// 播放指定的声音
    /// </summary>
    /// <param name="soundName">音轨名</param>
    /// <param name="loop">是否循环</param>
    public SoundAudio PlaySound(string soundName, bool loop = false, float delayed = 0f, float volumAtten = 1f)
    {
        // Each early exit returns null, so callers must check the result before using it.
        if (isPause)
        {
            return null;
        }
        if (string.IsNullOrEmpty(soundName))
        {
            return null;
        }
        if (!BaseSettings.soundEnabled)
        {
            return null;
        }
        if (_muteSound && SoundVolume == 0)
        {
            return null;
        }
        if (_muteSound)
            return null;
        if (soundUsed.Count >= maxSoundCount)
        {
            return null;
        }
        SoundAudio soundEntity = GetSoundAudio();
        // The volume is the global sound volume times the attenuation, for example 0.8 × 0.5 =
        // 0.4; the speed is fixed at 1.
        soundEntity.PlaySound(soundName, _soundVolume * volumAtten, loop, delayed, 1f);
        return soundEntity;
    }

    public void StopMusic(bool fadeOut = true)
    {
        musicAudio.StopMusic(fadeOut);
    }

    /// <summary>
    /// 暂停声音
    /// </summary>
    public void PauseAudio()
    {
        // The guard keeps a second pause from saving the already-forced mute states.
        if (!isPause)
        {
            isPause = true;
            muteSoundBefore = MuteSound;
            muteMusicBefore = MuteMusic;
            MuteSound = true;
            MuteMusic = true;
        }

    }

    /// <summary>
    /// 恢复声音
    /// </summary>
    public void ResumeAudio()
    {
        if (isPause)
        {
            isPause = false;
            // Restores the states saved at pause; setting MuteMusic to false can also replay a
            // remembered music name.
            MuteSound = muteSoundBefore;
            MuteMusic = muteMusicBefore;
        }
    }

    public float VoiceVolume
    {
        get
        {
            return _voiceVolume;
        }
        set
        {
            if (_voiceVolume != value)
            {
                _voiceVolume = value;
                voiceSource.volume = _voiceVolume;
            }
        }
    }

    public float SoundVolume
    {
        get
        {
            return _soundVolume;
        }
        set
        {
            if (_soundVolume != value)
            {
                _soundVolume = value;
                // Writes the new value directly to each in-use source, without per-sound
                // attenuation.
                int Leng = soundUsed.Count;
                SoundAudio soundEntity;
                for (int i = 0; i < Leng; i++)
                {
                    soundEntity = soundUsed[i];
                    soundEntity.soundSource.volume = _soundVolume;
                }
            }
        }
    }

	public float MusicVolume
    {
        get
        {
            return _musicVolume;
        }
        set
        {
            _musicVolume = value;
            musicAudio.musicVolume = _musicVolume;
        }
    }

    /// <summary>
    /// 静音
    /// </summary>
    public bool MuteSound
    {
        get
        {
            return _muteSound;
        }
        set
        {
            // Only in-use sources are muted; PlaySound refuses new sounds while muted, and
            // DestorySound unmutes sources returning to the pool.
            _muteSound = value;
            int Leng = soundUsed.Count;
            SoundAudio soundEntity;
            for (int i = 0; i < Leng; i++)
            {
                soundEntity = soundUsed[i];
                soundEntity.soundSource.mute = _muteSound;
            }
        }
    }

    public bool MuteMusic
    {
        get
        {
            return musicAudio.mute;
        }
        set
        {
            musicAudio.mute = value;
            // Unmuting replays a name that PlayMusic remembered while music was disabled.
            if (!value && cacheMusicUrl != null)
            {
                PlayMusic(cacheMusicUrl, true, true);
            }
        }
    }

    /// <summary>
    /// While this is set, SoundAudio.Update plays every other SoundAudio at half volume; StopSound
    /// clears it when the main sound stops.
    /// </summary>
    public BaseAudio mainSoundAudio;

    public AudioClip GetAudioClip(string url)
    {
        AudioClip resClip = null;
        soundResources.TryGetValue(url, out resClip);
        return resClip;
    }

    public bool allowLoadFromWebServer = false;
    public void LoadSound(string url, Action<AudioClip> finishCall, bool cache = true)
    {
        AudioClip resClip = null;
        soundResources.TryGetValue(url, out resClip);
        // A cache hit calls back synchronously, before LoadSound returns.
        if (resClip != null)
        {
            if (finishCall != null)
                finishCall(resClip);
        }
        else
        {
            LoadTaskItem taskItem = LoaderManager.Instance.Load(
               url,
              OnAudioLoad,
              null
          );
            // Passes allowLoadFromWebServer on to the load task.
            taskItem.loadFromCacheOrWebServer = allowLoadFromWebServer;
        }

        // Local function that captures url, finishCall and cache; for a missing or unfinished
        // bundle, or one without an AudioClip, finishCall is never invoked.
        void OnAudioLoad(LoadedAssetBundle ab, object args)
        {
            if (ab != null && ab.isDone)
            {
                UnityEngine.AudioClip clip = ab.GetAsset<UnityEngine.AudioClip>();
                if (clip != null)
                {
                    if (cache)
                    {
                        soundResources[url] = clip;
                    }
                    if (finishCall != null)
                    {
                        finishCall(clip);
                    }
                }
            }
        }
    }

    public void ReleaseSounds()
    {
        // Empties only the cache; clips already assigned to sources stay assigned.
        soundResources.Clear();
    }
}
