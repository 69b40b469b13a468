/*
 * Converts between layer names and indices, builds bit masks from layer names, and names the
 * project's layers as constants.
 */
using UnityEngine;

public class LayerName 
{
    public static int GetMask(params string[] layerNames)
    {
        if (layerNames == null || layerNames.Length == 0)
        {
            return 0;
        }
        // Each layer sets its own bit; for example, Default (0) and UI (5) give 1 | 32 = 33. An
        // unknown name yields layer -1 and sets no bit.
        int mask = 0;
        for (int i = 0; i < layerNames.Length;++i)
        {
            int layer = LayerMask.NameToLayer(layerNames[i]);
            if (layer >= 0)
                mask |= (1 << layer);
        }

        return mask;
    }

    public static int GetInvertMask(params string[] layerNames)
    {
        // With no names GetMask returns 0, so the inverse is -1, which covers every layer.
        return ~GetMask(layerNames);
    }

    public static int GetLayer(string layerName)
    {
        return LayerMask.NameToLayer(layerName);
    }

    public static string GetLayerName(int layer)
    {
        return LayerMask.LayerToName(layer);
    }

    #region const
    public const string DEFAULT = "Default";
    public const string UI = "UI";
    public const string UI3D  = "UI3D";
    public const string HIDE_UI = "Hide_UI";
    public const string AVATAR = "Avatar";
    public const string WALKABLE = "Walkable";
    public const string NOTWALKABLE = "NotWalkable";
    public const string EFFECT = "Effect";
    public const string HDEffect = "HDEffect";
    public const string ACTOR = "Actor";
    public const string MAIN_ROLE = "MainRole";
    public const string NO_RENDER = "NoRender";
    public const string SceneAreaSettings = "SceneAreaSettings";
    public const string NPC = "Npc";
    public const string HUD = "HUD";
    public const string OCCLUSION = "Occlusion";
    #endregion
}
