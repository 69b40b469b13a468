/*
 * One component of type T per program: Instance gives the one that woke first, or adds a new one to
 * GameContext.root (or a new object) when none is there yet. Awake keeps the first one.
 */
using UnityEngine;

public class SingletonMonoBehaviour<T> : MonoBehaviour where T : SingletonMonoBehaviour<T>
{
    protected static T mInstance;

    public static T Instance
    {
        get
        {
            if (mInstance == null)
            {
                GameObject host = GameContext.root != null ? GameContext.root : new GameObject(typeof(T).Name);
                host.AddComponent<T>();
            }
            return mInstance;
        }
    }

    protected virtual void Awake()
    {
        if (mInstance == null) mInstance = (T)this;
    }

    protected virtual void OnDestroy()
    {
        if (mInstance == this) mInstance = null;
    }
}
