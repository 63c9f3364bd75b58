// Stand-in for the game's own server client (compiled with the game). No network: the server's part
// is kept in memory on this object (users, their profile files, and scores per leaderboard), and each
// call answers its callback at once with an XClientResponse.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class XGameClient : MonoBehaviour
{
    public enum Order { LARGER }

    private static XGameClient _instance;
    public static XGameClient Instance { get { return _instance; } }

    class User
    {
        public string name = "";
        public object data;
        public string extra = "";
        public readonly Dictionary<string, byte[]> files = new Dictionary<string, byte[]>();
    }

    class Entry
    {
        public string userId;
        public double score;
        public string location;
        public int posted;
    }

    readonly Dictionary<string, User> users = new Dictionary<string, User>();
    readonly Dictionary<string, List<Entry>> boards = new Dictionary<string, List<Entry>>();
    int posts;

    private void Awake()
    {
        if (_instance != null && _instance != this)
        {
            Destroy(gameObject);
            return;
        }
        _instance = this;
        DontDestroyOnLoad(gameObject);
    }

    public void RegisterUser(string userId, string userName, Action<XClientResponse> callback)
    {
        if (string.IsNullOrEmpty(userId)) { Fail(callback, "No user id"); return; }
        if (users.ContainsKey(userId)) { Fail(callback, "User already registered: " + userId); return; }
        users[userId] = new User { name = userName ?? "" };
        Answer(callback, "User registered", UserData(userId));
    }

    public void GetUserData(string userId, Action<XClientResponse> callback)
    {
        if (!Known(userId, callback)) return;
        Answer(callback, "OK", UserData(userId));
    }

    /// <summary>Sets what is given: an empty name or extra and a null data keep the stored value.</summary>
    public void UpdateUserData(string userId, string userName, object data, string extra, Action<XClientResponse> callback)
    {
        if (!Known(userId, callback)) return;
        var user = users[userId];
        if (!string.IsNullOrEmpty(userName)) user.name = userName;
        if (data != null) user.data = data;
        if (!string.IsNullOrEmpty(extra)) user.extra = extra;
        Answer(callback, "User updated", UserData(userId));
    }

    /// <summary>
    /// Posts a registered user's score; the board is created by its first score. A user has one
    /// score per board: the best (highest) one. The answer's
    /// data is the user's XLeaderboardItem with its world rank.
    /// </summary>
    public void PostScore(string userId, string leaderboardId, double score, string location, bool replace, Action<XClientResponse> callback)
    {
        if (!Known(userId, callback)) return;
        if (string.IsNullOrEmpty(leaderboardId)) { Fail(callback, "No leaderboard id"); return; }
        if (!boards.TryGetValue(leaderboardId, out var board)) boards[leaderboardId] = board = new List<Entry>();
        var entry = board.FirstOrDefault(e => e.userId == userId);
        if (entry == null) board.Add(entry = new Entry { userId = userId, score = score });
        else if (score > entry.score) entry.score = score;
        entry.location = location ?? "";
        entry.posted = ++posts;
        var world = Ranked(leaderboardId, board, "", userId);
        Answer(callback, "Score posted", world.me);
    }

    /// <summary>
    /// The board's scores sorted by order (LARGER: highest first, ties by earlier post), ranked from
    /// 1. An empty location or "world" takes every score, another location only the scores posted
    /// with it; count is the total and me the asking user's item (null without a score).
    /// </summary>
    public void GetLeaderboard(string userId, string leaderboardId, string location, bool social, Order order, int limit, Action<XClientResponse> callback)
    {
        if (!Known(userId, callback)) return;
        if (leaderboardId == null || !boards.TryGetValue(leaderboardId, out var board)) { Fail(callback, "Unknown leaderboard: " + leaderboardId); return; }
        Answer(callback, "OK", Ranked(leaderboardId, board, location, userId));
    }

    /// <summary>Stores a file (a room shot) with the user's profile, under its file name.</summary>
    public void AddUserProfile(string userId, byte[] data, string fileName, Action<XClientResponse> callback)
    {
        if (!Known(userId, callback)) return;
        if (data == null || data.Length == 0) { Fail(callback, "Empty file"); return; }
        if (string.IsNullOrEmpty(fileName)) { Fail(callback, "No file name"); return; }
        users[userId].files[fileName] = (byte[])data.Clone();
        Answer(callback, "Profile file stored", fileName);
    }

    static XLeaderboardData Ranked(string leaderboardId, List<Entry> board, string location, string userId)
    {
        IEnumerable<Entry> entries = board;
        if (!string.IsNullOrEmpty(location) && location != "world") entries = entries.Where(e => e.location == location);
        // LARGER is the only order: highest first.
        var sorted = entries.OrderByDescending(e => e.score).ThenBy(e => e.posted);
        var data = new XLeaderboardData();
        int rank = 0;
        foreach (var e in sorted)
        {
            var item = new XLeaderboardItem { leaderboardid = leaderboardId, rank = ++rank, score = e.score };
            data.items.Add(item);
            if (e.userId == userId) data.me = item;
        }
        data.count = data.items.Count;
        return data;
    }

    Dictionary<string, object> UserData(string userId)
    {
        var user = users[userId];
        return new Dictionary<string, object>
        {
            { "userid", userId }, { "name", user.name }, { "data", user.data }, { "extra", user.extra },
            { "files", user.files.Keys.ToList() },
        };
    }

    bool Known(string userId, Action<XClientResponse> callback)
    {
        if (userId != null && users.ContainsKey(userId)) return true;
        Fail(callback, "Unknown user: " + userId);
        return false;
    }

    static void Fail(Action<XClientResponse> callback, string message)
    {
        callback?.Invoke(new XClientResponse { error = true, message = message });
    }

    static void Answer(Action<XClientResponse> callback, string message, object data)
    {
        callback?.Invoke(new XClientResponse { error = false, message = message, data = data });
    }
}
