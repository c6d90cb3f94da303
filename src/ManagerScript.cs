/*
 * Keeps the run's score, shows it on screen, and passes the final score to the PlayfabManager it
 * finds by tag.
 */
using UnityEngine;
using TMPro;
using UnityEngine.SceneManagement;

public class ManagerScript : MonoBehaviour
{
    private int score;
    public TMP_Text scoreText;
    /// <summary>
    /// Random offset added to the stored score. Every shown or submitted value subtracts it, so a
    /// score of 5 is held as seed + 5.
    /// </summary>
    int seed;
    public PlayfabManager playfab;

    void Start()
    {
        InvokeRepeating("find", 0f, 1f);
        seed = Random.Range(2000, 200000);
        score += seed;
    }

    /// <summary>
    /// Checks once a second for a PlayfabManager and returns at once after one has been found.
    /// </summary>
    void find()
    {
        if (playfab != null)
        {
            return;
        }
        GameObject[] gos = FindObjectsOfType<GameObject>();
        foreach (GameObject go in gos) 
        { 
            if (go.CompareTag("PlayfabManager"))
            {
                playfab = go.GetComponent<PlayfabManager>();
                break;
            }
        }
    }

    public void AddScore(int scoreToAdd)
    {
        score += scoreToAdd;
        scoreText.text = (score - seed).ToString();
    }

    public void SendLeaderboard()
    {
    }
    public void Restart()
    {
        SceneManager.LoadScene("Level1");           
    }
    public void Menu()
    {
        Application.Quit();
    }

    /// <summary>
    /// Sends the score to the Scores statistic and also stores it as the XP gain that
    /// PlayfabManager later uses when levelling up.
    /// </summary>
    public void ResetLeaderboard()
    {
        playfab.SendLeaderboard(score - seed);
        playfab.SetScore(score - seed);
    }
}
