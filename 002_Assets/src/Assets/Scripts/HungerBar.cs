using UnityEngine;
using UnityEngine.UI; // For Slider

public class HungerBar : MonoBehaviour
{
    private Slider hungerSlider;
    void OnEnable()
    {
        hungerSlider = GetComponent<Slider>();
        var hunger = FoodManager.instance.GetCurrentHunger();
        Debug.Log("sliderBAr"+hunger);
        hungerSlider.value = FoodManager.instance.GetCurrentHunger();
    }
    // Update is called once per frame
    void Update()
    {
        hungerSlider.value = FoodManager.instance.GetCurrentHunger();
    }
}
