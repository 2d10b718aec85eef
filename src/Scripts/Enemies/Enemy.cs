/*
 * An enemy hit by a player bullet adds 100 points, spawns an explosion, plays a death sound at
 * half volume on a temporary object, and then removes both the bullet and itself. Anything else
 * entering its trigger is ignored here.
 */
using UnityEngine;

public class Enemy : MonoBehaviour
{
    private GameObject explosionPrefab;

    void Start()
    {
        // The prefab is loaded once here and reused on each hit. If it is null, a hit still scores
        // and destroys; only the explosion is skipped.
        explosionPrefab = Resources.Load<GameObject>("prefabs/Explosion");
    }

    void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.CompareTag("PlayerBullet"))
        {
            // SIScoreManager.instance must already be set when the first hit arrives.
            SIScoreManager.instance.AddScore(100);
            if (explosionPrefab != null)
            {
                Debug.Log("Výbuch" + explosionPrefab);
                Instantiate(explosionPrefab, transform.position, Quaternion.identity);
            }
            else
            {
                Debug.LogError("Explosion prefab not found in Resources.");
            }

            // The sound object lives apart from this enemy, so the sound outlasts the Destroy two
            // lines below.
            PlayDeathSound();
            Destroy(collision.gameObject); // Destroy the bullet
            Destroy(gameObject);          // Destroy the enemy
        }
    }

    private void PlayDeathSound()
    {
        string soundPath = "Audio/DeathSound"; // Cesta k zvukovému souboru v Resources
        AudioClip deathSound = Resources.Load<AudioClip>(soundPath);
        
        if (deathSound == null)
        {
            Debug.LogError("Death sound not found at path: " + soundPath);
            return;
        }

        // Vytvoření dočasného herního objektu pro přehrání zvuku
        GameObject soundObject = new GameObject("DeathSound");
        AudioSource audioSource = soundObject.AddComponent<AudioSource>();
        audioSource.clip = deathSound;
        audioSource.volume = 0.5f;
        audioSource.pitch = 1.0f;
        audioSource.spatialBlend = 0f;
        Debug.Log("DDDDDDDDDDDDDDDDDDDDDDDDDDDDDD");
        audioSource.Play();

        // Zničení objektu zvuku po dokončení přehrávání klipu
        Destroy(soundObject, deathSound.length);
    }
}
