using UnityEngine;
using System.Collections;
using MoreMountains.Feedbacks;


public class NoFood : MonoBehaviour
{
    [Header("Blendshape Settings")]
    public SkinnedMeshRenderer targetMesh; // Mesh Renderer, který obsahuje blendshapes
    public MMF_Player noFood; // Přehraje "Rage" nebo "NoFood" feedback
    public int blendshapeIndex1 = 0;      // Index první blendshape
    public int blendshapeIndex2 = 1;      // Index druhé blendshape
    public float targetWeight1 = 100f;    // Cílová váha první blendshape
    public float targetWeight2 = 100f;    // Cílová váha druhé blendshape
    public float transitionDuration = 2f; // Doba trvání přechodu

    public float waitTime = 3f;           // Doba, po kterou se čeká po dosažení target weight

    private BehaviorHandler behaviorHandler; // Reference na BehaviorHandler
    

    void OnEnable()
    {
        // Získání reference na BehaviorHandler v objektu
        behaviorHandler = GetComponent<BehaviorHandler>();

        // Every enable reruns the transition from the mesh's current weights.
        StartCoroutine(AnimateBlendshapes());
    }


    private IEnumerator AnimateBlendshapes()
    {
        if (targetMesh == null)
        {
            Debug.LogError("SkinnedMeshRenderer is not assigned!");
            yield break;
        }

        float startWeight1 = targetMesh.GetBlendShapeWeight(blendshapeIndex1);
        float startWeight2 = targetMesh.GetBlendShapeWeight(blendshapeIndex2);

        float elapsedTime = 0f;

        // A transitionDuration of 0 or less skips the loop and the weights jump straight to their
        // targets.
        while (elapsedTime < transitionDuration)
        {
            elapsedTime += Time.deltaTime;
            // The last frame can push elapsedTime past the duration; the clamp keeps t at 1.
            float t = Mathf.Clamp01(elapsedTime / transitionDuration);

            // Kontrola, zda se hodnoty mění plynule
            float currentWeight1 = Mathf.Lerp(startWeight1, targetWeight1, t);
            float currentWeight2 = Mathf.Lerp(startWeight2, targetWeight2, t);

            targetMesh.SetBlendShapeWeight(blendshapeIndex1, currentWeight1);
            targetMesh.SetBlendShapeWeight(blendshapeIndex2, currentWeight2);

            yield return null;
        }

        // The feedback fires once the transition ends; noFood must be assigned.
        noFood.PlayFeedbacks(); // Přehraje požadovaný feedback (Rage nebo NoFood)


        // Ujisti se, že se dosáhne přesných cílových hodnot
        targetMesh.SetBlendShapeWeight(blendshapeIndex1, targetWeight1);
        targetMesh.SetBlendShapeWeight(blendshapeIndex2, targetWeight2);

        Debug.Log("Blendshape transition complete. Waiting for specified duration...");

        // Čekání na specifikovaný čas
        yield return new WaitForSeconds(waitTime);

        Debug.Log("Wait complete. Coroutine finished.");

        // Nastav noFood na false v BehaviorHandler po dokončení animace
        if (behaviorHandler != null)
        {
            // The flag clears only after waitTime; without a BehaviorHandler on this object, or if
            // targetMesh was missing, it is never cleared.
            behaviorHandler.noFood = false;
        }
    }


}
