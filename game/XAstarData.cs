/*
 * A scene's path map as stored in its map config: id (int), width and height in tiles (ushort),
 * offsetx and offsetz of the bottom-left corner (float), then one flag byte per tile and one
 * height (float) per tile, both row-major. XPathfinder.ImportData keeps the built node array in
 * Map.
 */
using System.Collections.Generic;

public class XAstarData
{
    public int id;
    public ushort width;
    public ushort height;
    public float offsetx;
    public float offsetz;
    public List<byte> tiles = new List<byte>();
    public List<float> heights = new List<float>();
    public XNode[,] Map;

    public void read(ByteArrayEx bytes)
    {
        id = bytes.ReadInt();
        width = bytes.ReadUShort();
        height = bytes.ReadUShort();
        offsetx = bytes.ReadFloat();
        offsetz = bytes.ReadFloat();
        int count = width * height;
        tiles = new List<byte>(count);
        heights = new List<float>(count);
        for (int i = 0; i < count; i++)
            tiles.Add(bytes.ReadByte());
        for (int i = 0; i < count; i++)
            heights.Add(bytes.ReadFloat());
        Map = null;
    }

    public void write(ByteArrayEx bytes)
    {
        bytes.WriteInt(id);
        bytes.WriteUShort(width);
        bytes.WriteUShort(height);
        bytes.WriteFloat(offsetx);
        bytes.WriteFloat(offsetz);
        for (int i = 0; i < tiles.Count; i++)
            bytes.WriteByte(tiles[i]);
        for (int i = 0; i < heights.Count; i++)
            bytes.WriteFloat(heights[i]);
    }
}
