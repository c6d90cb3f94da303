/*
 * When created, spawns a pillar as its own child half of the time.
 */
using UnityEngine;

public class PillarSpawner : MonoBehaviour
{
    public GameObject pillar;

    void Awake()
    {
        if (Random.value > 0.5f)
        {
            Instantiate(pillar, transform);
        }   
    }
}
