/*
 * Simpler chaser without pathfinding: each frame it adds a force straight toward the player. Like
 * the pathfinding version, it is half transparent and harmless for two seconds, then kills the
 * player on contact.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ChaserEnemyScriptAlt : MonoBehaviour
{
    public float speed;
    private Transform target;
    GameObject manager;
    Rigidbody2D rb;
    public SpriteRenderer sr1;
    public SpriteRenderer sr2;
    bool CanKill;
    
    // Start is called before the first frame update
    void Start()
    {
        sr1.color = new Color(sr1.color.r, sr1.color.g, sr1.color.b, .5f);
        sr2.color = new Color(sr2.color.r, sr2.color.g, sr2.color.b, .5f);
        StartCoroutine(StartKilling());
        rb = GetComponent <Rigidbody2D>();
        // The player and manager are found here in Start, and Update uses rb and target from then
        // on.
        GameObject[] gos = FindObjectsOfType<GameObject>();
        foreach (GameObject go in gos) 
        { 
            if (go.CompareTag("Player"))
            {
                target = go.transform;
            }
            if (go.CompareTag("Manager"))
            {
                manager = go;
            }
        }
    }

    // Update is called once per frame
    void Update()
    {
        // Normalizing the offset makes the push the same at any distance, and scaling by
        // Time.deltaTime keeps it steady across frame rates.
        rb.AddForce((target.transform.position - transform.position).normalized * speed * Time.deltaTime);
    }
    private void OnCollisionEnter2D(Collision2D collision)
    {
        if (collision.gameObject.CompareTag("Player"))
        {
            if (CanKill)
            {
                collision.gameObject.GetComponent<PlayerDeathScript>().PlayerDeath();
            }
        }
    }
    IEnumerator StartKilling()
    {
        yield return new WaitForSeconds(2);
        CanKill = true;
        sr1.color = new Color(sr1.color.r, sr1.color.g, sr1.color.b, 1f);
        sr2.color = new Color(sr2.color.r, sr2.color.g, sr2.color.b, 1f);
    }
}
