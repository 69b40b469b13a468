/*
 * Adds combat effects to a moving unit: short forced motions through a MotionControl created on
 * first use, an overlay material loaded by URL, flash and dissolve fades on the model's materials,
 * and a real-time shadow caster. The overlay is applied both when its load finishes and when a
 * part with bodyType 1 loads, so it takes effect whichever of the two comes last. Update ticks the
 * base movement, then the motion, then the fades. Teardown has two steps: OnBeforeRelease cancels
 * the overlay load and removes the overlay and the shadow. Release then stops all fades, releases
 * the base and ends any motion without its callback.
 */
using UnityEngine;
public class CombatUnitProxy : MoveUnitProxy
{
    protected MotionControl mMotionControl;   
    /// <summary>
    /// URL of the overlay currently requested; AttachMaterial ignores a repeat of it, and
    /// DeAttachMaterial clears it so the same URL can be loaded again.
    /// </summary>
    private string mAttachMatUrl;
    private Material mAttachMat;
    private LoadTaskItem mAttachMatLoadTask;

    protected MaterialUpdateMgr mMaterialUpdateMgr;
    /// <summary>
    /// Each of these is non-null while its fade runs and blocks a second start of its kind. The end
    /// callback or Release sets it back to null.
    /// </summary>
    protected MaterialPropertiesInfo mFlickMaterialFade;
    protected MaterialPropertiesInfo mDissolveMaterialFade;


    /// <summary>
    /// Property ID looked up once per instance and reused for every dissolve color write.
    /// </summary>
    private int _DissolveColorID = Shader.PropertyToID("_DissolveColor");
    public CombatUnitProxy()
    {
        mMaterialUpdateMgr = new MaterialUpdateMgr();
    }

    public override void Reset()
    {
        base.Reset();
        // The motion control exists only after the first BeginMotion, so Reset has nothing to do
        // before then.
        if (mMotionControl != null)
        {
            mMotionControl.Reset();
        }
    }

    public override void OnBodyPartLoaded(BodyPart part)
    {
        base.OnBodyPartLoaded(part);
        if (part.bodyType == 1)
        {
            AttachMat2MeshRenderer();
        }
    }

    public void AttachMaterial(string matUrl)
    {
        if (mAttachMatUrl != matUrl)
        {
            // Only a changed URL starts a load, and any load still pending for the old URL is
            // disposed first. A failed load with a null bundle attaches nothing.
            if (mAttachMatLoadTask != null)
            {
                mAttachMatLoadTask.Dispose();
                mAttachMatLoadTask = null;
            }
            mAttachMatUrl = matUrl;
            mAttachMatLoadTask = SingletonMonoBehaviour<LoaderManager>.Instance.Load(mAttachMatUrl, (ab, args) =>
            {
                mAttachMatLoadTask = null;
                if (ab != null)
                {
                    // The material is taken from the bundle by the bundle's own asset name and
                    // applied at once if the model is already present.
                    mAttachMat = ab.LoadAsset<Material>(ab.assetName);
                    AttachMat2MeshRenderer();
                }
            });
            mAttachMatLoadTask.loadFromCacheOrWebServer = BaseSettings.allowLoadFromWebServer;
        }
    }

    private void AttachMat2MeshRenderer()
    {
        if (mAttachMat != null && mainBodyPart != null && mainBodyPart.sceneUnitInfo != null)
        {
            // Only the first SkinnedMeshRenderer found is changed. Its own material stays in slot
            // 0 and the overlay goes into slot 1, so any further slots it had are dropped.
            foreach(Renderer item in mainBodyPart.sceneUnitInfo.renderers)
            {
                if (item is SkinnedMeshRenderer)
                {
                    Material[] mats;
                    mats = new Material[2];
                    mats[0] = item.material;
                    mats[1] = mAttachMat;
                    item.materials = mats;
                    break;
                }
            }
        }
    }

    public void DeAttachMaterial()
    {
        if (mAttachMat != null)
        {
            if (mainBodyPart != null && mainBodyPart.sceneUnitInfo != null)
            {
                foreach (Renderer item in mainBodyPart.sceneUnitInfo.renderers)
                {
                    // The same first skinned renderer is cut back to its first material, which
                    // removes the overlay slot.
                    if (item is SkinnedMeshRenderer)
                    {
                        Material[] mats;
                        mats = new Material[1];
                        mats[0] = item.material;
                        item.materials = mats;
                        break;
                    }
                }
            }
            // The overlay is destroyed and the URL cleared even when no main body part is present.
            GameObject.Destroy(mAttachMat);
            mAttachMat = null;
            mAttachMatUrl = null;
        }
    }

    public void BeginMotion(float speed, float endSpeed, float moveTime, bool walkableCheck, Vector3 targetPos, MotionControl.OnMotionEnd OnMotionEnd)
    {
        if (mMotionControl == null)
        {
            mMotionControl = new MotionControl();
        }

        // A motion still running is ended with its callback before the controller is reset and
        // reconfigured, so each new start notifies the previous caller.
        if (mMotionControl.active == true)
        {
            mMotionControl.End(true);
        }
        mMotionControl.Reset();
        mMotionControl.speed = speed;
        mMotionControl.endSpeed = endSpeed;
        mMotionControl.executor = this;
        mMotionControl.targetPos = targetPos;
        // walkableCheck is stored as crossNotWalkable without change.
        mMotionControl.crossNotWalkable = walkableCheck;
        mMotionControl.SetEndCallback(OnMotionEnd);
        mMotionControl.Start();
    }


    public void EndMotion(bool callBack = true)
    {
        if (mMotionControl != null)
        {
            mMotionControl.End(callBack);
        }
    }

    public void AddBindMotion(BaseUnitProxy target)
    {
        // A bind is added only while a motion is active; otherwise the call is ignored.
        if (IsMotion() == true)
        {
            mMotionControl.AddBindMotion(target);
        }
    }

    public bool IsMotion()
    {
        return mMotionControl != null && mMotionControl.active == true;
    }

    public override void Update(float dt)
    {
        // Per-frame order: base movement and body parts, then the forced motion, then the material
        // fades.
        base.Update(dt);
        if (mMotionControl != null)
        {
            mMotionControl.OnUpdate(dt);
        }
        mMaterialUpdateMgr.Update(dt);
    }

    public void AddRealTimeShadow(Vector3 castDir)
    {
        if (ShadowManager.Instance != null && mMainBodyPart != null && mMainBodyPart.collider != null)
        {
            ShadowManager.Instance.AddOnlyCaster(mMainBodyPart.collider, castDir, 12);
        }
    }

    private void RemoveRealTimeShadow()
    {
        if (ShadowManager.Instance != null && mMainBodyPart != null && mMainBodyPart.collider != null)
        {
            ShadowManager.Instance.RemoveCaster(mMainBodyPart.collider);
        }
    }


    public virtual void BeginFlicker(float mIntensityFlicker = 10f, float mFlickerTime = 500f)
    {
        // Returns at once while a flash is running, so calls during a flash do not start a second
        // one.
        if (mFlickMaterialFade != null)
        {
            return;
        }
        // 防止处理未加载模型的碰撞体
        if(mMainBodyPart == null || mState == State.DEACTIVE)
        {
            return;
        }
        if (this.mainBodyPart.sceneUnitInfo != null && mainBodyPart.sceneUnitInfo.materials.Count > 0)
        {
            // Every material of the main part gets the brightness update with the given intensity
            // and the values 0.005 and 0.1; the end callback frees the flash slot.
            mFlickMaterialFade = mMaterialUpdateMgr.StartUpdateProperty(this.mainBodyPart.sceneUnitInfo.materials, 
                                                                        "_Brightness", 
                                                                         mIntensityFlicker, 
                                                                         0.005f, 
                                                                         0.1f, 
                                                                         OnFlickEnd);
        }
    }

    private void OnFlickEnd()
    {
        mFlickMaterialFade = null;
    }

    public virtual void BeginDissolve(Color color, float _DissolveAmount = 1f, float mFlickerTime = 1.5f)
    {
        if (mDissolveMaterialFade != null)
        {
            return;
        }
        // 防止处理未加载模型的碰撞体
        if (mMainBodyPart == null || mState == State.DEACTIVE)
        {
            return;
        }

        if (mainBodyPart.sceneUnitInfo != null && mainBodyPart.sceneUnitInfo.materials.Count > 0)
        {
            // The dissolve color is written only into materials whose shader has that property.
            // All materials of the main part then get the dissolve amount update with the given
            // time and -1.
            foreach(Material item in mainBodyPart.sceneUnitInfo.materials)
            {
                if (item.HasProperty(_DissolveColorID))
                {
                    item.SetColor(_DissolveColorID, color);
                } 
            }
            mDissolveMaterialFade = mMaterialUpdateMgr.StartUpdateProperty(mainBodyPart.sceneUnitInfo.materials,
                                                                        "_DissolveAmount",
                                                                         _DissolveAmount,
                                                                         mFlickerTime,
                                                                         -1f,
                                                                         OnDissolveEnd);
        }
    }

    private void OnDissolveEnd()
    {
        mDissolveMaterialFade = null;
    }

    public override void OnBeforeRelease()
    {
        if (mAttachMatLoadTask != null)
        {
            mAttachMatLoadTask.Dispose();
            mAttachMatLoadTask = null;
        }
        DeAttachMaterial();
        RemoveRealTimeShadow();
    }

    public override void Release()
    {
        // Fades are stopped and their slots cleared before the base release, so a reused proxy can
        // start new flash and dissolve effects; the motion ends last and without its callback.
        mMaterialUpdateMgr.StopAll();
        mDissolveMaterialFade = null;
        mFlickMaterialFade = null;
        base.Release();
        EndMotion(false);
    }
}
