/*
 * Plays one background music track on an AudioSource that it adds in Awake, cross-fading between
 * tracks with DOTween tweens. PlayMusic takes the clip from SoundManager's cache, so the caller
 * must load it first. OnMusicDownLoaded fades any current track out, then FadeInStart starts the
 * new one and fades it up to m_musicVolume. Once the fade-in completes, m_musicReady lets Update
 * set the volume every frame, lowering it to 60% while SoundManager reports a voice playing.
 */
using DG.Tweening;
using UnityEngine;

public class MusicAudio : MonoBehaviour
{
    public delegate void ON_MUSIC_BEING();   

    private string m_musicName;
    private string m_lastMusicUrl;
    private bool m_musicLoop;
    private bool m_fadeInOut;
    private AudioSource m_Audio;
    private AudioClip m_musicClip;
    private bool m_pause;
    private bool m_musicReady;
    private ON_MUSIC_BEING OnMusicBegin;
    public float fadeInTime = 1f;
    private float m_musicVolume = 0.4f;

    public void Awake()
    {
        if (m_Audio == null)
        {
            m_Audio = gameObject.AddComponent<AudioSource>();
        }
    }

    public AudioSource audioSource
    {
        get
        {
            return m_Audio;
        }
    }

    public void PlayMusic(string musicName, bool loop = true, bool fadeInOut = true, ON_MUSIC_BEING _OnMusicBegin = null)
    {
        // While paused or muted, the request is dropped, not queued.
        if (m_pause || m_Audio.mute)
        {
            return;
        }
        // Asking for the track already named does nothing, including a non-looping one that has
        // finished; StopMusicAudio clears the name so the track can be requested again.
        if (m_musicName != musicName)
        {
            if (!string.IsNullOrEmpty(m_musicName))
            {
                m_lastMusicUrl = ResUrl.GetMousicAB(m_musicName);
            }
            m_musicName = musicName;
            m_musicLoop = loop;
            m_fadeInOut = fadeInOut;
            OnMusicBegin = _OnMusicBegin;
            // Clearing ready stops Update from overwriting the volume while the fade tweens run.
            m_musicReady = false;
            // The clip must already be in SoundManager's cache; on a miss, GetAudioClip gives null
            // and nothing audible plays.
            OnMusicDownLoaded(SoundManager.Instance.GetAudioClip(ResUrl.GetMousicAB(musicName)));
        }
    }

    void OnMusicDownLoaded(AudioClip clip)
    {
        m_musicClip = clip;
        if (m_Audio.isPlaying)
        {
            // The outgoing track fades one second longer than the fade-in: with fadeInTime 1, it
            // fades out over two seconds, then the new track fades in over one.
            Tweener tweener = m_Audio.DOFade(0, fadeInTime + 1);
            tweener.OnComplete(FadeInStart);
        }
        else
        {
            FadeInStart();
        }
    }

    void FadeInStart()
    {
        m_Audio.loop = m_musicLoop;
        m_Audio.clip = m_musicClip;
        m_Audio.enabled = true;
        m_Audio.Play();
        // The begin callback runs right after Play and before the fade-in; SoundManager uses it to
        // rewind to time 0.
        if (OnMusicBegin != null) OnMusicBegin();
        if (m_fadeInOut)
        {
            m_Audio.volume = 0;
            Tweener tweener = m_Audio.DOFade(m_musicVolume, fadeInTime);
            tweener.OnComplete(OnMusicReady);
        }
        else
        {
            m_Audio.volume = m_musicVolume;
            OnMusicReady();
        }
    }

    void OnMusicReady()
    {
        m_musicReady = true;
    }

    public void StopMusic(bool fadeOut = true)
    {
        if (fadeOut)
        {
            Tweener tweener = m_Audio.DOFade(0, fadeInTime);
            tweener.OnComplete(StopMusicAudio);
        }
        else
        {
            StopMusicAudio();
        }
    }

    private void StopMusicAudio()
    {
        m_musicClip = null;
        // Clearing the name lets PlayMusic accept the same track again.
        m_musicName = "";
        m_Audio.Stop();
        m_Audio.clip = null;
    }

    public void FadeInVolume(float volume)
    {
        m_musicVolume = volume;
        Tweener tweener = m_Audio.DOFade(volume, fadeInTime);
        tweener.OnComplete(OnMusicVolumeEnd);
    }

    /// <summary>
    /// A FadeInVolume to zero ends by stopping the track without a second fade.
    /// </summary>
    void OnMusicVolumeEnd()
    {
        if (m_Audio.volume == 0)
        {
            StopMusic(false);
        }
    }

    public AudioSource musicAudio
    {
        get
        {
            return m_Audio;
        }
    }

    public float musicVolume
    {
        get
        {
            return m_musicVolume;
        }
        set
        {
            m_musicVolume = value;
            m_Audio.volume = m_musicVolume;
        }
    }

    public bool mute
    {
        get
        {
            return m_Audio.mute;
        }
        set
        {
            m_Audio.mute = value;
        }
    }

    public bool isPause
    {
        get
        {
            return m_pause;
        }
    }

    public void Pause()
    {
        m_pause = true;
        m_Audio.Pause();
    }

    public void Play()
    {
        m_pause = false;
        if (m_Audio.clip != null) m_Audio.Play();
    }

    void Update()
    {
        if (m_Audio != null && m_Audio.isPlaying && !isPause && m_musicReady)
        {
            if (SoundManager.Instance.isVoicePlaying)
            {
                // Ducks music while a voice clip plays; for example, a musicVolume of 0.5 becomes
                // 0.3.
                m_Audio.volume = m_musicVolume * 0.6f;
            }
            else
            {
                m_Audio.volume = m_musicVolume;
            }

        }
    }
}
