/*
 * One grid tile of the path map: grid column x and row y, world centre (xCoord, yCoord, zCoord),
 * row-major ID, walkable and zone flags, and the A* costs and parent used while searching.
 */
using UnityEngine;

public class XNode
{
    public int x;
    public int y;
    public float xCoord;
    public float yCoord;
    public float zCoord;
    public int ID;
    public bool walkable;
    public bool isSecurity;
    public bool isPK;
    public bool isOnlyPlayerSecurity;
    public byte flag;
    public int dynamicSetCount;
    public XNode parent;
    public int G;
    public int H;
    public int F;
    public int sortedIndex;

    public XNode()
    {
    }

    public XNode(int x, int z, float yCoord, int id, float xCoord, float zCoord, bool walkable, XNode parent)
    {
        Reset(x, z, yCoord, id, xCoord, zCoord, walkable, parent);
    }

    public void Reset(int x, int z, float yCoord, int id, float xCoord, float zCoord, bool walkable, XNode parent)
    {
        this.x = x;
        this.y = z;
        this.yCoord = yCoord;
        this.ID = id;
        this.xCoord = xCoord;
        this.zCoord = zCoord;
        this.walkable = walkable;
        this.parent = parent;
        G = H = F = 0;
        sortedIndex = 0;
    }

    public Vector3 position
    {
        get { return new Vector3(xCoord, yCoord, zCoord); }
    }
}
