/*
 * Keeps a top-five score table in PlayerPrefs and a name picker for the game-over screen. Start
 * loads and draws the table, then hides both texts. GameOver captures the current score from
 * SIScoreManager, shows the texts and turns on A/D cycling through predefinedNames. SubmitScore
 * stores the chosen name with that captured score, re-sorts, trims to five, saves and redraws.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// One leaderboard row, which is also the unit saved under the PlayerName and PlayerScore keys.
/// </summary>
public class LeaderboardEntry
{
    public string playerName;
    public int score;

    public LeaderboardEntry(string name, int score)
    {
        this.playerName = name;
        this.score = score;
    }
}

public class LeaderboardsManager : MonoBehaviour
{
    public TMP_Text selectedNameText;  
    public TMP_Text leaderboardText;   

    /// <summary>
    /// Caps both the list length and the PlayerPrefs slots that are read, 0 to 4.
    /// </summary>
    private const int maxEntries = 5;  
    List<LeaderboardEntry> leaderboard;
    
    public string[] predefinedNames = { "Player1", "Player2", "Player3", "Player4", "Player5", "Player6", "Player7", "Player8", "Player9", "Player10" };
    private int currentNameIndex = 0;
    private bool canSelectName = false;

    private int playerScore;

    public static LeaderboardsManager instance;

    void Start()
    {
        // Static handle for other scripts; if several instances exist, the last Start to run wins.
        instance = this; 

        LoadLeaderboard();
        DisplayLeaderboard();

        if (leaderboardText != null) leaderboardText.gameObject.SetActive(false);     
        if (selectedNameText != null) selectedNameText.gameObject.SetActive(false);
        
        UpdateSelectedNameText();
    }

    void Update()
    {
        if (canSelectName)
        {
            if (Input.GetKeyDown(KeyCode.A))
            {
                SelectPreviousName();
            }
            else if (Input.GetKeyDown(KeyCode.D))
            {
                SelectNextName();
            }
        }
    }

    public void GameOver()
    {
        // Each call flips the flag: the first call turns on A/D cycling and a second call turns it
        // off, while the texts are shown either way.
        if (!canSelectName)
        {
            canSelectName = true;
        }
        else
        {
            canSelectName = false;
        }
        
        // The score is cut to an int and kept here, so SubmitScore uses this value and not the
        // score at submit time.
        playerScore = (int)SIScoreManager.instance.score;
        if (selectedNameText != null) selectedNameText.gameObject.SetActive(true);

        if (leaderboardText != null) leaderboardText.gameObject.SetActive(true);

        UpdateSelectedNameText();

        
    }

    public void SubmitScore()
    {
        // With no names there is nothing to submit, so the call does nothing.
        if (predefinedNames.Length > 0)
        {
            string selectedName = predefinedNames[currentNameIndex];
            AddScore(selectedName, playerScore);
            canSelectName = false; 
            
            if (selectedNameText != null) selectedNameText.gameObject.SetActive(false);
        }
    }

    public void SelectNextName()
    {
        currentNameIndex++;
        // Wraps around: with the ten default names, index 9 advances to 0.
        if (currentNameIndex >= predefinedNames.Length)
            currentNameIndex = 0;
        
        UpdateSelectedNameText();
    }

    public void SelectPreviousName()
    {
        currentNameIndex--;
        
        // Index 0 wraps back to Length - 1, which is 9 for the defaults.
        if (currentNameIndex < 0)
            currentNameIndex = predefinedNames.Length - 1;
        
        UpdateSelectedNameText();
    }

    private void UpdateSelectedNameText()
    {
        if (selectedNameText != null && predefinedNames.Length > 0)
        {
            selectedNameText.text = "< " + predefinedNames[currentNameIndex] + " >";
        }
    }

    // Method to add score and update leaderboard
    public void AddScore(string playerName, int score)
    {
        LeaderboardEntry newEntry = new LeaderboardEntry(playerName, score);
        leaderboard.Add(newEntry);
        
        leaderboard.Sort((a, b) => b.score.CompareTo(a.score)); // Sort in descending order of score

        // The list holds at most five before the add, so one removal is enough; after sorting,
        // index 5 holds the lowest score, which drops out.
        if (leaderboard.Count > maxEntries)
        {
            leaderboard.RemoveAt(maxEntries);
        }

        SaveLeaderboard();
        DisplayLeaderboard();
    }

    // Method to load the leaderboard from PlayerPrefs
    private void LoadLeaderboard()
    {
        leaderboard = new List<LeaderboardEntry>();

        // Reads slots 0 to 4. An empty name marks an unused slot and is skipped, so fewer than
        // five entries can load.
        for (int i = 0; i < maxEntries; i++)
        {
            string name = PlayerPrefs.GetString("PlayerName" + i, "");
            int score = PlayerPrefs.GetInt("PlayerScore" + i, 0);

            if (!string.IsNullOrEmpty(name))
            {
                leaderboard.Add(new LeaderboardEntry(name, score));
            }
        }
    }

    // Method to save the leaderboard to PlayerPrefs
    private void SaveLeaderboard()
    {
        // Writes slot i for each entry in rank order. The list only grows up to five, so every
        // slot written earlier is overwritten.
        for (int i = 0; i < leaderboard.Count; i++)
        {
            PlayerPrefs.SetString("PlayerName" + i, leaderboard[i].playerName);
            PlayerPrefs.SetInt("PlayerScore" + i, leaderboard[i].score);
        }
        
        PlayerPrefs.Save(); 
    }

    // Method to display the leaderboard
    public void DisplayLeaderboard()
    {
        leaderboardText.text = ""; // Clear leaderboard display
        // Rebuilds the text as one "name: score" line per entry, in rank order.
        foreach (var entry in leaderboard)
        {
            leaderboardText.text += $"{entry.playerName}: {entry.score}\n";
        }

    }
}
