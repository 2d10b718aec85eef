/*
 * Moves a tagged projectile along a fixed direction each frame and removes it after its lifetime.
 * On a trigger contact, a player bullet and an enemy bullet destroy each other.
 */
using UnityEngine;

public class Bullet : MonoBehaviour
{
    public float speed = 300f;
    public float lifetime = 10f;
    public Vector3 direction = Vector3.up;

    void Start()
    {
        Destroy(gameObject, lifetime);
    }

    void Update()
    {
        transform.Translate((direction * speed) * Time.deltaTime);
    }

    void OnTriggerEnter2D(Collider2D collision)
    {
        // Enemy bullets pass through anything whose name contains "Enemy", so the shooters do not
        // use them up; this early return also skips the log line.
        if (CompareTag("EnemyBullet") && collision.gameObject.name.Contains("Enemy")) return;

        Debug.Log("Collision detected with: " + collision.gameObject.name);

        if ((CompareTag("PlayerBullet") && collision.CompareTag("EnemyBullet")) ||
            (CompareTag("EnemyBullet") && collision.CompareTag("PlayerBullet")))
        {
            Destroy(collision.gameObject);
            Destroy(gameObject);
        }
    }
}
