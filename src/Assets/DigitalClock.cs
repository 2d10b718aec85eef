/*
 * Shows local time as hours:minutes on this object's TMP_Text, refreshed in Awake and every frame;
 * GetCurrentTime returns the time read at the last refresh.
 */
using UnityEngine;
using TMPro;
using System;

public class DigitalClock : MonoBehaviour
{
    private TMP_Text timeText; // reference na TMP komponentu
    private DateTime currentTime;

    void Awake()
    {
        timeText = GetComponent<TMP_Text>();
        UpdateClock();
    }

    void Update()
    {
        UpdateClock();
    }

    private void UpdateClock()
    {
        currentTime = DateTime.Now;
        // D2 pads each part to two digits, so 9:05 shows as 09:05.
        string formattedTime = string.Format("{0:D2}:{1:D2}", currentTime.Hour, currentTime.Minute);
        
        if (timeText != null)
        {
            timeText.text = formattedTime;
        }
    }

    // Voláním této metody získáš aktuální čas
    public DateTime GetCurrentTime()
    {
        return currentTime;
    }
}
