/*
 * Keeps grid pathfinding for the current scene behind static helpers. InitPathfinder attaches an
 * XPathfinder to the scene object, feeds it map data that is parsed once per scene ID and cached,
 * and publishes it as XPathfinder.Instance. Every query then reads that instance. World positions
 * map to nodes by x and z, and those nodes answer walkability, ground height and area flags, while
 * the line and ring searches sample points along a direction. Moving obstacles are tracked by a
 * per-node dynamicSetCount so that overlapping blockers stack, and call InitPathfinder before the
 * rest, since some helpers dereference Instance without a null check.
 */
using UnityEngine;
using System.Collections.Generic;

public class XPathUtil
{
    /// <summary>
    /// Parsed map data by scene ID, kept for the life of the process so that re-entering a scene
    /// skips loading and parsing.
    /// </summary>
    public static Dictionary<int, XAstarData> sceneDatas = new Dictionary<int, XAstarData>();
    /// <summary>
    /// Used as a set of the nodes that SetDynmicWalkable has blocked; the bool values are never
    /// read.
    /// </summary>
    private static Dictionary<XNode, bool> dynamicNotWalkables = new Dictionary<XNode, bool>();
    public static void InitPathfinder(GameObject mSceneGo, int sceneID)
    {
        // Emptied on every call, even when a matching component is kept.
        dynamicNotWalkables.Clear();
        XPathfinder pathFinder = mSceneGo.GetComponent<XPathfinder>();
        if (pathFinder != null && pathFinder.sceneID != sceneID)//如果场景物体上的PathFinder脚本对应的场景id不为本次id则删除脚本对象
        {
            // DestroyImmediate removes the component at once, so AddComponent below does not leave
            // two pathfinders on the object, and clearing Instance stops queries from reaching the
            // old grid.
            Object.DestroyImmediate(pathFinder);
            XPathfinder.Instance = null;
            pathFinder = null;
        }
        if (pathFinder == null)
        {
            pathFinder = mSceneGo.AddComponent<XPathfinder>();
            pathFinder.sceneID = sceneID;
            XPathfinder.Instance = pathFinder;
            XAstarData data;
            // On a miss TryGetValue leaves data null, which the next check relies on.
            sceneDatas.TryGetValue(sceneID, out data);
            if (data == null)
            {
                // 读取场景寻路数据
                byte[] bytes = ConfigManager.Instance.LoadMapConfigs(sceneID.ToString());
                ByteArrayEx byteArray = new ByteArrayEx(bytes.Length);
                byteArray.InitBytesArray(bytes, bytes.Length);
                data = new XAstarData();
                data.read(byteArray);
                sceneDatas[sceneID] = data;
            }
            // Only a newly added component imports data; a kept component keeps the grid it
            // already has.
            pathFinder.ImportData(data);
        }
    }

    public static XNode GetNodeByIndex(int x, int z)
    {
        if (XPathfinder.Instance != null)
        {
            return XPathfinder.Instance.GetNode(x, z);
        }
        return null;
    }
    public static XNode GetNodeByID(int id)
    {
        // Node IDs are row-major, id = z * numCols + x. With numCols 100, id 257 gives z 2 and x
        // 57. This needs Instance to be set.
        int z = id / XPathfinder.Instance.numCols;
        int x = id - z * XPathfinder.Instance.numCols;
        return GetNodeByIndex(x, z);
    }
    public static XNode GetNode(float x, float z)
    {
        if (XPathfinder.Instance != null)
        {
            return XPathfinder.Instance.GetNodeByWorldPoint(x, z);
        }
        return null;
    }
    public static Vector3 LimitMapRange(Vector3 pos)
    {
        // The y components of the start and end positions hold the z bounds, and taking min and
        // max makes the clamp work whichever corner is larger. Only x and z are clamped; y passes
        // through.
        float xend = Mathf.Max(XPathfinder.Instance.MapStartPosition.x, XPathfinder.Instance.MapEndPosition.x);
        float zend = Mathf.Max(XPathfinder.Instance.MapStartPosition.y, XPathfinder.Instance.MapEndPosition.y);

        float xstart = Mathf.Min(XPathfinder.Instance.MapStartPosition.x, XPathfinder.Instance.MapEndPosition.x);
        float zstart = Mathf.Min(XPathfinder.Instance.MapStartPosition.y, XPathfinder.Instance.MapEndPosition.y);

        pos.x = Mathf.Clamp(pos.x, xstart, xend);
        pos.z = Mathf.Clamp(pos.z, zstart, zend);

        return pos;
    }
    public static XNode GetNode(Vector3 pos)
    {
        return GetNode(pos.x, pos.z);
    }
    public static Vector3 GetHitGroundPoint(float x, float z)
    {
        if (XPathfinder.Instance != null)
        {
            // Starts from DefaultHeight; the overload below then replaces y with the node's stored
            // height when the point lies on the grid.
            return GetHitGroundPoint(new Vector3(x, XPathfinder.Instance.DefaultHeight, z));
        }
        GLogger.Error("不存在A*数据");
        // With no grid GetNode returns null, so the result keeps y = 2000.
        return GetHitGroundPoint(new Vector3(x, 2000, z));
    }
    public static Vector3 GetHitGroundPoint(Vector3 vec3)
    {
        XNode node = GetNode(vec3.x, vec3.z);
        if (node != null)
        {
            vec3.y = node.yCoord;
        }
        // Off the grid, the input comes back unchanged.
        return vec3;
    }
    public static GameObject GetHitGrounded(Vector3 hitPoint)
    {
        // The ray starts 2000 above the point and runs 2500 down, so it finds colliders up to 500
        // below the point, on the Walkable and Default layers only.
        Vector3 origin = new Vector3(hitPoint.x, hitPoint.y + 2000, hitPoint.z);
        RaycastHit hitInfo;
        int layer = 1 << LayerMask.NameToLayer("Walkable") | 1 << LayerMask.NameToLayer("Default");
        float dist = 2500;
        if (Physics.Raycast(origin, Vector3.down, out hitInfo, dist, layer))
        {
            return hitInfo.collider.gameObject;
        }
        return null;
    }
    public static Vector3 CastHitGroundPoint(Vector3 vec3)
    {
        if (XPathfinder.Instance != null)
        {
            // GetHiPoint is asked from DefaultHeight. If it reports no hit, the node's stored
            // height is used instead, and without a grid the input is returned as it is.
            vec3.y = XPathfinder.Instance.DefaultHeight;
            bool hitLine;
            Vector3 hitPoint = XPathfinder.Instance.GetHiPoint(vec3, out hitLine);
            if (!hitLine)
            {
                return GetHitGroundPoint(vec3);
            }
            return hitPoint;
        }
        return vec3;
    }
    public static Vector3 CastHitGroundPoint(float x, float z)
    {
        // Dereferences Instance directly, so InitPathfinder must run first.
        return CastHitGroundPoint(new Vector3(x, XPathfinder.Instance.DefaultHeight, z));
    }
    public static bool IsWalkable(Vector3 target, bool includeDynamicWalkable = true)
    {
        XNode node = GetNode(target);
        if (node != null)
        {
            // When includeDynamicWalkable is true, the current flag decides and dynamically
            // blocked nodes count as blocked. When it is false, a node blocked only by dynamic
            // holds (dynamicSetCount > 0) still counts as walkable. Points off the grid are never
            // walkable.
            if (includeDynamicWalkable)
            {
                return node.walkable;
            }
            return node.walkable || node.dynamicSetCount > 0;
        }
        return false;
    }
    public static bool IsPKArea(Vector3 target)
    {
        // Off the grid, this check and the two area checks below return false.
        XNode node = GetNode(target);
        if (node != null)
        {
            return node.isPK;
        }
        return false;
    }
    public static bool IsSecurityArea(Vector3 target)
    {
        XNode node = GetNode(target);
        if (node != null)
        {
            return node.isSecurity;
        }
        return false;
    }

    public static bool IsRelativeSecurityArea(Vector3 target)
    {
        XNode node = GetNode(target);
        if (node != null)
        {
            return node.isOnlyPlayerSecurity;
        }

        return false;
    }
    public static Vector3 FindAroundWalkablePoint(Vector3 center, Vector3 fwd, float radius, float stepAngle = 36f)
    {
        Vector3 fpoint;
        // Rotates fwd about the y axis in stepAngle steps from 0 to 360 degrees and offsets it
        // from center by radius; with the default 36 that makes 11 tries. The first walkable one
        // is returned at ground height; otherwise center comes back.
        for (float angle = 0; angle <= 360; angle += stepAngle)
        {
            fpoint = center + Quaternion.Euler(0, angle, 0) * fwd * radius;
            if (IsWalkable(fpoint))
            {
                return GetHitGroundPoint(fpoint);
            }
        }
        return center;
    }
    public static Vector3 GetLineWalkablePoint(Vector3 dir, Vector3 end, float dist, float cutDist = 0.05f, bool includeDynamicWalkable = true)
    {
        Vector3 review = end;
        // Walks outward from end along dir in cutDist steps and returns the first walkable sample;
        // end itself is not tested.
        for (float d = cutDist; d <= dist; d += cutDist)
        {
            review = end + dir * d;
            if (IsWalkable(review, includeDynamicWalkable))
                return review;
        }
        // When no sample within dist is walkable, x = float.MaxValue marks the failure, and
        // callers must check for it.
        review.x = float.MaxValue;
        return review;
    }
    public static Vector3 GetMaxLineWalkable(Vector3 dir, Vector3 start, float dist, float cutDist = 0.25f, bool includeDynamicWalkable = true)
    {
        // Returns the farthest sample reached before the first blocked one. Start itself is never
        // tested, and it is returned if the first step is blocked.
        Vector3 preResult = start;
        Vector3 result;
        float d = cutDist;
        for (; d <= dist; d += cutDist)
        {
            result = start + dir * d;
            if (!IsWalkable(result, includeDynamicWalkable))
            {
                //无法继续行走
                return preResult;
            }

            preResult = result;
        }

        //剩余的测试
        if (d - cutDist < dist)
        {
            result = start + dir * dist;
            if (!IsWalkable(result, includeDynamicWalkable))
            {
                //无法继续行走
                return preResult;
            }

            preResult = result;
        }

        return preResult;
    }
    public static void SetDynmicObstacle(Vector3 center, float radius, List<XNode> obstacleNodes)
    {
        // Releases this obstacle's previous nodes first, so repeated calls with the same list move
        // the obstacle instead of stacking it.
        ClearObstacleNodes(obstacleNodes);
        float xstart = center.x - radius;
        float zstart = center.z - radius;
        float xend = center.x + radius;
        float zend = center.z + radius;
        XNode startNode = GetNode(xstart, zstart);
        XNode endNode = GetNode(xend, zend);
        if (startNode != null && endNode != null)
        {
            // The square center ± radius is snapped to its corner nodes and sampled every 0.5
            // world units; if either corner is off the grid, nothing is blocked.
            Vector3 startP = startNode.position;
            Vector3 endP = endNode.position;
            XNode node;
            for (float x = startP.x; x <= endP.x; x += 0.5f)
            {
                for (float z = startP.z; z <= endP.z; z += 0.5f)
                {
                    node = GetNode(x, z);
                    if (node != null)
                    {
                        // Nodes blocked by static map data (not walkable, count 0) are skipped, so
                        // clearing never opens them. A node sampled twice is counted and listed
                        // twice, and ClearObstacleNodes undoes each entry, so the count stays
                        // balanced.
                        if (node.walkable || node.dynamicSetCount > 0)//node其他动态碰撞存在
                        {
                            ++node.dynamicSetCount;
                            if (node.walkable)
                            {
                                node.walkable = false;
                            }
                            obstacleNodes.Add(node);
                        }
                    }
                }
            }
        }
    }

    //是否存在动态不可行走
    public static bool HasDynmicNotWalkable()
    {
        return dynamicNotWalkables.Count > 0;
    }
    //加减动态寻路障碍点
    public static void SetDynmicWalkable(float x, float z, bool walkable)
    {
        XNode node = GetNode(x, z);
        if (node != null)
        {
            if (!walkable)
            {
                if (node.walkable || node.dynamicSetCount > 0)//node其他动态碰撞存在
                {
                    // Each false call adds one hold, and only the first hold on a walkable node
                    // clears the flag. For example, two blockers give a count of 2; the first
                    // release leaves the node blocked, and the second makes it walkable again.
                    ++node.dynamicSetCount;
                    if (node.walkable)
                    {
                        node.walkable = false;
                        dynamicNotWalkables[node] = true;
                    }
                }
            }
            else
            {
                // A release on a node with no holds does nothing, so extra releases cannot open
                // static obstacles.
                if (node.dynamicSetCount > 0)
                {
                    --node.dynamicSetCount;
                    if (node.dynamicSetCount == 0)
                    {
                        node.walkable = true;
                        dynamicNotWalkables.Remove(node);
                    }
                }
            }
        }
    }
    public static void ClearObstacleNodes(List<XNode> obstacles)
    {
        if (obstacles != null)
        {
            int count = obstacles.Count;
            XNode node;
            for (int i = 0; i < count; ++i)
            {
                node = obstacles[i];
                // A zero count means the entry was already released elsewhere, so it is logged and
                // left alone instead of going negative.
                if (node.dynamicSetCount == 0)
                {
                    GLogger.Error("GridNode setrefcount is zero");
                }
                else
                {
                    --node.dynamicSetCount;
                    if (node.dynamicSetCount == 0)
                    {
                        node.walkable = true;
                        dynamicNotWalkables.Remove(node);
                    }
                }
            }
            // Emptying the list keeps a later clear from releasing the same nodes twice.
            obstacles.Clear();
        }
    }
}
