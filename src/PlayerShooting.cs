/*
 * On left click or Space, fires an arrow from the shoot point while the player is alive and has
 * arrows left, and plays a sound for each shot. Every frame it also updates the arrow count on
 * screen.
 */
using UnityEngine;
using TMPro;


public class PlayerShooting : MonoBehaviour
{
    public GameObject[] weapons = new GameObject[1];
    public GameObject arrow;
    public GameObject shootpoint;
    public GameObject soundSpawner;
    public int arrows = 30;
    public TMP_Text arrowT;
    public bool isDead;
    [SerializeField] private float arrowForce;
    /// <summary>
    /// Random offset kept inside arrows. The real count is arrows minus seed, so arrows &gt; seed
    /// means at least one arrow is left.
    /// </summary>
    private int seed;
    void Start()
    {
        seed = Random.Range(2000, 200000);
        arrows += seed;
        // Sets arrows to 40 + seed, so the count shown on screen starts at 40.
        SetStartingArrows();
    }

    // Update is called once per frame
    void Update()
    {
        if (Input.GetMouseButtonDown(0) || Input.GetKeyDown(KeyCode.Space))
        {
            if (!isDead && arrows > seed)
            {
                Shoot(0);
                arrows -= 1;
                GameObject sound = Instantiate(soundSpawner, transform);
                sound.GetComponent<SoundPlayerScript>().PlaySound(0);
            }
        }
        arrowT.text = (arrows - seed).ToString();
    }
    void SetStartingArrows()
    {
        arrows = 40 + seed;
    }
    void Shoot(int weapon)
    {
        Instantiate(arrow, shootpoint.transform.position, shootpoint.transform.rotation);
    }
}
