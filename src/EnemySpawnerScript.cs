/*
 * Spawns one randomly chosen enemy at the spawner's position every second, starting at once.
 */
using UnityEngine;

public class EnemySpawnerScript : MonoBehaviour
{
    public GameObject[] enemies = new GameObject[2];

    void Awake()
    {
        InvokeRepeating("Spawn", 0f, 1f);   
    }

    public void Spawn()
    {
        // Random.Range with integers leaves out the upper bound, so values run from 0 to 6. Values
        // 0 to 2 pick enemies[0] (3 in 7), 3 to 4 pick enemies[1] (2 in 7), and 5 to 6 pick
        // enemies[2] (2 in 7).
        var randomInt = Random.Range(0, 7);
        switch (randomInt)
        {
            case 0:
                Instantiate(enemies[0], transform.position, Quaternion.identity);
                break;
            case 1:
                Instantiate(enemies[0], transform.position, Quaternion.identity);
                break;
            case 2:
                Instantiate(enemies[0], transform.position, Quaternion.identity);
                break;
            case 3:
                Instantiate(enemies[1], transform.position, Quaternion.identity);
                break;
            case 4:
                Instantiate(enemies[1], transform.position, Quaternion.identity);
                break;
            case 5:
                Instantiate(enemies[2], transform.position, Quaternion.identity);
                break;
            case 6:
                Instantiate(enemies[2], transform.position, Quaternion.identity);
                break;
        }
    }
}
