// Stand-in for the PlayFab SDK's request and result models: the fields that the game uses.
using System.Collections.Generic;

namespace PlayFab.ClientModels;

public class LoginWithCustomIDRequest
{
    public string CustomId;
    public bool CreateAccount;
    public GetPlayerCombinedInfoRequestParams InfoRequestParameters;
}

public class GetPlayerCombinedInfoRequestParams
{
    public bool GetPlayerProfile;
}

public class LoginResult
{
    public GetPlayerCombinedInfoResultPayload InfoResultPayload;
}

public class GetPlayerCombinedInfoResultPayload
{
    public PlayerProfileModel PlayerProfile;
}

public class PlayerProfileModel
{
    public string DisplayName;
}

public class GetAccountInfoRequest
{
    public string PlayFabId;
}

public class GetAccountInfoResult
{
    public UserAccountInfo AccountInfo;
}

public class UserAccountInfo
{
    public string PlayFabId;
}

public class GetTitleDataRequest
{
}

public class GetTitleDataResult
{
    public Dictionary<string, string> Data;
}

public class UpdateUserTitleDisplayNameRequest
{
    public string DisplayName;
}

public class UpdateUserTitleDisplayNameResult
{
}

public class UpdatePlayerStatisticsRequest
{
    public List<StatisticUpdate> Statistics;
}

public class StatisticUpdate
{
    public string StatisticName;
    public int Value;
}

public class UpdatePlayerStatisticsResult
{
}

public class GetLeaderboardRequest
{
    public string StatisticName;
    /// <summary>
    /// A plain int here, so an unset MaxResultsCount is 0 and GetLeaderboard returns no entries,
    /// whereas PlayFab uses 10 when no count is given.
    /// </summary>
    public int StartPosition, MaxResultsCount;
}

public class GetLeaderboardResult
{
    public List<PlayerLeaderboardEntry> Leaderboard;
}

public class PlayerLeaderboardEntry
{
    public string PlayFabId, DisplayName;
    public int Position, StatValue;
}

public class GetPlayerStatisticsRequest
{
    public List<string> StatisticNames;
}

public class GetPlayerStatisticsResult
{
    public List<StatisticValue> Statistics;
}

public class StatisticValue
{
    public string StatisticName;
    public int Value;
}
