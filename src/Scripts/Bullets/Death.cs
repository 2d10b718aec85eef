using UnityEngine;

public class Death : MonoBehaviour
{
    public void Die()
    {
        string healthEffectPath = "prefabs/Explosion";
        GameObject healthEffectPrefab = Resources.Load<GameObject>(healthEffectPath);
        if (healthEffectPrefab == null)
        {
            Debug.LogError("Explosion prefab not found at path: " + healthEffectPath);
            return;
        }
        PlayDeathSound();
        Instantiate(healthEffectPrefab, transform.position, Quaternion.identity);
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
        audioSource.spatialBlend = 0f; // 2D sound
        audioSource.Play();

        // Destroy the sound object after the clip finishes
        Destroy(soundObject, deathSound.length);
    }
}
