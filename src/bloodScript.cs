/*
 * Blood particle thrown in a random direction when it spawns. It is removed after five seconds or
 * when it touches an ArrowBox.
 */
using UnityEngine;

public class bloodScript : MonoBehaviour
{
    void Awake()
    {
        var vector = new Vector2(Random.Range(-10, 10), Random.Range(-10, 10));
        // Integer ranges give vector components from −10 to 9 and a speed from −30 to 29; a
        // negative speed reverses the vector.
        var speed = Random.Range(-30, 30);
        GetComponent <Rigidbody2D>().AddForce(vector * speed);
        Destroy(gameObject, 5);
    }
    
    private void OnCollisionEnter2D(Collision2D collision) 
    {
        if (collision.gameObject.CompareTag("ArrowBox"))
        {
            Destroy(gameObject);
        }
    }
}
