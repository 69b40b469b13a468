/*
 * Floyd smoothing of a found route, in place: first the middle tile of each straight run of grid
 * steps is dropped, then any tiles between two route points that a straight walkable line joins.
 * The line is sampled every quarter tile of the current XPathfinder grid.
 */
using System.Collections.Generic;
using UnityEngine;

public static class PathLineOptimization
{
    public static void PathFloyd(List<XNode> nodes)
    {
        for (int i = nodes.Count - 1; i >= 2; i--)
        {
            if (nodes[i].x - nodes[i - 1].x == nodes[i - 1].x - nodes[i - 2].x
                && nodes[i].y - nodes[i - 1].y == nodes[i - 1].y - nodes[i - 2].y)
                nodes.RemoveAt(i - 1);
        }
        for (int i = nodes.Count - 1; i >= 2; i--)
        {
            for (int j = 0; j <= i - 2; j++)
            {
                if (LineWalkable(nodes[j].position, nodes[i].position))
                {
                    nodes.RemoveRange(j + 1, i - j - 1);
                    i = j + 1;
                    break;
                }
            }
        }
    }

    static bool LineWalkable(Vector3 from, Vector3 to)
    {
        if (XPathfinder.Instance == null)
            return false;
        float step = XPathfinder.Instance.Tilesize / 4;
        Vector3 dir = to - from;
        dir.y = 0;
        float dist = dir.magnitude;
        dir = dir.normalized;
        for (float d = step; d < dist; d += step)
        {
            if (!XPathUtil.IsWalkable(from + dir * d))
                return false;
        }
        return true;
    }
}
