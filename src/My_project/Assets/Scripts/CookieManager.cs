using UnityEngine;
using MoreMountains.Feedbacks;
using System.Collections;

/// <summary>
/// On enable, spawns a cookie under a new CookieParent child and waits out the "cookie-in"
/// animation. It then bites through cookieTextures one by one, and after the last one destroys the
/// cookie and clears isEating.
/// </summary>
public class CookieManager : MonoBehaviour
{
    [Header("Cookie Settings")]
    public GameObject cookiePrefab; // Prefab of the cookie
    public Transform spawnPoint; // Point on the right hand (non-dominant) to spawn the cookie
    public Texture[] cookieTextures; // Sequence of cookie textures for biting animation

    [Header("Head Settings")]
    public SkinnedMeshRenderer headMesh; // Head mesh renderer for mouth blendshapes
    public int mouthBlendshapeIndex = 0; // Index of the mouth animation blendshape
    public float maxMouthWeight = 100f; // Max intensity of the mouth blendshape
    public float openMouthSpeed = 5f; // Speed of opening the mouth
    public float closeMouthSpeed = 10f; // Speed of closing the mouth

    public float biteWaitTime = 0.1f; // Delay before mouth opens again

    private GameObject currentCookie; // Reference to the current cookie instance
    private Animator cookieAnimator; // Animator for cookie bite animations
    private MeshRenderer[] cookieRenderers; // Renderers of all cookie parts
    private int biteIndex = 0; // Index to track the current cookie texture

    public MMF_Player cookie;

    private BehaviorHandler behaviorHandler; // Reference to the BehaviorHandler script
    public EatingExpression eatingExpression;

    void OnEnable()
    {
        // Find the BehaviorHandler script
        behaviorHandler = GetComponent<BehaviorHandler>();
        if (behaviorHandler == null)
        {
            Debug.LogError("BehaviorHandler not found on this GameObject.");
        }

        // Automatically spawn cookie when enabled
        SpawnCookie();
    }

    void OnDisable()
    {
        // A cookie is not eaten on while disabled (e.g. while thinking); OnEnable spawns a new one
        StopAllCoroutines();
        DestroyCookie();
    }

    // Destroys the cookie with its parent and the material copies that renderer.material made
    private void DestroyCookie()
    {
        // Unity's bool check is false for a cookie destroyed in an earlier frame, so a later call
        // does nothing.
        if (!currentCookie) return;
        foreach (var renderer in cookieRenderers)
            if (renderer) Destroy(renderer.material);
        Destroy(currentCookie.transform.parent.gameObject);
    }

    public void SpawnCookie()
    {
        if (cookiePrefab && spawnPoint)
        {
            Vector3 cookiePosition = spawnPoint.position + new Vector3(0, 0.02f, 0);
            GameObject cookieParent = new GameObject("CookieParent");
            cookieParent.transform.position = cookiePosition;
            cookieParent.transform.rotation = spawnPoint.rotation;

            currentCookie = Instantiate(cookiePrefab, Vector3.zero, Quaternion.identity, cookieParent.transform);

            // Setting .parent keeps the world pose set above. From then on the cookie follows this
            // object, not spawnPoint.
            cookieParent.transform.parent = transform;

            // Get animator and renderers
            cookieAnimator = currentCookie.GetComponent<Animator>();
            cookieRenderers = currentCookie.GetComponentsInChildren<MeshRenderer>();

            // Reset bite index
            biteIndex = 0;
            // Shows texture 0 before the first bite.
            UpdateCookieTexture();

            // Start biting after the initial animation finishes
            if (cookieAnimator)
            {
                // Biting starts only when the cookie has an Animator.
                StartCoroutine(StartBiteAfterAnimation("cookie-in"));
            }
        }
        else
        {
            Debug.LogError("Cookie prefab or spawn point is not set!");
        }
    }

    private IEnumerator StartBiteAfterAnimation(string animationName)
    {
        // Wait for the initial animation to finish
        if (cookieAnimator)
        {
            // If the state is not yet "cookie-in" on the first check, the loop ends at once and
            // biting begins.
            while (cookieAnimator.GetCurrentAnimatorStateInfo(0).IsName(animationName) &&
                   cookieAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime < 1f)
            {
                yield return null;
            }
        }

        BiteCookie();
    }

    public void BiteCookie()
    {
        // N textures give N - 1 bites: with 4, biteIndex goes 0 → 3. With 0 or 1 texture the
        // cookie is destroyed at once.
        if (biteIndex < cookieTextures.Length - 1)
        {
            // Start the bite sequence
            StartCoroutine(HandleBite());
        }
        else
        {
            Debug.Log("Cookie is fully eaten!");
            DestroyCookie(); // Destroy cookie after fully eaten
            if (behaviorHandler != null)
            {
                behaviorHandler.isEating = false;
            }
        }
    }

    private IEnumerator HandleBite()
    {

        yield return new WaitForSeconds(biteWaitTime);

        // Trigger cookie bite animation
        if (cookieAnimator) cookieAnimator.SetTrigger("bite");

        // Animate head mesh (mouth blendshape)
        if (headMesh)
            yield return StartCoroutine(AnimateBlendshape(mouthBlendshapeIndex, 0f, maxMouthWeight, openMouthSpeed));

        // eatingExpression and cookie must be assigned, since both are used without a null check.
        eatingExpression.TriggerBlink();

        cookie.PlayFeedbacks();

        // Update cookie texture
        if (biteIndex < cookieTextures.Length - 1)
        {
            biteIndex++;
            UpdateCookieTexture();
        }

        // Close mouth blendshape
        if (headMesh)
            yield return StartCoroutine(AnimateBlendshape(mouthBlendshapeIndex, maxMouthWeight, 0f, closeMouthSpeed));

        // Check if the cookie is fully eaten
        if (biteIndex < cookieTextures.Length - 1)
        {
            // Each bite starts a fresh HandleBite coroutine, and this one then ends.
            BiteCookie();
        }
        else
        {
            Debug.Log("Cookie is fully eaten!");
            DestroyCookie(); // Destroy cookie after fully eaten
            if (behaviorHandler != null)
            {
                behaviorHandler.isEating = false;
            }
        }
    }

    private void UpdateCookieTexture()
    {
        if (cookieRenderers != null && biteIndex < cookieTextures.Length)
        {
            foreach (var renderer in cookieRenderers)
            {
                if (renderer)
                {
                    // Reading .material makes a per-renderer copy. DestroyCookie destroys those
                    // copies.
                    renderer.material.mainTexture = cookieTextures[biteIndex];
                }
            }
        }
        else
        {
            Debug.LogError("Cookie renderers or textures are not properly set!");
        }
    }

    /// <summary>
    /// Callers pass openMouthSpeed and closeMouthSpeed as the duration, so with the defaults the
    /// mouth opens over 5 s and closes over 10 s.
    /// </summary>
    private IEnumerator AnimateBlendshape(int blendshapeIndex, float startWeight, float endWeight, float duration)
    {
        if (headMesh == null || blendshapeIndex < 0 || blendshapeIndex >= headMesh.sharedMesh.blendShapeCount)
        {
            Debug.LogError("Invalid blendshape index or head mesh!");
            yield break;
        }

        float elapsedTime = 0f;
        // A duration of 0 or less skips the loop, and the end weight is set at once.
        while (elapsedTime < duration)
        {
            elapsedTime += Time.deltaTime;
            // t passes 1 on the last frame. Mathf.Lerp clamps it, so the weight never overshoots.
            float t = elapsedTime / duration;
            float currentWeight = Mathf.Lerp(startWeight, endWeight, t);
            headMesh.SetBlendShapeWeight(blendshapeIndex, currentWeight);
            yield return null;
        }

        headMesh.SetBlendShapeWeight(blendshapeIndex, endWeight);
    }
}
