/*
 * An empty component with no fields or methods; its only effect is being present on a GameObject.
 */
using UnityEngine;

public class SkillDisplayMarker : MonoBehaviour
{
}
