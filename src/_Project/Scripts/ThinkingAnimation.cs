using System.Collections;
using UnityEngine;

/// <summary>
/// Class managing the thinking animation and mouth movement simulation.
/// </summary>
public class ThinkingAnimation : MonoBehaviour
{
    /// <summary>
    /// Speed of head rotation during the thinking animation.
    /// </summary>
    public float headRotationSpeed = 1.0f;

    /// <summary>
    /// Speed of eye rotation during the thinking animation.
    /// </summary>
    public float eyesRotationSpeed = 1.0f;

    /// <summary>
    /// Transform of the head.
    /// </summary>
    [Header("Head Movement Settings")]
    public Transform headTransform; // Transform hlavy

    /// <summary>
    /// Target rotation for the head during the thinking animation.
    /// </summary>
    public Vector3 headRotationTarget = Vector3.zero; // Cílová rotace pro hlavu

    /// <summary>
    /// Initial rotation of the head.
    /// </summary>
    private Vector3 initialHeadRotation; // Počáteční rotace hlavy

    /// <summary>
    /// Left eye Transform.
    /// </summary>
    [Header("Eyes Movement Settings")]
    public Transform leftEyeTransform; // Transform levého oka

    /// <summary>
    /// Right eye Transform.
    /// </summary>
    public Transform rightEyeTransform; // Transform pravého oka

    /// <summary>
    /// Target rotation for the eyes during the thinking animation.
    /// </summary>
    public Vector3 eyesTargetRotation; // Cílová rotace očí

    /// <summary>
    /// Head mesh and settings of the smirk blendshape.
    /// </summary>
    [Header("Mouth Movement Settings")]
    public SkinnedMeshRenderer headMesh; // SkinnedMeshRenderer hlavy
    public int smirkBlendshapeIndex = 2; // Index blendshape zvedajícího koutek pusy
    public float maxSmirkWeight = 50f; // Maximální váha blendshape pro smirk
    public float smirkSpeed = 1f;      // Rychlost přechodu smirk animace

    /// <summary>
    /// Flag indicating whether the character is currently thinking.
    /// </summary>
    private bool isThinking = false;

    /// <summary>
    /// Current weight of the smirk blendshape.
    /// </summary>
    private float currentSmirkWeight = 0f;

    /// <summary>
    /// Because OnDisable clears isThinking, each enable starts thinking. The head pose at this
    /// moment becomes the reset target, so a disable mid-tilt makes the tilted pose the new rest
    /// pose.
    /// </summary>
    void OnEnable()
    {
        // Inicializace počáteční pozice hlavy
        initialHeadRotation = headTransform.localRotation.eulerAngles;

        ToggleThinking();
    }

    /// <summary>
    /// Toggles the thinking state of the character.
    /// </summary>
    public void ToggleThinking()
    {
        if (isThinking)
            StartCoroutine(StopThinkingCoroutine());
        else
            StartCoroutine(StartThinkingCoroutine());
    }

    /// <summary>
    /// Coroutine to initiate the thinking state.
    /// </summary>
    IEnumerator StartThinkingCoroutine()
    {
        isThinking = true;
        // All three loops poll isThinking each frame and end once it turns false.
        StartCoroutine(HeadMovementCoroutine());
        StartCoroutine(EyesMovementCoroutine());
        StartCoroutine(MouthMovementCoroutine());
        yield return null;
    }

    /// <summary>
    /// Coroutine to initiate the stopping of the thinking state.
    /// </summary>
    IEnumerator StopThinkingCoroutine()
    {
        isThinking = false;
        // Head and eyes reset one after another, about 1 s each, then the mouth fades over about 1
        // s without being awaited: roughly 3 s in all.
        yield return StartCoroutine(HeadResetCoroutine());
        yield return StartCoroutine(EyesResetCoroutine());
        StartCoroutine(MouthResetCoroutine());
    }

    /// <summary>
    /// Coroutine to smoothly move the head to the target rotation.
    /// </summary>
    IEnumerator HeadMovementCoroutine()
    {
        while (isThinking)
        {
            // RotateTowards steps in degrees, so headRotationSpeed is degrees per second; at 1.0 a
            // 10° tilt takes 10 s.
            headTransform.localRotation = Quaternion.RotateTowards(headTransform.localRotation, Quaternion.Euler(headRotationTarget), headRotationSpeed * Time.deltaTime);
            yield return null;
        }
    }

    /// <summary>
    /// Coroutine to smoothly return the head to its original position.
    /// </summary>
    IEnumerator HeadResetCoroutine()
    {
        float elapsedTime = 0f;
        Quaternion startRotation = headTransform.localRotation;
        // The head returns to the pose captured in OnEnable, whereas the eyes return to identity.
        Quaternion targetRotation = Quaternion.Euler(initialHeadRotation);

        // elapsedTime is used directly as t, so the reset lasts about 1 s regardless of the speed
        // fields; the assignment after the loop lands it exactly.
        while (elapsedTime < 1f)
        {
            elapsedTime += Time.deltaTime;
            headTransform.localRotation = Quaternion.Slerp(startRotation, targetRotation, elapsedTime);
            yield return null;
        }

        headTransform.localRotation = targetRotation;
    }

    /// <summary>
    /// Coroutine to smoothly move the eyes to the target rotation.
    /// </summary>
    IEnumerator EyesMovementCoroutine()
    {
        while (isThinking)
        {
            leftEyeTransform.localRotation = Quaternion.RotateTowards(leftEyeTransform.localRotation, Quaternion.Euler(eyesTargetRotation), eyesRotationSpeed * Time.deltaTime);
            rightEyeTransform.localRotation = Quaternion.RotateTowards(rightEyeTransform.localRotation, Quaternion.Euler(eyesTargetRotation), eyesRotationSpeed * Time.deltaTime);
            yield return null;
        }
    }

    /// <summary>
    /// Coroutine to smoothly return the eyes to their original position.
    /// </summary>
    IEnumerator EyesResetCoroutine()
    {
        float elapsedTime = 0f;
        Quaternion startRotationLeft = leftEyeTransform.localRotation;
        Quaternion startRotationRight = rightEyeTransform.localRotation;

        while (elapsedTime < 1f)
        {
            elapsedTime += Time.deltaTime;
            leftEyeTransform.localRotation = Quaternion.Slerp(startRotationLeft, Quaternion.identity, elapsedTime);
            rightEyeTransform.localRotation = Quaternion.Slerp(startRotationRight, Quaternion.identity, elapsedTime);
            yield return null;
        }

        leftEyeTransform.localRotation = Quaternion.identity;
        rightEyeTransform.localRotation = Quaternion.identity;
    }

    /// <summary>
    /// Coroutine to simulate mouth movement with a smirk effect.
    /// </summary>
    IEnumerator MouthMovementCoroutine()
    {
        while (isThinking)
        {
            // Eases toward maxSmirkWeight: at 60 fps with smirkSpeed 1 each frame closes about
            // 1.7% of the remaining gap, so it approaches but does not settle exactly at the
            // maximum.
            currentSmirkWeight = Mathf.Lerp(currentSmirkWeight, maxSmirkWeight, Time.deltaTime * smirkSpeed);
            headMesh.SetBlendShapeWeight(smirkBlendshapeIndex, currentSmirkWeight);
            yield return null;
        }
    }

    /// <summary>
    /// Coroutine to smoothly reset the mouth to its original state.
    /// </summary>
    IEnumerator MouthResetCoroutine()
    {
        float elapsedTime = 0f;
        // Fades from whatever weight was reached, so a short think fades from a small smirk.
        float startSmirkWeight = currentSmirkWeight;

        while (elapsedTime < 1f)
        {
            elapsedTime += Time.deltaTime;
            currentSmirkWeight = Mathf.Lerp(startSmirkWeight, 0f, elapsedTime);
            headMesh.SetBlendShapeWeight(smirkBlendshapeIndex, currentSmirkWeight);
            yield return null;
        }

        headMesh.SetBlendShapeWeight(smirkBlendshapeIndex, 0f);
    }

    void OnDisable()
    {
        // Only the flag is cleared; no reset coroutine runs, so head, eyes and smirk keep their
        // current pose.
        isThinking = false;
    }
}
