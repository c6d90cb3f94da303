/*
 * Enemy health. Each TakeDamage call removes one point, and Update calls Death once hp is zero or
 * below. Death awards points through ManagerScript, shakes the camera, sprays 30 blood particles
 * and removes the enemy.
 */
using UnityEngine;

public class enemyDeathScript : MonoBehaviour
{
    public GameObject blood;
    public int hp;
    GameObject manager;
    public int pointsAtDeath = 1;

    void Start()
    {
        GameObject[] gos = FindObjectsOfType<GameObject>();
        foreach (GameObject go in gos) 
        { 
            if (go.CompareTag("Manager"))
            {
                manager = go;
            }
        }
    }

    // Update is called once per frame
    void Update()
    {
        // hp is checked every frame rather than inside TakeDamage. Destroy takes effect at the end
        // of the frame, so Death runs only once.
        if (hp <= 0)
        {
            Death();
        }        
    }

    public void TakeDamage()
    {
        hp -= 1;
    }

    public void Death()
    {
        manager.GetComponent<ManagerScript>().AddScore(pointsAtDeath);
        // Needs a CameraShaker on the main camera or one of its parents.
        Camera.main.GetComponentInParent<CameraShake.CameraShaker>().ShakePresets.ShortShake2D(.08f, .1f, 25f,5);
        for (int i = 0; i < 30; i++)
        {
            Instantiate(blood, transform.position, Quaternion.identity);
        }
        Destroy(gameObject);
    }
}
