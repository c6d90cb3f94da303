/*
 * Handles the player's death once. It swaps the post-processing and shows the death menu, stops
 * shooting and movement, and one second later submits the score through ManagerScript.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.PostProcessing;

public class PlayerDeathScript : MonoBehaviour
{
    public GameObject deadMenu;
    public GameObject pp;
    public GameObject deathpp;
    private bool IsDead;
    public GameObject manager;

    private void Update() 
    {
        if (IsDead)
        {
            // Raises the death volume's weight by 1 per second (0.01 × 100 × deltaTime).
            deathpp.GetComponent<PostProcessVolume>().weight += .01f * Time.deltaTime * 100;
        }
    }

    public void PlayerDeath()
    {
        // The guard means further hits after death do nothing.
        if (!IsDead)
        {
            Invoke("GetLB", 1);
            manager.GetComponent<ManagerScript>().SendLeaderboard();
            pp.SetActive(false);
            deadMenu.SetActive(true);
            Debug.LogWarning("Player Dead");
            GetComponentInChildren<PlayerShooting>().isDead = true;
            GetComponent<playerMovement>().isDead = true;
        }
        IsDead = true;
    }

    void GetLB()
    {
        manager.GetComponent<ManagerScript>().ResetLeaderboard();
    }
}
