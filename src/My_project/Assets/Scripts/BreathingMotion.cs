using UnityEngine;

public class BreathingMotion : MonoBehaviour
{
    [Range(0.1f, 2f)]
    [Header("Breathing Settings")]
    public float breathSpeed = 0.5f; // Speed of the breathing cycle

    [Range(0.001f, 0.1f)]
    public float breathAmplitude = 0.02f; // Intensity/Amplitude of the breathing motion

    private float initialYPosition; // Initial Y position of the character
    /// <summary>
    /// A phase in [0, π) keeps several instances from breathing in step.
    /// </summary>
    private float randomOffset; // Random offset for uniqueness
    /// <summary>
    /// Set once in Start, so later edits to breathSpeed change the smoothing rate but not the
    /// breath period.
    /// </summary>
    private float breathCycle; // Breath cycle duration (in seconds)
    private Vector3 targetPosition; // Target position based on the sine wave

    void Start()
    {
        // Store the initial Y position of the character
        initialYPosition = transform.position.y;

        // Randomize the phase of the sine wave
        randomOffset = Random.Range(0f, Mathf.PI);

        // Calculate the breath cycle based on the breath speed
        breathCycle = 1f / breathSpeed;

        // Set the initial target position
        targetPosition = transform.position;
    }

    /// <summary>
    /// One breath takes breathCycle seconds, so breathSpeed 0.5 gives a 2 s cycle. The Lerp factor
    /// of 2 * 0.5 * 0.0167 ≈ 0.017 per frame at 60 fps makes the body trail the sine, so the
    /// visible rise stays below breathAmplitude.
    /// </summary>
    void Update()
    {
        // Calculate the target Y position using a sine wave
        float sineWave = Mathf.Sin(Time.time * 2 * Mathf.PI / breathCycle + randomOffset) * breathAmplitude;
        // Only Y is replaced. X and Z keep the current position.
        Vector3 newPosition = transform.position;
        newPosition.y = initialYPosition + sineWave;

        // Smoothly transition to the new position using Lerp
        transform.position = Vector3.Lerp(transform.position, newPosition, Time.deltaTime * 2 * breathSpeed);
    }
}
