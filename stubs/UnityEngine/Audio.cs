// Stand-in for the Unity engine's audio: clips with a length and sources that keep their state
// (clip, volume, loop, time, isPlaying advancing with Time). No sound is made.
using System;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length { get; private set; }
        public int samples { get; private set; }
        public int frequency { get; private set; }
        public int channels { get; private set; }
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, length = frequency > 0 ? (float)lengthSamples / frequency : 0f };
        }
        /// <summary>
        /// Only reports whether data is null and stores no samples, unlike Unity, which writes them
        /// into the clip at the offset.
        /// </summary>
        public bool SetData(float[] data, int offsetSamples) { return data != null; }
    }

    public class AudioListener : Behaviour
    {
        public static float volume = 1f;
        public static bool pause;
    }

    public class AudioSource : Behaviour
    {
        float startedAt, pausedTime = -1f, delayUntil;
        bool playing;
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool mute { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float spatialBlend { get; set; }

        float Elapsed { get { return Math.Max(0f, (Time.time - startedAt) * Math.Abs(pitch)); } }
        public bool isPlaying
        {
            get
            {
                if (!playing || clip == null || !enabled) return false;
                if (!loop && Elapsed >= clip.length) playing = false;
                return playing;
            }
        }
        public float time
        {
            get { if (clip == null) return 0f; if (pausedTime >= 0f) return pausedTime; if (!playing) return 0f; float e = Elapsed; return loop && clip.length > 0 ? e % clip.length : Math.Min(e, clip.length); }
            set { startedAt = Time.time - value / Math.Max(Math.Abs(pitch), 1E-5f); if (pausedTime >= 0f) pausedTime = value; }
        }
        public void Play() { pausedTime = -1f; startedAt = Time.time; playing = clip != null; }
        public void PlayDelayed(float delay) { pausedTime = -1f; startedAt = Time.time + delay; playing = clip != null; }
        /// <summary>
        /// Takes the clip only when none is set and restarts playback, unlike Unity, which layers
        /// the given clip without changing clip.
        /// </summary>
        public void PlayOneShot(AudioClip c) { if (clip == null) clip = c; Play(); }
        public void Stop() { playing = false; pausedTime = -1f; }
        public void Pause() { if (!isPlaying) return; pausedTime = time; playing = false; }
        public void UnPause() { if (pausedTime < 0f) return; float t = pausedTime; pausedTime = -1f; playing = true; time = t; }
    }
}
