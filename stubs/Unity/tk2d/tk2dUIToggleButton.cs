// Stand-in for 2D Toolkit's tk2dUIToggleButton and tk2dUIToggleButtonGroup (global namespace): a
// toggle keeps its state and raises OnToggle when the state changes; a group keeps one of its buttons
// on, the one at SelectedIndex, and raises OnChange when the selection is set.
using System;
using UnityEngine;

public class tk2dUIToggleButton : MonoBehaviour
{
    public GameObject offStateGO;

    [SerializeField] private bool isOn = true;

    public event Action<tk2dUIToggleButton> OnToggle;

    public bool IsOn
    {
        get { return isOn; }
        set
        {
            if (isOn != value)
            {
                isOn = value;
                OnToggle?.Invoke(this);
            }
        }
    }
}

public class tk2dUIToggleButtonGroup : MonoBehaviour
{
    [SerializeField] private tk2dUIToggleButton[] toggleBtns = new tk2dUIToggleButton[0];
    [SerializeField] private int selectedIndex;

    private tk2dUIToggleButton _selectedToggleButton;

    public event Action<tk2dUIToggleButtonGroup> OnChange;

    public tk2dUIToggleButton[] ToggleBtns => toggleBtns;

    public int SelectedIndex
    {
        get { return selectedIndex; }
        set
        {
            if (selectedIndex != value)
            {
                selectedIndex = value;
                SetToggleButtonUsingSelectedIndex();
            }
        }
    }

    public tk2dUIToggleButton SelectedToggleButton
    {
        get { return _selectedToggleButton; }
        set { SelectedIndex = Array.IndexOf(toggleBtns, value); }
    }

    /// <summary>Replaces the group's buttons and selects SelectedIndex among the new ones.</summary>
    public void AddNewToggleButtons(tk2dUIToggleButton[] newToggleBtns)
    {
        foreach (tk2dUIToggleButton btn in toggleBtns)
        {
            if (btn != null)
            {
                btn.OnToggle -= ButtonToggle;
                btn.IsOn = false;
            }
        }
        _selectedToggleButton = null;
        toggleBtns = newToggleBtns ?? new tk2dUIToggleButton[0];
        Setup();
    }

    private void Awake()
    {
        Setup();
    }

    private void Setup()
    {
        foreach (tk2dUIToggleButton btn in toggleBtns)
        {
            if (btn != null)
            {
                btn.IsOn = false;
                btn.OnToggle += ButtonToggle;
            }
        }
        SetToggleButtonUsingSelectedIndex();
    }

    private void SetToggleButtonUsingSelectedIndex()
    {
        if (_selectedToggleButton != null)
        {
            _selectedToggleButton.IsOn = false;
        }
        if (selectedIndex >= 0 && selectedIndex < toggleBtns.Length)
        {
            _selectedToggleButton = toggleBtns[selectedIndex];
            _selectedToggleButton.IsOn = true;
        }
        else
        {
            _selectedToggleButton = null;
        }
        OnChange?.Invoke(this);
    }

    /// <summary>A button of the group turned on becomes the selected one.</summary>
    private void ButtonToggle(tk2dUIToggleButton btn)
    {
        if (btn.IsOn)
        {
            SelectedIndex = Array.IndexOf(toggleBtns, btn);
        }
    }
}
