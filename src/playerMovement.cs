/*
 * Top-down player movement and arrow pickups. Raw input is read each frame and applied as a
 * velocity in FixedUpdate, and touching an ArrowBox adds ten arrows and removes the box.
 */
using UnityEngine;

public class playerMovement : MonoBehaviour
{
    public float runSpeed = 20f;
    Rigidbody2D body;
    public bool isDead;
    float horizontal;
    float vertical;

    // Start is called before the first frame update
    void Start()
    {
        body = GetComponent<Rigidbody2D>();
    }
    
    // Update is called once per frame
    void Update()
    {
        horizontal = Input.GetAxisRaw("Horizontal");
        vertical = Input.GetAxisRaw("Vertical");
    }
    
    private void FixedUpdate()
    {
        if(!isDead)
        {
            // Normalizing keeps diagonal speed equal to runSpeed; with no input the vector is zero
            // and the player stops at once.
            body.velocity = new Vector2(horizontal,vertical).normalized * runSpeed;
        }
    }
    
    private void OnCollisionEnter2D(Collision2D collision)
    {
        if (collision.gameObject.CompareTag("ArrowBox"))
        {
            // The 10 is added to the offset count directly, so the count shown on screen also goes
            // up by 10.
            GetComponentInChildren<PlayerShooting>().arrows += 10;
            Destroy(collision.gameObject);
        }
    }
    
}
