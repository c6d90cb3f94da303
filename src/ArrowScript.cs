/*
 * Projectile pushed once along its local up axis when it spawns and removed after five seconds.
 * Hitting an Enemy takes one hit point from it, and hitting a Blood particle removes the particle.
 */
using UnityEngine;

public class ArrowScript : MonoBehaviour
{
    public float damage;
    public float startForce = 8000f;
    
    void Awake()
    {
        GetComponent <Rigidbody2D>().AddForce(transform.up * startForce);
        Destroy(gameObject, 5);
    }
    
    private void OnCollisionEnter2D(Collision2D collision) 
    {
        if (collision.gameObject.CompareTag("Enemy"))
        {
            collision.gameObject.GetComponent<enemyDeathScript>().TakeDamage();
        }
        if (collision.gameObject.CompareTag("Blood"))
        {
            Destroy(collision.gameObject);
        }
    }
}
