/*
 * Fades one float property of a set of materials: to the value over inTime seconds, then back to
 * each material's starting value over outTime seconds, or, when outTime is below 0, kept at the
 * value. The end callback runs when the fade is over; StopAll drops every fade without callbacks.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MaterialPropertiesInfo
{
    public List<Material> materials;
    public int propertyID;
    public float[] startValues;
    public float value;
    public float inTime;
    public float outTime;
    public float time;
    public Action onEnd;

    /// <summary>Writes the fade at its current time and tells whether it is over.</summary>
    public bool Apply()
    {
        bool back = outTime >= 0 && time > inTime;
        float t = back ? (time - inTime) / Mathf.Max(outTime, 1e-6f) : time / Mathf.Max(inTime, 1e-6f);
        for (int i = 0; i < materials.Count; i++)
        {
            float v = back ? Mathf.Lerp(value, startValues[i], t) : Mathf.Lerp(startValues[i], value, t);
            materials[i].SetFloat(propertyID, v);
        }
        return t >= 1f && (back || outTime < 0);
    }
}

public class MaterialUpdateMgr
{
    private readonly List<MaterialPropertiesInfo> mInfos = new List<MaterialPropertiesInfo>();

    public MaterialPropertiesInfo StartUpdateProperty(List<Material> materials, string property, float value, float inTime, float outTime, Action onEnd)
    {
        MaterialPropertiesInfo info = new MaterialPropertiesInfo();
        info.materials = new List<Material>(materials);
        info.propertyID = Shader.PropertyToID(property);
        info.startValues = new float[materials.Count];
        for (int i = 0; i < materials.Count; i++)
        {
            info.startValues[i] = materials[i].GetFloat(info.propertyID);
        }
        info.value = value;
        info.inTime = inTime;
        info.outTime = outTime;
        info.onEnd = onEnd;
        mInfos.Add(info);
        return info;
    }

    public void Update(float dt)
    {
        for (int i = mInfos.Count - 1; i >= 0; i--)
        {
            MaterialPropertiesInfo info = mInfos[i];
            info.time += dt;
            if (info.Apply())
            {
                mInfos.Remove(info);
                if (info.onEnd != null)
                {
                    info.onEnd();
                }
            }
        }
    }

    public void StopAll()
    {
        mInfos.Clear();
    }
}
