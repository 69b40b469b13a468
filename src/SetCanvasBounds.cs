/*
 * Each frame, compares a screen rectangle with the last one applied and, when it differs, sets the
 * panel's left and right margins. The first Update always applies, because the stored rectangle
 * starts at zero size.
 */
using UnityEngine;
using UnityEngine.UI;

public class SetCanvasBounds : MonoBehaviour
{
    Rect lastSafeArea = 
    new Rect(0, 0, 0, 0);

    UnityEngine.RectTransform canvas;
    RectTransform panel;              // Reference to the panel transform we want to stretch to the safearea

    /// <summary>
    /// Returns the whole screen at origin 0,0, so a change here comes from a change in screen size.
    /// </summary>
    Rect GetSafeArea()
    {
        return new Rect(0, 0, Screen.width, Screen.height);
    }

    void Start()
    {
        panel = GetComponent<RectTransform>();
    }

    void ApplySafeArea(Rect area)
    {
       
        // A positive x insets the panel 56 units from each side, while x = 0 stretches it edge to
        // edge.
        if ((area.x > 0))
        {
            panel.offsetMin = new Vector2(56, 0);
            panel.offsetMax = new Vector2(-56, 0);
        }
        else if (area.x == 0)
        {
            panel.offsetMin = new Vector2(0, 0);
            panel.offsetMax = new Vector2(0, 0);
        }
        lastSafeArea = area;
    }
    void Update()
    {
        var safeArea = GetSafeArea();

        if (safeArea != lastSafeArea)
        {
            ApplySafeArea(safeArea);
        }
        
    }
}
