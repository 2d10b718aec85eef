/*
 * A single shared instance decides which character animation scripts run. Each frame it watches
 * five public bool flags and, when one changes, starts a coroutine for that flag. Awake saves the
 * head and eye rotations as defaults, and ResetToDefaultState blends the rig back to them over
 * resetDuration. Turning eating, no-food, sleeping or thinking on first switches idle off (its
 * scripts are disabled and the rig is reset), then enables that behavior's script. Turning one off
 * disables its script, resets the rig and turns idle back on. Other scripts can end a behavior by
 * clearing its flag, as CookieManager does with isEating once the cookie is eaten.
 */
using UnityEngine;
using System.Collections;

public class BehaviorHandler : MonoBehaviour
{
    /// <summary>
    /// Set in Awake by the first instance; any later instance destroys its own GameObject instead.
    /// </summary>
    public static BehaviorHandler Instance { get; private set; }

    // Scripts to be toggled
    public NaturalHeadMovement headMovementScript;
    public EyeMovement eyeMovementScript;
    public BreathingMotion breathingScript;
    public EyeAndBlinkController blinkController;

    // Behavior toggles
    [Header("Idle Toggle")]
    public bool isIdle;

    [Header("Eating Toggle")]
    public bool isEating;

    [Header("NoFood Toggle")]
    public bool noFood;

    [Header("Sleeping Toggle")]
    public bool isSleeping;

    [Header("Thinking Toggle")]
    public bool isThinking;

    [Header("Reset Settings")]
    [Range(0.1f, 1f)]
    public float resetDuration = 0.2f;

    /// <summary>
    /// Captured once in Awake. If a transform is missing the value stays Vector3.zero, but
    /// ResetToDefaultState skips missing transforms anyway.
    /// </summary>
    private Vector3 headDefaultRotation;
    private Vector3 leftEyeDefaultRotation;
    private Vector3 rightEyeDefaultRotation;
    private float faceBlinkDefaultWeight;

    // Reference to other behavior scripts
    public CookieManager cookieManagerScript;
    public NoFood noFoodScript;
    public EatingExpression eatingExpressionScript;
    public SleepingAnimation sleepingAnimationScript;
    public ThinkingAnimation thinkingAnimationScript;

    // State tracking
    private bool previousIdleState;
    /// <summary>
    /// The previous* fields hold the flag values Update has already acted on. A flag that differs
    /// from its previous value counts as a toggle.
    /// </summary>
    private bool previousEatingState;
    private bool previousNoFoodState;
    private bool previousSleepingState;
    private bool previousThinkingState;

    private void Awake()
    {
        // A second instance removes its whole GameObject and returns, so it never overwrites
        // Instance or the saved defaults.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;

        // Save default states
        if (headMovementScript != null && headMovementScript.headTransform != null)
            headDefaultRotation = headMovementScript.headTransform.localEulerAngles;

        if (eyeMovementScript != null)
        {
            if (eyeMovementScript.leftEyeTransform != null)
                leftEyeDefaultRotation = eyeMovementScript.leftEyeTransform.localEulerAngles;
            if (eyeMovementScript.rightEyeTransform != null)
                rightEyeDefaultRotation = eyeMovementScript.rightEyeTransform.localEulerAngles;
        }

        // Only the blink blendshape's weight is read here. The reset later clears every blendshape
        // on this mesh.
        if (blinkController != null && blinkController.faceMesh != null)
            faceBlinkDefaultWeight = blinkController.faceMesh.GetBlendShapeWeight(blinkController.blinkBlendshapeIndex);

        // Initialize previous states
        previousIdleState = isIdle;
        // The previous values start equal to the inspector flags, so the first Update starts no
        // coroutine for flags that begin true.
        previousEatingState = isEating;
        previousNoFoodState = noFood;
        previousSleepingState = isSleeping;
        previousThinkingState = isThinking;
    }

    /// <summary>
    /// Each changed flag starts its own coroutine in the same frame. A coroutine already running
    /// keeps going when its flag flips back, so quick toggles run both branches side by side.
    /// </summary>
    private void Update()
    {
        // Monitor state changes
        if (isIdle != previousIdleState)
        {
            previousIdleState = isIdle;
            StartCoroutine(IdleCoroutine(isIdle));
        }

        if (isEating != previousEatingState)
        {
            previousEatingState = isEating;
            StartCoroutine(EatingCoroutine(isEating));
        }

        if (noFood != previousNoFoodState)
        {
            previousNoFoodState = noFood;
            StartCoroutine(NoFoodCoroutine(noFood));
        }

        if (isSleeping != previousSleepingState)
        {
            previousSleepingState = isSleeping;
            StartCoroutine(SleepingCoroutine(isSleeping));
        }

        if (isThinking != previousThinkingState)
        {
            previousThinkingState = isThinking;
            StartCoroutine(ThinkingCoroutine(isThinking));
        }
    }

    /// <summary>
    /// When enabling, the reset comes first so the idle scripts start from the default pose. When
    /// disabling, the scripts are stopped first so they do not fight the reset blend.
    /// </summary>
    private IEnumerator IdleCoroutine(bool enable)
    {
        if (enable)
        {
            yield return StartCoroutine(ResetToDefaultState());

            if (headMovementScript != null) headMovementScript.enabled = true;
            if (eyeMovementScript != null) eyeMovementScript.enabled = true;
            if (breathingScript != null) breathingScript.enabled = true;
            if (blinkController != null) blinkController.enabled = true;
        }
        else
        {
            if (headMovementScript != null) headMovementScript.enabled = false;
            if (eyeMovementScript != null) eyeMovementScript.enabled = false;
            if (breathingScript != null) breathingScript.enabled = false;
            if (blinkController != null) blinkController.enabled = false;

            yield return StartCoroutine(ResetToDefaultState());
        }
    }

    private IEnumerator EatingCoroutine(bool enable)
    {
        if (enable)
        {
            // The flag and its previous value are written together so Update sees no change and
            // starts no second IdleCoroutine. The idle switch-off is run here and awaited instead.
            isIdle = false;
            previousIdleState = false;
            yield return StartCoroutine(IdleCoroutine(isIdle));

            if (cookieManagerScript != null) cookieManagerScript.enabled = true;
            if (eatingExpressionScript != null) eatingExpressionScript.enabled = true;
        }
        else
        {
            if (cookieManagerScript != null) cookieManagerScript.enabled = false;
            if (eatingExpressionScript != null) eatingExpressionScript.enabled = false;

            // IdleCoroutine(true) resets again before enabling the idle scripts. With
            // resetDuration 0.2 the idle scripts come back about 0.4 s after the flag is cleared.
            yield return StartCoroutine(ResetToDefaultState());

            isIdle = true;
            previousIdleState = true;
            yield return StartCoroutine(IdleCoroutine(isIdle));
        }
    }

    /// <summary>
    /// Same order as eating, but with the single no-food script.
    /// </summary>
    private IEnumerator NoFoodCoroutine(bool enable)
    {
        if (enable)
        {
            isIdle = false;
            previousIdleState = false;
            yield return StartCoroutine(IdleCoroutine(isIdle));

            if (noFoodScript != null) noFoodScript.enabled = true;
        }
        else
        {
            if (noFoodScript != null) noFoodScript.enabled = false;

            yield return StartCoroutine(ResetToDefaultState());

            isIdle = true;
            previousIdleState = true;
            yield return StartCoroutine(IdleCoroutine(isIdle));
        }
    }

    private IEnumerator SleepingCoroutine(bool enable)
    {
        if (enable)
        {
            isIdle = false;
            previousIdleState = false;
            yield return StartCoroutine(IdleCoroutine(isIdle));

            // Sleeping starts about resetDuration + 0.5 s after the flag is set, which is 0.7 s at
            // the default 0.2.
            yield return new WaitForSeconds(0.5f);

            if (sleepingAnimationScript != null)
            {
                sleepingAnimationScript.enabled = true;
            }
        }
        else
        {
            if (sleepingAnimationScript != null)
            {
                sleepingAnimationScript.enabled = false;
            }

            yield return StartCoroutine(ResetToDefaultState());

            isIdle = true;
            previousIdleState = true;
            yield return StartCoroutine(IdleCoroutine(isIdle));
        }
    }

    /// <summary>
    /// Eating and sleeping are cleared along with idle; noFood is left as it is.
    /// </summary>
    private IEnumerator ThinkingCoroutine(bool enable)
    {
        if (enable)
        {
            isIdle = false;
            previousIdleState = false;
            isEating = false;
            previousEatingState = false;
            isSleeping = false;
            previousSleepingState = false;

            // Their previous states are cleared too, so Update won't switch these off: do it here
            if (cookieManagerScript != null) cookieManagerScript.enabled = false;
            if (eatingExpressionScript != null) eatingExpressionScript.enabled = false;
            if (sleepingAnimationScript != null) sleepingAnimationScript.enabled = false;

            yield return StartCoroutine(IdleCoroutine(isIdle));

            if (isThinking && thinkingAnimationScript != null) // Still thinking after the reset (a failed upload may have ended it)
            {
                thinkingAnimationScript.enabled = true;
            }
        }
        else
        {
            if (thinkingAnimationScript != null)
            {
                thinkingAnimationScript.enabled = false;
            }

            yield return StartCoroutine(ResetToDefaultState());

            isIdle = true;
            previousIdleState = true;
            yield return StartCoroutine(IdleCoroutine(isIdle));
        }
    }

    /// <summary>
    /// The start pose is taken once, then each frame slerps from it toward the defaults with t =
    /// elapsed / resetDuration. t stays below 1 inside the loop, so the lines after it snap
    /// everything to the exact end pose. The coroutine is public, so other code can await it.
    /// </summary>
    public IEnumerator ResetToDefaultState()
    {
        float elapsed = 0f;

        Vector3 headInitialRotation = (headMovementScript != null && headMovementScript.headTransform != null)
            ? headMovementScript.headTransform.localEulerAngles
            : headDefaultRotation;

        Vector3 leftEyeInitialRotation = (eyeMovementScript != null && eyeMovementScript.leftEyeTransform != null)
            ? eyeMovementScript.leftEyeTransform.localEulerAngles
            : leftEyeDefaultRotation;

        Vector3 rightEyeInitialRotation = (eyeMovementScript != null && eyeMovementScript.rightEyeTransform != null)
            ? eyeMovementScript.rightEyeTransform.localEulerAngles
            : rightEyeDefaultRotation;

        SkinnedMeshRenderer headMesh = blinkController != null ? blinkController.faceMesh : null;
        // Zero when there is no face mesh, which skips both blendshape loops.
        int blendShapeCount = (headMesh != null) ? headMesh.sharedMesh.blendShapeCount : 0;

        Vector3 sleepingHeadInitialRotation = (sleepingAnimationScript != null && sleepingAnimationScript.headTransform != null)
            ? sleepingAnimationScript.headTransform.localEulerAngles
            : Vector3.zero;

        while (elapsed < resetDuration)
        {
            // Example: resetDuration 0.2 and elapsed 0.05 give t 0.25. The first pass uses t 0,
            // because elapsed only grows after the pose is applied.
            float t = elapsed / resetDuration;

            if (headMovementScript != null && headMovementScript.headTransform != null)
                headMovementScript.headTransform.localRotation = Quaternion.Slerp(
                    Quaternion.Euler(headInitialRotation),
                    Quaternion.Euler(headDefaultRotation),
                    t
                );

            if (eyeMovementScript != null)
            {
                if (eyeMovementScript.leftEyeTransform != null)
                    eyeMovementScript.leftEyeTransform.localRotation = Quaternion.Slerp(
                        Quaternion.Euler(leftEyeInitialRotation),
                        Quaternion.Euler(leftEyeDefaultRotation),
                        t
                    );

                if (eyeMovementScript.rightEyeTransform != null)
                    eyeMovementScript.rightEyeTransform.localRotation = Quaternion.Slerp(
                        Quaternion.Euler(rightEyeInitialRotation),
                        Quaternion.Euler(rightEyeDefaultRotation),
                        t
                    );
            }

            if (headMesh != null)
            {
                // This covers every blendshape on the face mesh, not only the blink one, so mouth
                // and expression weights set by other scripts go to 0 too.
                for (int i = 0; i < blendShapeCount; i++)
                {
                    float currentWeight = headMesh.GetBlendShapeWeight(i);
                    // Each frame lerps from the already lowered weight, so the fall compounds. For
                    // example, 100 at t 0.25 becomes 75, then at t 0.5 it becomes 37.5.
                    headMesh.SetBlendShapeWeight(i, Mathf.Lerp(currentWeight, 0f, t));
                }
            }

            // The sleeping head goes to zero rotation, not to a saved default, and it gets no
            // final snap after the loop.
            if (sleepingAnimationScript != null && sleepingAnimationScript.headTransform != null)
            {
                sleepingAnimationScript.headTransform.localRotation = Quaternion.Slerp(
                    Quaternion.Euler(sleepingHeadInitialRotation),
                    Quaternion.Euler(Vector3.zero),
                    t
                );
            }

            elapsed += Time.deltaTime;
            yield return null;
        }

        // Snaps to the exact defaults, since the last loop pass used a t below 1.
        if (headMovementScript != null && headMovementScript.headTransform != null)
            headMovementScript.headTransform.localRotation = Quaternion.Euler(headDefaultRotation);

        if (eyeMovementScript != null)
        {
            if (eyeMovementScript.leftEyeTransform != null)
                eyeMovementScript.leftEyeTransform.localRotation = Quaternion.Euler(leftEyeDefaultRotation);

            if (eyeMovementScript.rightEyeTransform != null)
                eyeMovementScript.rightEyeTransform.localRotation = Quaternion.Euler(rightEyeDefaultRotation);
        }

        // Uses the blendshape count read before the loop.
        if (blinkController != null && blinkController.faceMesh != null)
        {
            for (int i = 0; i < blendShapeCount; i++)
            {
                blinkController.faceMesh.SetBlendShapeWeight(i, 0f);
            }
        }
    }

    /// <summary>
    /// Only the flags are cleared; the next Update starts the off coroutine of each flag that was
    /// true. Each non-idle off branch ends by setting isIdle back to true, so idle ends up on
    /// whenever another behavior was active.
    /// </summary>
    public void DisableAllStates()
    {
        isIdle = false;
        isEating = false;
        noFood = false;
        isSleeping = false;
        isThinking = false;
    }
}
