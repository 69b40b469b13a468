/*
 * Keeps the set of live unit proxies and a pool of empty GameObjects. Activation is queued:
 * ActiveUnitProxy marks a proxy ACTIVE and queues it. The next Update moves queued proxies into
 * the active list, updates each one still ACTIVE and removes the rest. DeActiveUnitProxy only
 * changes the state, so removal waits for that Update. Pooled objects are kept inactive and
 * unparented, up to maxProxyCount of them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UnitProxyMgr : Singleton<UnitProxyMgr>
{
    /// <summary>
    /// Caps the object pool, not the number of proxies: once 100 objects are pooled, further
    /// returned ones are destroyed.
    /// </summary>
    public static int maxProxyCount = 100;


    private List<BaseUnitProxy> activeList = new List<BaseUnitProxy>();
    private List<BaseUnitProxy> waitActiveList = new List<BaseUnitProxy>();
    private List<BaseUnitProxy> waitDeActiveList = new List<BaseUnitProxy>();

    private Queue<GameObject> mGameObjectPool = new Queue<GameObject>();
    private int mGameObjectCount;

    public GameObject GetEmptyObj()
    {
        GameObject go;
        if (mGameObjectCount > 0)
        {
            mGameObjectCount--;
            go = mGameObjectPool.Dequeue();
            go.SetActive(true);
            return go;
        }
        go = new GameObject();
        // New objects survive scene loads, so pooled objects can outlive the scene that made them.
        UnityEngine.Object.DontDestroyOnLoad(go);
        return go;
    }

    public void PutEmptyObj(GameObject go)
    {
        if (go == null)
        {
            return;
        }
        if (mGameObjectCount >= maxProxyCount)
        {
            // Children are detached first so they are not destroyed along with the object.
            go.transform.DetachChildren();
            GameObject.Destroy(go);
            return;
        }
        mGameObjectCount++;
        mGameObjectPool.Enqueue(go);
        go.SetActive(false);
        go.transform.SetParent(null);
        // A pooled object that was parented under a scene object has joined that scene, so it is
        // marked again to survive scene loads.
        UnityEngine.Object.DontDestroyOnLoad(go);
    }

    public void ActiveUnitProxy(BaseUnitProxy proxy)
    {
        // Activating a proxy that is already ACTIVE logs an error and does not queue it twice.
        if (proxy.state == BaseUnitProxy.State.ACTIVE)
        {
            GLogger.Error("proxy is active");
            return;
        }

        proxy.state = BaseUnitProxy.State.ACTIVE;
        waitActiveList.Add(proxy);
    }

    public void DeActiveUnitProxy(BaseUnitProxy proxy)
    {
        proxy.state = BaseUnitProxy.State.DEACTIVE;
    }

    public void Destroy()
    {
        // One last Update flushes queued activations and removals, so every proxy still ACTIVE
        // gets released.
        Update(Time.deltaTime);
        // 销毁前的列表就不考虑性能了
        for (int i = 0; i < activeList.Count; i++)
        {
            activeList[i].Release();
        }
    }

    public void Clear()
    {
       
    }

    public void Update(float dt)
    {
        BaseUnitProxy proxy;
        while(waitActiveList.Count > 0)
        {
            proxy = waitActiveList[0];
            waitActiveList.RemoveAt(0);
            // A proxy deactivated and reactivated before an Update is still in the active list, so
            // it is not added twice.
            if (activeList.Contains(proxy) == false)
            {
                activeList.Add(proxy);
            }
        }
        


        // The count is taken before the loop, and removals wait until after it so indexes stay
        // valid.
        int count = activeList.Count;
        for (int i = 0; i < count; i++)
        {
            // 活动
            proxy = activeList[i];
            if (proxy.state == BaseUnitProxy.State.ACTIVE)
            {               
                proxy.Update(dt);
            }
            else
            {
                // Proxies no longer ACTIVE are not updated and are removed after the loop.
                waitDeActiveList.Add(proxy);
            }
        }
        while (waitDeActiveList.Count > 0)
        {
            activeList.Remove(waitDeActiveList[0]);
            waitDeActiveList.RemoveAt(0);
        }
    }
}
