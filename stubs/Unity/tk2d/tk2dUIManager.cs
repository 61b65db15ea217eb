// Stand-in for 2D Toolkit's tk2dUIManager and tk2dUICamera (global namespace): the UI manager is
// created on first use and kept across scene loads, keeps whether input is enabled and raises
// OnInputUpdate every frame while it is; UI controls are seen by the main camera.
using System;
using UnityEngine;

public class tk2dUIManager : MonoBehaviour
{
    private static tk2dUIManager s_instance;

    private bool _inputEnabled = true;

    public event Action OnInputUpdate;

    public static tk2dUIManager Instance
    {
        get
        {
            if (s_instance == null)
            {
                s_instance = new GameObject("tk2dUIManager").AddComponent<tk2dUIManager>();
                DontDestroyOnLoad(s_instance.gameObject);   // input stays off across a screen's scene swap
            }
            return s_instance;
        }
    }

    public bool InputEnabled
    {
        get { return _inputEnabled; }
        set { _inputEnabled = value; }
    }

    /// <summary>The camera that sees the control: the main camera.</summary>
    public Camera GetUICameraForControl(GameObject go)
    {
        return Camera.main;
    }

    private void Update()
    {
        if (_inputEnabled && OnInputUpdate != null)
        {
            OnInputUpdate();
        }
    }
}

public class tk2dUICamera : MonoBehaviour
{
}
