// Interface widgets on the sample UIRoot prefab after boot, driven through their public calls and
// through touches that the host sets. The widgets the game adds at run time are added here as the
// Lua game would add them.
using System.Collections.Generic;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UITests
{
    [SetUp] public void Start() { Host.Boot(); }
    /// <summary>
    /// Touches a test added are cleared before quitting, so the next boot starts with no finger
    /// down.
    /// </summary>
    [TearDown] public void Stop() { Input.touches.Clear(); EngineLoop.Quit(); }

    /// <summary>
    /// Paths are relative to the UIRoot object. Transform.Find returns null for a missing path, so
    /// reading gameObject then throws and fails the test at that call.
    /// </summary>
    static GameObject Find(string path) { return UIRoot.uiRoot.transform.Find(path).gameObject; }
    /// <summary>
    /// Reads a named object reference, such as a button or an image of the prefab, from the
    /// widget's PropsProxy component.
    /// </summary>
    static T Prop<T>(MonoBehaviour widget, string name) where T : Object { return widget.GetComponent<PropsProxy>().Get<T>(name); }

    [Test]
    public void AlertButtonsCallTheHandlerWithFlagArgsAndToggle()
    {
        string got = null;
        // The handler joins flag, args and toggle state into one string. Clicking Cancel must
        // yield the CANCEL value, the "payload" argument and True, the toggle state set just
        // below.
        UIAlert.Alert("Quit?", "Warning", UIAlert.OK | UIAlert.CANCEL, (flag, args, isTog) => got = flag + " " + args + " " + isTog,
            "Yes", "No", "payload", true, "Don't remind");
        // Turns the no-remind toggle on; that state is what reaches the handler as its third
        // argument.
        UIAlert.instance.SetToggle(true, on => { });
        Assert.That(UIAlert.instance.gameObject.activeSelf && UIAlert.instance.noRemindToggle.gameObject.activeSelf);
        // The flags are OK and CANCEL without CLOSE, so the close button stays hidden.
        Assert.That(UIAlert.instance.closeButton.gameObject.activeSelf, Is.False);
        Prop<Button>(UIAlert.instance, "CancelButton").OnPointerClick(null);
        Assert.That(got, Is.EqualTo(UIAlert.CANCEL + " payload True"));
        Assert.That(UIAlert.instance.gameObject.activeSelf, Is.False);

        got = null;
        // The flags are OK and CLOSE with a null handler. The cancel button is hidden, and
        // clicking Btn_Close only hides the alert, leaving got at null.
        UIAlert.Alert("Done", "Info", UIAlert.OK | UIAlert.CLOSE, null);
        Assert.That(UIAlert.instance.cancelButton.gameObject.activeSelf, Is.False);
        Prop<Button>(UIAlert.instance, "Btn_Close").OnPointerClick(null);
        Assert.That(UIAlert.instance.gameObject.activeSelf, Is.False, "no handler: the button only hides it");
        Assert.That(got, Is.Null);
    }

    [Test]
    public void LoadingScreenShowsProgressInBothLayoutsAndCloses()
    {
        GameObject screen = Find("Layers/TopLayer/GameLoading");
        UIGameLoading loading = screen.GetComponent<UIGameLoading>();
        // Layout 0 uses mainTitle and bar. SetProgress(0.42) fills the bar to 0.42 and fills the
        // format with 42, so "Loading {0}%" becomes "Loading 42%".
        UIGameLoading.Show("Loading {0}%", 0);
        UIGameLoading.SetProgress(0.42f);
        Assert.That(loading.mainTitle.text + " " + loading.bar.fillAmount, Is.EqualTo("Loading 42% 0.42"));
        // Layout 1 writes to mainTitle1 and bar1 and hides LoadingBG. Progress 0.5 formats as
        // "Step 50", which fits the argument being the progress times 100.
        UIGameLoading.Show("Step {0}", 1);
        UIGameLoading.SetProgress(0.5f);
        Assert.That(loading.mainTitle1.text, Is.EqualTo("Step 50"));
        Assert.That(loading.bar1.fillAmount, Is.EqualTo(0.5f));
        Assert.That(loading.LoadingBG.activeSelf, Is.False);
        UIGameLoading.Close();
        Assert.That(screen.activeSelf, Is.False);

        // The first show with bg1 needs frames for the bundle before the sprite appears. After
        // Close, showing bg1 again sets the sprite without running any frame.
        UIGameLoading.Show("Loading {0}%", 0, "bg1");
        Host.Frames(6);
        Assert.That(loading.bgImageGo.GetComponent<Image>().sprite.name, Is.EqualTo("bg1"), "a newly loaded background shows at once");
        UIGameLoading.Close();
        UIGameLoading.Show("Loading {0}%", 0, "bg1");
        Assert.That(loading.bgImageGo.GetComponent<Image>().sprite.name, Is.EqualTo("bg1"), "a loaded background shows from then on");
    }

    [Test]
    public void WaitOverlayShowsItsTextAndCloses()
    {
        GameObject wait = Find("Layers/TopLayer/WaitLoading");
        UIWaitLoading.Show("Connecting");
        Assert.That(wait.activeSelf && wait.GetComponentInChildren<Text>().text == "Connecting");
        UIWaitLoading.Close();
        Assert.That(wait.activeSelf, Is.False);
    }

    /// <summary>
    /// Replaces every touch with one touch of finger 1 in the given phase, then runs a frame so
    /// widgets read it.
    /// </summary>
    static void Touch(TouchPhase phase, float x, float y)
    {
        Input.touches.Clear();
        Input.touches.Add(new Touch { fingerId = 1, position = new Vector2(x, y), phase = phase });
        Host.Frames(1);
    }

    [Test]
    public void JoystickKnobFollowsTheFingerWithinItsRadiusAndResets()
    {
        // The stick's callbacks are static fields, so each test that uses them assigns them anew.
        UIJoyStick stick = Find("Layers/MiddleLayer/JoyStick").AddComponent<UIJoyStick>();
        List<string> events = new List<string>();
        UIJoyStick.evtStart = (x, y) => events.Add("start");
        UIJoyStick.evtDir = (x, y) => events.Add(string.Format("dir {0:0.00},{1:0.00}", x, y));
        UIJoyStick.evtEnd = () => events.Add("end");
        // The JoyStickCheck image is the knob; its local position is the finger's offset from the
        // stick, limited to mRadius.
        Transform knob = Prop<Image>(stick, "JoyStickCheck").transform;
        // The stick's background sits at screen (200, 200).
        Touch(TouchPhase.Began, 210, 200);
        // Finger 1 pressed 10 to the right of centre and now stays still while finger 2 moves far
        // away. Only "start" is recorded, so the stick follows only the finger that began on it.
        Input.touches[0] = new Touch { fingerId = 1, position = new Vector2(210, 200), phase = TouchPhase.Stationary };
        Input.touches.Add(new Touch { fingerId = 2, position = new Vector2(900, 600), phase = TouchPhase.Moved });
        Host.Frames(1);
        Assert.That(events, Is.EqualTo(new[] { "start" }), "another finger moving elsewhere is not the stick's");
        // (200, 500) lies 300 straight up from the centre, which is past the radius. The knob
        // stops at y = mRadius and moveDir is (0, 1).
        Touch(TouchPhase.Moved, 200, 500);
        Assert.That(knob.localPosition.y, Is.EqualTo(stick.mRadius).Within(0.01f), "clamped to the radius");
        Assert.That(stick.moveDir.y, Is.EqualTo(1f).Within(0.001f));
        // (230, 240) is an offset of (30, 40) with length 50, inside the radius, so the knob sits
        // right there. The direction event reports (0.60, 0.80), which is the offset divided by
        // 50.
        Touch(TouchPhase.Moved, 230, 240);
        Assert.That(Vector3.Distance(knob.localPosition, new Vector3(30, 40, 0)), Is.LessThan(0.01f));
        // Release puts the knob and moveDir back to zero and fires "end".
        Touch(TouchPhase.Ended, 230, 240);
        Assert.That(knob.localPosition, Is.EqualTo(Vector3.zero));
        Assert.That(stick.moveDir, Is.EqualTo(Vector2.zero));
        Assert.That(events, Is.EqualTo(new[] { "start", "dir 0.00,1.00", "dir 0.60,0.80", "end" }));
        // (900, 200) is outside the stick's area, so no new event is added to the four.
        Touch(TouchPhase.Began, 900, 200);
        Assert.That(events.Count, Is.EqualTo(4), "a press outside the area is not the stick's");
        int doubles = 0;
        UIJoyStick.doubleStart = () => doubles++;
        // Waiting half a second keeps the earlier presses out of the double-touch window, so only
        // the next two presses count.
        Host.Seconds(0.5f);
        Touch(TouchPhase.Began, 210, 200);
        Touch(TouchPhase.Ended, 210, 200);
        Touch(TouchPhase.Began, 190, 200);
        Assert.That(doubles, Is.EqualTo(1), "two presses within the double-touch time");
        stick.Reset();
        Assert.That(stick.moveDir, Is.EqualTo(Vector2.zero));
    }

    [Test]
    public void JoystickWithoutAUiCameraTakesScreenPositionsAndFollowsTheFingerOutOfItsArea()
    {
        UIJoyStick stick = Find("Layers/MiddleLayer/JoyStick").AddComponent<UIJoyStick>();
        // With no UI camera, touch positions are compared straight with the stick's world
        // position, set here to (200, 200). The move to (200, 500), well outside the area, still
        // pulls the knob to the radius because the finger began on the stick.
        UIRoot.uiCamera = null;
        stick.transform.position = new Vector3(200, 200, 0);
        Touch(TouchPhase.Began, 210, 200);
        Touch(TouchPhase.Moved, 200, 500);
        Assert.That(Prop<Image>(stick, "JoyStickCheck").transform.localPosition.y, Is.EqualTo(stick.mRadius).Within(0.01f));
    }

    [Test]
    public void TooltipSitsBesideThePointOnScreenAndHidesOnRelease()
    {
        // The tip on TipLayer and the handler on Icon are both added at run time. The handler's
        // args become the tip's text.
        ToolTipText tip = Find("Layers/TipLayer/ToolTipText").AddComponent<ToolTipText>();
        ToolTipHandler handler = Find("Layers/MiddleLayer/Icon").AddComponent<ToolTipHandler>();
        handler.args = "A sword";
        // The handler reads the point from the first touch; no phase is set on it.
        Input.touches.Add(new Touch { position = new Vector2(1000, 100) });
        // After one second the tip shows "A sword". For a point at (1000, 100), in the right half,
        // it is placed at (650, 150): to the left of x 1000 and 50 above y 100.
        handler.OnPointerDown(null);
        Host.Seconds(1f);
        Assert.That(tip.TooltipText.text, Is.EqualTo("A sword"));
        Assert.That(Vector2.Distance(tip.m_Rect.anchoredPosition, new Vector2(650, 150)), Is.LessThan(0.5f), "left of a point in the right half");
        handler.OnPointerUp(null);
        Assert.That(tip.gameObject.activeSelf, Is.False);

        // Point (100, 700) is in the left half, so the tip goes right of it to x 150. Its y is
        // 620, not above 700, which keeps it on screen. Because a drag began, OnPointerUp does not
        // hide it; OnEndDrag does.
        Input.touches[0] = new Touch { position = new Vector2(100, 700) };
        handler.OnPointerDown(null);
        handler.OnBeginDrag(null);
        handler.OnPointerUp(null);
        Host.Seconds(1f);
        Assert.That(Vector2.Distance(tip.m_Rect.anchoredPosition, new Vector2(150, 620)), Is.LessThan(0.5f), "right of the point, kept on screen");
        handler.OnEndDrag(null);
        Assert.That(tip.gameObject.activeSelf, Is.False, "a drag hides it at its end");

        // A 0.5 s delay: the tip is still hidden at 0.3 s and shown by 0.6 s.
        tip.ShowToolTip(true, new Vector3(100, 100), 0.5f);
        Host.Seconds(0.3f);
        Assert.That(tip.gameObject.activeSelf, Is.False, "not before the delay");
        Host.Seconds(0.3f);
        Assert.That(tip.gameObject.activeSelf, Is.True);
    }

    [Test]
    public void SnapAfterADragSettlesOnTheNearestChild()
    {
        GameObject view = Find("Layers/MiddleLayer/ScrollView");
        GUIScrollRect scroll = view.GetComponent<GUIScrollRect>();
        // Unrestricted movement lets the drag move the content with no elastic pull-back. onCenter
        // records the index the snap settles on.
        GUIScrollRectSnap snap = view.AddComponent<GUIScrollRectSnap>();
        snap.movementType = ScrollRect.MovementType.Unrestricted;
        int centered = -1;
        snap.onCenter += i => centered = i;
        snap.UpdateChildPos();
        // Items 200 wide with spacing 20 are centred in the 800 view at 300, 80, -140 and -360.
        scroll.OnBeginDrag(new PointerEventData(null) { position = Vector2.zero });
        // The events go to both the scroll rect and the snap in begin, drag, end order. After two
        // seconds the content rests at -140, item 2 in the list above, reported by both onCenter
        // and currentIndex.
        PointerEventData drag = new PointerEventData(null) { position = new Vector2(-100, 0) };
        scroll.OnDrag(drag);
        snap.OnDrag(drag);
        scroll.OnEndDrag(drag);
        snap.OnEndDrag(drag);
        Host.Seconds(2f);
        Assert.That(scroll.content.anchoredPosition.x, Is.EqualTo(-140).Within(0.01f));
        Assert.That(centered + " " + snap.currentIndex, Is.EqualTo("2 2"));
        // GoToIndex(0) moves the content, over time, to item 0's place at 300.
        snap.GoToIndex(0);
        Host.Seconds(2f);
        Assert.That(scroll.content.anchoredPosition.x, Is.EqualTo(300).Within(0.01f));
        // The cloned child is appended as a fifth item. After UpdateChildPos, index 4 sits at
        // -580, which is -360 minus 220, one item width plus spacing.
        Object.Instantiate(scroll.content.GetChild(0).gameObject, scroll.content);
        snap.UpdateChildPos();
        snap.GoToIndex(4);
        Host.Seconds(2f);
        Assert.That(scroll.content.anchoredPosition.x, Is.EqualTo(-580).Within(0.01f), "a new child after the others");
        // With every child inactive, UpdateChildPos must not throw.
        foreach (Transform item in scroll.content) item.gameObject.SetActive(false);
        Assert.DoesNotThrow(snap.UpdateChildPos, "no active child");
    }

    [Test]
    public void CenterJumpsToTheChildAtOnce()
    {
        GameObject view = Find("Layers/MiddleLayer/ScrollView");
        // GUIScrollRectCenter moves the content at once: index 3 gives -360 with no frame run.
        GUIScrollRectCenter center = view.AddComponent<GUIScrollRectCenter>();
        center.UpdateChildPos();
        center.GoToIndex(3);
        Assert.That(view.GetComponent<GUIScrollRect>().content.anchoredPosition.x, Is.EqualTo(-360));
        foreach (Transform item in view.GetComponent<GUIScrollRect>().content) item.gameObject.SetActive(false);
        Assert.DoesNotThrow(center.UpdateChildPos, "no active child");
    }

    [Test]
    public void IconsShowNamedSpritesFromOneSharedAtlas()
    {
        // Two names are set before the atlas has loaded. After six frames the sprite is sword, so
        // the earlier request is dropped.
        GUIAltasIcon icon = Find("Layers/MiddleLayer/Icon").AddComponent<GUIAltasIcon>();
        icon.assetbundleUrl = "ui/atlas/icons.ab";
        icon.SetIcon("shield");
        icon.SetIcon("sword");
        Host.Frames(6);
        Assert.That(icon.GetComponent<Image>().sprite.name, Is.EqualTo("sword"), "the latest name wins");
        // A second icon with the same atlas path gets its sprite with no frame run, reusing the
        // atlas the first icon loaded.
        GUIAltasIcon other = Find("Layers/MiddleLayer/Picture").AddComponent<GUIAltasIcon>();
        other.assetbundleUrl = "ui/atlas/icons.ab";
        other.SetIcon("shield");
        Assert.That(other.GetComponent<Image>().sprite.name, Is.EqualTo("shield"), "the atlas is already loaded");
        // An empty name hides the icon's object.
        icon.SetIcon("");
        Assert.That(icon.gameObject.activeSelf, Is.False);
    }

    [Test]
    public void DynamicImageLoadsResizesAndCallsBack()
    {
        // Load sets the bundle's sprite, enables the image, sizes it to 400 by 200 and calls
        // loadComplete exactly once.
        GUIDynamicImage image = Find("Layers/MiddleLayer/Picture").AddComponent<GUIDynamicImage>();
        int done = 0;
        image.loadComplete = () => done++;
        image.Load("ui/textures/loadingbg/bg1.ab");
        Host.Frames(6);
        Image shown = image.GetComponent<Image>();
        Assert.That(shown.enabled && shown.sprite.name == "bg1");
        Assert.That(shown.rectTransform.sizeDelta, Is.EqualTo(new Vector2(400, 200)));
        Assert.That(done, Is.EqualTo(1));
    }

    [Test]
    public void ShaderTextureSetterPutsTheTextureOnItsOwnMaterial()
    {
        // The renderer starts with a shared material. After SetMainTex, the renderer's material
        // shows bg1 while the shared one has no texture, so the setter changed a per-renderer
        // copy.
        GameObject quad = new GameObject("quad");
        Material shared = new Material(Shader.Find("Standard"));
        quad.AddComponent<MeshRenderer>().sharedMaterial = shared;
        ShaderTextureSetter setter = quad.AddComponent<ShaderTextureSetter>();
        setter.SetMainTex("ui/textures/loadingbg/bg1.ab");
        Host.Frames(6);
        Assert.That(quad.GetComponent<MeshRenderer>().material.mainTexture.name, Is.EqualTo("bg1"));
        Assert.That(shared.mainTexture, Is.Null);
    }

    [Test]
    public void RootLayersHoldTheScreensAndStretchToTheScreen()
    {
        // The layers are static fields of UIRoot. The alert is parented under TipLayer, and
        // GameLoading sits in TopLayer.
        Assert.That(UIRoot.tipLayer.name + " " + UIRoot.topLayer.name, Is.EqualTo("TipLayer TopLayer"));
        Assert.That(UIAlert.instance.transform.parent, Is.SameAs(UIRoot.tipLayer));
        Assert.That(Find("Layers/TopLayer/GameLoading").GetComponent<UIGameLoading>(), Is.Not.Null);
        // A margin is set on the middle layer, then one frame runs at width 1600. The width is
        // restored in finally so a throwing frame cannot leave a changed screen size for later
        // tests.
        UIRoot.middleLayerRT.offsetMin = new Vector2(56, 0);
        int width = Screen.width;
        Screen.width = 1600;
        try { Host.Frames(1); }
        finally { Screen.width = width; }
        Assert.That(UIRoot.middleLayerRT.offsetMin, Is.EqualTo(Vector2.zero), "a new screen size resets the margins");
    }

    [Test]
    public void ScalePulseRunsWhileEnabledAndRestoresWhenDisabled()
    {
        GameObject icon = Find("Layers/MiddleLayer/Icon");
        UIScaleAnimation pulse = icon.AddComponent<UIScaleAnimation>();
        // The disable and enable come right after SetTweenPara. The scale is 0.5 at 0.5 s and back
        // to 1 at 1 s.
        pulse.SetTweenPara(0.5f, 1f, 0.5f);
        pulse.enabled = false;
        pulse.enabled = true;
        Host.Seconds(0.5f);
        Assert.That(icon.transform.localScale.x, Is.EqualTo(0.5f).Within(0.05f));
        Host.Seconds(0.5f);
        Assert.That(icon.transform.localScale.x, Is.EqualTo(1f).Within(0.05f));
        // Disabling a quarter second into the next pulse sets the scale back to exactly 1, and it
        // stays there.
        Host.Seconds(0.25f);
        pulse.enabled = false;
        Host.Seconds(0.3f);
        Assert.That(icon.transform.localScale.x, Is.EqualTo(1f));
    }

    [Test]
    public void ArrowSlidesAlongItsPathInALoopUntilStopped()
    {
        ArrowAnim arrow = Find("Layers/MiddleLayer/Icon").AddComponent<ArrowAnim>();
        // The positions fit steps of 5 a frame: 0 on the first frame up to 30 on the seventh, then
        // 0 and 5 again.
        arrow.StartAnim(Vector3.zero, new Vector3(30, 0, 0));
        Host.Frames(7);
        Assert.That(arrow.transform.localPosition.x, Is.EqualTo(30f));
        Host.Frames(2);
        Assert.That(arrow.transform.localPosition.x, Is.EqualTo(5f), "back to the start after the end");
        // After Stop, three more frames leave the arrow at 5.
        arrow.Stop();
        Host.Frames(3);
        Assert.That(arrow.transform.localPosition.x, Is.EqualTo(5f));
    }
}
