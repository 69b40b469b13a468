/*
 * Empty base component; SoundAudio derives from it, and SoundManager.mainSoundAudio uses this
 * type.
 */
using UnityEngine;

public class BaseAudio : MonoBehaviour
{
    public BaseAudio()
    {
    }
}
