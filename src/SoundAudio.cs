/*
 * Plays one pooled sound effect on its own AudioSource, loaded by URL through
 * SoundManager.LoadSound. SoundPlay records the request and resets the flags, and the load
 * callback assigns the clip and starts it unless the sound is paused. Update detects when a
 * non-looping clip has finished. It then either returns the component to SoundManager's pool
 * through Release or only stops it. Update also ducks the volume to 60% during voice playback, or
 * to 50% when another SoundAudio is SoundManager's main sound. OnPlaySoundEnd fires from StopSound
 * and is marked so that a Lua function can be assigned to it.
 */
using XLua;
using UnityEngine;

public class SoundAudio : BaseAudio
{
    public AudioSource soundSource;
    private bool m_isStop;
    private bool m_isStart;
    private bool m_isPlaying;
    private bool m_isPause;
    /// <summary>
    /// When true, a finished non-looping sound goes back to the pool; when false, it is only
    /// stopped and the caller keeps it.
    /// </summary>
    public bool autoRelease = true;
    private bool m_isRelease;
    private float speed = 1f;
    private bool m_isLoading;
    private int m_loadId;
    private GameObject m_parent;

    private string soundURL;
    private float soundVolume;
    private bool loop;
    private float delayed;

    [CSharpCallLua]
    public System.Action<SoundAudio> OnPlaySoundEnd;

    void Awake()
    {
        soundSource = gameObject.AddComponent<AudioSource>();
    }

    void Update()
    {
        if (m_isPlaying && !m_isPause)
        {
            // m_isLoading keeps a sound whose clip is still loading from counting as finished,
            // since its source is not playing yet.
            if (m_isStart && !soundSource.loop && !soundSource.isPlaying && !m_isLoading)
            {
                m_isPlaying = false;
                if (autoRelease)
                {
                    Release();
                }
                else
                {
                    StopSound();
                }
            }

            // Voice ducking takes priority over main-sound ducking.
            if (SoundManager.Instance.isVoicePlaying)
            {
                soundSource.volume = soundVolume * 0.6f;
                return;
            }
            else if (SoundManager.Instance.mainSoundAudio != null)
            {
                // Only a main sound that is a different SoundAudio lowers this one; the main sound
                // itself plays at its full volume.
                SoundAudio audio = SoundManager.Instance.mainSoundAudio as SoundAudio;
                if (audio != null && audio != this)
                {
                    soundSource.volume = soundVolume * 0.5f;
                    return;
                }
                else
                {
                    soundSource.volume = soundVolume;
                }
            }
            else if (soundSource.volume != soundVolume)
            {
                soundSource.volume = soundVolume;
            }
        }
    }

    /// <summary>
    /// 播放指定的音轨
    /// </summary>
    /// <param name="soundName">音轨名</param>
    /// <param name="loop">是否循环</param>
    public void PlaySound(string soundName, float soundVolume, bool loop = false, float delayed = 0f, float speed = 1f)
    {
        SoundPlay(ResUrl.GetSoundAB(soundName), soundVolume, loop, delayed, speed);
    }

    private void SoundPlay(string url, float soundVolume, bool loop = false, float delayed = 0f, float speed = 1f)
    {
        this.soundURL = url;
        this.soundVolume = soundVolume;
        this.loop = loop;
        this.delayed = delayed;
        this.speed = speed;
        m_isStop = false;
        m_isStart = true;
        // Marks a pending load that the callback clears; with a cached clip, LoadSound calls back
        // before SoundPlay returns.
        m_isLoading = true;
        m_isRelease = false;
        soundSource.loop = loop;
        soundSource.clip = null;
        int loadId = ++m_loadId;
        SoundManager.Instance.LoadSound(soundURL, delegate (AudioClip clip)
        {
            // A load that a newer request on this pooled component has overtaken drops its clip.
            if (loadId != m_loadId) return;
            m_isLoading = false;
            // A sound stopped or released while loading drops the clip, so it is not started.
            if (m_isRelease || m_isStop) return;
            soundSource.volume = soundVolume;
            soundSource.clip = clip;
            // Pitch is clamped to 0..3 here, so a speed of 5 plays at 3; the Speed setter does not
            // clamp.
            soundSource.pitch = Mathf.Clamp(speed, 0, 3);
            soundSource.loop = loop;
            // If paused during loading, the clip is assigned but not started; ResumeSound plays
            // it.
            if (!m_isPause)
            {
                if (!soundSource.enabled) soundSource.enabled = true;
                soundSource.PlayDelayed(delayed);
            }
            m_isPlaying = true;
        }, true);
    }

    public void StopSound()
    {
        soundSource.Stop();
        soundSource.clip = null;
        m_isStop = true;
        m_isStart = false;
        m_isPause = false;
        m_isLoading = false;
        // Frees SoundManager's main-sound slot, so other sounds stop being lowered to 50%.
        if (SoundManager.Instance.mainSoundAudio == this)
        {
            SoundManager.Instance.mainSoundAudio = null;
        }
        if (OnPlaySoundEnd != null)
        {
            OnPlaySoundEnd(this);
        }
    }

    public void Release()
    {
        // Set first, so a load still pending for this component discards its clip.
        m_isRelease = true;
        StopSound();
        soundSource.mute = false;
        // Cleared after StopSound has already invoked it, so the listener hears the end once and
        // not on the pooled component's next use.
        OnPlaySoundEnd = null;
        SoundManager.Instance.DestorySound(this);
    }

    public float Speed
    {
        get
        {
            return speed;
        }
        set
        {
            speed = value;
            if (soundSource != null)
            {
                soundSource.pitch = value;
            }
        }
    }

    public void PauseSound()
    {
        m_isPause = true;
        soundSource.Pause();
    }

    public void ResumeSound()
    {
        m_isPause = false;
        if (soundSource.clip != null)
        {
            // m_isStart is set again so Update can detect the end after resuming.
            m_isStart = true;
            soundSource.Play();
        }
    }
}
