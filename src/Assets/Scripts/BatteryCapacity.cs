/*
 * Shows a battery level on a child Slider and a child text label. Start finds both in the
 * children, inactive ones included. OnEnable starts a loop that runs every 5 seconds: it reads the
 * capacity and plugged-in state from MenuManager, or from ApiService when there is no MenuManager,
 * and hands them to UpdateBatteryUI. A negative capacity means there is no reading.
 */
using UnityEngine;
using UnityEngine.UI; // For Slider
using TMPro;       // For TextMeshPro

public class BatteryCapacity : MonoBehaviour
{
    private Slider batterySlider;
    private TMP_Text batteryPercentageText;

    void Start()
    {
        // Find Slider in children
        batterySlider = GetComponentInChildren<Slider>(true);
        if (batterySlider == null)
        {
            Debug.LogError("BatteryDisplay: Slider component not found in children of " + gameObject.name, this);
        }
        else
        {
             Debug.Log("BatteryDisplay: Slider found: " + batterySlider.gameObject.name, this);
        }

        // Find TextMeshPro element in children
        batteryPercentageText = GetComponentInChildren<TMP_Text>(true);
        if (batteryPercentageText == null)
        {
             Debug.LogError("BatteryDisplay: TMP_Text component for percentage not found in children of " + gameObject.name, this);
        }
        else
        {
            Debug.Log("BatteryDisplay: TMP_Text found: " + batteryPercentageText.gameObject.name, this);
        }
    }

    void OnEnable()
    {
        // Unity stops the coroutine when the object is disabled, and each enable starts a fresh
        // one.
        StartCoroutine(PeriodicUpdateRoutine());
    }

    System.Collections.IEnumerator PeriodicUpdateRoutine()
    {
        while (true)
        {
            // The wait comes before the first read, so the display keeps its old values for 5
            // seconds after enabling.
            yield return new WaitForSeconds(5f);
            // Request update from MenuManager or ApiService
            if (MenuManager.Instance != null)
            {
                 Debug.Log(string.Format("BatteryDisplay: Periodic update from MenuManager. Cap: {0}", MenuManager.Instance.lastKnownCapacity));
                 UpdateBatteryUI(MenuManager.Instance.lastKnownCapacity, MenuManager.Instance.lastKnownPluggedInState);
            }
            else if (ApiService.Instance != null) // Fallback if MenuManager is missing
            {
                 Debug.Log(string.Format("BatteryDisplay: Periodic update from ApiService. Cap: {0}", ApiService.Instance.CurrentBatteryCapacity));
                 UpdateBatteryUI(ApiService.Instance.CurrentBatteryCapacity, ApiService.Instance.IsDevicePluggedIn);
            }
        }
    }

    /// <summary>
    /// A capacity of 0 or more is shown as a percentage. A negative one sets the slider to its
    /// minimum and the text to "N/A".
    /// </summary>
    public void UpdateBatteryUI(float capacity, bool isPluggedIn)
    {
        if (batterySlider != null)
        {
            if (capacity >= 0) {
                batterySlider.value = capacity;
            } else {
                // Handle case where capacity is invalid (e.g. -1, means N/A)
                batterySlider.value = batterySlider.minValue;
            }
        }

        if (batteryPercentageText != null)
        {
            if (capacity >= 0) {
                // Assuming capacity is already a percentage (0-100)
                batteryPercentageText.text = $"{capacity:F0}%";
            } else {
                batteryPercentageText.text = "N/A";
            }
        }
    }

    void Update()
    {

    }
}
