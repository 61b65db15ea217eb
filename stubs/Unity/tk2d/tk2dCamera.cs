// Stand-in for 2D Toolkit's cameras (tk2dCamera, tk2dCameraAnchor; global namespace): an anchor keeps
// its anchor point, camera and pixel offset; nothing is laid out on a screen.
using UnityEngine;

public class tk2dCamera : MonoBehaviour
{
}

public class tk2dCameraAnchor : MonoBehaviour
{
    private tk2dBaseSprite.Anchor _anchorPoint = tk2dBaseSprite.Anchor.UpperLeft;
    private Camera _anchorCamera;
    private Vector2 _anchorOffsetPixels;

    public tk2dBaseSprite.Anchor AnchorPoint
    {
        get { return _anchorPoint; }
        set { _anchorPoint = value; }
    }

    public Camera AnchorCamera
    {
        get { return _anchorCamera; }
        set { _anchorCamera = value; }
    }

    public Vector2 AnchorOffsetPixels
    {
        get { return _anchorOffsetPixels; }
        set { _anchorOffsetPixels = value; }
    }

    /// <summary>Moves the transform to the anchor in tk2d; there is no screen to anchor to here.</summary>
    public void ForceUpdateTransform()
    {
    }
}
