/*
 * Searches below a transform: FindNode finds a descendant by name, depth first; Foreach visits the
 * descendants and skips the children of any node for which the visitor returns false.
 */
using System;
using UnityEngine;

public static class TransformUtil
{
    public static Transform FindNode(Transform root, string name)
    {
        for (int i = 0; i < root.childCount; i++)
        {
            Transform child = root.GetChild(i);
            if (child.name == name)
                return child;
            Transform found = FindNode(child, name);
            if (found != null)
                return found;
        }
        return null;
    }

    public static void Foreach(Transform root, Func<Transform, bool> visitor)
    {
        for (int i = 0; i < root.childCount; i++)
        {
            Transform child = root.GetChild(i);
            if (visitor(child))
                Foreach(child, visitor);
        }
    }
}
