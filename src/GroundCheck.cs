using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Trigger under the player's feet that reports ground contact.
/// </summary>
public class GroundCheck : MonoBehaviour
{
    public PlayerController playerController;
    private readonly List<Collider> groundColliders = new List<Collider>();
    private void OnTriggerEnter(Collider other)
    {
        // The player's own collider must not count as ground.
        if(other.gameObject == playerController.gameObject)
        {
            return;
        }

        if(other.gameObject.CompareTag("Enemy"))
        {
            return;
        }

        if(other.gameObject.CompareTag("Bullet"))
        {
            return;
        }

        groundColliders.Add(other);
        playerController.SetGrounded(true);
    }

    /// <summary>
    /// Leaving the last surface still touched clears grounded; exits from what was ignored on
    /// entry, and from one of two surfaces, don't.
    /// </summary>
    private void OnTriggerExit(Collider other)
    {
        if (other.gameObject == playerController.gameObject)
        {
            return;
        }

        // Destroyed surfaces send no exit, so they are dropped here too.
        groundColliders.RemoveAll(ground => ground == other || ground == null);
        if (groundColliders.Count == 0)
        {
            playerController.SetGrounded(false);
        }
    }
}
