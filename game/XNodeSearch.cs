/*
 * A heap entry of the A* open list: a tile ID and its F cost.
 */
public class XNodeSearch
{
    public int ID;
    public int F;

    public void Reset(int id, int f)
    {
        ID = id;
        F = f;
    }
}
