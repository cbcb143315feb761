using UnityEngine;

/// <summary>
/// Trigger under the player's feet that reports ground contact.
/// </summary>
public class GroundCheck : MonoBehaviour
{
    public PlayerController playerController;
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

        playerController.SetGrounded(true);
    }

    /// <summary>
    /// Any exit, even from an enemy or bullet ignored on entry, clears grounded, and one exit
    /// clears it while still over another surface.
    /// </summary>
    private void OnTriggerExit(Collider other)
    {
        if (other.gameObject == playerController.gameObject)
        {
            return;
        }

        playerController.SetGrounded(false);
    }
}
