/*
 * Full-screen wait overlay with one text line, shown and hidden through a static instance set in
 * Awake; Show and Close do nothing when no instance exists.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIWaitLoading : MonoBehaviour {
    public Text content;

    string mLoadingText;

    static UIWaitLoading instance;
	void Awake() {
        instance = this;
        // Passing true also finds a Text on inactive children.
        content = GetComponentInChildren<Text>(true);
        GameObject.DontDestroyOnLoad(this);
	}

    protected void OnDestroy() {
        instance = null;
    }

    public static void Show(string text) {
        if (instance != null) {
            GameUtility.SetActiveSelf(instance.gameObject, true);
            instance.content.text = text;
        }
    }

    public static void Close() {
        if (instance != null) {
            GameUtility.SetActiveSelf(instance.gameObject, false);
        }
    }
} 
