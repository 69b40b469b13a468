/*
 * One entry of an animation queue: the ANIM_STATE code and the speed it plays at.
 */
public class AnimatorTriggerInfo
{
    public int animState;
    public float playSpeed = 1f;
}
