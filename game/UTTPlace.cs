/*
 * Which side of its point a tooltip is placed on.
 */
public enum UTTPlaceH
{
    LEFT,
    RIGHT,
}

public enum UTTPlaceV
{
    TOP,
    BOTTOM,
}
