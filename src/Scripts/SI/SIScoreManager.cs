using UnityEngine;

// Skóre minihry Space Invaders (singleton, jako LeaderboardsManager)
public class SIScoreManager : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake, so the last instance to wake is the one used.
    /// </summary>
    public static SIScoreManager instance;
    public float score = 0f;

    void Awake()
    {
        instance = this;
    }

    /// <summary>
    /// The int amount is added to a float total.
    /// </summary>
    public void AddScore(int amount)
    {
        score += amount;
        Debug.Log("Score: " + score);
    }
}
