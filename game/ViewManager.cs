/*
 * The game's view service; Destroy drops the shared instance.
 */
public class ViewManager : Singleton<ViewManager>
{
    public new void Destroy()
    {
        Singleton<ViewManager>.Destroy();
    }
}
