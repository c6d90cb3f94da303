/*
 * Chaser that uses pathfinding. It asks the Seeker for a new route to the player every 0.05
 * seconds, and FixedUpdate pushes the body toward the current waypoint, moving on as each one is
 * reached. For its first two seconds it is drawn at half opacity and cannot hurt the player. After
 * that, touching the player calls PlayerDeathScript.PlayerDeath.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Pathfinding;

public class ChaserEnemyScript : MonoBehaviour
{
    Transform target;
    GameObject manager;
    public float speed;
    public float nextWaypointDistance;
    public SpriteRenderer sr1;
    public SpriteRenderer sr2;
    Path path;
    int currentWaypoint;
    bool reachedEndOfPath;
    bool CanKill;

    Seeker seeker;
    Rigidbody2D rb;

    void Awake()
    {
        seeker = GetComponent <Seeker>();
        rb = GetComponent <Rigidbody2D>();
        
        // Scans every object in the scene once; if several objects carry the same tag, the last
        // one found is kept.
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

    void Start()
    {
        InvokeRepeating("UpdatePath", 0f, .05f);
        StartCoroutine(StartKilling());
        sr1.color = new Color(sr1.color.r, sr1.color.g, sr1.color.b, .5f);
        sr2.color = new Color(sr2.color.r, sr2.color.g, sr2.color.b, .5f);
    }

    void UpdatePath()
    {
        // A new request starts only after the previous one has finished, so the 0.05 second timer
        // just checks whether the Seeker is free.
        if (seeker.IsDone())
        {
            seeker.StartPath(rb.position, target.position, OnPathComplete);
        }
        
    }

    void OnPathComplete(Path p)
    {
        // A failed search is dropped and the chaser keeps following its old path.
        if (!p.error)
        {
            path = p;
            // Each new path is followed from its first waypoint.
            currentWaypoint = 0;
        }
    }

    void FixedUpdate()
    {
        if (path == null)
        {
            return;
        }
        if (currentWaypoint >= path.vectorPath.Count)
        {
            reachedEndOfPath = true;
            return;
        }
        else
        {
            reachedEndOfPath = false;
        }
        // The direction is not normalized, so the push grows with distance to the waypoint: a
        // waypoint 2 units away with speed 10 gives a force of 20.
        Vector2 direction = ((Vector2)path.vectorPath[currentWaypoint] - rb.position);
        Vector2 force = direction * speed;
        rb.AddForce(force);

        float distance = Vector2.Distance(rb.position, path.vectorPath[currentWaypoint]);

        // The index moves on only once the body is within nextWaypointDistance, so the body aims
        // at one waypoint at a time.
        if(distance < nextWaypointDistance)
        {
            currentWaypoint++;
        }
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

    /// <summary>
    /// Grace period: two seconds after Start the chaser can kill, and both sprites become fully
    /// opaque.
    /// </summary>
    IEnumerator StartKilling()
    {
        yield return new WaitForSeconds(2);
        CanKill = true;
        sr1.color = new Color(sr1.color.r, sr1.color.g, sr1.color.b, 1f);
        sr2.color = new Color(sr2.color.r, sr2.color.g, sr2.color.b, 1f);
    }
}
