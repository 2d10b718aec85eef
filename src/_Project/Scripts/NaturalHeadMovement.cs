using UnityEngine;

public class NaturalHeadMovement : MonoBehaviour
{
    // Transform pro hlavu (přiřaď v Inspectoru)
    public Transform headTransform;

    // Nastavitelné parametry pro pohyb hlavy
    public float upDownRange = 3f;       // Rozsah pohybu hlavy nahoru a dolů (kývanění)
    public float sideToSideRange = 2f;   // Rozsah pohybu hlavy do stran
    public float nodSpeed = 1f;          // Rychlost pohybu (jak rychle se hlava pohybuje do nových pozic)

    // Random pauzy mezi pohyby
    public float randomPauseMin = 1f;    // Minimální pauza v sekundách mezi pohyby
    public float randomPauseMax = 3f;    // Maximální pauza v sekundách mezi pohyby

    // Interní proměnné
    private Vector3 initialRotation;     // Počáteční rotace hlavy
    /// <summary>
    /// x carries the up/down offset and y the sideways one; z stays at the captured value.
    /// </summary>
    private Vector3 targetRotation;      // Cílová rotace pro plynulý pohyb
    /// <summary>
    /// Re-rolled per move at 80 to 120% of nodSpeed; a nodSpeed of 1 gives 0.8 to 1.2.
    /// </summary>
    private float movementSpeed;         // Interní rychlost pro aktuální pohyb
    private float nextMoveTime;          // Čas pro další pohyb

    void Start()
    {
        // Captured once; every target is an offset from this pose, so the head wanders around it
        // instead of drifting.
        initialRotation = headTransform.localEulerAngles; // Inicializuj počáteční rotaci
        SetNewHeadTarget();  // Nastav první cíl pro pohyb hlavy
    }

    /// <summary>
    /// speed * deltaTime as the Slerp t gives eased motion; a new target may be chosen before the
    /// old one is reached.
    /// </summary>
    void Update()
    {
        // Plynulý přechod k cílovému rotaci
        headTransform.localRotation = Quaternion.Slerp(headTransform.localRotation, Quaternion.Euler(targetRotation), movementSpeed * Time.deltaTime);

        // Kontrola, zda je čas na novou akci (nový cíl pro pohyb hlavy)
        if (Time.time >= nextMoveTime)
        {
            SetNewHeadTarget(); // Nastav nový cíl pro další pohyb
        }
    }

    // Funkce pro nastavení nového pohybu hlavy
    void SetNewHeadTarget()
    {
        // Náhodná rychlost pohybu hlavy
        movementSpeed = nodSpeed * Random.Range(0.8f, 1.2f); // Náhodná rychlost mezi 80% a 120% nodSpeed

        // Vygenerování náhodné cílové pozice pro horizontální a vertikální pohyb
        targetRotation = new Vector3(
            initialRotation.x + Random.Range(-upDownRange, upDownRange),    // Nahoru/Dolů
            initialRotation.y + Random.Range(-sideToSideRange, sideToSideRange), // Do strany
            initialRotation.z
        );

        // Nastavení doby, kdy se bude spouštět další pohyb
        nextMoveTime = Time.time + Random.Range(randomPauseMin, randomPauseMax);
    }
}
