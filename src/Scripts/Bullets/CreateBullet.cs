/*
 * Spawns a projectile from a Resources prefab at a position, tags it and passes the direction to
 * its Bullet script. It makes any 3D Rigidbody kinematic with no gravity and forces a fixed scale;
 * PlayerController and EnemyManager call it.
 */
using UnityEngine;

public class CreateBullet : MonoBehaviour
{
    public GameObject Create(Vector3 position, Vector3 direction, string tag, string prefabPath)
    {
        GameObject prefab = Resources.Load<GameObject>(prefabPath);
        if (prefab == null)
        {
            Debug.LogError("Prefab not found at path: " + prefabPath);
            // A path that does not resolve gives the caller null, and both shown callers ignore
            // the return value.
            return null;
        }

        GameObject bullet = Instantiate(prefab, position, Quaternion.identity);
        // The tag replaces the prefab's own tag and decides how Bullet, Enemy and Player treat the
        // hit.
        bullet.tag = tag;

        Bullet bulletScript = bullet.GetComponent<Bullet>();
        if (bulletScript != null)
        {
            bulletScript.direction = direction;
        }

        Rigidbody rb = bullet.GetComponent<Rigidbody>();
        if (rb != null)
        {
            rb.isKinematic = true;
            rb.useGravity = false;
        }

        // Ustawienie skali obiektu
        bullet.transform.localScale = new Vector3(12f, 14f, 11f);

        return bullet;
    }
}
