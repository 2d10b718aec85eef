using UnityEngine;

public class EyeMovement : MonoBehaviour
{
    // Odkazy na očí (ujisti se, že jsou aktivní a přiřazené v Inspectoru)
    public Transform leftEyeTransform;  // Odkaz na Transform levé oko
    public Transform rightEyeTransform; // Odkaz na Transform pravé oko

    // Parametry pro pohyby očí
    [Header("Movement Ranges")]
    [Range(1f, 15f)] public float saccadeRangeHorizontal = 5f;  // Horizontální rozsah saccades
    [Range(1f, 15f)] public float saccadeRangeVertical = 5f;    // Vertikální rozsah saccades
    [Range(0.5f, 10f)] public float slowMovementRangeHorizontal = 2f; // Horizontální rozsah pomalého pohybu
    [Range(0.5f, 10f)] public float slowMovementRangeVertical = 2f;   // Vertikální rozsah pomalého pohybu

    [Header("Movement Speeds")]
    [Range(1f, 30f)] public float saccadeSpeed = 15f;           // Rychlost rychlého pohybu (saccades)
    [Range(0.1f, 10f)] public float slowMovementSpeed = 2f;     // Rychlost pomalého pohybu

    [Header("Pause Times")]
    [Range(0.1f, 2f)] public float minPauseTime = 0.5f;         // Minimální čas mezi pohyby
    [Range(0.5f, 5f)] public float maxPauseTime = 2f;           // Maximální čas mezi pohyby

    [Header("Movement Probabilities")]
    [Range(0f, 1f)] public float saccadeProbability = 0.6f;     // Pravděpodobnost rychlého pohybu (saccade)
    [Range(0f, 1f)] public float slowMovementProbability = 0.2f; // Pravděpodobnost pomalého pohybu

    private Vector3 targetEyeRotation; // Cílová rotace
    private float nextMoveTime;        // Čas, kdy se má provést další pohyb
    private bool isSaccade;            // Flag, zda jde o "saccade" pohyb

    void Start()
    {
        // Inicializační pohyb
        SetNewEyeTarget();
    }

    void Update()
    {
        // Plynulý pohyb podle typu pohybu
        float currentSpeed = isSaccade ? saccadeSpeed : slowMovementSpeed;
        // Slerp with speed * deltaTime as t eases toward the target with no fixed duration; at 60
        // fps a saccadeSpeed of 15 closes a quarter of the remaining gap per frame. Both eyes
        // share one target.
        leftEyeTransform.localRotation = Quaternion.Slerp(leftEyeTransform.localRotation, Quaternion.Euler(targetEyeRotation), currentSpeed * Time.deltaTime);
        rightEyeTransform.localRotation = Quaternion.Slerp(rightEyeTransform.localRotation, Quaternion.Euler(targetEyeRotation), currentSpeed * Time.deltaTime);

        // Kontrola, zda je čas na další pohyb
        if (Time.time >= nextMoveTime)
        {
            SetNewEyeTarget();
        }
    }

    // Funkce pro nastavení nové cílové rotace pro oči
    void SetNewEyeTarget()
    {
        float randValue = Random.value;

        // Probability bands: with 0.6 and 0.2, values below 0.6 give a saccade, 0.6 to 0.8 a slow
        // move, and the remaining 20% a return to centre. If the two sum to 1 or more, the centre
        // branch never runs.
        if (randValue < saccadeProbability)
        {
            // Rychlý pohyb (saccades)
            isSaccade = true;
        }
        else if (randValue < (saccadeProbability + slowMovementProbability))
        {
            // Pomalý pohyb
            isSaccade = false;
        }
        else
        {
            // Pauza (nehýbou se oči)
            targetEyeRotation = Vector3.zero;
            // isSaccade keeps its previous value here, so the return to centre uses the last
            // move's speed.
            SetNextMoveTime();
            return;
        }

        // Pokud jde o saccade, použij rychlý pohyb, jinak pomalý
        float rangeHorizontal = isSaccade ? saccadeRangeHorizontal : slowMovementRangeHorizontal;
        float rangeVertical = isSaccade ? saccadeRangeVertical : slowMovementRangeVertical;

        // Vygenerování náhodné horizontální a vertikální rotace
        targetEyeRotation = new Vector3(Random.Range(-rangeVertical, rangeVertical), 0, Random.Range(-rangeHorizontal, rangeHorizontal));

        SetNextMoveTime();
    }

    // Funkce pro nastavení času další akce (pohyb nebo pauza)
    void SetNextMoveTime()
    {
        nextMoveTime = Time.time + Random.Range(minPauseTime, maxPauseTime);
    }
}
