using System.Collections;
using UnityEngine;

/// <summary>
/// On enable the character falls asleep: eyes close, then the head sways and the mouth moves.
/// ToggleSleep wakes it again.
/// </summary>
public class SleepingAnimation : MonoBehaviour
{
    // Parametry pro pohyb hlavy
    [Header("Head Movement Settings")]
    public Transform headTransform; // Transform hlavy
    public Vector3 headRotationAmplitude = new Vector3(5f, 2f, 3f); // Amplituda pohybu pro každý osa (x - nahoru/dolů padání, y - k rameni, z - strana padání)
    public float headMovementSpeed = 1f; // Rychlost pohybu hlavy
    private Vector3 initialHeadRotation; // Počáteční pozice hlavy
    private Vector3 currentHeadRotation; // Aktuální rotace hlavy

    // Parametry pro blendshape mrknutí
    [Header("Blink Blendshape Settings")]
    public SkinnedMeshRenderer headMesh; // SkinnedMeshRenderer obličeje
    public int blinkBlendshapeIndex = 1; // Index blendshape pro zavření očí
    public float blinkTransitionSpeed = 0.5f; // Rychlost blendshape animace mrknutí
    public float maxBlinkWeight = 100f; // Maximální váha blendshape pro mrknutí
    private bool isSleeping = false; // Flag indikující, zda se aktuálně spí
    private float blinkWeight = 0f; // Aktuální váha blendshape pro mrknutí

    // Parametry pro blendshape pohybu úst
    [Header("Mouth Movement Settings")]
    public int mouthBlendshapeIndex = 2; // Index blendshape pro pohyb úst
    public float maxMouthWeight = 30f; // Maximální váha blendshape pro pohyb úst
    public float mouthMovementSpeed = 1f; // Rychlost pohybu úst
    private float mouthWeight = 0f; // Aktuální váha blendshape pro pohyb úst
        
    /// <summary>
    /// headTransform must be assigned. Its rest pose is captured on every enable, before any sway
    /// changes it.
    /// </summary>
    void OnEnable()
    {
        // Inicializace počáteční pozice hlavy
        initialHeadRotation = headTransform.localRotation.eulerAngles;

        // OnDisable clears isSleeping, so every enable starts sleeping.
        ToggleSleep();
    }

    /// <summary>
    /// Toggles the sleeping state of the character.
    /// </summary>
    public void ToggleSleep()
    {
        if (isSleeping)
            StartCoroutine(WakeUpCoroutine());
        else
            StartCoroutine(SleepCoroutine());
    }

    /// <summary>
    /// Coroutine to initiate the sleeping state.
    /// </summary>
    IEnumerator SleepCoroutine()
    {
        isSleeping = true;
        // Head and mouth motion begin only after the eyes are fully closed.
        yield return StartCoroutine(CloseEyesCoroutine());
        StartCoroutine(HeadMovementCoroutine());
        StartCoroutine(MouthMovementCoroutine());
    }

    /// <summary>
    /// Coroutine to initiate the wake-up state.
    /// </summary>
    IEnumerator WakeUpCoroutine()
    {
        // Cleared first, so the head and mouth loops exit on their next frame.
        isSleeping = false;
        yield return StartCoroutine(OpenEyesCoroutine());
        yield return StartCoroutine(HeadResetCoroutine());
        StopMouthMovement();
    }

    /// <summary>
    /// Coroutine to close the eyes by transitioning the blink blendshape weight.
    /// </summary>
    IEnumerator CloseEyesCoroutine()
    {
        float elapsedTime = 0f;

        // blinkTransitionSpeed is a duration in seconds, not a rate: 0.5 means a half-second
        // close.
        while (elapsedTime < blinkTransitionSpeed)
        {
            elapsedTime += Time.deltaTime;
            blinkWeight = Mathf.Lerp(0f, maxBlinkWeight, elapsedTime / blinkTransitionSpeed);
            headMesh.SetBlendShapeWeight(blinkBlendshapeIndex, blinkWeight);
            yield return null;
        }
        // Snaps to the exact end weight, since the last frame's ratio rarely lands on 1.
        blinkWeight = maxBlinkWeight;
        headMesh.SetBlendShapeWeight(blinkBlendshapeIndex, blinkWeight);
    }

    /// <summary>
    /// Coroutine to open the eyes by transitioning the blink blendshape weight.
    /// </summary>
    IEnumerator OpenEyesCoroutine()
    {
        float elapsedTime = 0f;

        while (elapsedTime < blinkTransitionSpeed)
        {
            elapsedTime += Time.deltaTime;
            blinkWeight = Mathf.Lerp(maxBlinkWeight, 0f, elapsedTime / blinkTransitionSpeed);
            headMesh.SetBlendShapeWeight(blinkBlendshapeIndex, blinkWeight);
            yield return null;
        }
        blinkWeight = 0f;
        headMesh.SetBlendShapeWeight(blinkBlendshapeIndex, blinkWeight);
    }

    /// <summary>
    /// Coroutine to move the head in a sleeping motion.
    /// </summary>
    IEnumerator HeadMovementCoroutine()
    {
        float time = 0f;
        // time stays 0 during this blend, so the head eases from its current angle to (0, 0,
        // amplitude.z), for example (0, 0, 3). That matches the first sway frame.
        Vector3 startRotation = headTransform.localRotation.eulerAngles;
        float transitionDuration = 0.5f; // Duration of the initial smooth start
        float elapsedTime = 0f;

        // Smooth start
        while (elapsedTime < transitionDuration)
        {
            elapsedTime += Time.deltaTime;
            float lerpFactor = elapsedTime / transitionDuration;
            Vector3 smoothStartRotation = Vector3.Lerp(startRotation, 
                new Vector3(
                    Mathf.Sin(time) * headRotationAmplitude.x,
                    Mathf.Sin(time * 0.5f) * headRotationAmplitude.y,
                    Mathf.Cos(time * 0.7f) * headRotationAmplitude.z),
                lerpFactor);
            headTransform.localRotation = Quaternion.Euler(smoothStartRotation);
            yield return null;
        }

        // Continue with the original movement
        while (isSleeping)
        {
            time += Time.deltaTime * headMovementSpeed;

            // Angles are absolute, not offsets from initialHeadRotation. The three axes use
            // frequencies 1, 0.5 and 0.7, so x repeats every 2π ≈ 6.3 s at speed 1.
            currentHeadRotation.x = Mathf.Sin(time) * headRotationAmplitude.x;
            currentHeadRotation.y = Mathf.Sin(time * 0.5f) * headRotationAmplitude.y;
            currentHeadRotation.z = Mathf.Cos(time * 0.7f) * headRotationAmplitude.z;
            headTransform.localRotation = Quaternion.Euler(currentHeadRotation);
            yield return null;
        }
    }

    /// <summary>
    /// Coroutine to reset the head to its initial position with a smooth ease-out transition.
    /// </summary>
    IEnumerator HeadResetCoroutine()
    {
        float elapsedTime = 0f;
        Quaternion startRotation = headTransform.localRotation;

        while (elapsedTime < blinkTransitionSpeed)
        {
            elapsedTime += Time.deltaTime;
            // The head reset reuses the blink transition time as its duration.
            headTransform.localRotation = Quaternion.Slerp(startRotation, Quaternion.Euler(initialHeadRotation), elapsedTime / blinkTransitionSpeed);
            yield return null;
        }

        // Ensure the head returns exactly to the initial rotation
        headTransform.localRotation = Quaternion.Euler(initialHeadRotation);
    }

    /// <summary>
    /// Coroutine to simulate mouth movement with a smooth transition.
    /// </summary>
    IEnumerator MouthMovementCoroutine()
    {
        float currentMouthWeight = 0f;
        float time = 0f;

        while (isSleeping)
        {
            time += Time.deltaTime * mouthMovementSpeed;

            // Maps sin from [-1, 1] to [0, maxMouthWeight], for example 0–30.
            float targetMouthWeight = (Mathf.Sin(time) + 1) / 2 * maxMouthWeight;

            // Chases the target by a fraction each frame: at 60 fps and speed 1 that is about
            // 0.083 of the remaining gap.
            currentMouthWeight = Mathf.Lerp(currentMouthWeight, targetMouthWeight, Time.deltaTime * mouthMovementSpeed * 5f);
            headMesh.SetBlendShapeWeight(mouthBlendshapeIndex, currentMouthWeight);
            yield return null;
        }
    }

    /// <summary>
    /// Stops the mouth movement and resets the blendshape weight.
    /// </summary>
    void StopMouthMovement()
    {
        mouthWeight = 0f;
        headMesh.SetBlendShapeWeight(mouthBlendshapeIndex, mouthWeight);
    }

    void OnDisable()
    {
        // Blendshapes and head rotation keep their last values until the next enable.
        StopAllCoroutines();
        isSleeping = false;
    }

}
