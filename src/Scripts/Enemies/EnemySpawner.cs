using UnityEngine;

public class EnemySpawner : MonoBehaviour
{
    public GameObject enemyPrefab;
    public GameObject enemyManagerPrefab;
    public int rows;
    public int columns;
    public float spacingRatio;
    public float speed; // Přidaná proměnná pro rychlost
    public float dropDistance; // Přidaná proměnná pro vzdálenost poklesu
    public float shootingInterval; // Přidaná proměnná pro interval střílení
    
    private GameObject enemyManager;

    [Header("Manual Spawn Position")]
    [Tooltip("If true, uses the manual offset from the top-left corner for the first enemy's position.")]
    public bool useManualSpawnOffset = false;
    [Tooltip("Offset from the top-left corner of the screen for the top-leftmost enemy. X is right, Y is down.")]
    public Vector2 manualSpawnOffsetFromTopLeft = Vector2.zero;

    /// <summary>
    /// Builds a rows × columns grid under a fresh EnemyManager, then copies speed, dropDistance and
    /// shootingInterval onto it. enemyManagerPrefab must carry an EnemyManager component.
    /// </summary>
    public void SpawnEnemies()
    {
        // Destroy existing EnemyManager if it exists
        if (enemyManager != null)
        {
            // The old manager's enemies are its children, so they go with it.
            Destroy(enemyManager);
        }

        // Create a new EnemyManager as a child of the spawner
        enemyManager = Instantiate(enemyManagerPrefab, transform);
        Debug.Log("SPAWN");
        // Expects an orthographic main camera. Widths below are in world units.
        Camera mainCamera = Camera.main;

        // Get the world width, height, and spacing based on camera settings
        float screenWidth = mainCamera.orthographicSize * 2f * mainCamera.aspect;
        
        // Example: orthographicSize 5 and aspect 16/9 give a width of about 17.78. With
        // spacingRatio 0.1, enemies sit 1.78 apart on both axes.
        float actualSpacingX = screenWidth * spacingRatio;
        float actualSpacingY = screenWidth * spacingRatio; // Using X for Y spacing

        float startX;
        float startY;

        if (useManualSpawnOffset)
        {
            // Viewport (0, 1) is the top-left corner. The offset's Y points down, so it is
            // subtracted.
            Vector3 topLeftScreenWorld = mainCamera.ViewportToWorldPoint(new Vector3(0f, 1f, mainCamera.nearClipPlane));
            
            startX = topLeftScreenWorld.x + manualSpawnOffsetFromTopLeft.x;
            startY = topLeftScreenWorld.y - manualSpawnOffsetFromTopLeft.y;

            Debug.Log($"Manual spawn: TopLeftWorld=({topLeftScreenWorld.x:F2}, {topLeftScreenWorld.y:F2}), Offset=({manualSpawnOffsetFromTopLeft.x:F2}, {manualSpawnOffsetFromTopLeft.y:F2}) => Start=({startX:F2}, {startY:F2})");
        }
        else
        {
            // Ignores the camera position, so this assumes the camera is centred on the origin.
            // Example: width 17.78 and spacing 1.78 give startX -8.0 and startY 3.22.
            startX = -screenWidth / 2f + actualSpacingX / 2f;
            startY = (mainCamera.orthographicSize) - actualSpacingY;
             Debug.Log($"Automatic spawn: ScreenWidth={screenWidth:F2}, ActualSpacing={actualSpacingX:F2} => Start=({startX:F2}, {startY:F2})");
        }

        for (int row = 0; row < rows; row++)
        {
            for (int col = 0; col < columns; col++)
            {
                Vector3 enemyPosition = new Vector3(startX + col * actualSpacingX, startY - row * actualSpacingY, 0f);

                // A 180° turn about Z makes the enemies face down the screen.
                Quaternion rotation = Quaternion.Euler(0, 0, 180);
                // Instantiate the enemy and set it as a child of the EnemyManager
                GameObject enemy = Instantiate(enemyPrefab, enemyPosition, rotation);
                // true keeps the computed world position instead of reinterpreting it relative to
                // the manager.
                enemy.transform.SetParent(enemyManager.transform, true); // Set the enemy's parent to the EnemyManager and keep world position
            }
        }
    // Nastavení hodnot pro EnemyManager
        EnemyManager enemyManagerScript = enemyManager.GetComponent<EnemyManager>();
        enemyManagerScript.speed = speed;
        enemyManagerScript.dropDistance = dropDistance;
        enemyManagerScript.shootingInterval = shootingInterval;
    }
    /// <summary>
    /// Stays false until the first spawn creates a manager, so a level can't count as cleared
    /// beforehand.
    /// </summary>
    public bool AllEnemiesDestroyed()
    {
        return enemyManager != null && enemyManager.transform.childCount == 0;
    }

    public void DestroyAllEnemies()
    {
        // Only the children are removed and the manager is kept, so AllEnemiesDestroyed becomes
        // true afterwards.
        if (enemyManager != null)
        {
            // Destroy all children of the EnemyManager
            Transform[] enemies = new Transform[enemyManager.transform.childCount];
            for (int i = 0; i < enemyManager.transform.childCount; i++)
            {
                enemies[i] = enemyManager.transform.GetChild(i);
            }

            foreach (Transform enemy in enemies)
            {
                Destroy(enemy.gameObject);
            }

            Debug.Log("All enemies destroyed");
        }
    }
}
