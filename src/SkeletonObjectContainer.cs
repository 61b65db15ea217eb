/*
 * Holds an inspector-assigned array of Transforms and has no behaviour.
 */
using UnityEngine;

public class SkeletonObjectContainer : MonoBehaviour
{
	public Transform[] Objects;
}
