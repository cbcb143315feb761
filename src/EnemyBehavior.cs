/*
 * Runs a turret enemy that turns to face the player each frame. When the player is inside
 * playerDetectionRadius and the cooldown allows, it fires a pair of bullets that each carry a link
 * back to this enemy. Touching the player kills it, scoring enemyScore, lowering the collectible
 * count and moving the checkpoint here. isDestroyed is set on that touch so its bullets stop
 * knocking the player back.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class EnemyBehavior : MonoBehaviour
{
    public GameObject bulletPrefab;
    public Transform playerTransformPosition;
    public LayerMask playerLayerMask;
    public float playerDetectionRadius;
    public float fireCooldown;
    public float bulletAngle;
    public bool canFire;
    public bool isColliding;
    public bool isDestroyed;
    public float enemyScore;

    void Start()
    {
        playerTransformPosition = PlayerController.Instance.transform;
        canFire = true;
    }

    void Update()
    {
        //Rotates the enemy towards the player
        transform.LookAt(playerTransformPosition);

        // canFire only changes in FireCooldown.
        if(canFire && PlayerInRange())
        {
            FireAtPlayer();
        }
    }

    bool PlayerInRange()
    {
        // True when any collider on playerLayerMask overlaps the sphere, so it tests the layer
        // rather than the player object itself.
        return Physics.CheckSphere(transform.position, playerDetectionRadius, playerLayerMask);
    }

    void FireAtPlayer()
    {
        // The two rotations differ by 2 × bulletAngle degrees about X and are combined with the
        // enemy's facing, so the shots fan out in pitch around the aim line.
        Quaternion bulletRotation1 = Quaternion.Euler(transform.rotation.x + bulletAngle, 0, 0);
        Quaternion bulletRotation2 = Quaternion.Euler(transform.rotation.x - bulletAngle, 0, 0);

        GameObject bullet1 = Instantiate(bulletPrefab, transform.position, transform.rotation * bulletRotation1);
        bullet1.GetComponent<BulletBehavior>().enemyBehavior = this;
        GameObject bullet2 = Instantiate(bulletPrefab, transform.position, transform.rotation * bulletRotation2);
        bullet2.GetComponent<BulletBehavior>().enemyBehavior = this;

        StartCoroutine(FireCooldown());
    }

    private void OnTriggerEnter(Collider other)
    {
        if(other.gameObject.CompareTag("Player"))
        {
            // Set before the guard so every touch marks the enemy, even a repeat in the same
            // frame.
            isDestroyed = true;
            if(isColliding)
            {
                return;
            }

            isColliding = true;

            StartCoroutine(Reset());
            PlayerController.Instance.ChangeCollectibleCount();
            DisplayScoreScript.Instance.AddScore(enemyScore);
            PlayerController.Instance.SetLastCollectibleLocation(gameObject.transform.position);
            Destroy(gameObject);
        }
    }
    private IEnumerator Reset()
    {
        yield return new WaitForEndOfFrame();
        isColliding = false;
    }
    IEnumerator FireCooldown()
    {
        // Runs synchronously up to the yield, so canFire is already false by the next Update and
        // no second pair is fired.
        canFire = false;
        yield return new WaitForSeconds(fireCooldown);
        canFire = true;
    }
}
