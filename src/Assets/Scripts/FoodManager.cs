using UnityEngine;
using System.Collections;

/// <summary>
/// Hunger runs from 0 to maxHunger (100 = fed). A coroutine takes decreaseAmount away every
/// decreaseInterval seconds and stops at 0. With the defaults a full bar empties in 100/10 × 10 s =
/// 100 s.
/// </summary>
public class FoodManager : MonoBehaviour
{
    private float currentHunger = 100f;       // Current hunger level (100 = fully fed)
    private float maxHunger = 100f;           // Max hunger level
    public float decreaseAmount = 10f;        // Amount hunger decreases per interval
    public float decreaseInterval = 10f;      // Interval for hunger decrease (in seconds)
    private HungerBar hungerBar;
    public static FoodManager instance;
    bool isAnimalDeadCalled = false;
    public GameObject showFoodObject;
    public bool canDie = false;

    void Start()
    {
        isAnimalDeadCalled = false;
        instance = this;
        StartCoroutine(DecreaseHunger()); // Start hunger decrease coroutine
        // Subscribed here and removed in OnDestroy. Because the event is static, a destroyed
        // instance would otherwise still be called.
        FoodConector.SendFoodForBar += AddFoodForAnimal;
    }

    void Update()
    {
        // This class only ever activates showFoodObject and never hides it again.
        if (currentHunger < maxHunger/2)
        {
            showFoodObject.SetActive(true);
        }
        
        // isAnimalDeadCalled makes AnimalDead fire once. Only Start clears it.
        if (currentHunger <= 0 && canDie && !isAnimalDeadCalled)
        {
            isAnimalDeadCalled = true;
            Debug.Log("DEAD");
            MenuManager.Instance.AnimalDead();
        }
    }

    void OnDestroy()
    {
        FoodConector.SendFoodForBar -= AddFoodForAnimal;
    }

    private void AddFoodForAnimal()
    {
        // Each recognised food adds a fixed 10.
        IncreaseHungerAmount(10);
    }

    public void IncreaseHungerAmount(float amount)
    {
        Debug.Log("currentHunger:" + currentHunger);
        // The threshold is a fixed 10 below max, not the amount. At 95 the feed is refused; at 90
        // it is accepted and becomes 100.
        if (currentHunger <= maxHunger - 10)
        {
            Debug.Log("IncreaseHunger");
            BehaviorHandler.Instance.isEating = true;
            StatsManager.Instance.IncrementSuccessfulFeeds();
            AchievementManager.Instance.IncrementFeeds();
            // This is checked before adding, because after adding, hunger is above zero and the
            // stopped coroutine could no longer be detected.
            bool decreaseEnded = currentHunger <= 0; // The decrease coroutine stops at zero
            currentHunger += amount;
            currentHunger = Mathf.Clamp(currentHunger, 0, maxHunger); // Ensure it doesn't exceed max
            if (decreaseEnded) StartCoroutine(DecreaseHunger()); // Start it again
        }
        else
        {
            Debug.Log("NOFOOD");
            StatsManager.Instance.IncrementUnsuccessfulFeeds();
            BehaviorHandler.Instance.noFood = true;
        }
    }

    // Coroutine to decrease hunger over time
    public IEnumerator DecreaseHunger()
    {
        Debug.Log("currentHunger DecreaseHunger:" + currentHunger);
        // The condition is re-checked only after each wait. Reaching 0 ends the coroutine, and
        // IncreaseHungerAmount restarts it.
        while (currentHunger > 0) // Only decrease while hunger is above zero
        {
            yield return new WaitForSeconds(decreaseInterval); // Wait for the interval
            DecreaseHungerAmount(decreaseAmount); // Decrease hunger by the set amount
        }
    }

    private void DecreaseHungerAmount(float amount)
    {
        Debug.Log(currentHunger);
        currentHunger -= amount;
        currentHunger = Mathf.Clamp(currentHunger, 0, maxHunger); // Ensure it doesn't go below 0
    }

    public float GetCurrentHunger()
    {
        return currentHunger;
    }
}
