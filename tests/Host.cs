// Does the engine's part in tests as example/Program.cs does: boots GameMain on the sample content
// and runs frames of 1/30 s.
using System;
using System.IO;
using UnityEngine;

static class Host
{
    public static void Boot()
    {
        Application.streamingAssetsPath = Path.Combine(AppContext.BaseDirectory, "content");
        Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "gameclient-tests");
        new GameObject("GameMain").AddComponent<GameMain>();
        Frames(20);
    }

    public static void Frames(int count)
    {
        for (int i = 0; i < count; i++) EngineLoop.Frame(1f / 30);
    }

    public static void Seconds(float seconds) { Frames((int)Math.Ceiling(seconds * 30)); }
}
