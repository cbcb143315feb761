/*
 * Drives an enemy bullet that is pushed along its forward axis each frame and is destroyed after
 * bulletLifetime seconds unless a hit removes it sooner. Unreflected, it knocks the player back on
 * contact. Once a PlayerSword hit has reversed it, it kills enemies for double score.
 * EnemyBehavior assigns enemyBehavior right after Instantiate, which is before Start reads
 * enemyScore from it. The isColliding flag, cleared at end of frame by Reset, lets several trigger
 * entries in one frame count only once.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BulletBehavior : MonoBehaviour
{
    public EnemyBehavior enemyBehavior;
    public Rigidbody playerRigidBody;
    private Rigidbody bulletRigidBody;
    public float bulletImpactForce;
    public float bulletLifetime;
    public float bulletSpeed;
    public bool isReflected;
    public float reflectedForce;
    private bool isColliding;
    public float enemyScore;

    void Start()
    {
        enemyScore = enemyBehavior.enemyScore;
        bulletRigidBody = GetComponent<Rigidbody>();
        playerRigidBody = PlayerController.Instance.GetComponent<Rigidbody>();
        Destroy(gameObject, bulletLifetime);
    }

    private void Update()
    {
        if (!isReflected)
        {
            bulletRigidBody.AddForce(transform.forward * bulletSpeed, ForceMode.Force);
        }
        else
        {
            // After a reflection the push is along -forward, so the bullet keeps flying back the
            // way it came without being rotated.
            bulletRigidBody.AddForce(-transform.forward * bulletSpeed, ForceMode.Force);
        }
        
    }

    private void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.CompareTag("Enemy") && !isReflected)
        {
            return;
        }
        else if (other.gameObject.CompareTag("Enemy") && isReflected)
        {
            Destroy(other.gameObject);

            if (isColliding)
            {
                return;
            }

            isColliding = true;

            StartCoroutine(Reset());
            PlayerController.Instance.ChangeCollectibleCount();
            DisplayScoreScript.Instance.AddScore(enemyScore * 2);
            // other is only marked for destruction until the end of the frame, so its position is
            // still readable here.
            PlayerController.Instance.SetLastCollectibleLocation(other.gameObject.transform.position);
        }

        // Enemy hits fall through to here as well and, matching none of the tags below, destroy
        // the bullet in the final else.
        if (other.gameObject.CompareTag("Bullet"))
        {
            return;
        }
        else if (other.gameObject.CompareTag("PlayerSword"))
        {
            // Velocity is zeroed first so the impulse alone sets the return speed, whatever the
            // incoming speed was.
            bulletRigidBody.velocity = Vector3.zero;
            bulletRigidBody.AddForce(-transform.forward * reflectedForce * 2, ForceMode.Impulse);
            isReflected = true;
        }
        else if (other.gameObject.CompareTag("Player") && !isReflected && !enemyBehavior.isDestroyed)
        {
            // Reached only by an unreflected bullet whose enemy is not marked isDestroyed; a
            // reflected bullet touching the player lands in the final else instead.
            Destroy(gameObject);

            if (isColliding)
            {
                return;
            }

            isColliding = true;

            StartCoroutine(Reset());

            // Not normalized, so knockback grows with the distance between centres: 0.5 units
            // apart with bulletImpactForce 20 gives an impulse of 10.
            Vector3 direction = other.transform.position - transform.position;

            playerRigidBody.velocity = Vector3.zero;
            playerRigidBody.AddForce(direction * bulletImpactForce, ForceMode.Impulse);
        }
        else
        {
            Destroy(gameObject);
        }
    }

    private IEnumerator Reset()
    {
        yield return new WaitForEndOfFrame();
        isColliding = false;
    }
}
