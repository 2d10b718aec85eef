using System;
using UnityEngine; // Obsahuje PlayerPrefs

// --- Achievement Data Structure ---
// Stores individual achievement progress and saving/loading logic.
[Serializable]
public struct AchievementData
{
    public string name;
    public int currentProgress;
    public int targetProgress;

    // Template settings that determine how the target increases
    public int initialTarget;
    public int targetIncrement;

    // Internal fields for saving/loading
    private string _playerPrefsKeyCurrent;
    private string _playerPrefsKeyTarget;

    // Initializes the achievement and loads progress from PlayerPrefs
    public void Initialize(string baseKey, string achievementName, int defaultInitialTarget, int defaultTargetIncrement)
    {
        // Set passed parameters
        name = achievementName;
        initialTarget = defaultInitialTarget;
        targetIncrement = defaultTargetIncrement;

        // Generate unique keys for this achievement based on the base key
        _playerPrefsKeyCurrent = baseKey + "_Current";
        _playerPrefsKeyTarget = baseKey + "_Target";

        // Default values: progress 0, target = initialTarget
        currentProgress = PlayerPrefs.GetInt(_playerPrefsKeyCurrent, 0);
        // A stored target wins over initialTarget, so targets already raised by claims survive a
        // restart; initialTarget only seeds the first run.
        targetProgress = PlayerPrefs.GetInt(_playerPrefsKeyTarget, initialTarget);
    }

    // Increments achievement progress
    public void IncrementProgress()
    {
        // Progress is capped at the target, so extra increments after reaching it are dropped.
        if (currentProgress < targetProgress)
        {
            currentProgress++;
        }
    }

    // Checks if the achievement has reached its target
    public bool IsTargetReached()
    {
        return currentProgress >= targetProgress;
    }

    // Processes the reward claim
    public void ProcessRewardClaim()
    {
        Debug.Log("Achievement '" + name + "': Odměna vyzvednuta! Resetuji a navyšuji cíl.");
        currentProgress = 0;
        // Each claim raises the bar: with initialTarget 10 and targetIncrement 5 the targets run
        // 10, 15, 20. Nothing is stored until SaveProgress.
        targetProgress += targetIncrement;
    }

    // Saves progress and target to PlayerPrefs
    public void SaveProgress()
    {
        // The keys are only set in Initialize, so call it first.
        PlayerPrefs.SetInt(_playerPrefsKeyCurrent, currentProgress);
        PlayerPrefs.SetInt(_playerPrefsKeyTarget, targetProgress);
    }

    // Gets the text to display for this achievement in the UI
    public string GetDisplayText()
    {
        return string.Format("{0}/{1}", currentProgress, targetProgress);
    }
}
