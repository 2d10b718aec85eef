/*
 * On Start, two coroutines run side by side. One turns both eye transforms from their current
 * local rotation to the target angles over squintSpeed seconds, and the other ramps the mouth
 * blendshape to targetMouthWeight over mouthTransitionSpeed seconds. Both then hold their end
 * values. TriggerBlink, which CookieManager calls after each bite, drives the blink blendshape 0 →
 * 100 → 0 over blinkDuration. Start runs once per component, so re-enabling the component does not
 * replay the squint or the mouth ramp.
 */
using System.Collections;
using UnityEngine;

public class EatingExpression : MonoBehaviour
{
    [Header("Eye Squint Settings")]
    public Transform leftEye;
    public Transform rightEye;
    /// <summary>
    /// Used as a duration in seconds, so a larger value gives a slower squint.
    /// </summary>
    public float squintSpeed = 1f;
    /// <summary>
    /// x becomes the Euler X angle and y the Euler Z angle; the Y angle is always 0.
    /// </summary>
    public Vector2 leftEyeTargetRotation;
    public Vector2 rightEyeTargetRotation;

    [Header("Mouth Blendshape Settings")]
    public SkinnedMeshRenderer headMesh;
    public int mouthBlendshapeIndex = 0;
    public float targetMouthWeight = 100f;
    /// <summary>
    /// Also a duration in seconds.
    /// </summary>
    public float mouthTransitionSpeed = 1f;

    [Header("Blink Settings")]
    public int blinkBlendshapeIndex = 1;
    public float blinkDuration = 0.1f;
    /// <summary>
    /// Calls that arrive while a blink runs are dropped rather than queued.
    /// </summary>
    private bool isBlinking = false;

    void Start()
    {
        StartCoroutine(SquintEyes());
        StartCoroutine(AdjustMouthBlendshape());
    }

    public void TriggerBlink()
    {
        if (!isBlinking)
        {
            StartCoroutine(Blink());
        }
    }

    private IEnumerator SquintEyes()
    {
        if (!leftEye || !rightEye)
        {
            Debug.LogError("Eye transforms are not assigned!");
            yield break;
        }

        Quaternion leftEyeStartRotation = leftEye.localRotation;
        Quaternion leftEyeTarget = Quaternion.Euler(leftEyeTargetRotation.x, 0, leftEyeTargetRotation.y);

        Quaternion rightEyeStartRotation = rightEye.localRotation;
        Quaternion rightEyeTarget = Quaternion.Euler(rightEyeTargetRotation.x, 0, rightEyeTargetRotation.y);

        float elapsedTime = 0f;

        // If squintSpeed is 0 or less the loop is skipped and the eyes jump straight to the
        // targets. The last pass may give t above 1, which Quaternion.Lerp clamps.
        while (elapsedTime < squintSpeed)
        {
            elapsedTime += Time.deltaTime;
            float t = elapsedTime / squintSpeed;

            leftEye.localRotation = Quaternion.Lerp(leftEyeStartRotation, leftEyeTarget, t);
            rightEye.localRotation = Quaternion.Lerp(rightEyeStartRotation, rightEyeTarget, t);

            yield return null;
        }

        leftEye.localRotation = leftEyeTarget;
        rightEye.localRotation = rightEyeTarget;
    }

    private IEnumerator AdjustMouthBlendshape()
    {
        if (!headMesh || mouthBlendshapeIndex < 0 || mouthBlendshapeIndex >= headMesh.sharedMesh.blendShapeCount)
        {
            Debug.LogError("Invalid head mesh or blendshape index for mouth!");
            yield break;
        }

        // The start weight is read once, so the ramp is linear from it to the target.
        float currentWeight = headMesh.GetBlendShapeWeight(mouthBlendshapeIndex);
        float elapsedTime = 0f;

        while (elapsedTime < mouthTransitionSpeed)
        {
            elapsedTime += Time.deltaTime;
            float t = elapsedTime / mouthTransitionSpeed;
            float newWeight = Mathf.Lerp(currentWeight, targetMouthWeight, t);
            headMesh.SetBlendShapeWeight(mouthBlendshapeIndex, newWeight);
            yield return null;
        }

        headMesh.SetBlendShapeWeight(mouthBlendshapeIndex, targetMouthWeight);
    }

    private IEnumerator Blink()
    {
        if (!headMesh || blinkBlendshapeIndex < 0 || blinkBlendshapeIndex >= headMesh.sharedMesh.blendShapeCount)
        {
            Debug.LogError("Invalid head mesh or blendshape index for blinking!");
            yield break;
        }

        isBlinking = true;

        // Example: blinkDuration 0.1 gives 0.05 s to close and 0.05 s to open.
        float halfBlinkDuration = blinkDuration / 2;

        // Blink close
        for (float t = 0; t < halfBlinkDuration; t += Time.deltaTime)
        {
            float weight = Mathf.Lerp(0f, 100f, t / halfBlinkDuration);
            headMesh.SetBlendShapeWeight(blinkBlendshapeIndex, weight);
            yield return null;
        }
        // Each loop stops just short of its end value, so the weight is snapped here and after the
        // opening loop.
        headMesh.SetBlendShapeWeight(blinkBlendshapeIndex, 100f);

        // Blink open
        for (float t = 0; t < halfBlinkDuration; t += Time.deltaTime)
        {
            float weight = Mathf.Lerp(100f, 0f, t / halfBlinkDuration);
            headMesh.SetBlendShapeWeight(blinkBlendshapeIndex, weight);
            yield return null;
        }
        headMesh.SetBlendShapeWeight(blinkBlendshapeIndex, 0f);

        isBlinking = false;
    }
}
