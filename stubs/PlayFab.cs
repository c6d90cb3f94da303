// Stand-in for the PlayFab backend (sign-in, display names, statistics, leaderboards, title data), not a
// server: it does the work in one JSON file named by PLAYFAB_DATA (else playfab.json in the temp folder),
// so that several devices share one leaderboard, and answers on a later frame, as over a network.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using PlayFab.ClientModels;
using UnityEngine;

namespace PlayFab;

public class PlayFabError
{
    public string ErrorMessage;

    public string GenerateErrorReport() => "PlayFab: " + ErrorMessage;
}

public static class PlayFabClientAPI
{
    static string player;

    class Account
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public Dictionary<string, int> Stats { get; set; } = new();
    }

    class Title
    {
        public Dictionary<string, Account> Accounts { get; set; } = new();
        public Dictionary<string, string> TitleData { get; set; } = new();
    }

    public static void LoginWithCustomID(LoginWithCustomIDRequest request, Action<LoginResult> done, Action<PlayFabError> failed) =>
        Call(title =>
        {
            if (!title.Accounts.TryGetValue(request.CustomId, out var account))
            {
                account = request.CreateAccount ? new Account { Id = $"{title.Accounts.Count + 1:X16}" } : throw new Exception("Account not found");
                title.Accounts[request.CustomId] = account;
            }
            player = account.Id;
            var profile = request.InfoRequestParameters?.GetPlayerProfile == true ? new PlayerProfileModel { DisplayName = account.Name } : null;
            return new LoginResult { InfoResultPayload = new GetPlayerCombinedInfoResultPayload { PlayerProfile = profile } };
        }, done, failed);

    public static void GetAccountInfo(GetAccountInfoRequest request, Action<GetAccountInfoResult> done, Action<PlayFabError> failed) =>
        Call(title => new GetAccountInfoResult { AccountInfo = new UserAccountInfo { PlayFabId = Find(title, request.PlayFabId).Id } }, done, failed);

    public static void GetTitleData(GetTitleDataRequest request, Action<GetTitleDataResult> done, Action<PlayFabError> failed) =>
        Call(title => new GetTitleDataResult { Data = title.TitleData }, done, failed);

    public static void UpdateUserTitleDisplayName(UpdateUserTitleDisplayNameRequest request, Action<UpdateUserTitleDisplayNameResult> done, Action<PlayFabError> failed) =>
        Call(title =>
        {
            Find(title, null).Name = request.DisplayName;
            return new UpdateUserTitleDisplayNameResult();
        }, done, failed);

    public static void UpdatePlayerStatistics(UpdatePlayerStatisticsRequest request, Action<UpdatePlayerStatisticsResult> done, Action<PlayFabError> failed) =>
        Call(title =>
        {
            var stats = Find(title, null).Stats;
            // Each value replaces the stored one, whereas PlayFab applies the aggregation set for
            // the statistic, such as keeping the highest.
            request.Statistics.ForEach(s => stats[s.StatisticName] = s.Value);
            return new UpdatePlayerStatisticsResult();
        }, done, failed);

    public static void GetLeaderboard(GetLeaderboardRequest request, Action<GetLeaderboardResult> done, Action<PlayFabError> failed) =>
        Call(title => new GetLeaderboardResult
        {
            Leaderboard = title.Accounts.Values.Where(a => a.Stats.ContainsKey(request.StatisticName))
                .OrderByDescending(a => a.Stats[request.StatisticName])
                .Select((a, i) => new PlayerLeaderboardEntry { PlayFabId = a.Id, DisplayName = a.Name, Position = i, StatValue = a.Stats[request.StatisticName] })
                .Skip(request.StartPosition).Take(request.MaxResultsCount).ToList()
        }, done, failed);

    public static void GetPlayerStatistics(GetPlayerStatisticsRequest request, Action<GetPlayerStatisticsResult> done, Action<PlayFabError> failed) =>
        Call(title => new GetPlayerStatisticsResult
        {
            Statistics = Find(title, null).Stats.Where(s => request.StatisticNames.Contains(s.Key))
                .Select(s => new StatisticValue { StatisticName = s.Key, Value = s.Value }).ToList()
        }, done, failed);

    // The signed-in player where no id is given.
    static Account Find(Title title, string id) =>
        title.Accounts.Values.FirstOrDefault(a => a.Id == (string.IsNullOrEmpty(id) ? player : id)) ?? throw new Exception("Account not found");

    static void Call<T>(Func<Title, T> work, Action<T> done, Action<PlayFabError> failed)
    {
        Action answer;
        try
        {
            var path = Environment.GetEnvironmentVariable("PLAYFAB_DATA") ?? Path.Combine(Path.GetTempPath(), "playfab.json");
            var title = File.Exists(path) ? JsonSerializer.Deserialize<Title>(File.ReadAllText(path)) : new Title();
            var result = work(title);
            File.WriteAllText(path, JsonSerializer.Serialize(title));
            answer = () => done(result);
        }
        catch (Exception e)
        {
            answer = () => failed(new PlayFabError { ErrorMessage = e.Message });
        }
        Engine.After(null, Engine.step, -1, answer);
    }
}
