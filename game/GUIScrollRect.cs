/*
 * The game's scroll view, with the scroll direction the snap and centre helpers are set up for.
 */
namespace UnityEngine.UI
{
    public class GUIScrollRect : ScrollRect
    {
        public enum DirectionType
        {
            Horizontal,
            Vertical,
        }
    }
}
