using UnityEngine;
using UnityEngine.UI; // For Slider

public class HungerBar : MonoBehaviour
{
    /// <summary>
    /// The slider's range must span 0 to 100 for the value to fill the bar.
    /// </summary>
    private Slider hungerSlider;
    void OnEnable()
    {
        hungerSlider = GetComponent<Slider>();
        if (FoodManager.instance == null) return; // FoodManager has not started yet; Update sets the value
        var hunger = FoodManager.instance.GetCurrentHunger();
        Debug.Log("sliderBAr"+hunger);
        hungerSlider.value = FoodManager.instance.GetCurrentHunger();
    }
    // Update is called once per frame
    void Update()
    {
        // The slider is read every frame, so it follows hunger without any event.
        // FoodManager.instance must already be set.
        hungerSlider.value = FoodManager.instance.GetCurrentHunger();
    }
}
