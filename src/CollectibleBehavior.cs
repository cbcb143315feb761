/*
 * Spins a pickup one degree per frame about its Y axis and, on player contact, counts it off the
 * collectible total, makes its spot the respawn checkpoint and removes it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CollectibleBehavior : MonoBehaviour
{
    public bool isColliding;
    private void Update()
    {
        transform.Rotate(0, 1, 0);
    }

    private void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.CompareTag("Player"))
        {
            if (isColliding)
            {
                return;
            }

            // Keeps several trigger entries in the same frame from counting twice.
            isColliding = true;
            StartCoroutine(Reset());

            PlayerController.Instance.ChangeCollectibleCount();
            PlayerController.Instance.SetLastCollectibleLocation(gameObject.transform.position);
            Destroy(gameObject);
            PlayerController.Instance.isGrounded = false;
        }
    }

    private IEnumerator Reset()
    {
        yield return new WaitForEndOfFrame();
        isColliding = false;
    }
}
