// Path finding and unit movement on scene 1 of the sample config bundle: a 10 x 10 grid of 0.5 tiles
// whose column 5 (x 2.5 to 3) is a wall except the top row, so the way across goes over z 4.5.
using System.Collections.Generic;
using System.IO;
using NUnit.Framework;
using UnityEngine;

public class PathfindingTests
{
    /// <summary>
    /// With 0.5 tiles these are the centres of tile (0, 0) and tile (9, 0), on opposite sides of
    /// the wall in column 5.
    /// </summary>
    static readonly Vector3 West = new Vector3(0.25f, 0, 0.25f), East = new Vector3(4.75f, 0, 0.25f);

    [SetUp]
    public void LoadScene()
    {
        Host.Boot();
        // sceneDatas is cleared first so that no scene data from an earlier test is carried into
        // this one.
        XPathUtil.sceneDatas.Clear();
        XPathUtil.InitPathfinder(new GameObject("scene"), 1);
    }
    [TearDown] public void Stop() { EngineLoop.Quit(); }

    static List<Vector3> Find(Vector3 from, Vector3 to)
    {
        List<Vector3> path = null;
        // Find only works if PathFind calls back before it returns, since path is read right after
        // the call; the list is copied so later changes to p don't reach the test.
        XPathfinder.Instance.PathFind(from, to, p => path = new List<Vector3>(p));
        return path;
    }

    [Test]
    public void PathGoesRoundTheWall()
    {
        List<Vector3> path = Find(West, East);
        Assert.That(path, Is.Not.Empty);
        Assert.That(path[path.Count - 1].x, Is.EqualTo(East.x).Within(0.01f));
        Assert.That(path.Exists(p => p.z >= 4.5f), "the route must pass the opening at the top");
        foreach (Vector3 p in path) Assert.That(XPathUtil.IsWalkable(p), "point " + p);
        // The length starts at West raised by 1, the ground height of the sample map, so that the
        // first step to path[0] is counted too.
        float length = Vector3.Distance(West + Vector3.up, path[0]);
        for (int i = 1; i < path.Count; i++) length += Vector3.Distance(path[i - 1], path[i]);
        // The best grid route is 9 diagonal and 9 straight tiles; a heap that pops the wrong node gives a longer one.
        Assert.That(length, Is.LessThanOrEqualTo((9 * Mathf.Sqrt(2) + 9) * 0.5f + 0.01f));
    }

    [Test]
    public void NoRouteWhenTheEndIsWalledIn()
    {
        // These are tiles (8, 0), (8, 1) and (9, 1), the only walkable neighbours of East's tile
        // (9, 0), so East is shut in.
        foreach (Vector2 p in new[] { new Vector2(4.25f, 0.25f), new Vector2(4.25f, 0.75f), new Vector2(4.75f, 0.75f) })
            XPathUtil.SetDynmicWalkable(p.x, p.y, false);
        // Is.Empty fails on null, so PathFind must call back with an empty list when there is no
        // route.
        Assert.That(Find(West, East), Is.Empty);
    }

    [Test]
    public void OverlappingBlockersStack()
    {
        Vector3 pos = new Vector3(1.25f, 0, 1.25f);
        XPathUtil.SetDynmicWalkable(pos.x, pos.z, false);
        XPathUtil.SetDynmicWalkable(pos.x, pos.z, false);
        // Blocking counts up: after two blocks and one unblock the tile must still be shut.
        XPathUtil.SetDynmicWalkable(pos.x, pos.z, true);
        Assert.That(XPathUtil.IsWalkable(pos), Is.False, "one blocker is still there");
        XPathUtil.SetDynmicWalkable(pos.x, pos.z, true);
        Assert.That(XPathUtil.IsWalkable(pos), Is.True);
    }

    [Test]
    public void ObstacleMovesWithItsListAndNeverOpensTheWall()
    {
        List<XNode> held = new List<XNode>();
        // onWall lies in column 5, the wall, and east lies in column 6, just past it.
        Vector3 first = new Vector3(1.25f, 0, 1.25f), onWall = new Vector3(2.75f, 0, 1.25f), east = new Vector3(3.25f, 0, 1.25f);
        XPathUtil.SetDynmicObstacle(first, 0.25f, held);
        Assert.That(XPathUtil.IsWalkable(first), Is.False);
        // Setting the obstacle again with the same held list must free the tiles it held before
        // and block around the new place, which includes east.
        XPathUtil.SetDynmicObstacle(onWall, 0.25f, held);
        Assert.That(XPathUtil.IsWalkable(first), Is.True, "set again, the obstacle moves");
        Assert.That(XPathUtil.IsWalkable(east), Is.False);
        // Clearing frees only what the obstacle blocked, so the wall tile it also covered stays
        // unwalkable.
        XPathUtil.ClearObstacleNodes(held);
        Assert.That(XPathUtil.IsWalkable(east), Is.True);
        Assert.That(XPathUtil.IsWalkable(onWall), Is.False, "the wall stays");
    }

    [Test]
    public void LineSearchesStopAtTheWallOrStepOverIt()
    {
        // From West going right, the farthest walkable point is x 2.25, the centre of column 4,
        // the last tile before the wall at x 2.5.
        Assert.That(XPathUtil.GetMaxLineWalkable(Vector3.right, West, 4f).x, Is.EqualTo(2.25f).Within(0.001f));
        // Starting inside the wall at x 2.6, the first walkable point within 1 lies just past the
        // wall's east edge at x 3.
        Assert.That(XPathUtil.GetLineWalkablePoint(Vector3.right, new Vector3(2.6f, 0, 0.25f), 1f).x, Is.InRange(3f, 3.05f));
        // Within 0.3 the search reaches only x 2.9, still inside the wall, and float.MaxValue is
        // the result when nothing is found.
        Assert.That(XPathUtil.GetLineWalkablePoint(Vector3.right, new Vector3(2.6f, 0, 0.25f), 0.3f).x, Is.EqualTo(float.MaxValue));
        // Searching right from the wall tile at x 2.75, column 6's centre at x 3.25 is exactly 0.5
        // away, so a point at the radius itself still counts.
        Assert.That(XPathUtil.FindAroundWalkablePoint(new Vector3(2.75f, 0, 1.25f), Vector3.right, 0.5f).x, Is.EqualTo(3.25f).Within(0.001f), "at the radius");
    }

    [Test]
    public void ExportedMapReadsBackToTheSameNodes()
    {
        XAstarData exported = XPathfinder.Instance.ExportData("1");
        // The buffer is sized as 16 bytes plus 5 per tile, and the sample file's tile bytes are
        // compared from offset 16 on: the 100 tiles of the 10 × 10 grid.
        ByteArrayEx bytes = new ByteArrayEx(16 + 5 * exported.tiles.Count);
        exported.write(bytes);
        bytes.position = 0;
        XAstarData read = new XAstarData();
        read.read(bytes);
        byte[] sample = File.ReadAllBytes(Path.Combine(Application.streamingAssetsPath, "map_1.bytes"));
        Assert.That(read.tiles, Is.EqualTo(new List<byte>(sample).GetRange(16, 100)));
        XPathfinder copy = new GameObject("copy").AddComponent<XPathfinder>();
        copy.ImportData(read);
        // Every imported node must be walkable at height 1 except in column 5 below the top row, z
        // 9.
        for (int z = 0; z < 10; z++)
            for (int x = 0; x < 10; x++)
                Assert.That(copy.GetNode(x, z).walkable && copy.GetNode(x, z).yCoord == 1f, Is.EqualTo(x != 5 || z == 9));
    }

    [Test]
    public void UnitWalksTheRouteAndCallsBack()
    {
        MoveUnitProxy unit = new MoveUnitProxy();
        unit.SetTransform(Singleton<UnitProxyMgr>.Instance.GetEmptyObj().transform);
        unit.position = West;
        Singleton<UnitProxyMgr>.Instance.ActiveUnitProxy(unit);
        List<string> calls = new List<string>();
        unit.lua_OnMoveStart = () => calls.Add("start");
        unit.lua_OnMoveEnd = () => calls.Add("end");
        // The loop allows up to 300 frames, 10 seconds at 1/30 s, and checks at every frame that
        // the unit stands on a walkable tile.
        unit.MoveByTarget(East, 3f, 0f);
        float highest = 0;
        for (int i = 0; i < 300 && !unit.isMovePathEnd(); i++)
        {
            Host.Frames(1);
            highest = Mathf.Max(highest, unit.position.z);
            Assert.That(XPathUtil.IsWalkable(unit.position), "at " + unit.position);
        }
        Assert.That(unit.isMovePathEnd());
        // The unit must end at East raised to the ground height of 1, must have reached z 4.5 or
        // more on the way through the opening, and must have called back start and then end, once
        // each.
        Assert.That(Vector3.Distance(unit.position, East + Vector3.up), Is.LessThan(0.01f), "on the ground of height 1");
        Assert.That(highest, Is.GreaterThanOrEqualTo(4.5f));
        Assert.That(calls, Is.EqualTo(new[] { "start", "end" }));
    }

    /// <summary>
    /// Makes a box collider on an object whose layer is looked up from the given layer name.
    /// </summary>
    static void Box(string layer, Vector3 center, Vector3 size)
    {
        GameObject go = new GameObject(layer);
        go.layer = LayerMask.NameToLayer(layer);
        BoxCollider box = go.AddComponent<BoxCollider>();
        box.center = center;
        box.size = size;
    }

    [Test]
    public void GroundCastsHitWalkableCollidersElseTakeTheNodeHeight()
    {
        Box("Walkable", new Vector3(1.25f, 1, 1.25f), new Vector3(0.5f, 1, 0.5f));
        XPathfinder.Instance.DefaultHeight = 3;
        // The Walkable box has its centre at y 1 and a height of 1, so its top and the hit are at
        // y 1.5.
        Assert.That(XPathUtil.CastHitGroundPoint(1.25f, 1.25f).y, Is.EqualTo(1.5f));
        // DefaultHeight is set to 3, yet a tile with no collider must give the map's node height
        // of 1, not the default.
        Assert.That(XPathUtil.CastHitGroundPoint(3.25f, 1.25f).y, Is.EqualTo(1f), "no collider: the map's height");
        Assert.That(XPathUtil.GetHitGrounded(new Vector3(1.25f, 0, 1.25f)).name, Is.EqualTo("Walkable"));
        Assert.That(XPathUtil.GetHitGrounded(new Vector3(3.25f, 0, 1.25f)), Is.Null);
    }

    [Test]
    public void FlagBitsMarkAreasAndAZeroHeightReadsAsTheDefault()
    {
        // A 2 × 1 map where the first tile's flags must read as walkable PK ground and the
        // second's as security and relative security that is not walkable.
        XAstarData data = new XAstarData { width = 2, height = 1 };
        data.tiles.AddRange(new byte[] { 0x05, 0x0A });
        data.heights.AddRange(new[] { 0f, 2f });
        XPathfinder grid = new GameObject("areas").AddComponent<XPathfinder>();
        grid.ImportData(data);
        Vector3 pk = new Vector3(0.25f, 0, 0.25f), safe = new Vector3(0.75f, 0, 0.25f);
        Assert.That(XPathUtil.IsPKArea(pk) && XPathUtil.IsWalkable(pk) && !XPathUtil.IsSecurityArea(pk));
        Assert.That(XPathUtil.IsSecurityArea(safe) && XPathUtil.IsRelativeSecurityArea(safe) && !XPathUtil.IsWalkable(safe));
        Assert.That(XPathUtil.IsPKArea(new Vector3(5, 0, 5)), Is.False, "off the grid");
        // The first tile's height of 0 must read as DefaultHeight, while the second keeps 2.
        Assert.That(grid.GetNode(0, 0).yCoord + " " + grid.GetNode(1, 0).yCoord, Is.EqualTo(grid.DefaultHeight + " 2"));
    }

    [Test]
    public void RaycastGridTakesTheTopHitOfEachTile()
    {
        // The ground spans x 0 to 2 with its top at y 0.5; the first blocker spans x 0.5 to 1.5
        // over it with its top at y 2; the second blocker spans x 2 to 3 with nothing under it and
        // its top at y 0.5.
        Box("Walkable", new Vector3(1, 0, 1), new Vector3(2, 1, 2));
        Box("NotWalkable", new Vector3(1, 1, 1), new Vector3(1, 2, 2));
        Box("NotWalkable", new Vector3(2.5f, 0, 1), new Vector3(1, 1, 2));
        XPathfinder grid = new GameObject("grid").AddComponent<XPathfinder>();
        // An end of (4, 2) with 0.5 tiles gives 8 columns and 4 rows.
        grid.MapEndPosition = new Vector2(4, 2);
        grid.DefaultHeight = 10;
        grid.notWalkableLayer = LayerMask.GetMask("NotWalkable");
        grid.CreateDataByRaycast();
        Assert.That(grid.numCols + "x" + grid.numRows, Is.EqualTo("8x4"));
        // Tile 0 (centre x 0.25) is only on ground; tile 1 (x 0.75) is under the first blocker;
        // tile 4 (x 2.25) is in the lone blocker; tile 7 (x 3.75) hits nothing, so it takes the
        // default height of 10.
        XNode ground = grid.GetNode(0, 0), wall = grid.GetNode(1, 0), rock = grid.GetNode(4, 0), hole = grid.GetNode(7, 0);
        Assert.That(ground.walkable && ground.yCoord == 0.5f);
        Assert.That(!wall.walkable && wall.yCoord == 10, "a blocker over ground moves to the default height");
        Assert.That(!rock.walkable && rock.yCoord == 0.5f, "a lone blocker keeps its height");
        Assert.That(!hole.walkable && hole.yCoord == 10);
    }
}
