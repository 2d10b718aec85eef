/*
 * Drives the player ship. Each frame it reads the A/D keys or flags set by on-screen buttons,
 * moves sideways within the camera view, swaps the sprite's animator controller to match, and
 * fires on Space through a CreateBullet component it adds to itself. AllowMovement gates both
 * moving and shooting, and SIGameManager keeps it off during the level countdown. Start places the
 * ship at the bottom of the screen, centred or at a manual offset, and ApplySpawnPositioning can
 * do this again later.
 */
using UnityEngine;

public class PlayerController : MonoBehaviour
{
    public float speed = 5f;
    public Transform bulletSpawnPoint;
    private CreateBullet bulletCreator;
    /// <summary>
    /// Set by StartMovingLeft/Right and cleared by StopMoving, so a held button keeps the ship
    /// moving until it is released.
    /// </summary>
    private bool movingLeft = false;
    private bool movingRight = false;
    /// <summary>
    /// Both start false, so nothing moves or fires until AllowMovement(true) is called.
    /// </summary>
    private bool canMove = false;
    private bool canShoot = false;
    private Camera mainCamera;
    private Transform spriteTransform;
    private Animator animator;
    private SpriteRenderer spriteRenderer;
    public RuntimeAnimatorController idleController;
    public RuntimeAnimatorController moveLeftController;
    public RuntimeAnimatorController moveRightController;
    public AudioSource audioSource;

    // Optional manual spawn positioning
    [Header("Spawn Settings")]
    public bool useManualSpawnOffset = false;
    /// <summary>
    /// Offset in world units from the bottom-left corner of the view, X right and Y up; the
    /// sprite's half-height is added on top.
    /// </summary>
    public Vector2 manualSpawnOffsetFromBottomLeft = Vector2.zero;

    void Start()
    {
        audioSource = GetComponent<AudioSource>();
        bulletCreator = gameObject.AddComponent<CreateBullet>();
        mainCamera = Camera.main;

        // The visuals live on the first child, so the Animator and SpriteRenderer are read from it
        // and not from this object.
        spriteTransform = transform.GetChild(0); 
        if (spriteTransform == null)
        {
            Debug.LogError("Player sprite (child object) not found!");
            return;
        }

        animator = spriteTransform.GetComponent<Animator>();
        spriteRenderer = spriteTransform.GetComponent<SpriteRenderer>();
        if (spriteRenderer == null)
        {
             Debug.LogError("SpriteRenderer not found on player sprite!");
             // Returning here leaves the player where the scene placed it, since positioning needs
             // the sprite bounds.
             return; 
        }

        if (animator == null)
        {
            Debug.LogWarning("Animator not found on player sprite. Animations will not work.");
        }

        PositionPlayerAtStart();
    }

    private void PositionPlayerAtStart()
    {
        Vector3 startPosition;
        float spriteHeight = spriteRenderer.bounds.extents.y; // Sprite's half-height
        float originalZ = transform.position.z; // Store original Z position

        if (useManualSpawnOffset)
        {
            // Position based on manual offset from bottom-left of screen viewport
            // Viewport (0,0) is bottom-left. mainCamera.nearClipPlane for Z to ensure point is in front.
            Vector3 bottomLeftScreenWorld = mainCamera.ViewportToWorldPoint(new Vector3(0, 0, mainCamera.nearClipPlane));
            startPosition = new Vector3(
                bottomLeftScreenWorld.x + manualSpawnOffsetFromBottomLeft.x,
                bottomLeftScreenWorld.y + manualSpawnOffsetFromBottomLeft.y,
                mainCamera.nearClipPlane
            );
        }
        else
        {
            // Default: bottom-center (0.5, 0) viewport, then raise by sprite half-height
            startPosition = mainCamera.ViewportToWorldPoint(new Vector3(0.5f, 0f, mainCamera.nearClipPlane));
        }

        startPosition.y += spriteHeight; // Raise Y by sprite's half-height
        startPosition.z = originalZ; // Restore original Z position
        // Default branch example: if the bottom centre of the view maps to (0, -5) and the
        // half-height is 0.5, the ship ends at (0, -4.5) at its original z, with its lower edge on
        // the screen bottom.
        transform.position = startPosition;
    }

    /// <summary>
    /// Left is checked first, so holding A and D together moves left; the idle controller plays
    /// only when no key or flag is active.
    /// </summary>
    void Update()
    {
        if (Input.GetKey(KeyCode.A) || movingLeft) // Keys or UI buttons (StartMovingLeft/Right)
        {
            MoveLeft();
            ChangeAnimation(moveLeftController);
        }
        else if (Input.GetKey(KeyCode.D) || movingRight)
        {
            MoveRight();
            ChangeAnimation(moveRightController);
        }
        else
        {
            ChangeAnimation(idleController);
        }

        if (Input.GetKeyDown(KeyCode.Space))
        {
            // The shot sound plays on every Space press, even when canShoot keeps Shoot from
            // creating a bullet.
            audioSource.Play();
            Shoot();
        }
    }

    public void AllowMovement(bool state)
    {
        // One switch covers both abilities; neither can be allowed alone.
        canMove = state;
        canShoot = state;
    }

    public void StartMovingLeft()
    {
        movingLeft = true;
        movingRight = false;
    }

    public void StartMovingRight()
    {
        movingRight = true;
        movingLeft = false;
    }

    public void StopMoving()
    {
        movingLeft = false;
        movingRight = false;
    }

    public void MoveLeft()
    {
        if (canMove)
        {
            // The ship moves only while its centre is more than half its width inside the left
            // edge, so one frame's step can carry it slightly past that line before the test stops
            // it.
            float spriteHalfWidth = spriteRenderer.bounds.extents.x;
            Vector3 screenMin = mainCamera.ViewportToWorldPoint(new Vector3(0, 0, mainCamera.nearClipPlane));
          

            // Check boundaries
            if (transform.position.x > screenMin.x + spriteHalfWidth) 
            {
                transform.Translate(Vector3.left * speed * Time.deltaTime);
            }
        }
    }

    public void MoveRight()
    {
        if (canMove)
        {
            float spriteHalfWidth = spriteRenderer.bounds.extents.x;
            // Viewport x = 1 is the right edge, and only its x is used.
            Vector3 screenMax = mainCamera.ViewportToWorldPoint(new Vector3(1, 0, mainCamera.nearClipPlane));
           
            // Check boundaries
            if (transform.position.x < screenMax.x - spriteHalfWidth) 
            {
                transform.Translate(Vector3.right * speed * Time.deltaTime);
            }
        }
    }

    public void Shoot()
    {
        if (canShoot)
        {
            // Bullets start at bulletSpawnPoint, travel up and are tagged PlayerBullet, which
            // Enemy and Bullet react to.
            bulletCreator.Create(bulletSpawnPoint.position, Vector3.up, "PlayerBullet", "Prefabs/ShotPlayer");

        }
    }

    private void ChangeAnimation(RuntimeAnimatorController controller)
    {
        // Assigning only on change means the same controller is not set again every frame.
        if (animator != null && animator.runtimeAnimatorController != controller)
        {
            animator.runtimeAnimatorController = controller;
        }
    }

    // Public method to set manual spawn offset
    public void SetManualSpawnOffset(float xOffset, float yOffset)
    {
        // Only stores the offset. The ship moves when ApplySpawnPositioning runs, or when Start
        // positions it if this is called before Start.
        useManualSpawnOffset = true;
        manualSpawnOffsetFromBottomLeft = new Vector2(xOffset, yOffset);
    }

    public void SetManualSpawnOffset(Vector2 offset)
    {
        useManualSpawnOffset = true;
        manualSpawnOffsetFromBottomLeft = offset;
    }

    public void UseDefaultSpawnPosition()
    {
        useManualSpawnOffset = false;
    }

    // Call this method if you set manual offsets and need to apply them immediately 
    // e.g., after Start has already run, or if you dynamically change parameters needing a refresh.
    public void ApplySpawnPositioning()
    {
        // Camera and renderer are fetched here if missing. Before Start has set spriteTransform,
        // the renderer stays null and only the warning is logged.
        if (mainCamera == null) mainCamera = Camera.main;
        if (spriteRenderer == null && spriteTransform != null) spriteRenderer = spriteTransform.GetComponent<SpriteRenderer>();

        if (mainCamera != null && spriteRenderer != null)
        {
            PositionPlayerAtStart();
        }
        else
        {
            Debug.LogWarning("Cannot apply spawn positioning: Camera or SpriteRenderer not yet initialized.");
        }
    }
}
