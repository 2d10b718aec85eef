/*
 * Tracks the player's lives: each enemy bullet entering the trigger costs one life and is
 * destroyed, and the label is refreshed. At zero lives the death panel opens, the remaining
 * enemies are cleared through EnemySpawner, and the player object is removed.
 */
using UnityEngine;
using TMPro;

public class Player : MonoBehaviour
{
    public int lives = 3; 
    public TMP_Text livesText;
    EnemySpawner enemySpawner;

    void Start()
    {
        // The spawner is looked up once here; PlayerDead relies on it having been found.
        enemySpawner = FindAnyObjectByType<EnemySpawner>();
        UpdateLivesText();
    }

    void OnTriggerEnter2D(Collider2D collision)
    {
        Debug.Log("Collision detected with: " + collision.gameObject.name);

        if (collision.CompareTag("EnemyBullet"))
        {
            lives--;
            Debug.Log("Player hit! Lives remaining: " + lives);

            Destroy(collision.gameObject); // Destroy the enemy bullet

            UpdateLivesText();

            // Lives is checked with <= 0, so a hit arriving after lives already reached zero would
            // still take this path.
            if (lives <= 0)
            {
                PlayerDead();  
            }
        }
    }

    void PlayerDead()
    {
        MenuManager.Instance.ShowPanelByName("PlayerDeadPanel");
        enemySpawner.DestroyAllEnemies();
        Debug.Log("Player has died!");

        Destroy(gameObject);
        
    }

    void UpdateLivesText()
    {
        if (livesText != null)
        {
            livesText.text = "Lives: " + lives;
        }
        
    }


}
