using UnityEngine;

/// <summary>
/// Marks one object the tutorial points at. It sits in the tutorial container over its target,
/// follows it, and reports a tap on the target, or a drag of the target onto another highlighted
/// object, as the tutorial events named by the step. It can also show an arrow at the target.
/// </summary>
public class TutorialHighlightView : MonoBehaviour
{
    public GameObject Highlight;
    public Transform Arrow;
    public float ArrowDistance = 1f;

    /// <summary>
    /// The name of the highlighted object; tutorial steps refer to the highlight by it.
    /// </summary>
    public string TargetName { get; private set; }

    private GameObject _target;
    private tk2dUIItem _targetItem;
    private string _onTap;
    private string _onDrag;
    private string _dragTarget;
    private int _order;

    public void Init(GameObject target, Transform container, string onTap, string onDrag, string dragTarget, int order, bool showHighlight)
    {
        _target = target;
        TargetName = target.name;
        transform.SetParent(container, false);

        _targetItem = target.GetComponent<tk2dUIItem>();
        if (_targetItem != null)
        {
            _targetItem.OnClick += OnTargetTap;
            _targetItem.OnRelease += OnTargetRelease;
        }

        Init(onTap, onDrag, dragTarget, order, showHighlight);
        HideArrow();
    }

    /// <summary>
    /// Sets what the highlight reports, keeping its target. Null leaves that event unreported.
    /// </summary>
    public void Init(string onTap, string onDrag, string dragTarget, int order, bool showHighlight)
    {
        _onTap = onTap;
        _onDrag = onDrag;
        _dragTarget = dragTarget;
        _order = order;
        Highlight.SetActive(showHighlight);
        FollowTarget();
    }

    void LateUpdate()
    {
        FollowTarget();
    }

    void OnDestroy()
    {
        if (_targetItem != null)
        {
            _targetItem.OnClick -= OnTargetTap;
            _targetItem.OnRelease -= OnTargetRelease;
        }
    }

    /// <summary>
    /// position is the side of the target the arrow stands on: "top", "bottom", "left" or "right";
    /// it points at the target, moved by the offsets.
    /// </summary>
    public void ShowArrow(string position, float offsetX, float offsetY)
    {
        Vector3 side;
        float angle;
        switch (position)
        {
            case "bottom":
                side = new Vector3(0f, -1f, 0f);
                angle = 180f;
                break;
            case "left":
                side = new Vector3(-1f, 0f, 0f);
                angle = 90f;
                break;
            case "right":
                side = new Vector3(1f, 0f, 0f);
                angle = -90f;
                break;
            default:
                side = new Vector3(0f, 1f, 0f);
                angle = 0f;
                break;
        }
        Arrow.localPosition = side * ArrowDistance + new Vector3(offsetX, offsetY, 0f);
        Arrow.localEulerAngles = new Vector3(0f, 0f, angle);
        Arrow.gameObject.SetActive(true);
    }

    public void HideArrow()
    {
        Arrow.gameObject.SetActive(false);
    }

    /// <summary>
    /// Stays over the target in x and y; later highlights of a step sit in front of earlier ones.
    /// </summary>
    private void FollowTarget()
    {
        if (_target == null)
        {
            return;
        }
        Vector3 p = _target.transform.position;
        transform.position = new Vector3(p.x, p.y, transform.position.z);
        transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, -0.01f * _order);
    }

    private void OnTargetTap()
    {
        if (_onTap != null)
        {
            Managers.Tutorial.EventTriggered(_onTap);
        }
    }

    /// <summary>
    /// A drag counts when the target is let go over the object highlighted as the drag target.
    /// </summary>
    private void OnTargetRelease()
    {
        if (_onDrag == null || _target.GetComponent<Collider>() == null)
        {
            return;
        }
        foreach (TutorialHighlightView th in FindObjectsOfType<TutorialHighlightView>())
        {
            if (th.TargetName == _dragTarget && th._target != null && th._target.GetComponent<Collider>() != null
                && th._target.GetComponent<Collider>().bounds.Intersects(_target.GetComponent<Collider>().bounds))
            {
                Managers.Tutorial.EventTriggered(_onDrag);
                return;
            }
        }
    }
}
