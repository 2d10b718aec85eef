using UnityEngine;

public class EnemyManager : MonoBehaviour
{
    public float speed = 1f;             // Movement speed
    public float dropDistance = 0.5f;    // Distance to drop when hitting a boundary
    private bool movingRight = true;     // Direction of movement
    public float shootingInterval = 2f;  // Time interval for shooting
    private float shootingTimer;         // Timer to track shooting
    private CreateBullet bulletCreator;
    private AudioSource audioSource;


    void Start()
    {
        audioSource = GetComponent<AudioSource>();
        shootingTimer = shootingInterval;  // Initialize shooting timer
        bulletCreator = gameObject.AddComponent<CreateBullet>();
    }

    void Update()
    {
        Move();

        // Handle shooting
        shootingTimer -= Time.deltaTime;
        if (shootingTimer <= 0)
        {
            ShootRandomEnemy();
            shootingTimer = shootingInterval;
        }
    }

    void Move()
    {
        float moveStep = speed * Time.deltaTime * (movingRight ? 1 : -1);
        transform.Translate(new Vector3(moveStep, 0, 0));

        // This is the full visible width of an orthographic main camera, since orthographicSize is
        // half the height. Size 5 at aspect 1.6 gives 16, so the edges below are x = ±8 around
        // world x = 0.
        float screenWidth = Camera.main.orthographicSize * Camera.main.aspect * 2;

        // Check boundaries using each enemy's position
        foreach (Transform enemy in transform)
        {
            // The first child past an edge reverses direction and drops the whole formation. The
            // break stops a second drop in the same frame.
            if (enemy.position.x >= screenWidth / 2)
            {
                movingRight = false;
                DropAllEnemies();
                break; // Only drop once when hitting the boundary
            }
            else if (enemy.position.x <= -screenWidth / 2)
            {
                movingRight = true;
                DropAllEnemies();
                break; // Only drop once when hitting the boundary
            }
        }
    }

    void DropAllEnemies()
    {
        foreach (Transform enemy in transform)
        {
            // Space.World keeps the drop straight down whatever the child's rotation.
            enemy.Translate(new Vector3(0, -dropDistance, 0), Space.World);
        }
    }

    void ShootRandomEnemy()
    {
        // With no children there is no shot and no sound. The int Random.Range excludes its upper
        // bound, so every child can be picked.
        if (transform.childCount > 0)
        {
            audioSource.Play();
            Debug.Log("SHOOT");
            // Select a random enemy among the children
            Transform shootingEnemy = transform.GetChild(Random.Range(0, transform.childCount));

            // Create the bullet using CreateBullet
            bulletCreator.Create(shootingEnemy.position, Vector3.down, "EnemyBullet", "Prefabs/ShotEnemy");
        }
    }

}
