/*
 * Fires the peterpan trigger on the assigned Animator.
 */
using UnityEngine;

public class PeterPan : MonoBehaviour
{
    [SerializeField] Animator animator;

    public void TriggerAnimation()
    {
        animator.SetTrigger("peterpan");
    }
}
