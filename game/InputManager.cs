/*
 * The game's input service; Destroy drops the shared instance.
 */
public class InputManager : Singleton<InputManager>
{
    public new void Destroy()
    {
        Singleton<InputManager>.Destroy();
    }
}
