/*
 * Every timePerPowerup seconds, starting at once, there is a 70% chance of spawning a random
 * power-up. It appears at whole-number coordinates from −19 to 18 on each axis, at the spawner's
 * depth.
 */
using UnityEngine;

public class PowerupSpawnerScript : MonoBehaviour
{
    public GameObject[] powerups = new GameObject[1];
    public float timePerPowerup = 5;
    GameObject powerUp;
    int powerUpInt;
    bool willSpawn;
    int x;
    int y;

    // Start is called before the first frame update
    void Start()
    {
        // timePerPowerup is read only here; changing it later does not change the interval.
        InvokeRepeating("Spawn", 0f, timePerPowerup);
    }
    public void Spawn()
    {
        willSpawn = Random.value > .3f;
        if (willSpawn)
        {
            x = Random.Range(-19,19);
            y = Random.Range(-19,19);
            powerUpInt = Random.Range(0, powerups.Length);
            powerUp = Instantiate(powerups[powerUpInt], new Vector3(x, y, transform.position.z), Quaternion.identity);
        }
    }
}
