/*
 * Runs the level loop. Start finds the player objects and begins level 0. Each level locks the
 * controls, shows a 3-2-1-Start countdown, sets random EnemySpawner values scaled by the level
 * index, spawns a wave and unlocks the controls. Update moves on to the next level once the wave
 * is empty while the player still has lives.
 */
using UnityEngine;
using System.Collections;
using TMPro;
using UnityEngine.SceneManagement;

/// <summary>
/// Holds one level's wave settings; the constructor leaves spacingRatio at 0.
/// </summary>
public class SILevel
{
    public int rows;
    public int columns;
    public float spacingRatio;
    public float speed;
    public float dropDistance;
    public float shootingInterval;

    public SILevel(int rows, int columns, float speed, float dropDistance, float shootingInterval)
    {
        this.rows = rows;
        this.columns = columns;
        this.speed = speed;
        this.dropDistance = dropDistance;
        this.shootingInterval = shootingInterval;
    }
}

public class SIGameManager : MonoBehaviour
{
    private int currentLevelIndex = 0;
    public EnemySpawner enemySpawner;
    public TMP_Text countdownText;  
    bool levelCompleted = false;
    PlayerController playerController;
    Player player;

    void Start()
    {
        player = FindObjectOfType<Player>();
        playerController = FindObjectOfType<PlayerController>();
        StartGame();
    }

    public void StartGame()
    {
        StartCoroutine(StartLevelWithCountdown());
    }

   private void Update()
    {
        // levelCompleted stops this from firing every frame while the next countdown runs, and it
        // is cleared only after the new wave spawns. The lives check stops a death, which empties
        // the wave, from counting as a clear.
        if (enemySpawner != null && enemySpawner.AllEnemiesDestroyed() && !levelCompleted && player.lives > 0)
        {
            levelCompleted = true;
            NextLevel();
        }
    }

    IEnumerator StartLevelWithCountdown()
    {
        playerController.AllowMovement(false);

        // Waits out the whole countdown: three 1-second numbers plus 1 second of "Start!", four
        // seconds in all.
        yield return Countdown();

        SetupLevel(currentLevelIndex);

        levelCompleted = false;

        if(playerController != null)
        {
            playerController.AllowMovement(true);
        }
    }

    IEnumerator Countdown()
    {
        for (int i = 3; i > 0; i--)
        {
            countdownText.text = i.ToString();
            yield return new WaitForSeconds(1f);
        }
        countdownText.text = "Start!";
        yield return new WaitForSeconds(1f);
        countdownText.text = ""; 
    }

    void SetupLevel(int levelIndex)
    {
        // The int Range leaves out its maximum, so rows is always 1 + levelIndex and columns is 2
        // + or 3 + levelIndex; at level 2 that gives 3 rows of 4 or 5 columns.
        int randomRows = UnityEngine.Random.Range(1 + levelIndex, 2 + levelIndex);
        int randomColumns = UnityEngine.Random.Range(2 + levelIndex, 4 + levelIndex);
        float randomSpeed = UnityEngine.Random.Range(10f + levelIndex * 0.5f, 15f + levelIndex * 0.8f);
        float randomDropDistance = UnityEngine.Random.Range(1.4f + levelIndex * 0.2f, 1.5f + levelIndex * 0.5f);
        float randomShootingInterval = UnityEngine.Random.Range(1.5f - levelIndex * 0.1f, 2f - (levelIndex * 0.2f));

        // Level 0 draws between 1.5 and 2 seconds. Both bounds fall with each level, and this
        // floor keeps shots at least 0.4 seconds apart.
        if (randomShootingInterval < 0.4f) randomShootingInterval = 0.4f;

        enemySpawner.rows = randomRows;
        enemySpawner.columns = randomColumns;
        enemySpawner.speed = randomSpeed;
        enemySpawner.dropDistance = randomDropDistance;
        enemySpawner.shootingInterval = randomShootingInterval;

        enemySpawner.SpawnEnemies();

    }

    public void NextLevel() 
    {
        currentLevelIndex++;
        StartCoroutine(StartLevelWithCountdown());
    }

    public void RestartGame() 
    {
        Debug.Log("RESET");
        // Reloading the scene resets currentLevelIndex and all other runtime state.
        SceneManager.LoadScene(SceneManager.GetActiveScene().name);
    }
    public void GoBackToCat()
    {
        SceneManager.LoadScene("Main");
    }

}
