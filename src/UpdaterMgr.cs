/*
 * Holds the objects that receive OnUpdate each frame. Add and Remove only queue changes in two
 * pending lists. UpdateAll applies queued removals first, then queued additions, and then calls
 * each active object in list order. Because of this, registering or unregistering from inside an
 * OnUpdate takes effect on the next UpdateAll rather than changing the list being walked.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
/// <summary>
/// 帧更新接口
/// </summary>
public class UpdaterMgr : Singleton<UpdaterMgr>
{
    private List<IUpdateObject> _activeUpdates;
    private List<IUpdateObject> _needDeletes;
    private List<IUpdateObject> _needActives;
    private IUpdateObject currItem;
    private int index;
    private int size;
    public UpdaterMgr()
    {
        _activeUpdates = new List<IUpdateObject>();
        _needDeletes = new List<IUpdateObject>();
        _needActives = new List<IUpdateObject>();
    }
    public void UpdateAll(float dt)
    {
        // A zero delta skips the whole call, including applying queued additions and removals.
        if(0==dt)
        {
            return;
        }
        while (_needDeletes.Count > 0)
        {
            currItem = _needDeletes[0];
            _needDeletes.RemoveAt(0);
            _activeUpdates.Remove(currItem);
        }
        while (_needActives.Count > 0)
        {
            currItem = _needActives[0];
            _needActives.RemoveAt(0);
            _activeUpdates.Add(currItem);
        }
        // The count is read before the loop; the active list cannot change during it, because Add
        // and Remove only touch the pending lists.
        size = _activeUpdates.Count;
        for (index = 0; index < size; index++)
        {
            try
            {
                currItem = _activeUpdates[index];
                currItem.OnUpdate(dt);
            }
            catch (Exception ex)
            {
                // An exception from one object stops the remaining objects from updating this
                // frame.
                throw ex;
            }
        }
    }

    public void Add(IUpdateObject tick)
    {
        // Adding an object that is queued for removal cancels the removal, so it stays active; it
        // is queued for activation only if it is neither active nor already queued, which prevents
        // duplicates.
        if (_needDeletes.Contains(tick))
        {
            _needDeletes.Remove(tick);
        }
        if (!IsUpdateActive(tick) && !_needActives.Contains(tick))
        {
            _needActives.Add(tick);
        }
    }
    public void Remove(IUpdateObject tick)
    {
        // An active object is taken out at the next UpdateAll; an object still waiting for
        // activation is simply dropped from that queue.
        if (IsUpdateActive(tick))
        {
            _needDeletes.Add(tick);
            return;
        }
        if (_needActives.Contains(tick))
        {
            _needActives.Remove(tick);
        }
    }

    public bool IsUpdateActive(IUpdateObject tick)
    {
        return _activeUpdates.Contains(tick);
    }
}
