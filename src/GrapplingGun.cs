/*
 * Runs the swing grapple. Update sphere-casts ahead each frame to place the aim indicator and
 * starts or stops a grapple on the Fire2 button. StartGrapple attaches a SpringJoint from the
 * player to the hit point, and LateUpdate draws the rope toward it. The joint's existence is the
 * grapple state read by IsGrappling and DrawRope; PlayerController.isGrappling, the FOV change and
 * the speed particles are switched alongside it.
 */
using UnityEngine;

public class GrapplingGun : MonoBehaviour
{
    public PlayerController playerController;
    public ParticleSystem speedParticles;
    private LineRenderer lr;
    private Vector3 grapplePoint;
    public LayerMask whatIsGrappleable;
    private MeshRenderer grappleMeshRenderer;
    public Transform gunTip, player;
    public float maxDistance;
    private SpringJoint joint;
    public float swingInterpolationSpeed;
    public GameObject sphereIndicatorPrefab;
    public float sphereCastRadius;
    private float playerFOV;

    private Vector3 currentGrapplePosition;

    void Awake()
    {
        lr = GetComponent<LineRenderer>();

        // Cached base FOV; a grapple widens the view by 5 from it and StopGrapple returns to it.
        playerFOV = playerController.playerFOV;
        speedParticles.Stop();
        grappleMeshRenderer = GetComponent<MeshRenderer>();
        grappleMeshRenderer.enabled = false; 
    }

    void Update()
    {
        if (Physics.SphereCast(transform.position, sphereCastRadius, transform.forward, out RaycastHit hit, maxDistance, whatIsGrappleable))
        {
            grapplePoint = hit.point;
            sphereIndicatorPrefab.SetActive(true);
            sphereIndicatorPrefab.transform.position = grapplePoint;

        }
        else
        {
            sphereIndicatorPrefab.SetActive(false);
        }

        if (Input.GetButtonDown("Fire2"))
        {
            StartGrapple();
        }
        else if (Input.GetButtonUp("Fire2"))
        {
            StopGrapple();
        }

    }

    //Run after Update()
    void LateUpdate()
    {
        DrawRope();
    }

    void StartGrapple()
    {
        // Casts again rather than reusing the aim cast, so a press with nothing in range does
        // nothing.
        if (Physics.SphereCast(transform.position, sphereCastRadius, transform.forward, out RaycastHit hit, maxDistance, whatIsGrappleable))
        {
            grappleMeshRenderer.enabled = true;
            speedParticles.Play();
            playerController.DoFOV(playerFOV + 5,0.25f);
            playerController.isGrappling = true;
            grapplePoint = hit.point;
            joint = player.gameObject.AddComponent<SpringJoint>();
            joint.autoConfigureConnectedAnchor = false;
            // With no connected body and auto-configure off, connectedAnchor is treated as a
            // world-space point.
            joint.connectedAnchor = grapplePoint;

            float distanceFromPoint = Vector3.Distance(player.position, grapplePoint);

            //distance grapple will try to keep from grapple point
            joint.maxDistance = distanceFromPoint * 0.8f;
            // Example: 20 units from the point gives a band of 5 to 16 units, so the spring starts
            // pulling the player in at once.
            joint.minDistance = distanceFromPoint * 0.25f;

            joint.spring = 4.5f;
            joint.damper = 7f;
            joint.massScale = 4f;

            lr.positionCount = 2;
            // The rope starts at the gun tip and DrawRope eases it out to the target.
            currentGrapplePosition = gunTip.position;
        }
        
    }

    void StopGrapple()
    {

        playerController.DoFOV(playerFOV, 0.25f);
        speedParticles.Stop();

        lr.positionCount = 0;
        playerController.isGrappling = false;
        grappleMeshRenderer.enabled = false;
        Destroy(joint);

    }

    void DrawRope()
    {
        //Do nothing if we don't have grapple
        if (!joint) 
        {
            return;
        }
        
        // Each frame closes deltaTime × swingInterpolationSpeed of the remaining gap, e.g. 0.016 ×
        // 8 ≈ 13%; the target is grapplePoint, which Update re-aims while its cast hits.
        currentGrapplePosition = Vector3.Lerp(currentGrapplePosition, grapplePoint, Time.deltaTime * swingInterpolationSpeed);
        lr.SetPosition(0, gunTip.position);
        lr.SetPosition(1, currentGrapplePosition);
    }

    public bool IsGrappling()
    {
        return joint != null;
    }

    public Vector3 GetGrapplePoint()
    {
        return grapplePoint;
    }
}
