/*
 * One client for PlayFab that persists across scenes. Start logs in with the device's unique
 * identifier and creates an account if needed. The login result then fetches the account ID,
 * checks the version in title data, and asks for a display name if there is none. Submitting a
 * score starts a chain of callbacks: update Scores, read the top Scores board, merge in the Levels
 * board, draw the rows and the player's own box, then read the player's Levels and Experience to
 * apply the earned XP and send the new level and XP back. Scene objects such as the leaderboard
 * panel are found by tag.
 */
using System;
using System.Collections.Generic;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;
using TMPro;


public class PlayfabManager : MonoBehaviour
{
    public GameObject LB;
    /// <summary>
    /// Filled by GetInfoResult and compared with each entry's PlayFabId to find this player's row;
    /// it stays empty until that call answers.
    /// </summary>
    string localID = "";
    public GameObject PB;
    public GameObject LBSlot;
    public int currentXP;
    /// <summary>
    /// XP gained in the current run. SetScore sets it, and OnLevelAndXPGet adds it to the stored
    /// Experience.
    /// </summary>
    int CScore;
    public GameObject NameWindow;
    public TMP_InputField nameInput;
    public TMP_Text errortext;
    bool canChangeName;
    public GameObject mmLoading;
    public GameObject mmError;
    public GameObject mmVersionError;
    public GameObject XPPanel;
    public GameObject GameVersionGO;
    private Slot[] LBStatSlots;
    Slot thisPlayer;
    PlayerLeaderboardEntry ThisResult;
    
    /// <summary>
    /// The first instance to wake registers itself here; any later copy destroys its own object.
    /// </summary>
    public static PlayfabManager instance;

    private void Awake()
    {
        if(instance == null)
        {
            instance = this;
        }
        else
        {
            Destroy(gameObject);
        }
    }

    void Start()
    {
        // Checks every half second for scene objects. While LB is set the call returns early; once
        // a scene change destroys the old panel, Unity's null check on destroyed objects makes LB
        // count as null again.
        InvokeRepeating("find", 0f, 0.5f);
        DontDestroyOnLoad(this);
        Login();
    }

    public void SetScore(int score)
    {
        CScore = score;
    }

    void find()
    {
        // PB, GameVersionGO and XPPanel are only looked up while LB is still missing, so they must
        // already exist when the Leaderboard object is found.
        if (LB != null)
        {
            return;
        }
        GameObject[] gos = FindObjectsOfType<GameObject>();
        foreach (GameObject go in gos) 
        { 
            if (go.CompareTag("Leaderboard"))
            {
                LB = go;
            }
            else if (go.CompareTag("PlayerBox"))
            {
                PB = go;
            }
            else if (go.CompareTag("GameVersion"))
            {
                GameVersionGO = go;
            }
            else if (go.CompareTag("XPPanel"))
            {
                XPPanel = go;
            }
        }
    }

    void Login()
    {
        // The device identifier serves as the account key, so each device maps to one account.
        // CreateAccount registers it on the first login, and the profile is requested so OnSuccess
        // can read the display name.
        var request = new LoginWithCustomIDRequest
        {
            CustomId = SystemInfo.deviceUniqueIdentifier,
            CreateAccount = true,
            InfoRequestParameters = new GetPlayerCombinedInfoRequestParams()
            {
                GetPlayerProfile = true
            }
        };
        PlayFabClientAPI.LoginWithCustomID(request, OnSuccess, OnLoginError);
    }

    public void GetVersionAndCheck()
    {
        mmLoading.SetActive(false);
        PlayFabClientAPI.GetTitleData(new GetTitleDataRequest(), (_result) => 
        {
            // If the title data or its Version key is missing, this is logged and the check is
            // skipped, so the game carries on.
            if (_result.Data == null || !_result.Data.ContainsKey("Version"))
            {
                Debug.Log("No version found");
                return;
            }
            // Any difference from the GameVersion string shows the version error panel, not only
            // an older version.
            if (_result.Data["Version"] != GameVersionGO.GetComponent<GameVersion>().gameVersion)
            {
                mmLoading.SetActive(false);
                mmVersionError.SetActive(true);
            }
        }, (error) =>
        {
            Debug.Log("Got error getting titleData:");
            Debug.Log(error.GenerateErrorReport());
        });
    }

    void OnSuccess(LoginResult result)
    {
        mmLoading.SetActive(false);
        Debug.LogWarning("Created account/logged in");
        // Both calls are asynchronous; their callbacks finish later and do not wait for the name
        // check below.
        GetAccInfo();
        GetVersionAndCheck();
        string name = null;
        if (result.InfoResultPayload.PlayerProfile != null)
        {
            name = result.InfoResultPayload.PlayerProfile.DisplayName;
        }
        // A null display name, whether there is no profile or no name in it, opens the name
        // window.
        if (name == null)
        {
            NameWindow.SetActive(true);
        }
    }

    public void SubmitName()
    {
        // canChangeName is set only by SetNameChange, so this does nothing until SetNameChange has
        // accepted the current text.
        if (canChangeName)
        {
            var request = new UpdateUserTitleDisplayNameRequest
            {
                DisplayName = $"{nameInput.text}"
            };
            PlayFabClientAPI.UpdateUserTitleDisplayName(request, OnDisplaynameChanged, OnError);
        }
        
    }

    void OnDisplaynameChanged(UpdateUserTitleDisplayNameResult result)
    {
        // Runs only on success; on failure OnError logs the error and the window stays open.
        NameWindow.SetActive(false);
    }

    void OnError (PlayFabError error)
    {
        Debug.LogWarning("Error");
        Debug.LogWarning(error.GenerateErrorReport());
    }

    void OnLoginError (PlayFabError error)
    {
        // A login failure replaces the loading panel with the error panel; no retry happens here.
        mmError.SetActive(true);
        mmLoading.SetActive(false);
    }
    /// <summary>
    /// Writes the run's score to the Scores statistic; on success OnLeaderboardUpdate reloads the
    /// boards.
    /// </summary>
    public void SendLeaderboard(int score)
    {
        var request = new UpdatePlayerStatisticsRequest
        {
            Statistics = new List<StatisticUpdate>
            {
                new StatisticUpdate
                {
                    StatisticName = "Scores",
                    Value = score,
                },
            },
        };
        PlayFabClientAPI.UpdatePlayerStatistics(request, OnLeaderboardUpdate, OnError);
    }
    
    public void SendLevelLeaderboard(int Level)
    {
        var request = new UpdatePlayerStatisticsRequest
        {
            Statistics = new List<StatisticUpdate>
            {
                new StatisticUpdate
                {
                    StatisticName = "Levels",
                    Value = Level,
                },
            },
        };
        PlayFabClientAPI.UpdatePlayerStatistics(request, OnLevelSent, OnError);
    }
    /// <summary>
    /// Uses OnLevelSent as its success callback, the same one SendLevelLeaderboard uses.
    /// </summary>
    public void SendXPLeaderboard(int xp)
    {
        var request = new UpdatePlayerStatisticsRequest
        {
            Statistics = new List<StatisticUpdate>
            {
                new StatisticUpdate
                {
                    StatisticName = "Experience",
                    Value = xp,
                },
            },
        };
        PlayFabClientAPI.UpdatePlayerStatistics(request, OnLevelSent, OnError);
    }

    void OnLevelSent(UpdatePlayerStatisticsResult _result)
    {
        Debug.Log("Level/XP sent");
    }

    public void GetLeaderboard()
    {
        // Reads the top 100 rows of Scores; this player's row is looked for only within this
        // range.
        var request = new GetLeaderboardRequest 
        {
            StatisticName = "Scores",
            StartPosition = 0,
            MaxResultsCount = 100
        };
        PlayFabClientAPI.GetLeaderboard(request, OnMainLeaderboardGet, OnError);
        Debug.LogWarning("GotIt");
    }
    /// <summary>
    /// A value type: array elements and thisPlayer are changed in place through their fields.
    /// </summary>
    private struct Slot
    {
        public string name;
        public string playerID;
        public int position;
        public int score;
        public int level;
    }

    void OnMainLeaderboardGet (GetLeaderboardResult result)
    {
        Debug.LogWarning("Writing");
        Debug.LogWarning(result.Leaderboard.Count);
        // Each fetch replaces the previous array with a new one holding one slot per returned row.
        LBStatSlots = new Slot[result.Leaderboard.Count];
        
        Debug.LogWarning(localID);
        
        int x = 0;
        foreach(var item in result.Leaderboard)
        {
            LBStatSlots[x].name = item.DisplayName;
            LBStatSlots[x].position = item.Position;
            LBStatSlots[x].score = item.StatValue;
            LBStatSlots[x].playerID = item.PlayFabId;
            
            
            x++;
            // This match needs localID, so the player's box is only filled when their row is among
            // the fetched entries and GetInfoResult has already run.
            if (item.PlayFabId == localID)
            {
                ThisResult = item;
                thisPlayer.name = item.DisplayName;
                thisPlayer.position = item.Position;
                thisPlayer.score = item.StatValue;
                thisPlayer.playerID = item.PlayFabId;
            }
        }
        // The level board is requested only after the score rows exist, because its handler writes
        // into those rows.
        GetLevelLeaderboard();
    }

    void GetLevelLeaderboard()
    {
        var request = new GetLeaderboardRequest 
        {
            StatisticName = "Levels",
            StartPosition = 0,
            MaxResultsCount = 100
        };
        PlayFabClientAPI.GetLeaderboard(request, OnLevelLeaderboardGet, OnError);
        Debug.LogWarning("GotIt");
    }

    void OnLevelLeaderboardGet (GetLeaderboardResult _result)
    {
        Debug.LogWarning("Writing");
        Debug.LogWarning(thisPlayer.name);
        foreach (var item in _result.Leaderboard)
        {
            // Levels are matched to score slots by player ID; a player with no Levels entry keeps
            // level 0.
            for (int i = 0; i < LBStatSlots.Length; i++)
            {
                if (LBStatSlots[i].playerID == item.PlayFabId)
                {
                    LBStatSlots[i].level = item.StatValue;
                    if (item.PlayFabId == localID)
                    {
                        thisPlayer.level = item.StatValue;
                    }
                }
            }
        }
        // WriteLeaderboard draws the rows with levels merged in; GetLevelAndXP then updates this
        // player's own level and XP.
        WriteLeaderboard();
        GetLevelAndXP();
    }

    void WriteLeaderboard()
    {
        // x starts at 1 and goes up with each row drawn, so at most nine rows are created even
        // though up to 100 are loaded.
        int x = 1;
        foreach(var item in LBStatSlots)
        {
            if (x < 10)
            {
                // The LBSlot prefab needs at least four TMP_Text children, in this order: rank,
                // name, level, score.
                TMP_Text[] LBStats = GameObject.Instantiate(LBSlot, LB.transform).GetComponentsInChildren<TMP_Text>();
                // Positions start at zero, so the top row shows 1.
                LBStats[0].text = (item.position + 1).ToString();
                LBStats[1].text = item.name;
                LBStats[2].text = item.level.ToString();
                LBStats[3].text = item.score.ToString();
                x++;
            }
        }
                // The player box uses the same four-text layout as a leaderboard row.
                TMP_Text[] thisSlot = PB.GetComponentsInChildren<TMP_Text>();
                thisSlot[0].text = (thisPlayer.position + 1).ToString();
                thisSlot[1].text = thisPlayer.name;
                thisSlot[2].text = thisPlayer.level.ToString();
                thisSlot[3].text = thisPlayer.score.ToString();
    }

    void GetLevelAndXP()
    {
        var request = new GetPlayerStatisticsRequest 
        {
            StatisticNames = new List<string> { "Levels", "Experience" }
        };
        PlayFabClientAPI.GetPlayerStatistics(request, OnLevelAndXPGet, OnError);
        Debug.LogWarning("GotIt");
    }

    void OnLevelAndXPGet (GetPlayerStatisticsResult _result)
    {
        Debug.LogWarning("Writing");
        Debug.LogWarning(thisPlayer.name);
        // Only the two requested statistics are read; if one is missing from the result, its
        // previous value stays.
        foreach (var item in _result.Statistics)
        {
            
            if (item.StatisticName == "Levels")
            {
                thisPlayer.level = item.Value;
            }
            else if (item.StatisticName == "Experience")
            {
                currentXP = item.Value;
            }
        }
        // The XP before levelling is sent first; the amount left after levelling is sent again
        // below.
        SendXPLeaderboard(CScore + currentXP);
        currentXP += CScore;
        int levelUp = 10;
        // The cost of the next level is the level squared times 10.
        levelUp = thisPlayer.level * thisPlayer.level * 10;
        int levelUpAmount = 0;
        int checkXP = currentXP;

        // Example: at level 2 with stored XP 30 and CScore 25, currentXP is 55. The cost is 40, so
        // 15 remains and levelUpAmount becomes 1. The next cost is 3 × 3 × 10 = 90, and 15 − 90 is
        // negative, so the loop stops and level 3 with 15 XP is sent.
        while (currentXP > 0)
        {
            checkXP -= levelUp;
            if (checkXP < 0)
            {
                break;
            }
            currentXP = checkXP;
            levelUpAmount++;
            levelUp = (thisPlayer.level + levelUpAmount) * (thisPlayer.level + levelUpAmount) * 10;
        }
        SendLevelLeaderboard(thisPlayer.level + levelUpAmount);
        SendXPLeaderboard(currentXP);

        // XPPanel needs at least six TMP_Text children; indices 1, 3 and 5 show the current XP,
        // the cost of the next level, and the level.
        TMP_Text[] xp = XPPanel.GetComponentsInChildren<TMP_Text>();
        xp[1].text = currentXP.ToString();
        xp[3].text = levelUp.ToString();
        xp[5].text = (thisPlayer.level + levelUpAmount).ToString();

    }

    public void GetAccInfo()
    {
        // localID is still empty when this runs at login; the PlayFabId of the returned account
        // fills it.
        var request = new GetAccountInfoRequest {PlayFabId = localID};
        PlayFabClientAPI.GetAccountInfo(request, GetInfoResult, OnError);
    }

    void GetInfoResult(GetAccountInfoResult result)
    {
        localID = result.AccountInfo.PlayFabId;
    }
    private void OnLeaderboardUpdate(UpdatePlayerStatisticsResult result)
    {
        Debug.LogWarning("Statistics sent");
        // Every successful score submission triggers a full reload of the leaderboard.
        GetLeaderboard();
    }

    public void SetNameChange()
    {
        // Accepts names of 3 to 19 characters; the message checks below use the same limits.
        if (nameInput.text.Length > 2 && nameInput.text.Length < 20)
        {
            canChangeName = true;
        }
        else
        {
            canChangeName = false;
        }

        if (nameInput.text.Length < 3)
        {
            errortext.text = "Too short!";
        }
        else if (nameInput.text.Length > 19)
        {
            errortext.text = "Too long!";
        }
        else
        {
            errortext.text = "";
        }
    }
}
