/*
 * Builds the interface hierarchy once and keeps static references to its camera, canvas and
 * layers. InitRootUI instantiates the given prefab and keeps it across scene loads. It looks up
 * each named layer under Layers, and attaches the loading screens and the alert to their child
 * objects so that their static instances exist. The other static members read these references, so
 * InitRootUI must run first.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIRoot {
    public static GameObject uiRoot;
    public static Camera uiCamera;
    public static Transform uiCameraTS;
    public static Transform nickLayer;
    public static Transform lowLayer;
    public static RectTransform lowLayerRT;
    public static Transform middleLayer;
    public static RectTransform middleLayerRT;
    public static Transform npcDialogueLayer;
    public static RectTransform npcDialogueLayerRT;
    public static Transform highLayer;
    public static RectTransform highLayerRT;
    public static Transform tipLayer;
    public static RectTransform tipLayerRT;
    public static Transform topLayer;
    public static RectTransform topLayerRT;
    public static Transform storyLayer;
    public static RectTransform storyLayerRT;
    public static Canvas rootCanvas;
    public static CanvasScaler canvasScaler;
    public static GameObject topChatView;
    public static GameObject centerMsgBar;

    public static CanvasScaler hudCanvasScaler;

    public static void InitRootUI(GameObject mainAsset) {
        // Later calls do nothing while the root exists, so the prefab is instantiated only once.
        if (uiRoot == null) {
            uiRoot = GameObject.Instantiate(mainAsset);
            uiRoot.name = "UIRoot";
            GameObject.DontDestroyOnLoad(uiRoot);
            PropsProxy propProxy = uiRoot.GetComponent<PropsProxy>();
            rootCanvas = uiRoot.transform.Find("Layers").GetComponent<Canvas>();
            canvasScaler = rootCanvas.GetComponent<CanvasScaler>();
            uiCamera = uiRoot.transform.Find("UICamera").GetComponent<Camera>();
            uiCameraTS = uiCamera.transform;
            lowLayer = FindLayer("LowLayer");
            lowLayerRT = lowLayer.gameObject.GetComponent<RectTransform>();
            // Only the low, middle and NPC dialogue layers get SetCanvasBounds.
            lowLayer.gameObject.AddComponent<SetCanvasBounds>();
            
            middleLayer = FindLayer("MiddleLayer");
            middleLayerRT = middleLayer.gameObject.GetComponent<RectTransform>();
            middleLayer.gameObject.AddComponent<SetCanvasBounds>();

            npcDialogueLayer = FindLayer("NpcDialogueLayer");
            npcDialogueLayerRT = npcDialogueLayer.gameObject.GetComponent<RectTransform>();
            npcDialogueLayer.gameObject.AddComponent<SetCanvasBounds>();

            highLayer = FindLayer("HighLayer");
            highLayerRT = highLayer.gameObject.GetComponent<RectTransform>();

            tipLayer = FindLayer("TipLayer");
            tipLayerRT = tipLayer.gameObject.GetComponent<RectTransform>();

            topLayer = FindLayer("TopLayer");
            topLayerRT = topLayer.gameObject.GetComponent<RectTransform>();

            storyLayer = FindLayer("StoryLayer");
            storyLayerRT = storyLayer.gameObject.GetComponent<RectTransform>();

            InitComponent<UIGameLoading>(propProxy.GetGameObject("GameLoading"));
            InitComponent<UIWaitLoading>(propProxy.GetGameObject("WaitLoading"));
            InitComponent<UIAlert>(propProxy.GetGameObject("AlertPanel"));

           topChatView = propProxy.GetGameObject("TopChatView");
           centerMsgBar = propProxy.GetGameObject("Obj_CenterMsgBar");
           
           hudCanvasScaler = uiRoot.transform.Find("HUD").GetComponent<CanvasScaler>();
        }
    }

    static Transform FindLayer(string layerName) {
        return uiRoot.transform.Find(string.Format("Layers/{0}", layerName));
    }

    /// <summary>
    /// Reads rootCanvas, so it needs InitRootUI to have run.
    /// </summary>
    public static float scaleFactor {
        get {
            return rootCanvas.scaleFactor;
        }
    }

    /// <summary>
    /// The object is switched on before AddComponent so that Unity runs the new component's Awake
    /// at once, then switched off again. This is how UIAlert.instance and the loading screens'
    /// instances get set.
    /// </summary>
    protected static T InitComponent<T>(GameObject obj)
        where T : Component {
        GameUtility.SetActiveSelf(obj, true);
        T component = obj.AddComponent<T>();
        GameUtility.SetActiveSelf(obj, false);
        return component;
    }

    public static float ToUICameraUnit(float size) {
        if (uiCamera != null) {
            int height = Screen.height;
            // Converts pixels to world units of the orthographic camera, whose view is 2 ×
            // orthographicSize tall. With size 5 on a 1080-pixel-high screen, 108 pixels become 1
            // unit. Without a camera the input is returned unchanged.
            return (uiCamera.orthographicSize * 2) / height * size;
        }
        return size;
    }
}
