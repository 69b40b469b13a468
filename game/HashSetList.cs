/*
 * Values keyed by a dense int ID (0 to size - 1): Get is an array read, and Dispose empties only
 * the slots that were set.
 */
using System.Collections.Generic;

public class HashSetList<T> where T : class
{
    private readonly T[] items;
    private readonly List<int> used = new List<int>();

    public HashSetList(int size)
    {
        items = new T[size];
    }

    public void Add(int id, T value)
    {
        if (items[id] == null && value != null)
            used.Add(id);
        items[id] = value;
    }

    public T Get(int id)
    {
        return items[id];
    }

    public void Dispose()
    {
        for (int i = 0; i < used.Count; i++)
            items[used[i]] = null;
        used.Clear();
    }
}
