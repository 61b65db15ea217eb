// Stand-in for 2D Toolkit's tk2dSpriteAnimator (global namespace): sprite clip playback; nothing is
// animated here.
using UnityEngine;

public class tk2dSpriteAnimator : MonoBehaviour
{
    /// <summary>Plays the default clip.</summary>
    public void Play()
    {
    }

    /// <summary>Plays the named clip.</summary>
    public void Play(string name)
    {
    }
}
