/*
 * Named objects set on a prefab: names[i] names objects[i]. Get<T> gives the named object's
 * component of type T (or the object itself when it is a T), GetGameObject its game object; an
 * unknown name is logged and gives null.
 */
using UnityEngine;

public class PropsProxy : MonoBehaviour
{
    public string[] names = new string[0];
    public Object[] objects = new Object[0];

    Object Find(string name)
    {
        int i = System.Array.IndexOf(names, name);
        if (i < 0 || i >= objects.Length)
        {
            GLogger.Error("PropsProxy {0}: no prop {1}", this.name, name);
            return null;
        }
        return objects[i];
    }

    public GameObject GetGameObject(string name)
    {
        Object o = Find(name);
        Component c = o as Component;
        return c != null ? c.gameObject : o as GameObject;
    }

    public T Get<T>(string name) where T : Object
    {
        Object o = Find(name);
        if (o is T) return (T)o;
        GameObject go = GetGameObject(name);
        return go == null ? null : go.GetComponent<T>();
    }
}
