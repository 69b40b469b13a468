/*
 * Pushes scene-wide rendering values from serialized fields into Unity's global shader state using
 * Shader.SetGlobal* calls, keyword toggles and Shader.globalMaximumLOD. Start makes the first
 * instance the shared Instance. A later instance copies its lambert remap, lightmap scale and
 * desaturate values into that Instance, pushes its own settings and then removes itself.
 * ApplyShaderSettings runs each Apply group in turn and reads main and fill light values from
 * scene objects tagged MainLight and FillLight, while ResetShaderSettings writes mostly fixed
 * defaults instead. Shaders read the values by the property and keyword names held in the static
 * strings.
 */
using System;
using UnityEngine;

/// <summary>
/// ExecuteInEditMode makes Start run in the editor too, so the globals update without entering play
/// mode.
/// </summary>
[ExecuteInEditMode]
public class ShaderGlobalSetter : MonoBehaviour
{
    /// <summary>
    /// Shared instance, set by the first setter that runs Start; later setters copy values onto it
    /// instead of staying.
    /// </summary>
    public static ShaderGlobalSetter Instance;
    public bool debug = false;
    public bool updatePerFrame = true;
    
    public float lightmapScale = 1.2f;
    /// <summary>
    /// Cast to int and used as Shader.globalMaximumLOD; snow can only be enabled when this is at
    /// least ShaderLOD.Good.
    /// </summary>
    public ShaderLOD shaderLOD = ShaderLOD.Good;
    public float pointLightOffset = 3f;

    /// <summary>
    /// Sent to shaders as tempOMin and tempOMax; the field defaults are 0 and 1, but reset writes
    /// -1 and 1.
    /// </summary>
    public float lambertRemapMin;
    public float lambertRemapMax = 1f;

    public Color snowColor = Color.white;
    public float snowlineSharpness = 9f;
    private float snowBrightness = 1f;

    [Range(0f, 1f)]
    public float dissolveEdgeWidth = 1f;
    [Range(0.1f, 5f)]
    public float dissolveEdgeHardness = 1.5f;

    
    public Color xRayColor = new Color(0.1254902f, 0.4627451f, 0.43529412f, 1f);
    [Range(0f, 10f)]
    public float xRayAtten = 3.5f;
    [Range(0f, 5f)]
    public float xRayInten = 1.5f;

    

    public Color roleAmbientColor = new Color(0.9f, 0.9f, 0.9f, 1f);
    /// <summary>
    /// Any value above zero turns on the SNOW_ON keyword, and the value also drives
    /// g_SnowBrightness.
    /// </summary>
    [Range(0f, 1f)]
    public float snowIntensity = 0f;

    [Range(0f, 10f)]
    public float desaturate = 1f;

    /// <summary>
    /// Global shaders match keywords and properties by these exact strings, so they must match the
    /// names the shaders declare.
    /// </summary>
    private static string ACTOR_SHADOW_OFF = "ACTOR_SHADOW_OFF";
    private static string ACTOR_SHADOW_ON = "ACTOR_SHADOW_ON";
    private static string g_RoleAmbientColor = "g_RoleAmbientColor";

    private static string g_XRayColor = "g_XRayColor";
    private static string g_XRayFresnelAttenuation = "g_XRayFresnelAttenuation";
    private static string g_XRayFresnelIntensity = "g_XRayFresnelIntensity";
	
	private static string SNOW_ON = "SNOW_ON";
    private static string g_SnowlineSharpness = "g_SnowlineSharpness";
    private static string g_SnowIntensity = "g_SnowIntensity";
    private static string g_SnowColor = "g_SnowColor";
    private static string g_SnowBrightness = "g_SnowBrightness";

	

    private static string g_LightmapScale = "g_LightmapScale";
    private static string tempOMin = "tempOMin";
    private static string tempOMax = "tempOMax";
    private static string g_desaturate = "g_desaturate";
    private static string g_UItempOMin = "g_UItempOMin";
    private static string g_UItempOMax = "g_UItempOMax";

    private static string g_WorldMainLightPos = "g_WorldMainLightPos";
    private static string g_MainLightColor = "g_MainLightColor";
    private static string g_MainLightIntensity = "g_MainLightIntensity";
    
    private static string g_WorldFillLightPos = "g_WorldFillLightPos";
    private static string g_FillLightColor = "g_FillLightColor";
    private static string g_FillLightIntensity = "g_FillLightIntensity";
    void Start()
    {
        // A duplicate setter without a ProceduralFog gets one, seeded with the current
        // RenderSettings fog color, density, start and end; the first instance never gets one
        // added here.
        ProceduralFog fog = base.GetComponent<ProceduralFog>();
        if ((fog == null) && (Instance != null))
        {
            fog = base.gameObject.AddComponent<ProceduralFog>();
            fog.SetEyeFogParams(RenderSettings.fogColor, RenderSettings.fogDensity, RenderSettings.fogStartDistance, RenderSettings.fogEndDistance);
        }
        if (Instance != null)
        {
            // Only these four values go into the shared Instance, so its later ApplyShaderSettings
            // calls keep this scene's remap, lightmap scale and desaturation; its other fields
            // stay as they were.
            Instance.lambertRemapMin = lambertRemapMin;
            Instance.lambertRemapMax = lambertRemapMax;
            Instance.lightmapScale = lightmapScale;
            Instance.desaturate = desaturate;
            // Pushes this component's own fields, including its LOD, snow, x-ray and dissolve
            // values, before it is removed.
            ApplyShaderSettings();
            // Removes only this component; the GameObject and any ProceduralFog added above
            // remain.
            Destroy(this);
        }
        else
        {
            Instance = this;
            ApplyShaderSettings();
        }
    }

    void Update()
    {
    }

    /// <summary>
    /// Writes every group from the current field values; Update does nothing, so field changes
    /// reach shaders only when this runs again.
    /// </summary>
    public void ApplyShaderSettings()
    {
        ApplyCommonShaderSettings();
        ApplyMainLightSettings();
        ApplyFillLightSettings();
        ApplySnowSettings();
        ApplyDissolveSettings();
        ApplyXRaySettings();
        ApplyUILightSettings();
        ApplyLightMap();
    }

    public void ResetShaderSettings()
    {
        // Reset forces the actor-shadow keywords into the off state; the Apply methods never touch
        // these keywords.
        Shader.EnableKeyword(ACTOR_SHADOW_OFF);
        Shader.DisableKeyword(ACTOR_SHADOW_ON);
        ResetCommonShaderSettings();
        ResetMainLightSettings();
        ResetFillLightSettings();
        ResetSnowSettings();
        ResetDissolveSettings();
        ResetXRaySettings();
        ResetUILightSettings();
    }

    public void ApplyLightMap()
    {
    }

    public void ApplyUILightSettings()
    {
        Shader.SetGlobalColor(g_RoleAmbientColor, roleAmbientColor);
    }

    /// <summary>
    /// Re-sends the current roleAmbientColor; there is no separate default value for it.
    /// </summary>
    public void ResetUILightSettings()
    {
        ApplyUILightSettings();
    }

    public void ApplyXRaySettings()
    {
        Shader.SetGlobalColor(g_XRayColor, xRayColor);
        Shader.SetGlobalFloat(g_XRayFresnelAttenuation, xRayAtten);
        Shader.SetGlobalFloat(g_XRayFresnelIntensity, xRayInten);
    }

    public void ResetXRaySettings()
    {
        ApplyXRaySettings();
    }

    private void ApplySnowSettings()
    {
        // Below Good, only the keyword is disabled; the snow floats and color keep whatever values
        // were last set.
        if (shaderLOD < ShaderLOD.Good)
        {
            Shader.DisableKeyword(SNOW_ON);
            return;
        }
        if (snowIntensity > 0f)
        {
            Shader.EnableKeyword(SNOW_ON);
        }
        else
        {
            Shader.DisableKeyword(SNOW_ON);
        }
        
        Shader.SetGlobalFloat(g_SnowlineSharpness, snowlineSharpness);
        Shader.SetGlobalFloat(g_SnowIntensity, snowIntensity);
        Shader.SetGlobalColor(g_SnowColor, snowColor);
        // Mathf.Lerp clamps t to 0..1, so intensity 0 gives brightness 1.0, 0.5 gives 1.075 and 1
        // gives 1.15.
        Shader.SetGlobalFloat(g_SnowBrightness, Mathf.Lerp(1.0f, 1.15f, snowIntensity));
    }

    private void ResetSnowSettings()
    {
        // Reset clears the keyword and floats but leaves g_SnowColor as last set.
        Shader.DisableKeyword(SNOW_ON);
        Shader.SetGlobalFloat(g_SnowlineSharpness, 9);
        Shader.SetGlobalFloat(g_SnowIntensity, 0);
        Shader.SetGlobalFloat(g_SnowBrightness, 1);
    }

    private void ApplyCommonShaderSettings()
    {
        Shader.SetGlobalFloat(g_LightmapScale, lightmapScale);
        // The enum value becomes the global shader LOD cap, so subshaders with a higher LOD value
        // are not used.
        Shader.globalMaximumLOD = (int)shaderLOD;
        Shader.SetGlobalFloat(tempOMin, lambertRemapMin);
        Shader.SetGlobalFloat(tempOMax, lambertRemapMax);
        Shader.SetGlobalFloat(g_desaturate, desaturate);
    }

    private void ResetCommonShaderSettings()
    {
        // Reset also writes the UI remap pair, which Apply never sets, and leaves globalMaximumLOD
        // unchanged.
        Shader.SetGlobalFloat(g_LightmapScale, 1.2f);
        Shader.SetGlobalFloat(tempOMin, -1f);
        Shader.SetGlobalFloat(tempOMax, 1f);
        Shader.SetGlobalFloat(g_UItempOMin, -1f);
        Shader.SetGlobalFloat(g_UItempOMax, 1f);
        Shader.SetGlobalFloat(g_desaturate, 1f);
    }

    private void ApplyDissolveSettings()
    {
        Shader.SetGlobalFloat("g_DissolveEdgeWidth", dissolveEdgeWidth);
        Shader.SetGlobalFloat("g_DissolveEdgeHardness", dissolveEdgeHardness);
    }

    private void ResetDissolveSettings()
    {
        Shader.SetGlobalFloat("g_DissolveEdgeWidth", 1f);
        Shader.SetGlobalFloat("g_DissolveEdgeHardness", 1.5f);
    }

    /// <summary>
    /// Direction the main light shines, exposed through mainLightForward; it falls back to the
    /// unnormalized (-0.5, -1, 0.5) when there is no tagged object or the object has no Light.
    /// </summary>
    private Vector3 _mainLightFwd;
    public Vector3 mainLightForward
    {
        get { return _mainLightFwd; }
    }
    private void ApplyMainLightSettings()
    {
        GameObject lightObject = GameObject.FindGameObjectWithTag("MainLight");
        // Without a tagged object, the direction stays Vector3.one, which is unnormalized with a
        // length of about 1.73.
        Vector3 lightDir = Vector3.one;
        Light light = null;
        if (lightObject != null)
        {
            // Negating the forward vector gives the direction from a surface toward the light.
            lightDir = -Vector3.Normalize(lightObject.transform.forward);
            // A tagged object without a Light still sets the direction, but color and intensity
            // keep their defaults of white and 1.
            light = lightObject.GetComponent<Light>();
            if (light == null)
            {
                _mainLightFwd = new Vector3(-0.5f, -1, 0.5f);
            }
            else
            {
                _mainLightFwd = lightObject.transform.forward;
            }
        }
        else
        {
            _mainLightFwd = new Vector3(-0.5f, -1, 0.5f);
        }
        // w is 1 for an applied direction; reset sends Vector4.zero instead.
        Vector4 dirBG = new Vector4(lightDir.x, lightDir.y, lightDir.z, 1);
        Shader.SetGlobalVector(g_WorldMainLightPos, dirBG);
        Color lightColor = Color.white;
        float intensity = 1f;
        if (light != null)
        {
            lightColor = light.color;
            intensity = light.intensity;
        }
        Shader.SetGlobalColor(g_MainLightColor, lightColor);
        Shader.SetGlobalFloat(g_MainLightIntensity, intensity);
    }
    private void ResetMainLightSettings()
    {
        Shader.SetGlobalVector(g_WorldMainLightPos, Vector4.zero);
        Shader.SetGlobalColor(g_MainLightColor, Color.black);
        Shader.SetGlobalFloat(g_MainLightIntensity, 1f);
    }
    /// <summary>
    /// Same lookup as the main light, but for the FillLight tag, and no forward vector is stored.
    /// </summary>
    private void ApplyFillLightSettings()
    {
        GameObject lightObject = GameObject.FindGameObjectWithTag("FillLight");
        Vector3 lightDir = Vector3.one;
        Light light = null;
        if (lightObject != null)
        {
            lightDir = -Vector3.Normalize(lightObject.transform.forward);
            light = lightObject.GetComponent<Light>();
        }
        Vector4 dirBG = new Vector4(lightDir.x, lightDir.y, lightDir.z, 1);
        Shader.SetGlobalVector(g_WorldFillLightPos, dirBG);
        Color lightColor = Color.white;
        float intensity = 1f;
        if (light != null)
        {
            lightColor = light.color;
            intensity = light.intensity;
        }
        Shader.SetGlobalColor(g_FillLightColor, lightColor);
        Shader.SetGlobalFloat(g_FillLightIntensity, intensity);
    }

    private void ResetFillLightSettings()
    {
        Shader.SetGlobalVector(g_WorldFillLightPos, Vector4.zero);
        Shader.SetGlobalColor(g_FillLightColor, Color.black);
        Shader.SetGlobalFloat(g_FillLightIntensity, 1f);
    }

    public void CameraFocusPositionUpdate(Vector3 focusPos)
    {
    }
}
