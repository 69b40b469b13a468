// Path finding through the game's own loading chain: a data bundle holds map_1, ConfigManager
// reads it, XPathUtil builds the grid and XPathfinder searches it.
using System.Collections.Generic;
using System.IO;
using NUnit.Framework;
using UnityEngine;

public class PathfindingTests
{
    // 10 x 10 tiles of 0.5: a wall fills column 5 except the top row, so the way across goes over z 4.5.
    static byte[] MapBytes()
    {
        MemoryStream ms = new MemoryStream();
        BinaryWriter w = new BinaryWriter(ms);
        w.Write(1); w.Write((ushort)10); w.Write((ushort)10); w.Write(0f); w.Write(0f);
        for (int z = 0; z < 10; z++)
            for (int x = 0; x < 10; x++)
                w.Write((byte)(x == 5 && z < 9 ? 0 : 1));
        for (int i = 0; i < 100; i++) w.Write(1f);
        return ms.ToArray();
    }

    [SetUp]
    public void LoadScene()
    {
        string dir = Path.Combine(Path.GetTempPath(), "pathtest");
        Directory.CreateDirectory(dir);
        File.WriteAllBytes(Path.Combine(dir, "map1.bytes"), MapBytes());
        string bundle = Path.Combine(dir, "data.ab");
        File.WriteAllText(bundle, "{\"assets\":[{\"type\":\"TextAsset\",\"name\":\"map_1\",\"file\":\"map1.bytes\"}]}");
        ResUrl.Init();
        AssetBundleManager.CreateSimulateAssetBundle(ResUrl.ConfigPath).assetBundle = AssetBundle.LoadFromFile(bundle);
        ConfigManager.Instance.Init();
        XPathUtil.sceneDatas.Clear();
        XPathUtil.InitPathfinder(new GameObject("scene"), 1);
    }

    [Test]
    public void PathGoesRoundTheWall()
    {
        List<Vector3> path = null;
        XPathfinder.Instance.PathFind(new Vector3(0.25f, 0, 0.25f), new Vector3(4.75f, 0, 0.25f), p => path = new List<Vector3>(p));
        Assert.That(path, Is.Not.Empty);
        Assert.That(path[path.Count - 1].x, Is.EqualTo(4.75f).Within(0.01f));
        Assert.That(path.Exists(p => p.z >= 4.5f), "the route must pass the opening at the top");
        foreach (Vector3 p in path) Assert.That(XPathUtil.IsWalkable(p), "point " + p);
    }

    [Test]
    public void OverlappingBlockersStack()
    {
        Vector3 pos = new Vector3(1.25f, 0, 1.25f);
        XPathUtil.SetDynmicWalkable(pos.x, pos.z, false);
        XPathUtil.SetDynmicWalkable(pos.x, pos.z, false);
        XPathUtil.SetDynmicWalkable(pos.x, pos.z, true);
        Assert.That(XPathUtil.IsWalkable(pos), Is.False, "one blocker is still there");
        XPathUtil.SetDynmicWalkable(pos.x, pos.z, true);
        Assert.That(XPathUtil.IsWalkable(pos), Is.True);
    }
}
