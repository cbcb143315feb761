/*
 * Removes a platform disappearTime seconds after the player lands on it, then clears the player's
 * grounded flag because a destroyed collider sends no trigger exit.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DisappearingBlockBehavior : MonoBehaviour
{
    public float disappearTime;

    private void OnCollisionEnter(Collision collision)
    {
        if(collision.gameObject.CompareTag("Player"))
        {
            StartCoroutine(DisappearingBlockDuration(disappearTime));
        }
        
    }

    private IEnumerator DisappearingBlockDuration(float duration)
    {
        yield return new WaitForSeconds(duration);
        Destroy(gameObject);
        PlayerController.Instance.isGrounded = false;
    }
}
