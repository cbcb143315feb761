/*
 * Controls the player body as a scene-wide singleton. Input callbacks store move and look vectors;
 * FixedUpdate turns move into velocity-matching forces with custom gravity and drag, and
 * LateUpdate applies look to the body's yaw and the camera holder's pitch. Other scripts call in
 * to set grounded state, count down collectibles, move the respawn checkpoint and tween the camera
 * FOV. Trigger and collision handlers apply speed, gravity, jump and bounce blocks, and coroutines
 * ease speed and gravity back to normal afterwards.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.LowLevel;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class PlayerController : MonoBehaviour
{
    //Singleton
    public static PlayerController Instance { get; private set; }

    /// <summary>
    /// Keeps the first instance as Instance and destroys any later one's GameObject, so other
    /// scripts reach the player through PlayerController.Instance.
    /// </summary>
    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Debug.LogWarning("Multiple instances of PlayerController found. Destroying this instance.");
            Destroy(gameObject);
        }
    }

    //Objects
    [Header("Objects")]
    public Rigidbody playerRigidBody;
    public GameObject cameraHolder;
    public Vector3 newCheckpointLocation;
    public LayerMask groundLayerMask;
    public LayerMask wallSlideBlockMask;
    public TextMeshProUGUI collectibleText;
    public TextMeshProUGUI playerHitpointsText;
    public RawImage jumpCounterImage;
    public RawImage speedBoostImage;
    public RawImage gravityOffImage;
    public RawImage grappleImage;
    public PauseMenu pauseMenu;

    //Input Scripts
    private Vector2 move;
    private Vector2 look;

    //Speed
    [Header("Speed")]
    [SerializeField] private float playerCurrentSpeed = default;
    [Header("Speed")]
    [SerializeField] private float mouseSens = default;
    [Header("Speed")]
    [SerializeField] private float playerJumpSpeed;
    [SerializeField] private float playerNormalSpeed;
    [SerializeField] private float wallSlideSpeed;
    [SerializeField] private float playerMovementMultiplier;

    //Force
    [Header("Force")]
    [SerializeField] private float maxForce;
    [SerializeField] private float playerGroundedDragForce;
    public float playerAirDragForce;
    [SerializeField] private float bounceForce;
    [SerializeField] private float currentGravityForce = 0f;
    [SerializeField] private float normalGravityForce;
    [SerializeField] private float playerAirMoveForce;
    [SerializeField] private float playerSpeedBoostForce;
    public float blockRange;
    public float reflectedForce;

    //Bool
    [Header("Bool")]
    public bool isGrounded = default;
    public bool isColliding = default;
    public bool isImagesEnabled = default;
    public bool isGrappling = default;
    [SerializeField] private bool isGravity = default;
    [SerializeField] private bool isSpeedBoosted = default;
    public bool isWallRunning = default;
    public bool pastTutorial;

    //Misc
    [Header("Misc")]
    public float playerHitpoints;
    public float totalCollectiblesSpawned;
    public float playerCollectibleCount = default;
    public float playerFOV;
    public float playerJumpCounter;
    private float mouseLookRotation = default;

    /// <summary>
    /// tutorialLocation is where play begins and where R respawns until pastTutorial is set;
    /// startLocation is the main course start.
    /// </summary>
    private Vector3 tutorialLocation = new Vector3(500, 0, 0);
    private Vector3 startLocation = new Vector3(0, 25, 0);


    //Movement Enum
    public enum MovementState
    {
        walking,
        wallrunning,
        air
    }

    public MovementState state;

    //OnMove Method
    public void OnMove(InputAction.CallbackContext context)
    {
        
        // Holds the latest stick or key value until the next callback; PlayerMove reads it every
        // physics step.
        move = context.ReadValue<Vector2>();

    }

    //OnLook Method
    public void OnLook(InputAction.CallbackContext context)
    {
        if (!pauseMenu.isPaused)
        {
            look = context.ReadValue<Vector2>();
        }

        else
        {
            // look persists between callbacks, so it is zeroed while paused to stop Look from
            // turning the view.
            look = Vector2.zero;
        }
    }

    //OnJump Method
    public void OnJump(InputAction.CallbackContext context)
    {
    }

    //Set Start Method
    private void Start()
    {
        Cursor.lockState = CursorLockMode.Locked;
        playerCurrentSpeed = playerNormalSpeed;
        currentGravityForce = normalGravityForce;
        isGravity = true;
        newCheckpointLocation = tutorialLocation;
        pastTutorial = false;
        // The on-screen count starts at the total and ChangeCollectibleCount counts it down to the
        // win message.
        playerCollectibleCount = totalCollectiblesSpawned;
        collectibleText.text = playerCollectibleCount.ToString();
        isImagesEnabled = true;
    }

    //State Handler Method
    private void StateHandler()
    {
        // Wall running skips PlayerMove entirely, including its downward gravity force.
        if (isWallRunning)
        {
            state = MovementState.wallrunning;
        }
        else
        {
            state = MovementState.walking;
            PlayerMove();
        }
    }

    public void SetStartLocation()
    {
        playerRigidBody.position = startLocation;
        newCheckpointLocation = startLocation;
        DisplayScoreScript.Instance.ResetPlayerTimer();
        // From here on R respawns at newCheckpointLocation instead of the tutorial spot.
        pastTutorial = true;
    }

    private void Update()
    {
        // Read in Update so a one-frame button press is seen; each jump spends one charge of the
        // counter.
        if (playerJumpCounter > 0 && Input.GetButtonDown("Jump") && !isWallRunning && !pauseMenu.isPaused)
        {
            playerJumpCounter -= 1;

            PlayerJump();
        }

        if(isImagesEnabled)
        {
            SetJumpImage();
            SetSpeedBoostImage();
            SetGravityOffImage();
            SetGrappleImage();
        }
        else
        {
            jumpCounterImage.enabled = false;
            speedBoostImage.enabled = false;
            gravityOffImage.enabled = false;
            grappleImage.enabled = false;
        }

        if (isGrappling && playerJumpCounter < 1)
        {
            // While grappling the counter is topped up to at least one, so a jump stays available
            // mid-swing.
            playerJumpCounter += 1;
        }

        if (Input.GetKeyDown(KeyCode.R) && pastTutorial)
        {
            // Respawning zeroes velocity and restores both jumps so no momentum carries over from
            // the fall.
            playerRigidBody.position = newCheckpointLocation;
            playerRigidBody.velocity = Vector3.zero;
            playerJumpCounter = 2;
        }
        else if (Input.GetKeyDown(KeyCode.R) && !pastTutorial) 
        {
            playerRigidBody.position = tutorialLocation;
            playerRigidBody.velocity = Vector3.zero;
            playerJumpCounter = 2;
        }
    }

    void SetJumpImage()
    {
        if(playerJumpCounter >= 1)
        {
            jumpCounterImage.enabled = true;
        }
        else
        {
            jumpCounterImage.enabled = false;
        }
    }

    void SetSpeedBoostImage()
    {
        if(isSpeedBoosted)
        {
            speedBoostImage.enabled = true;
        }
        else
        {
            speedBoostImage.enabled = false;
        }
    }

    void SetGravityOffImage()
    {
        if(!isGravity)
        {
            gravityOffImage.enabled = true;
        }
        else
        {
            gravityOffImage.enabled = false;
        }
    }

    void SetGrappleImage()
    {
        if (isGrappling)
        {
            grappleImage.enabled = true;
        }
        else
        {
            grappleImage.enabled = false ;
        }
    }

    void SetHealthText()
    {
        playerHitpointsText.text = playerHitpoints.ToString();
    }

    public void SetLastCollectibleLocation(Vector3 lastCollectibleLocation)
    {
        newCheckpointLocation = lastCollectibleLocation;
    }

    private void FixedUpdate()
    {
        StateHandler();
        ControlDrag();
    }

    void ControlDrag()
    {
        if(isGrounded)
        {
            playerRigidBody.drag = playerGroundedDragForce;
        }
        else
        {
            playerRigidBody.drag = playerAirDragForce;
            // In the air this quarter adds to PlayerMove's full force when not wall running: with
            // currentGravityForce 40 the body gets 40 + 10 = 50 N downward each step, on top of
            // Rigidbody gravity while useGravity is on.
            playerRigidBody.AddForce(Vector3.down * currentGravityForce / 4f, ForceMode.Force);
        }
    }


    void PlayerJump()
    {
        // Zeroing vertical speed first gives every jump the same height whether the player was
        // falling or rising; the impulse changes velocity by playerJumpSpeed / mass.
        playerRigidBody.velocity = new Vector3(playerRigidBody.velocity.x, 0, playerRigidBody.velocity.z);
        playerRigidBody.AddForce(Vector3.up * playerJumpSpeed, ForceMode.Impulse);
    }

    void PlayerMove()
    {
        //Always applied downward
        playerRigidBody.AddForce(Vector3.down * currentGravityForce, ForceMode.Force);

        float hmove = move.x;
        float vmove = move.y;

        bool isUserInput = Mathf.Abs(hmove) > 0.01f || Mathf.Abs(vmove) > 0.01f;

        //Non Airborne
        if (isGrounded)
        {
            Vector3 targetVelocity = new Vector3(hmove, 0, vmove);

            targetVelocity *= playerCurrentSpeed;

            // Uses the body's rotation, which Look turns only about Y, so input is relative to the
            // horizontal facing.
            targetVelocity = transform.TransformDirection(targetVelocity);

            Vector3 modifiedMove = (targetVelocity - playerRigidBody.velocity);

            // Accelerates in proportion to the gap between target and current velocity, so the
            // force fades near the target: at speed 10, full forward input and 4 units/s forward,
            // the gap is 6 times playerMovementMultiplier. On the ground the gap includes the
            // vertical axis, which damps vertical motion toward zero.
            playerRigidBody.AddForce(modifiedMove * playerMovementMultiplier, ForceMode.Acceleration);

            if (!isUserInput)
            {
                // Send opposing force
                Vector3 opposingForce = -playerRigidBody.velocity.normalized * 10f;
                // With no input a fixed 10 N push against the motion helps the player stop; a zero
                // velocity normalizes to zero, so nothing is applied at rest.
                playerRigidBody.AddForce(opposingForce, ForceMode.Force);
            }
        }
        //Airborne
        else
        {
            Vector3 targetVelocity = new Vector3(hmove, 0, vmove);

            targetVelocity *= playerCurrentSpeed;

            targetVelocity = transform.TransformDirection(targetVelocity);

            Vector3 updatedMove = (targetVelocity - playerRigidBody.velocity);

            // Vertical difference is dropped in the air so steering does not fight gravity or
            // jumps.
            updatedMove = new Vector3(updatedMove.x, 0, updatedMove.z);

            playerRigidBody.AddForce(playerAirMoveForce * playerMovementMultiplier * updatedMove, ForceMode.Acceleration);

            if (!isUserInput)
            {
                // Send opposing force
                Vector3 updatedOpposingForce = -playerRigidBody.velocity.normalized * 10f;
                playerRigidBody.AddForce(updatedOpposingForce, ForceMode.Force);
            }
        }
    }

    private void LateUpdate()
    {
        Look();
    }

    private void Look()
    {
        // Yaw turns the whole body so movement follows it; pitch goes only to the camera holder.
        transform.Rotate(look.x * mouseSens * Vector3.up);
        mouseLookRotation += -look.y * mouseSens;
        // Pitch accumulates and is clamped, e.g. 85 with look.y -10 at sensitivity 1 gives 95,
        // stored as 90; look.y is negated because a negative X angle tilts the view up.
        mouseLookRotation = Mathf.Clamp(mouseLookRotation, -90, 90);
        // Written as an absolute angle each frame, keeping the holder's current Y and Z.
        cameraHolder.transform.eulerAngles = new Vector3(mouseLookRotation, cameraHolder.transform.eulerAngles.y, cameraHolder.transform.eulerAngles.z);
    }

    public void DoFOV(float endValue, float duration)
    {
        Camera cameraComponent = cameraHolder.GetComponentInChildren<Camera>();
        cameraComponent.DOFieldOfView(endValue, duration);
    }

    public void DoTilt(float zTilt)
    {
        // Tweens the holder's local rotation toward (0, 0, zTilt) over 0.25 s, so local X and Y
        // move to 0.
        cameraHolder.transform.DOLocalRotate(new Vector3(0, 0, zTilt), 0.25f);
    }

    public void SetGrounded(bool state)
    {
        // Called by GroundCheck; landing restores both jumps.
        isGrounded = state;
        if(isGrounded)
        {
            playerJumpCounter = 2;
        }
    }

    public void ChangeCollectibleCount()
    {
        // Shared by collectibles, enemies touched by the player and enemies hit by reflected
        // bullets, each taking one off the count.
        playerCollectibleCount -= 1;
        collectibleText.text = playerCollectibleCount.ToString();
        if(playerCollectibleCount <= 0)
        {
            collectibleText.text = "YOU WIN!";
        }
    }

    public void ResetPlayer()
    {
        // Sets transform.position directly and leaves velocity as it was;
        // RandomObjectSpawner.ResetMap calls this after building the new map.
        transform.position = startLocation;
        newCheckpointLocation = startLocation;
        playerCollectibleCount = totalCollectiblesSpawned;
        collectibleText.text = totalCollectiblesSpawned.ToString();
        DisplayScoreScript.Instance.ResetScore();
        DisplayScoreScript.Instance.ResetPlayerTimer();
    }

    public void DecreaseLife()
    {
        playerHitpoints = playerHitpoints - 1;
    }

    private void OnCollisionEnter(Collision collision)
    {
        if(collision.gameObject.CompareTag("JumpBlock"))
        {
            // Restores two jumps and bounces up with vertical speed reset; OnCollisionExit then
            // spends one, leaving one air jump (2 → 1) unless GroundCheck refills it.
            playerJumpCounter = 2;
            playerRigidBody.velocity = new Vector3(playerRigidBody.velocity.x, 0, playerRigidBody.velocity.z);
            playerRigidBody.AddForce(Vector3.up * bounceForce, ForceMode.Impulse);
        }

        if(collision.gameObject.CompareTag("BounceBlock"))
        {
            playerRigidBody.velocity = new Vector3(playerRigidBody.velocity.x, 0, playerRigidBody.velocity.z);
            // Pushes along world -Z whichever side the block was hit from.
            playerRigidBody.AddForce(-Vector3.forward * bounceForce, ForceMode.Impulse);
        }
    }

    private void OnCollisionExit(Collision collision)
    {
        if (collision.gameObject.CompareTag("JumpBlock"))
        {
            playerJumpCounter -= 1;
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        if(other.CompareTag("SpeedBlock") && !isSpeedBoosted)
        {
            isSpeedBoosted = true;
            // isSpeedBoosted stays true through the decay in SpeedBlockDuration, so re-entering
            // before it ends adds no second boost.
            playerCurrentSpeed += playerSpeedBoostForce;
        }

        if(other.CompareTag("GravityBlock") && isGravity)
        {
            isGravity = false;
            // Only the custom force is zeroed here; Rigidbody gravity stays on until
            // GravityBlockDuration turns it off on exit.
            currentGravityForce = 0;
        }

        if(other.CompareTag("Start"))
        {
            SetStartLocation();
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (other.CompareTag("SpeedBlock") && isSpeedBoosted)
        {
            StartCoroutine(SpeedBlockDuration(1.5f));
        }

        if (other.CompareTag("GravityBlock") && !isGravity)
        {
            isGravity = true;
            // The coroutine sets isGravity back to false as soon as it starts, keeping the enter
            // branch above blocked until the ramp ends.
            StartCoroutine(GravityBlockDuration(0.65f));
        }
    }

    IEnumerator SpeedBlockDuration(float duration)
    {
        isSpeedBoosted = true;
        float elapsedTime = 0f;
        float startSpeed = playerCurrentSpeed;
        DoFOV(playerFOV + 15, 0.25f);

        while(elapsedTime < duration)
        {
            // Eases from the boosted speed back to normal: with normal 10 and boost 5 it is 15 at
            // first and 12.5 halfway through the 1.5 s.
            playerCurrentSpeed = Mathf.Lerp(startSpeed, playerNormalSpeed, elapsedTime / duration);
            elapsedTime += Time.deltaTime;
            yield return null;
        }
        
        DoFOV(playerFOV, 0.45f);
        playerCurrentSpeed = playerNormalSpeed;
        isSpeedBoosted = false;
    }

    IEnumerator GravityBlockDuration(float duration)
    {
        isGravity = false;
        float elapsedTime = 0f;
        float startGravity = currentGravityForce;

        while(elapsedTime < duration)
        {
            playerRigidBody.useGravity = false;
            // Ramps the custom gravity from its entry value, 0, back to normal while built-in
            // gravity is off: with normal 40 it is 20 after 0.325 s of the 0.65 s.
            currentGravityForce = Mathf.Lerp(startGravity, normalGravityForce, elapsedTime / duration);
            elapsedTime += Time.deltaTime;
            yield return null;
        }

        currentGravityForce = normalGravityForce;
        playerRigidBody.useGravity = true;
        isGravity = true;
    }

    IEnumerator BulletHitDuration(float duration)
    {
        // Narrows the view by 50 degrees, then restores it after duration seconds.
        DoFOV(playerFOV - 50f,0.15f);

        yield return new WaitForSeconds(duration);

        DoFOV(playerFOV, 0.15f);
    }

    IEnumerator Reset()
    {
        yield return new WaitForEndOfFrame();
        isColliding = false;
    }
}
