// Unit proxies under the UnitProxyMgr that GameEngineModule updates each frame, on scene 1 of the
// sample config bundle (column 5, x 2.5 to 3, is a wall below z 4.5), and the skill-area checks.
using System.Collections.Generic;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.EventSystems;

public class UnitTests
{
    [SetUp]
    public void LoadScene()
    {
        Host.Boot();
        // Loads the scene 1 path data onto a new object before each test. Movement and motion use
        // it, which is why the wall stops the dash.
        XPathUtil.InitPathfinder(new GameObject("scene"), 1);
    }
    [TearDown] public void Stop() { EngineLoop.Quit(); }

    /// <summary>
    /// The proxy takes the transform of an empty object from the manager and its start position,
    /// then is activated so the manager updates it.
    /// </summary>
    static T Spawn<T>(Vector3 at) where T : MoveUnitProxy, new()
    {
        T unit = new T();
        unit.SetTransform(Singleton<UnitProxyMgr>.Instance.GetEmptyObj().transform);
        unit.position = at;
        Singleton<UnitProxyMgr>.Instance.ActiveUnitProxy(unit);
        return unit;
    }

    [Test]
    public void ManagerUpdatesActiveProxiesOnlyFromTheNextUpdate()
    {
        MoveUnitProxy unit = Spawn<MoveUnitProxy>(new Vector3(0.25f, 0, 0.25f));
        // Moves toward z 4.25 at speed 1; three frames later z has grown.
        unit.MoveByPath(new[] { new Vector3(0.25f, 1, 4.25f) }, 1f, 0f);
        Host.Frames(3);
        float z = unit.position.z;
        Assert.That(z, Is.GreaterThan(0.25f));
        // Deactivated, the proxy stays still over three frames. Activated again, it moves on from
        // where it stopped.
        Singleton<UnitProxyMgr>.Instance.DeActiveUnitProxy(unit);
        Host.Frames(3);
        Assert.That(unit.position.z, Is.EqualTo(z), "a deactivated proxy is dropped");
        Singleton<UnitProxyMgr>.Instance.ActiveUnitProxy(unit);
        Host.Frames(3);
        Assert.That(unit.position.z, Is.GreaterThan(z));
    }

    [Test]
    public void SmoothFacingTurnsAtTurnSpeedUntilItFacesTheTarget()
    {
        MoveUnitProxy unit = Spawn<MoveUnitProxy>(new Vector3(0.25f, 0, 0.25f));
        // Speed 0 keeps the unit in place while it turns from back to forward at 90 degrees a
        // second. After 1 s it faces sideways (z near 0); by 2.2 s it faces forward (z 1).
        unit.SetFaceTarget(Vector3.back, false, true);
        unit.MoveByDirection(Vector3.forward, 0f, 90f);
        Host.Seconds(1f);
        Assert.That(unit.GetBaseForward().z, Is.EqualTo(0f).Within(0.05f), "90 degrees in a second");
        Host.Seconds(1.2f);
        Assert.That(unit.GetBaseForward().z, Is.EqualTo(1f).Within(0.001f));
    }

    [Test]
    public void MotionCarriesBoundUnitsAndStopsBeforeTheWall()
    {
        // Both units start in column x 0 to 0.5. The frame lets the manager take them up before
        // the dash toward x 4.75, which crosses the wall at x 2.5 to 3 and must end short of 2.5.
        // The bound unit moves the same x distance.
        CombatUnitProxy dasher = Spawn<CombatUnitProxy>(new Vector3(0.25f, 0, 1.25f));
        MoveUnitProxy carried = Spawn<MoveUnitProxy>(new Vector3(0.25f, 0, 2.25f));
        Host.Frames(1);
        int ended = 0;
        dasher.BeginMotion(6f, 6f, 1f, false, new Vector3(4.75f, 0, 1.25f), () => ended++);
        dasher.AddBindMotion(carried);
        Host.Seconds(1f);
        Assert.That(dasher.IsMotion(), Is.False);
        Assert.That(ended, Is.EqualTo(1));
        Assert.That(dasher.position.x, Is.GreaterThan(2f).And.LessThan(2.5f), "ends before the wall");
        Assert.That(carried.position.x - 0.25f, Is.EqualTo(dasher.position.x - 0.25f).Within(0.01f));
        // Release must leave the proxy with no motion running.
        dasher.Release();
        Assert.That(dasher.IsMotion(), Is.False);
    }

    [Test]
    public void OverlayAttachesAgainAfterDetachAndFadesAreUndoneOnRelease()
    {
        CombatUnitProxy unit = Spawn<CombatUnitProxy>(new Vector3(0.25f, 0, 0.25f));
        GameObject model = new GameObject("model");
        SkinnedMeshRenderer skin = model.AddComponent<SkinnedMeshRenderer>();
        skin.sharedMaterial = new Material(Shader.Find("Standard"));
        // The overlay is added as a second material. DeAttachMaterial removes it, and a new
        // AttachMaterial works again.
        unit.AddBodyPart(model, 1);
        unit.AttachMaterial("materials/overlay.ab");
        Host.Frames(6);
        Assert.That(skin.materials.Length == 2 && skin.materials[1].name == "overlay");
        unit.DeAttachMaterial();
        Assert.That(skin.materials.Length, Is.EqualTo(1));
        unit.AttachMaterial("materials/overlay.ab");
        Host.Frames(6);
        Assert.That(skin.materials.Length == 2 && skin.materials[1].name == "overlay", "attached again after the overlay was destroyed");
        // The first material of the main body part is the one whose shader values flicker and
        // dissolve change.
        Material body = unit.mainBodyPart.sceneUnitInfo.materials[0];
        unit.BeginFlicker();
        Host.Frames(1);
        Assert.That(body.GetFloat("_Brightness"), Is.GreaterThan(0f));
        Host.Seconds(0.3f);
        Assert.That(body.GetFloat("_Brightness"), Is.EqualTo(0f), "the flash fades back");
        // A one-second dissolve is partway at 0.5 s. Its value is kept to check that it no longer
        // changes after release.
        unit.BeginDissolve(Color.red, 1f, 1f);
        Host.Seconds(0.5f);
        float dissolve = body.GetFloat("_DissolveAmount");
        Assert.That(dissolve, Is.GreaterThan(0f).And.LessThan(1f));
        // After OnBeforeRelease and Release, the overlay is gone within three frames.
        unit.OnBeforeRelease();
        unit.Release();
        Host.Frames(3);
        Assert.That(skin.materials.Length, Is.EqualTo(1));
        Assert.That(body.GetFloat("_DissolveAmount"), Is.EqualTo(dissolve), "the fade stops with the release");
    }

    [Test]
    public void SkillAreasHoldPointsInsideOnly()
    {
        Vector3 start = Vector3.zero, north = Vector3.forward;
        // Rect of width 2 and length 4 from the origin, facing north. x 0.5 is within the half
        // width of 1; x 1.5 is outside; z -1 is behind the start.
        Assert.That(SkillUtils.IsInRect(start, north, new Vector3(0.5f, 0, 3), 2, 4), Is.True);
        Assert.That(SkillUtils.IsInRect(start, north, new Vector3(1.5f, 0, 3), 2, 4), Is.False);
        Assert.That(SkillUtils.IsInRect(start, north, new Vector3(0, 0, -1), 2, 4), Is.False);
        // Sector of 90 degrees and radius 5, facing north. (1, 3) is about 18 degrees off, inside
        // 45; (3, 1) is about 72 degrees off, outside; (0, 6) is past the radius.
        Assert.That(SkillUtils.IsInSector(Vector2.zero, new Vector2(0, 1), new Vector3(1, 0, 3), 90, 0, 5), Is.True);
        Assert.That(SkillUtils.IsInSector(Vector2.zero, new Vector2(0, 1), new Vector3(3, 0, 1), 90, 0, 5), Is.False);
        Assert.That(SkillUtils.IsInSector(Vector2.zero, new Vector2(0, 1), new Vector3(0, 0, 6), 90, 0, 5), Is.False);
        // Here the inner radius is 1, so (0, -0.5), behind the start, still counts.
        Assert.That(SkillUtils.IsInSector(Vector2.zero, new Vector2(0, 1), new Vector3(0, 0, -0.5f), 90, 1, 5), Is.True, "the inner disk counts whatever the angle");
    }

    [Test]
    public void OutlinesTraceTheSkillAreas()
    {
        // Corners come in the order right start, right end, left end, left start.
        List<Vector3> rect = SkillUtils.DrawRect(Vector3.zero, Vector3.forward, 2, 4);
        Vector3[] corners = { new Vector3(1, 0, 0), new Vector3(1, 0, 4), new Vector3(-1, 0, 4), new Vector3(-1, 0, 0) };
        for (int i = 0; i < 4; i++) Assert.That(Vector3.Distance(rect[i], corners[i]), Is.LessThan(0.001f));
        // A 60-degree sector of radius 3 yields 9 points. Points 1 to 7 lie on the arc, and pulled
        // in by 1 % each falls inside a sector just over 60 degrees wide.
        List<Vector3> sector = SkillUtils.DrawSector(Vector3.zero, Vector3.forward, 60, 3);
        Assert.That(sector.Count, Is.EqualTo(9));
        for (int i = 1; i < 8; i++)
        {
            Assert.That(sector[i].magnitude, Is.EqualTo(3).Within(0.001f));
            Assert.That(SkillUtils.IsInSector(Vector2.zero, new Vector2(0, 1), sector[i] * 0.99f, 60.1f, 0, 3), "arc point " + sector[i]);
        }
    }

    [Test]
    public void KeyFrameEventsReachTheLuaCallbackUntilRelease()
    {
        ModelProxy model = new ModelProxy();
        XLua.LuaEnv env = ScriptLuaModule.GetLuaEnv();
        env.Global.Set("model", model);
        // The Lua function set on lua_OnAnimationKeyEvent appends each key string to the global
        // keys.
        env.DoString("keys = '' model.lua_OnAnimationKeyEvent = function(a) keys = keys .. a end");
        IAnimatorKeyFrameEvent receiver = model;
        receiver.OnAnimationKeyEvent("hit;");
        // After Release the event no longer reaches Lua, so keys holds only "hit;".
        model.Release();
        receiver.OnAnimationKeyEvent("late;");
        Assert.That(env.Global.Get<string>("keys"), Is.EqualTo("hit;"));
    }

    [Test]
    public void ShaderSwapsRecoverTheShadersSeenBeforeTheFirstReplace()
    {
        GameObject model = new GameObject("model");
        model.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Unit"));
        GameObject glow = new GameObject("glow");
        glow.layer = LayerMask.NameToLayer("Effect");
        glow.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Glow"));
        glow.transform.SetParent(model.transform);
        // SceneUnitInfo gathers the materials of renderers under the object, except those on the
        // Effect layer, which are listed in bodyEffects.
        SceneUnitInfo info = model.AddComponent<SceneUnitInfo>();
        Assert.That(info.materials.Count, Is.EqualTo(1), "effect-layer renderers are left out");
        Assert.That(info.bodyEffects, Is.EqualTo(new[] { glow }));
        Material mat = info.materials[0];
        // X-ray swaps Unit for Unit_XRay. Stone then Ice follow, and the missing shader leaves Ice
        // in place.
        info.ReplaceXRayShader(true);
        Assert.That(mat.shader.name, Is.EqualTo("Unit_XRay"));
        info.ReplaceShader("Stone");
        info.ReplaceShader("Ice");
        info.ReplaceShader("No/Such/Shader");
        Assert.That(mat.shader.name, Is.EqualTo("Ice"), "a shader that does not exist changes nothing");
        // RecoverShaders returns to the shader seen before the first ReplaceShader, Unit_XRay.
        // Turning X-ray off then gives Unit.
        info.RecoverShaders();
        Assert.That(mat.shader.name, Is.EqualTo("Unit_XRay"));
        info.ReplaceXRayShader(false);
        Assert.That(mat.shader.name, Is.EqualTo("Unit"));
        // Destroy takes effect at the end of the frame, so frames run before the Unity null check
        // on the material copy.
        Object.Destroy(model);
        Host.Frames(2);
        Assert.That(mat == null, "the unit's material copy goes with it");
    }

    [Test]
    public void TriggerEntersReachTheListenerUntilItIsDisabled()
    {
        GameObject trap = new GameObject("trap");
        OnCollideListener listener = trap.AddComponent<OnCollideListener>();
        Collider hit = null, hero = new GameObject("hero").AddComponent<BoxCollider>();
        listener.SetOnTriggerEnter(c => hit = c);
        // SendMessage calls OnTriggerEnter directly, with no physics step.
        trap.SendMessage("OnTriggerEnter", hero);
        Assert.That(hit, Is.SameAs(hero));
        hit = null;
        // Deactivating and activating the object clears the callback, so the second message
        // reaches nothing.
        trap.SetActive(false);
        trap.SetActive(true);
        trap.SendMessage("OnTriggerEnter", hero);
        Assert.That(hit, Is.Null, "disabling drops the callback");
    }

    [Test]
    public void DragTurnsTheProxyAndCoastsToAStop()
    {
        MoveUnitProxy unit = Spawn<MoveUnitProxy>(new Vector3(0.25f, 0, 0.25f));
        DraggerRotation dragger = new GameObject("dragger").AddComponent<DraggerRotation>();
        dragger.dragger = unit;
        // From angle 90, a drag of 30 to the right gives 60, one degree per unit of drag.
        unit.angle = 90;
        dragger.OnBeginDrag(new PointerEventData(null) { position = new Vector2(100, 0) });
        dragger.OnDrag(new PointerEventData(null) { position = new Vector2(130, 0) });
        Assert.That(unit.angle, Is.EqualTo(60).Within(0.01f));
        // The five terms in the comment below add to 7, so the coasting ends at 60 minus 7, which
        // is 53.
        dragger.OnEndDrag(new PointerEventData(null) { position = new Vector2(160, 0) });
        Host.Seconds(1f);
        // A release speed of 3 a frame slows by 16 a second: 2.47 + 1.93 + 1.4 + 0.87 + 0.33.
        Assert.That(unit.angle, Is.EqualTo(53).Within(0.05f));
    }

    /// <summary>
    /// Counts OnUpdate calls and runs onTick on each one.
    /// </summary>
    class Ticker : IUpdateObject
    {
        public int ticks;
        public System.Action onTick;
        public void OnUpdate(float dt) { ticks++; if (onTick != null) onTick(); }
    }

    [Test]
    public void UpdaterChangesFromAnUpdateApplyOnTheNextFrame()
    {
        UpdaterMgr updater = Singleton<UpdaterMgr>.Instance;
        Ticker first = new Ticker(), second = new Ticker();
        // During its first update, first adds second and removes itself. That frame counts 1 and
        // 0; the next two frames count only second, giving 1 and 2.
        first.onTick = () => { updater.Add(second); updater.Remove(first); };
        updater.Add(first);
        Host.Frames(1);
        Assert.That(first.ticks + "," + second.ticks, Is.EqualTo("1,0"));
        Host.Frames(2);
        Assert.That(first.ticks + "," + second.ticks, Is.EqualTo("1,2"));
        // second is removed so it is not left in the updater.
        updater.Remove(second);
    }
}
