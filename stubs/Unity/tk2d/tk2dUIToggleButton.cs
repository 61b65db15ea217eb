// Stand-in for 2D Toolkit's tk2dUIToggleButton and tk2dUIToggleButtonGroup (global namespace): a
// toggle keeps its state and raises OnToggle when the state changes; a tap on the tk2dUIItem of its
// object flips it (a toggle of a group only turns on) and sends SendMessageOnToggleMethodName with the
// toggle to sendMessageTarget. A group keeps one of its buttons on, the one at SelectedIndex (none at -1),
// and raises OnChange when the selection is set; when SelectedIndex changes, set by the game or by a tap
// on another button, it also sends SendMessageOnChangeMethodName with the group to sendMessageTarget.
// The targets are set by the scene's wiring (properties, so that blank placeholders leave them unset and
// copies keep them).
using System;
using UnityEngine;

public class tk2dUIToggleButton : MonoBehaviour
{
    public GameObject offStateGO;
    public string SendMessageOnToggleMethodName = "";

    [SerializeField] private bool isOn = true;

    private tk2dUIItem _uiItem;
    internal bool isInToggleGroup;

    public event Action<tk2dUIToggleButton> OnToggle;

    public GameObject sendMessageTarget { get; set; }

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

    private void OnEnable()
    {
        _uiItem = GetComponent<tk2dUIItem>();
        if (_uiItem != null) _uiItem.OnClick += ButtonClick;
    }

    private void OnDisable()
    {
        if (_uiItem != null) _uiItem.OnClick -= ButtonClick;
    }

    private void ButtonClick()
    {
        if (isInToggleGroup && isOn) return;
        IsOn = !isOn;
        if (sendMessageTarget != null && SendMessageOnToggleMethodName != "") sendMessageTarget.SendMessage(SendMessageOnToggleMethodName, this);
    }
}

public class tk2dUIToggleButtonGroup : MonoBehaviour
{
    [SerializeField] private tk2dUIToggleButton[] toggleBtns = new tk2dUIToggleButton[0];
    [SerializeField] private int selectedIndex;
    public string SendMessageOnChangeMethodName = "";

    private tk2dUIToggleButton _selectedToggleButton;

    public event Action<tk2dUIToggleButtonGroup> OnChange;

    public GameObject sendMessageTarget { get; set; }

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
                if (sendMessageTarget != null && SendMessageOnChangeMethodName != "") sendMessageTarget.SendMessage(SendMessageOnChangeMethodName, this);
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
                btn.isInToggleGroup = false;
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
                btn.isInToggleGroup = true;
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

    /// <summary>A button of the group turned on (by a tap) becomes the selected one.</summary>
    private void ButtonToggle(tk2dUIToggleButton btn)
    {
        if (btn.IsOn && Array.IndexOf(toggleBtns, btn) != selectedIndex)
            SelectedIndex = Array.IndexOf(toggleBtns, btn);
    }
}
