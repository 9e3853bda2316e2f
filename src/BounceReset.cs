/*
 * Resets an Animator to rest: disables it, sets scale to one, rebinds it, and re-enables it a
 * frame later.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BounceReset : MonoBehaviour
{
    public void ResetBounce()
    {
        StartCoroutine(ResetBounce_CR());
    }

    IEnumerator ResetBounce_CR()
    {
        var animator = GetComponent<Animator>();
        animator.StopPlayback();
        animator.enabled = false;
        transform.localScale = Vector3.one;
        animator.Rebind();
        // The animator stays disabled until the end of the frame, so the reset scale is not
        // overwritten before then.
        yield return new WaitForEndOfFrame();
        animator.enabled = true;
    }
}
