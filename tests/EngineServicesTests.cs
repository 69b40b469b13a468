// Engine services after boot: screen resize callbacks, the version marker, the name map, the Lua
// console, the back key, the debug-mode alert and the shader global setter handover.
using System.IO;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// SetUp boots GameMain before every test and TearDown quits the engine loop after it, so each test
/// runs after its own boot.
/// </summary>
public class EngineServicesTests
{
    [SetUp] public void Start() { Host.Boot(); }
    [TearDown] public void Stop() { EngineLoop.Quit(); }

    [Test]
    public void ResizeFiresEachCallbackOnce()
    {
        int a = 0, b = 0;
        GameContext.OnScreenResize countA = () => a++;
        GameContext.AddCallback(countA);
        GameContext.AddCallback(() => b++);
        // countA is added a second time, and a must still end at 1, so a delegate that is already
        // registered is not registered again.
        GameContext.AddCallback(countA);
        int width = Screen.width;
        Screen.width = 1024;
        // Three frames run at the new width, yet each callback must fire only once, so the change
        // is reported once and not every frame; the finally puts the width back so later tests
        // don't inherit 1024.
        try { Host.Frames(3); }
        finally { Screen.width = width; }
        Assert.That(a, Is.EqualTo(1));
        Assert.That(b, Is.EqualTo(1));
        Assert.That(GameContext.width, Is.EqualTo(1024));
    }

    [Test]
    public void NewVersionNoticeUntilTheMarkerHoldsThisVersion()
    {
        string marker = ApplicationConfig.cacheRootPath + "/ver_mark.txt";
        // The marker holds the version whose notice was read; with no marker the check must report
        // a new version, and after MarkReadNewVerNotice the file holds 1.0.0 and the check reports
        // none.
        File.Delete(marker);
        Assert.That(GameContext.CheckNewVerUpdate(), Is.True);
        GameContext.MarkReadNewVerNotice();
        Assert.That(File.ReadAllText(marker), Is.EqualTo("1.0.0"));
        Assert.That(GameContext.CheckNewVerUpdate(), Is.False);
        File.WriteAllText(marker, "0.9.0");
        Assert.That(GameContext.CheckNewVerUpdate(), Is.True, "an older marker means a new version");
    }

    [Test]
    public void LayerNamesMapBothWaysAndAnUnknownNameSetsNoBit()
    {
        int walkable = LayerName.GetLayer(LayerName.WALKABLE);
        Assert.That(LayerName.GetLayerName(walkable), Is.EqualTo("Walkable"));
        // Default is layer 0 and UI is layer 5, so the mask is 1 + 32 = 33.
        Assert.That(LayerName.GetMask(LayerName.DEFAULT, LayerName.UI), Is.EqualTo(33));
        Assert.That(LayerName.GetLayer("unknown"), Is.EqualTo(-1));
        // An unknown name gives layer -1 and adds no bit, so the mask stays 1 from Default alone.
        Assert.That(LayerName.GetMask(LayerName.DEFAULT, "unknown"), Is.EqualTo(1));
        // With no names the inverted mask has every bit set, which as an int is -1.
        Assert.That(LayerName.GetInvertMask(), Is.EqualTo(-1));
        Assert.That(LayerName.GetLayerName(30), Is.EqualTo(""));
    }

    [Test]
    public void NameMapRenamesKnownNamesOnly()
    {
        Assert.That(GameDefines.GetNewClassName("UIJoystick"), Is.EqualTo("UIJoyStick"));
        Assert.That(GameDefines.GetNewClassName("Unknown"), Is.EqualTo("Unknown"));
    }

    [Test]
    public void LuaConsoleGivesResultsOrTheError()
    {
        XLua.LuaEnv env = ScriptLuaModule.GetLuaEnv();
        // The console result is a string that begins with a newline and lists the values in
        // parentheses, separated by two spaces.
        Assert.That(env.DoString("return CS_logRecord:DoString('return 1, 2')")[0], Is.EqualTo("\n( 1  2 )"));
        Assert.That(env.DoString("return CS_logRecord:DoString('x = 1')")[0], Is.EqualTo("\n()"), "no return values");
        Assert.That((string)env.DoString("return CS_logRecord:DoString('error(\"boom\")')")[0], Does.Contain("boom"));
        // The error inside the console call is caught there and comes back as a string, so the
        // concatenation works and the outer chunk still returns 1 + 1.
        object[] after = env.DoString("local t = { 'p' .. CS_logRecord:DoString(\"error('w')\") } return t[1], 1 + 1");
        Assert.That((string)after[0], Does.StartWith("p").And.Contain("w"));
        Assert.That(after[1], Is.EqualTo(2), "the calling chunk goes on");
    }

    [Test]
    public void BackKeyAsksTheSdkForTheExitDialog()
    {
        string log = "";
        Application.LogCallback record = (text, stack, type) => log += text;
        Application.logMessageReceived += record;
        // Escape is held for one frame and released on the next, and the exit dialog request must
        // show in the log by then.
        Input.PressKey(KeyCode.Escape);
        Host.Frames(1);
        Input.ReleaseKey(KeyCode.Escape);
        Host.Frames(1);
        Application.logMessageReceived -= record;
        Assert.That(log, Does.Contain("SDK call showExitDialog"));
    }

    [Test]
    public void PauseAndResumeReachEveryModule()
    {
        string log = "";
        Application.LogCallback record = (text, stack, type) => log += text + ";";
        Application.logMessageReceived += record;
        EngineLoop.SendToAll("OnApplicationPause", true);
        EngineLoop.SendToAll("OnApplicationPause", false);
        Application.logMessageReceived -= record;
        // The exact match means pause true gives only the lost-focus call, pause false gives only
        // the focus call, and nothing else is logged in between.
        Assert.That(log, Is.EqualTo("Lua OnApplicationLostFocus;Lua OnApplicationFocus;"));
    }

    [Test]
    public void ThreeFingerHoldAsksAndOkTurnsOnDebugMode()
    {
        PlayerPrefs.DeleteKey("openDebugScreen");
        GameContext.GC();
        // Three fingers land at y 0 on one frame, then each moves up by 300 and is held for a
        // little over 8 seconds of frames.
        for (int i = 0; i < 3; i++) Input.touches.Add(new Touch { fingerId = i, position = new Vector2(100 * i, 0) });
        Host.Frames(1);
        for (int i = 0; i < 3; i++) Input.touches[i] = new Touch { fingerId = i, position = new Vector2(100 * i, 300) };
        Host.Seconds(8.1f);
        Input.touches.Clear();
        Assert.That(UIAlert.instance.gameObject.activeSelf, "the alert asks first");
        // Clicking OK on the alert must store openDebugScreen as "true"; the key is deleted again
        // afterwards so later tests start without it.
        UIAlert.instance.GetComponent<PropsProxy>().Get<Button>("OKButton").OnPointerClick(null);
        Assert.That(PlayerPrefs.GetString("openDebugScreen", "false"), Is.EqualTo("true"));
        PlayerPrefs.DeleteKey("openDebugScreen");
    }

    [Test]
    public void SecondShaderSetterHandsItsValuesToTheFirst()
    {
        ShaderGlobalSetter first = ShaderGlobalSetter.Instance;
        Assert.That(Shader.globalMaximumLOD, Is.EqualTo((int)first.shaderLOD));
        GameObject scene = new GameObject("scene");
        // A second setter is added on another object; after two frames the first one must still be
        // Instance, must hold the second's lightmapScale and push it to g_LightmapScale, and the
        // second must be gone from its object while a ProceduralFog remains.
        ShaderGlobalSetter second = scene.AddComponent<ShaderGlobalSetter>();
        second.lightmapScale = 2.5f;
        Host.Frames(2);
        Assert.That(ShaderGlobalSetter.Instance, Is.SameAs(first));
        Assert.That(first.lightmapScale, Is.EqualTo(2.5f));
        Assert.That(Shader.GetGlobalFloat("g_LightmapScale"), Is.EqualTo(2.5f));
        Assert.That(scene.GetComponent<ShaderGlobalSetter>() == null && scene.GetComponent<ProceduralFog>() != null);
    }
}
