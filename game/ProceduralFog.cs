/*
 * Per-scene fog settings: SetEyeFogParams sets the fog color, density and start and end distances,
 * and they go to RenderSettings whenever the component is enabled.
 */
using UnityEngine;

public class ProceduralFog : MonoBehaviour
{
    public Color fogColor;
    public float fogDensity;
    public float fogStartDistance;
    public float fogEndDistance;

    public void SetEyeFogParams(Color color, float density, float startDistance, float endDistance)
    {
        fogColor = color;
        fogDensity = density;
        fogStartDistance = startDistance;
        fogEndDistance = endDistance;
        if (isActiveAndEnabled)
        {
            OnEnable();
        }
    }

    void OnEnable()
    {
        RenderSettings.fogColor = fogColor;
        RenderSettings.fogDensity = fogDensity;
        RenderSettings.fogStartDistance = fogStartDistance;
        RenderSettings.fogEndDistance = fogEndDistance;
    }
}
