/*
 * The shaders of the shader bundle by name; Find falls back to the engine's lookup.
 */
using System.Collections.Generic;
using UnityEngine;

public class ShaderManager
{
    static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();

    public static void InitAllShaders(Object[] objs)
    {
        foreach (Object o in objs)
        {
            Shader s = o as Shader;
            if (s != null) shaders[s.name] = s;
        }
        GLogger.Info("ShaderManager: {0} shaders", shaders.Count);
    }

    public static Shader Find(string name)
    {
        Shader s;
        return shaders.TryGetValue(name, out s) ? s : Shader.Find(name);
    }
}
