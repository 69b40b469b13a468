/*
 * Sits on a unit's model and gathers, on first use, its drawable renderers, their materials and
 * its Effect-layer child objects; it also caches named child transforms. The materials list feeds
 * shader swaps: ReplaceShader sets one named shader, and ReplaceXRayShader toggles an "_XRay"
 * variant by name. Only ReplaceShader records the shaders seen before its first call, and
 * RecoverShaders puts those back. DynamicBone components are found on the first change of
 * enabledDynmicBone and switched together.
 */
using System.Collections.Generic;
using UnityEngine;

public class SceneUnitInfo : MonoBehaviour
{
    /// <summary>
    /// Starts true, so setting true before any false does nothing and searches no bones. The first
    /// real change collects the active DynamicBone components under the root, and later changes
    /// reuse that array.
    /// </summary>
    private bool _enabledDynmicBone = true;
    public bool enabledDynmicBone
    {
        get { return _enabledDynmicBone; }
        set
        {
            if (_enabledDynmicBone != value)
            {
                _enabledDynmicBone = value;
                if (_dynamicBones == null)
                {
                    _dynamicBones = _mainTS.GetComponentsInChildren<DynamicBone>();
                }
                if (_dynamicBones != null)
                {
                    for (int i = 0; i < _dynamicBones.Length; i++)
                    {
                        _dynamicBones[i].enabled = _enabledDynmicBone;
                    }
                }
            }
        }
    }

    public uint id;
    public uint type;
    private List<Material> _Materials;
    private List<Renderer> _Renderers;
    private List<GameObject> _BodyEffectGOs;
    private Dictionary<string, Transform> _NodeMappings;
    private Dictionary<Material, Shader> _OriginalShaders;
    private bool _isInitRenderers;
    private Transform _mainTS;
    private Animator _animator;
    private DynamicBone[] _dynamicBones;
    private bool _useXRay = false;

    void Awake()
    {
        _mainTS = transform;
        // The animator is the first one found in the hierarchy at Awake and is not looked up
        // again.
        _animator = this.GetComponentInChildren<Animator>();
    }

    void OnDestroy()
    {
        // The material copies that Refresh took from the renderers go with the unit.
        if (_Materials != null)
        {
            for (int i = 0; i < _Materials.Count; i++)
            {
                Destroy(_Materials[i]);
            }
        }
        _BodyEffectGOs = null;
        _Materials = null;
        _Renderers = null;
        _NodeMappings = null;
    }

    public void InitUnitInfo(uint id, uint type, bool debug)
    {
        this.id = id;
        this.type = type;
    }


    public virtual Transform GetTransformNode(string nodeName)
    {
        // An empty or null name returns the root. Any other name is searched once under the root,
        // and whatever FindNode returned is cached, so later calls for that name skip the search.
        if (string.IsNullOrEmpty(nodeName) == false)
        {
            if (_NodeMappings == null)
            {
                _NodeMappings = new Dictionary<string, Transform>();
            }
            if (_NodeMappings.ContainsKey(nodeName) == true)
            {
                return _NodeMappings[nodeName];
            }
            else
            {
                Transform node = TransformUtil.FindNode(_mainTS, nodeName);
                _NodeMappings[nodeName] = node;
                return node;
            }
        }
        return _mainTS;
    }

    public Animator animator
    {
        get
        {
            return _animator;
        }
    }

    public List<Material> materials
    {
        get
        {
            Refresh();
            return _Materials;
        }
    }

    public List<Renderer> renderers
    {
        get
        {
            Refresh();
            return _Renderers;
        }
    }

    public List<GameObject> bodyEffects
    {
        get
        {
            Refresh();
            return _BodyEffectGOs;
        }
    }

    public virtual void Refresh()
    {
        // Runs only once per component: later calls return immediately, so renderers or materials
        // added after the first call are not collected.
        if (_isInitRenderers == true)
        {
            return;
        }
        _isInitRenderers = true;

        if (_Materials == null)
        {
            _Materials = new List<Material>();
        }
        else
        {
            _Materials.Clear();
        }

        if (_Renderers == null)
        {
            _Renderers = new List<Renderer>();
        }
        else
        {
            _Renderers.Clear();
        }

        if (_BodyEffectGOs == null)
        {
            _BodyEffectGOs = new List<GameObject>();
        }
        else
        {
            _BodyEffectGOs.Clear();
        }

        TransformUtil.Foreach(_mainTS, OnCheckBodyEffect);
        // Inactive renderers are included; trail and line renderers, the renderer named
        // ResUrl.ShadowPath and renderers on the Effect layer are left out below.
        Renderer[] array = this.GetComponentsInChildren<Renderer>(true);
        int i, j;
        Material[] mats;

        int layerMask = 1 << LayerMask.NameToLayer("Effect");
        int layer;
        for (i = 0; i < array.Length; i++)
        {
            if (array[i] is TrailRenderer || array[i] is LineRenderer)
            {
                continue;
            }
            if (array[i].name == ResUrl.ShadowPath)
            {
                continue;
            }
            layer = 1 << array[i].gameObject.layer;
            if ((layer & layerMask) != 0)
            {
                continue;
            }

            // Renderer.materials hands back this renderer's own material instances, so shader and
            // property changes through this list affect only this unit. Renderers without
            // materials are left out, and null slots are skipped.
            mats = array[i].materials;
            if (mats == null || mats.Length == 0)
            {
                continue;
            }
            _Renderers.Add(array[i]);
            for (j = 0; j < mats.Length; j++)
            {
                if (mats[j] == null)
                {
                    continue;
                }
                _Materials.Add(mats[j]);
            }
        }
    }

    private void RecordShaders()
    {
        // Recorded only on the first call. For example, shader A replaced by B and then by C is
        // restored to A.
        if (_OriginalShaders == null)
        {
            Refresh();
            _OriginalShaders = new Dictionary<Material, Shader>();
            foreach (Material mat in _Materials)
            {
                _OriginalShaders[mat] = mat.shader;
            }
        }
    }

    public void RecoverShaders()
    {
        if (_OriginalShaders != null)
        {
            foreach (KeyValuePair<Material, Shader> kv in _OriginalShaders)
            {
                kv.Key.shader = kv.Value;
            }
        }
    }

    public virtual void ReplaceShader(string shaderName)
    {
        Refresh();
        if (_Materials != null)
        {
            RecordShaders();
            Shader asset;
            foreach (Material mat in _Materials)
            {
                // Materials already on the requested shader are skipped, and a name ShaderManager
                // cannot find leaves the material unchanged.
                if (mat.shader.name != shaderName)
                {
                    asset = ShaderManager.Find(shaderName);
                    if (asset)
                    {
                        mat.shader = asset;
                    }
                }
            }
        }
    }

    public virtual void ReplaceXRayShader(bool useXRay)
    {
        Refresh();
        if (_Materials != null)
        {
            // The flag changes even if no variant shader is found, so a repeated call with the
            // same value does nothing.
            if (_useXRay != useXRay)
            {
                _useXRay = useXRay;
                string shaderName;
                Shader asset;
                foreach (Material mat in _Materials)
                {
                    shaderName = mat.shader.name;
                    // Toggles by name: "Foo" becomes "Foo_XRay" when turning on, and "Foo_XRay"
                    // goes back to "Foo" when turning off. Materials already in the wanted form
                    // are left as they are.
                    if (shaderName.IndexOf("_XRay") == -1)
                    {
                        if (useXRay == true)
                        {
                            asset = ShaderManager.Find(shaderName + "_XRay");
                            if (asset)
                            {
                                mat.shader = asset;
                            }
                        }
                    }
                    else
                    {
                        if (useXRay == false)
                        {
                            asset = ShaderManager.Find(shaderName.Replace("_XRay", ""));
                            if (asset)
                            {
                                mat.shader = asset;
                            }
                        }
                    }
                }
            }
        }
    }

    public void SetUIRenderMode(bool uiRenderMode)
    {
    }

    bool OnCheckBodyEffect(Transform childNode)
    {
        // Effect-layer children are recorded as body effects; the false result for them, and true
        // for other nodes, goes back to TransformUtil.Foreach.
        if (childNode.gameObject.layer == LayerMask.NameToLayer("Effect"))
        {
            _BodyEffectGOs.Add(childNode.gameObject);
            return false;
        }
        return true;
    }


    public void SetNotRenderer(bool _notRenderer)
    {
    }

}
