/*
 * Jitters this object's local position randomly around the position captured on enable until a
 * shake runs out, then snaps it back; Shake sets the timer and strength that Update uses up each
 * frame.
 */
using UnityEngine;

public class CameraShake : MonoBehaviour {
    private Transform camTransform;
    private Vector3 origPos;
    private float shakeDuration;
    private float shakeAmount;

    void OnEnable()
    {
        origPos = transform.localPosition;
    }

    void OnDisable() {
        transform.localPosition = origPos;
    }

	void Update () {
        // A non-positive amount means idle, so nothing moves.
        if (shakeAmount <= 0)
        {
            return;
        }

		if (shakeDuration > 0) {
            transform.localPosition = origPos + Random.insideUnitSphere * shakeAmount;

			shakeDuration -= Time.deltaTime;
		} else {
            shakeDuration = 0f;
            shakeAmount = 0;

            transform.localPosition = origPos;
		}
	}

    public void Shake(float duration, float amount = 0.2f)
    {
        shakeDuration = duration;
        shakeAmount = amount;
    }
}
