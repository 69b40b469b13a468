/*
 * An object that UpdaterMgr calls each frame.
 */
public interface IUpdateObject
{
    void OnUpdate(float dt);
}
