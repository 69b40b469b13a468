/*
 * Stores half-extents along each axis and derives a full size from them: Reset restores a unit box
 * centred at the origin, and Caculate doubles each half-extent into size.
 */
using UnityEngine;

public class BoundInfo
{

    public float halfX;
    public float halfY;
    public float halfZ;

    public float x;
    public float y;
    public float z;


    public Vector3 center;
    public Vector3 size;

    public void Reset()
    {
        size.Set(1,1,1);
        halfX = halfY = halfZ = 0.5f;
        center.Set(0, 0, 0);
    }

    public void Caculate()
    {
        size.Set(halfX*2,halfY*2,halfZ*2);
    }
}
