/*
 * Receives a unit animation's key-frame events and the end of an animation state.
 */
public interface IAnimatorKeyFrameEvent
{
    void OnAnimationKeyEvent(string args);
    void OnAnimEnd(int animState);
}
