// Sound jobs through the SoundManager that GameEngineModule adds at boot, driven frame by frame.
using System.Collections.Generic;
using NUnit.Framework;
using UnityEngine;

public class SoundTests
{
    /// <summary>
    /// Holds the SoundManager instance that the current boot created; it is read again in each
    /// SetUp.
    /// </summary>
    SoundManager sound;

    /// <summary>
    /// Host.Boot runs before SoundManager.Instance is read, so every test works on the manager of
    /// its own boot. Stop quits the engine loop after each test.
    /// </summary>
    [SetUp] public void Start() { Host.Boot(); sound = SoundManager.Instance; }
    [TearDown] public void Stop() { EngineLoop.Quit(); }

    /// <summary>
    /// The music player is the child named BackMusic under the manager. Every music assertion reads
    /// the AudioSource held by its MusicAudio component.
    /// </summary>
    AudioSource Music { get { return sound.transform.Find("BackMusic").GetComponent<MusicAudio>().audioSource; } }

    [Test]
    public void MusicFadesInThenCrossFades()
    {
        // Fade-in check: half a second in, the volume must be above zero but still below
        // MusicVolume. By 1.5 s it must have reached MusicVolume within 1e-4.
        sound.PlayMusic("bgm1");
        Host.Seconds(0.5f);
        Assert.That(Music.clip.name, Is.EqualTo("bgm1"));
        Assert.That(Music.volume, Is.GreaterThan(0f).And.LessThan(sound.MusicVolume));
        Host.Seconds(1f);
        Assert.That(Music.volume, Is.EqualTo(sound.MusicVolume).Within(1e-4));

        // Cross-fade check: 1.5 s after asking for bgm2, the old clip is still loaded and quieter.
        // By 3.5 s bgm2 plays at full volume, so the switch falls between those two marks.
        sound.PlayMusic("bgm2");
        Host.Seconds(1.5f);
        Assert.That(Music.clip.name, Is.EqualTo("bgm1"), "the old track fades out for two seconds first");
        Assert.That(Music.volume, Is.LessThan(sound.MusicVolume));
        Host.Seconds(2f);
        Assert.That(Music.clip.name, Is.EqualTo("bgm2"));
        Assert.That(Music.isPlaying && Music.volume == sound.MusicVolume);
    }

    [Test]
    public void VoiceDucksMusicAndEffectsThenCallsBackOnce()
    {
        // Same three-argument call as in the pause test. Its volume is compared against
        // MusicVolume before and after the voice.
        sound.PlayMusic("bgm1", true, false);
        // This effect is kept so its source volume can be read both while the voice plays and 1.2
        // s later.
        SoundAudio effect = sound.PlaySound("click", true);
        Host.Frames(3);
        int ended = 0;
        // The voice clip has 8000 samples at 8000 Hz, so it lasts one second. After 1.2 s more it
        // has ended, and the callback must have run exactly once.
        sound.PlayVoice(AudioClip.Create("voice", 8000, 1, 8000, false), 1f, () => ended++);
        Host.Frames(2);
        // While the voice plays, music and effects are held at 0.6 of their set volumes. For
        // example, a MusicVolume of 0.5 gives 0.3.
        Assert.That(Music.volume, Is.EqualTo(sound.MusicVolume * 0.6f).Within(1e-4));
        Assert.That(effect.soundSource.volume, Is.EqualTo(sound.SoundVolume * 0.6f).Within(1e-4));
        Host.Seconds(1.2f);
        Assert.That(ended, Is.EqualTo(1));
        Assert.That(Music.volume, Is.EqualTo(sound.MusicVolume).Within(1e-4));
        Assert.That(effect.soundSource.volume, Is.EqualTo(sound.SoundVolume).Within(1e-4));
    }

    [Test]
    public void EffectsComeFromThePoolWithinTheLimit()
    {
        List<SoundAudio> played = new List<SoundAudio>();
        // Twelve requests return only ten non-null effects, so the pool gives out at most ten at a
        // time and returns null past that.
        for (int i = 0; i < 12; i++) played.Add(sound.PlaySound("click"));
        Assert.That(played.FindAll(s => s != null).Count, Is.EqualTo(10));
        // The click is still sounding at 0.3 s, and its clip has been cleared by 0.8 s. That
        // cleared clip is the sign the effect went back to the pool.
        Host.Seconds(0.3f);
        Assert.That(played[0].soundSource.isPlaying);
        Host.Seconds(0.5f);
        Assert.That(played[0].soundSource.clip, Is.Null, "an ended effect goes back to the pool");
        SoundAudio again = sound.PlaySound("click");
        Assert.That(played.Contains(again), "the next effect reuses a pooled one");
    }

    [Test]
    public void PauseMutesAndRefusesEffectsUntilResume()
    {
        // With music disabled, the bgm2 request plays nothing. The last assertion checks that it
        // does not start later, after music is re-enabled and bgm1 has been played.
        BaseSettings.musicEnabled = false;
        sound.PlayMusic("bgm2");
        BaseSettings.musicEnabled = true;
        sound.PlayMusic("bgm1", true, false);
        SoundAudio effect = sound.PlaySound("click", true);
        Host.Frames(3);
        // PauseAudio mutes the music and the effect, and PlaySound returns null until ResumeAudio
        // is called.
        sound.PauseAudio();
        Assert.That(Music.mute && effect.soundSource.mute);
        Assert.That(sound.PlaySound("click"), Is.Null);
        sound.ResumeAudio();
        Assert.That(!Music.mute && !effect.soundSource.mute);
        Assert.That(sound.PlaySound("click"), Is.Not.Null);
        Host.Seconds(3f);
        Assert.That(Music.clip.name, Is.EqualTo("bgm1"), "a track asked for while music was off is forgotten once another plays");
    }

    [Test]
    public void SettingsSavedForARoleLoadBack()
    {
        // Saves 0.2 for role 7, then changes the value in memory. InitBaseSettings(7) must restore
        // 0.2 and also push it into SoundManager.MusicVolume.
        BaseSettings.musicVolume = 0.2f;
        BaseSettings.SaveBaseSettings(7);
        BaseSettings.musicVolume = 0.9f;
        BaseSettings.InitBaseSettings(7);
        Assert.That(BaseSettings.musicVolume, Is.EqualTo(0.2f));
        Assert.That(sound.MusicVolume, Is.EqualTo(0.2f));
        Assert.That(BaseSettings.GetTotalMemory(), Is.EqualTo(SystemInfo.systemMemorySize), "no Java runtime here");
    }

    [Test]
    public void AnEffectStoppedOrReusedWhileLoadingPlaysOnlyItsLatestSound()
    {
        // StopSound is called right after PlaySound, while the clip is still loading. Six frames
        // later the source must not have started.
        SoundAudio effect = sound.PlaySound("click");
        effect.StopSound();
        Host.Frames(6);
        Assert.That(effect.soundSource.isPlaying, Is.False, "stopped while its clip loads");
        // After Release, the pool lends the effect out again for music/bgm1 and releases it, then
        // hands the same object back for click. Two loads may then be pending on it, and only the
        // latest, click, may set its clip.
        effect.Release();
        sound.PlaySound("music/bgm1").Release();
        Assert.That(sound.PlaySound("click"), Is.SameAs(effect));
        Host.Frames(6);
        Assert.That(effect.soundSource.clip.name, Is.EqualTo("click"), "the earlier load of the reused effect is dropped");
    }

    [Test]
    public void MissingSoundBundlePlaysNothing()
    {
        // A name with no bundle still returns an effect. After three frames it has no clip and is
        // not playing.
        SoundAudio effect = sound.PlaySound("nosuchsound");
        Host.Frames(3);
        Assert.That(effect.soundSource.isPlaying, Is.False);
        Assert.That(effect.soundSource.clip, Is.Null);
    }
}
