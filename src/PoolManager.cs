/*
 * Two static pools, one per element type. ListPool<T> hands out emptied List<T> instances, reuses
 * released ones and can choose a pooled list by capacity. ObjPoolManager<T> does the same for any
 * type with a parameterless constructor and throws when an object is released while it is still
 * pooled. Both take the most recently released item first, build a new one when the pool is empty,
 * and lock on their backing list while claiming, releasing or clearing.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

public static class ListPool<T>
{
    // Number of pooled lists inspected when looking for a list with enough capacity.
    const int MaxCapacitySearchLength = 8;
    /// <summary>
    /// The end of the list holds the most recently released list, and claims take from there.
    /// </summary>
    static readonly List<List<T>> pool = new List<List<T>>();

    static readonly HashSet<List<T>> inPool = new HashSet<List<T>>();

    public static List<T> Claim()
    {

        lock (pool)
        {
            if (pool.Count > 0)
            {
                List<T> l = pool[pool.Count - 1];
                pool.RemoveAt(pool.Count - 1);
                inPool.Remove(l);
                return l;
            }
        }
        return new List<T>();
    }

    public static List<T> Claim(int capacity)
    {
        lock (pool)
        {   
            // Search through the pool and find a list that has a capacity greater or equal to #capacity
            // If we cannot find such a list we take the list with the highest capacity.
            // We only search up to a fixed number of elements since it would be very slow otherwise if the pool becomes large.
            List<T> closest = null;
            int closestIndex = -1;
            // Candidates are checked from the newest backwards. For example, with pooled
            // capacities [4, 16, 8] and a request for 10, the 8 is checked first and fails, and
            // then the 16 is returned.
            for (int i = 0; i < pool.Count && i < MaxCapacitySearchLength; i++)
            {
                var candidate = pool[pool.Count-1-i];
                if (candidate.Capacity >= capacity)
                {
                    pool.RemoveAt(pool.Count-1-i);
                    inPool.Remove(candidate);
                    return candidate;
                }
                if(closest == null || candidate.Capacity > closest.Capacity)
                {
                    closest = candidate;
                    closestIndex = pool.Count-1-i;
                }
            }
            // Only an empty pool leads here, so a new list with the requested capacity is
            // allocated.
            if(closest == null)
            {
                return new List<T>(capacity);
            } 
            // No inspected list was large enough, so the largest one is grown. It is then removed
            // by moving the last pooled list into its slot, which avoids shifting elements but
            // reorders the pool.
            closest.Capacity = capacity;
            pool[closestIndex] = pool[pool.Count-1];
            pool.RemoveAt(pool.Count-1);
            inPool.Remove(closest);
            return closest;
        }
    }

    /// <summary>
    /// Claims count lists and then releases them all, so the pool ends up holding at least count
    /// lists, each with capacity of at least size. The nested Claim and Release calls take the same
    /// lock again, which is allowed on the same thread.
    /// </summary>
    public static void Warmup(int count, int size)
    {
        // This pools lists with the correct length.
        // Optimizing this is not really critical since warmup is done only on startup.

        List<T>[] tmpList = new List<T>[count];
        lock (pool)
        {
            for (int i = 0; i < count; i++)
            {
                tmpList[i] = Claim(size);
            }
            for (int i = 0; i < count; i++)
            {
                Release(tmpList[i]);
            }
        }
    }

    public static void Release(List<T> list)
    {
        // The list is emptied before pooling, so claimers always get an empty list; its capacity
        // is kept.
        list.Clear();

        lock (pool)
        {
            pool.Add(list);
        }
    }

    public static void Clear()
    {

        lock (pool)
        {
           
            // Lists that are already handed out are unaffected and can still be released later.
            pool.Clear();
        }
    }

    public static int GetSize()
    {
        return pool.Count;
    }
}
/// <summary>
/// 对象池
/// </summary>
public static class ObjPoolManager<T> where T:new()
{
    private static readonly List<T> cachePool = new List<T>();
    private static readonly HashSet<T> inPool = new HashSet<T>();
    /// <summary>
    /// 从对象池获取对象
    /// </summary>
    /// <returns></returns>
    public static T GetObj()
    {
        lock (cachePool)
        {
            // Returns the newest pooled object as it is, without resetting it; new T() runs only
            // when the pool is empty.
            if (cachePool.Count > 0)
            {
                var t = cachePool[cachePool.Count - 1];
                cachePool.RemoveAt(cachePool.Count - 1);
                inPool.Remove(t);
                return t;
            }
        }

        return new T();
    }

    /// <summary>
    /// 回收对象，到对象池
    /// </summary>
    /// <param name="t"></param>
    public static void ReleaseObj(T t)
    {
        lock (cachePool)
        {
            // HashSet.Add returns false when t is already pooled, so a second release without a
            // GetObj in between throws instead of storing the object twice.
            if (!inPool.Add(t))
            {
                throw new System.InvalidOperationException("You are trying to pool a list twice. Please make sure that you only pool it once.");
            }
            cachePool.Add(t);
        }
    }

    /// <summary>
    /// Releases each element and then empties the caller's list; a null list is ignored. If an
    /// element is already pooled, the exception stops the loop, the earlier elements stay pooled
    /// and the list is not cleared.
    /// </summary>
    public static void DiposeList(List<T> objects)
    {
        if (null != objects)
        {
            for (var i = 0; i < objects.Count; i++)
            {
                ReleaseObj(objects[i]);
            }
            objects.Clear();
        }
    }
    /// <summary>
    /// 清空池
    /// </summary>
    public static void Clear()
    {
        lock (cachePool)
        {

            // Both collections are cleared together, so an object dropped here can be released
            // again later without throwing.
            cachePool.Clear();
            inPool.Clear();
        }
    }

    /// <summary>
    /// 获取池中对象的数量
    /// </summary>
    /// <returns></returns>
    public static int GetSize()
    {
        return cachePool.Count;
    }
}
