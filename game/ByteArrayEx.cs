/*
 * A little-endian byte buffer with one position for reading and writing; it grows when a write or
 * InitBytesArray needs more room than the capacity it was made with.
 */
using System;

public class ByteArrayEx
{
    private byte[] buffer;
    /// <summary>
    /// The count of valid bytes. Reads stop here, not at the end of the buffer, which may be
    /// larger.
    /// </summary>
    private int length;
    public int position;

    public ByteArrayEx() : this(0)
    {
    }

    public ByteArrayEx(int capacity)
    {
        buffer = new byte[capacity];
    }

    /// <summary>
    /// Throws if bytes holds fewer than len bytes. Old buffer bytes past len stay allocated but
    /// cannot be read.
    /// </summary>
    public void InitBytesArray(byte[] bytes, int len)
    {
        Reserve(len);
        Buffer.BlockCopy(bytes, 0, buffer, 0, len);
        length = len;
        position = 0;
    }

    private void Reserve(int size)
    {
        // Grows to the larger of the size needed and double the current size: capacity 4 asked for
        // 6 becomes 8, and capacity 0 asked for 4 becomes 4.
        if (buffer.Length < size)
            Array.Resize(ref buffer, Math.Max(size, buffer.Length * 2));
    }

    private int Take(int count)
    {
        // With length 5 and position 2, reading an int (4 bytes) throws, and position stays at 2.
        if (position + count > length)
            throw new IndexOutOfRangeException("ByteArrayEx: read past the end");
        int at = position;
        position += count;
        return at;
    }

    private int Put(int count)
    {
        Reserve(position + count);
        int at = position;
        position += count;
        // length moves only when a write passes the current end; overwriting earlier bytes after
        // moving position keeps length as it was.
        length = Math.Max(length, position);
        return at;
    }

    public byte ReadByte() { return buffer[Take(1)]; }
    public ushort ReadUShort() { return BitConverter.ToUInt16(buffer, Take(2)); }
    public int ReadInt() { return BitConverter.ToInt32(buffer, Take(4)); }
    public float ReadFloat() { return BitConverter.ToSingle(buffer, Take(4)); }

    public void WriteByte(byte v) { buffer[Put(1)] = v; }
    public void WriteUShort(ushort v) { BitConverter.TryWriteBytes(new Span<byte>(buffer, Put(2), 2), v); }
    public void WriteInt(int v) { BitConverter.TryWriteBytes(new Span<byte>(buffer, Put(4), 4), v); }
    public void WriteFloat(float v) { BitConverter.TryWriteBytes(new Span<byte>(buffer, Put(4), 4), v); }

}
