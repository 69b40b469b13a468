/*
 * The scene's real-time shadow casters: the colliders to cast from, with their light direction
 * and shadow size. Instance is the ShadowManager the scene holds, or null when it has none.
 */
using System.Collections.Generic;
using UnityEngine;

public class ShadowManager : MonoBehaviour
{
    public static ShadowManager Instance;

    public readonly Dictionary<Collider, KeyValuePair<Vector3, int>> casters = new Dictionary<Collider, KeyValuePair<Vector3, int>>();

    void Awake()
    {
        Instance = this;
    }

    void OnDestroy()
    {
        if (Instance == this)
            Instance = null;
    }

    public void AddOnlyCaster(Collider caster, Vector3 castDir, int size)
    {
        casters[caster] = new KeyValuePair<Vector3, int>(castDir, size);
    }

    public void RemoveCaster(Collider caster)
    {
        casters.Remove(caster);
    }
}
