using UnityEngine;
using System.Collections;

/// <summary>
/// Blinks at random intervals and constricts the pupils after each blink. It also jitters pupil
/// size every interval. Both blendshape indices default to -1 and must be set.
/// </summary>
public class EyeAndBlinkController : MonoBehaviour
{
    // Komponenty pro očí a obličej
    [Header("Eye Components")]
    public SkinnedMeshRenderer leftEyeMesh;  // Mesh Renderer pro levou oko
    public SkinnedMeshRenderer rightEyeMesh; // Mesh Renderer pro pravou oko
    public SkinnedMeshRenderer faceMesh;     // Mesh Renderer pro obličej (obsahující blink blendshape)

    // Indexy blendshapů pro blink a zúžení panenek (musíš je nastavit v Inspectoru)
    [Header("Blendshape Indices")]
    public int blinkBlendshapeIndex = -1;     // Index pro blink blendshape (musíš nastavit)
    public int pupilBlendshapeIndex = -1;     // Index pro zúžení panenek (musíš nastavit)

    // Nastavení pro frekvenci blikání
    [Header("Blink Settings")]
    [Range(0.1f, 1f)] public float blinkDuration = 0.2f;  // Doba trvání blikání
    [Range(1f, 10f)] public float minBlinkInterval = 3f; // Minimální čas mezi blikáními
    /// <summary>
    /// Intervals are in seconds. Each blink waits a random time between min and max, for example
    /// 3–8 s.
    /// </summary>
    [Range(5f, 20f)] public float maxBlinkInterval = 8f; // Maximální čas mezi blikáními

    // Nastavení pro zúžení panenek
    [Header("Pupil Constriction Settings")]
    [Range(0f, 100f)] public float maxPupilConstriction = 60f; // Maximální zúžení panenek
    [Range(0.1f, 1f)] public float pupilConstrictionSpeed = 0.5f; // Rychlost zúžení panenek
    [Range(0f, 2f)] public float pupilConstrictionDelay = 0.5f;  // Zpoždění zúžení panenek po mrknutí
    [Range(0.1f, 5f)] public float randomPupilChangeInterval = 1f; // Interval pro náhodné změny zúžení panenek
    [Range(1f, 20f)] public float randomPupilChangeMagnitude = 10f; // Rozsah náhodných změn zúžení

    // Ovlivnění z mrknutí na zúžení panenek
    [Header("Blink Influence")]
    [Range(0f, 1f)] public float blinkInfluence = 1f; // Jak moc mrknutí ovlivňuje zúžení panenek (1.0 = maximální vliv)

    // Vnitřní proměnné pro řízení mrknutí a zúžení panenek
    private float blinkTimer;
    private float pupilConstrictionTimer;  // Časovač pro zúžení panenek
    private float randomPupilChangeTimer;
    private bool isBlinking = false;
    private bool constrictionDelayed = false; // Indikátor zpoždění zúžení panenek
    private Coroutine pupilConstrictionCoroutine; // Běžící zúžení panenek, jen jedno naráz

    // Předem vypočítané hodnoty pro plynulost animace
    private float[] blinkValues;
    private float[] pupilConstrictionValues;

    void Start()
    {
        // Nastavení časů pro blikání
        SetNextBlinkTime();

        // Předvýpočet hodnot pro plynulou animaci mrknutí a zúžení panenek
        PrecomputeBlinkValues();
        PrecomputePupilConstrictionValues();
    }

    void Update()
    {
        // Zpracování mrknutí
        HandleBlinking();

        // Zpracování zúžení panenek
        HandlePupilConstriction();

        // Náhodná variabilita zúžení panenek
        HandleRandomPupilChanges();
    }

    void HandleBlinking()
    {
        // isBlinking blocks a new blink until the running one finishes.
        if (Time.time >= blinkTimer && !isBlinking)
        {
            StartCoroutine(Blink());
            SetNextBlinkTime();
        }
    }

    void SetNextBlinkTime()
    {
        blinkTimer = Time.time + Random.Range(minBlinkInterval, maxBlinkInterval);
    }

    IEnumerator Blink()
    {
        isBlinking = true;
        // Example: blinkDuration 0.2 at a 0.016 s frame gives ceil(12.5) = 13 steps, so closing
        // lasts about 13 frames.
        PrecomputeBlinkValues(); // Podle aktuální délky snímku, ne té při startu

        // Postupné zavírání očí
        for (int i = 0; i < blinkValues.Length; i++)
        {
            // blinkInfluence scales the peak: 0.5 gives a maximum weight of 50.
            faceMesh.SetBlendShapeWeight(blinkBlendshapeIndex, blinkValues[i] * blinkInfluence);
            yield return null;
        }

        // Neutralizace panenek po mrknutí
        leftEyeMesh.SetBlendShapeWeight(pupilBlendshapeIndex, 0);
        rightEyeMesh.SetBlendShapeWeight(pupilBlendshapeIndex, 0);

        // The eyes stay shut for 20% of blinkDuration, 0.04 s at the default.
        yield return new WaitForSeconds(blinkDuration * 0.2f);

        // Postupné otevírání očí
        for (int i = blinkValues.Length - 1; i >= 0; i--)
        {
            faceMesh.SetBlendShapeWeight(blinkBlendshapeIndex, blinkValues[i] * blinkInfluence);
            yield return null;
        }

        // Nastavení zpoždění pro zúžení panenek
        pupilConstrictionTimer = Time.time + pupilConstrictionDelay;
        constrictionDelayed = true;

        isBlinking = false;
    }

    void HandlePupilConstriction()
    {
        // Pokud je zpoždění pro zúžení panenek a uplynulo zpoždění, začni zúžení
        if (constrictionDelayed && Time.time >= pupilConstrictionTimer)
        {
            // Stops any previous constriction so two coroutines never write the same blendshape.
            if (pupilConstrictionCoroutine != null) StopCoroutine(pupilConstrictionCoroutine);
            pupilConstrictionCoroutine = StartCoroutine(ApplySmoothAndEasedPupilConstriction());
            constrictionDelayed = false; // Reset indikátoru po aplikaci zúžení
        }
    }

    IEnumerator ApplySmoothAndEasedPupilConstriction()
    {
        // Starts from the left eye's weight, and both eyes then get the same value.
        float initialConstriction = leftEyeMesh.GetBlendShapeWeight(pupilBlendshapeIndex);
        float targetConstriction = maxPupilConstriction;
        // Speed is the inverse of duration: 0.5 gives 2 s.
        float duration = 1f / pupilConstrictionSpeed;
        float elapsedTime = 0f;

        // Postupné zúžení panenek k cílové hodnotě
        while (elapsedTime < duration)
        {
            elapsedTime += Time.deltaTime;
            float t = elapsedTime / duration;

            // Easing curve pro plynulejší průběh (ease-in-out)
            t = t < 0.5f ? (4 * t * t * t) : (1 - Mathf.Pow(-2 * t + 2, 3) / 2);

            float currentConstriction = Mathf.Lerp(initialConstriction, targetConstriction, t);

            leftEyeMesh.SetBlendShapeWeight(pupilBlendshapeIndex, currentConstriction);
            rightEyeMesh.SetBlendShapeWeight(pupilBlendshapeIndex, currentConstriction);

            yield return null;
        }

        // Zajištění, že zúžení panenek dosáhne maxima
        leftEyeMesh.SetBlendShapeWeight(pupilBlendshapeIndex, targetConstriction);
        rightEyeMesh.SetBlendShapeWeight(pupilBlendshapeIndex, targetConstriction);
    }

    void HandleRandomPupilChanges()
    {
        if (Time.time >= randomPupilChangeTimer)
        {
            // Náhodné změny v zúžení panenek
            float randomChange = Random.Range(-randomPupilChangeMagnitude, randomPupilChangeMagnitude);
            // The same random delta goes to both eyes, but each is clamped to [0,
            // maxPupilConstriction] on its own.
            float newConstrictionLeft = Mathf.Clamp(leftEyeMesh.GetBlendShapeWeight(pupilBlendshapeIndex) + randomChange, 0f, maxPupilConstriction);
            float newConstrictionRight = Mathf.Clamp(rightEyeMesh.GetBlendShapeWeight(pupilBlendshapeIndex) + randomChange, 0f, maxPupilConstriction);

            leftEyeMesh.SetBlendShapeWeight(pupilBlendshapeIndex, newConstrictionLeft);
            rightEyeMesh.SetBlendShapeWeight(pupilBlendshapeIndex, newConstrictionRight);

            randomPupilChangeTimer = Time.time + randomPupilChangeInterval;
        }
    }

    void PrecomputeBlinkValues()
    {
        int numSteps = Mathf.Max(2, Mathf.CeilToInt(blinkDuration / Time.deltaTime)); // Aspoň začátek a konec, jinak 0/0
        blinkValues = new float[numSteps];

        // Postupný vývoj hodnot pro blink
        for (int i = 0; i < numSteps; i++)
        {
            // t runs from 0 to 1 inclusive. With 13 steps it is 0, 1/12, … 1, so both ends are hit
            // exactly.
            float t = (float)i / (numSteps - 1);
            blinkValues[i] = Mathf.Lerp(0f, 100f, t); // Upravuješ podle potřeby vaše blendshapy
        }
    }

    void PrecomputePupilConstrictionValues()
    {
        int numSteps = Mathf.Max(2, Mathf.CeilToInt(pupilConstrictionDelay / Time.deltaTime));
        pupilConstrictionValues = new float[numSteps];

        // Předem vypočítaná zúžení panenek pro plynulejší průběh
        for (int i = 0; i < numSteps; i++)
        {
            float t = (float)i / (numSteps - 1);
            pupilConstrictionValues[i] = Mathf.Lerp(0f, maxPupilConstriction, t);
        }
    }

    // Metoda pro aplikaci předem vypočítaných hodnot pro zúžení panenek
    void ApplyPrecomputedPupilConstriction()
    {
        for (int i = 0; i < pupilConstrictionValues.Length; i++)
        {
            float constriction = pupilConstrictionValues[i];
            leftEyeMesh.SetBlendShapeWeight(pupilBlendshapeIndex, constriction);
            rightEyeMesh.SetBlendShapeWeight(pupilBlendshapeIndex, constriction);
        }
    }
}
