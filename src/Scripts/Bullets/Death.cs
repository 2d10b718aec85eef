/*
 * Removes an object with an explosion and a 2D death sound at its position, loading both assets
 * from Resources on every call.
 */
using UnityEngine;

public class Death : MonoBehaviour
{
    public void Die()
    {
        string explosionPath = "prefabs/Explosion";
        GameObject explosionPrefab = Resources.Load<GameObject>(explosionPath);
        if (explosionPrefab == null)
        {
            Debug.LogError("Explosion prefab not found at path: " + explosionPath);
            // A missing explosion prefab returns before the sound and the Destroy, so the object
            // stays alive.
            return;
        }
        // The sound plays on its own new object, so it keeps playing after this object is
        // destroyed.
        PlayDeathSound();
        Instantiate(explosionPrefab, transform.position, Quaternion.identity);
        Destroy(gameObject);
    }

    private void PlayDeathSound()
    {
        string soundPath = "Audio/DeathSound";
        AudioClip deathSound = Resources.Load<AudioClip>(soundPath);
        
        if (deathSound == null)
        {
            Debug.LogError("Death sound not found at path: " + soundPath);
            return;
        }

        // Create a temporary game object to play the sound
        GameObject soundObject = new GameObject("DeathSound");
        AudioSource audioSource = soundObject.AddComponent<AudioSource>();
        audioSource.clip = deathSound;
        audioSource.volume = 1.0f;
        audioSource.pitch = 1.0f;
        // With spatialBlend at 0 the clip plays at the same volume wherever the camera is.
        audioSource.spatialBlend = 0f; // 2D sound
        audioSource.Play();

        // Destroy the sound object after the clip finishes
        Destroy(soundObject, deathSound.length);
    }
}
