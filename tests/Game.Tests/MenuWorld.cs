using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using ExitGames.Client.Photon;
using ExitGames.Client.Photon.Chat;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;

/// <summary>The menu scene as the host builds it, started on a fresh device.</summary>
static class MenuWorld
{
    /// <summary>before runs on the fresh device (or, given its data folder, the device the game ran on before), ahead of the scene: the saved data it sets is what the game finds.</summary>
    public static void Start(Action before = null, string data = null)
    {
        data ??= Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(data);
        Engine.Reset(data);
        Engine.echo = false;
        MenuStart.hasOpened = false;
        GameController.SelectedGameType = GameType.SOLO;
        GameController.difficulty = Difficulty.MEDIUM;
        LobbyManager.expectedUsers = null;
        NetworkManagerWiz.onFriendStatusesChanged = null;
        MenuMatchOverMP.coinsCollected = MenuMatchOverMP.numPrizeCoins = 0;
        HighScoreSnapshot.highestRank = 1000;
        ServerSideSettings.ParseRoomSettings(File.ReadAllText(Path.Combine(Engine.resourcesPath, "ServerSideSettings.json")));
        before?.Invoke();
        Scenes.Register();
        SceneManager.LoadScene(Scenes.Menu);
        Engine.Frame();
    }

    /// <summary>A returning player, who agreed to the terms: the main menu opens at once.</summary>
    public static void StartReturning(Action before = null)
    {
        Start(() => { PlayerPrefs.SetInt("agreedToTOS", 1); PlayerPrefs.SetInt("SawTutorialPanels", 1); PlayerPrefs.SetInt("hasPlayedFirstGame", 1); before?.Invoke(); });
    }

    public static void Online()
    {
        if (!Engine.RunUntil(() => NetworkManagerWiz.Instance().CanChat() && PhotonNetwork.insideLobby, 500))
            throw new TimeoutException("not connected");
    }

    /// <summary>A field of a game object's component, as the inspector shows it.</summary>
    public static T Get<T>(object owner, string field)
    {
        for (Type t = owner.GetType(); t != null; t = t.BaseType)
        {
            FieldInfo f = t.GetField(field, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
            if (f != null) return (T)f.GetValue(owner);
        }
        throw new MissingFieldException(owner.GetType().Name, field);
    }

    /// <summary>A press of the button at that path under the root, as a user makes it.</summary>
    public static void Press(Component root, string path) { root.transform.Find(path).GetComponent<UnityEngine.UI.Button>().onClick.Invoke(); }

    public static bool Logged(string text) { return Engine.log.Any(l => l.Contains(text)); }
}

/// <summary>Another player's chat client, in this process, for friends and parties.</summary>
class Friend : IChatClientListener
{
    public readonly ChatClient client;
    public readonly List<string> privateMessages = new List<string>();
    public readonly List<string> statuses = new List<string>();

    public Friend(string id)
    {
        client = new ChatClient(this);
        client.Connect("app", "1", new ExitGames.Client.Photon.Chat.AuthenticationValues(id));
        client.Service();
    }

    public void DebugReturn(DebugLevel level, string message) { }
    public void OnDisconnected() { }
    public void OnConnected() { }
    public void OnChatStateChange(ChatState state) { }
    public void OnGetMessages(string channelName, string[] senders, object[] messages) { }
    public void OnPrivateMessage(string sender, object message, string channelName) { privateMessages.Add((string)message); }
    public void OnSubscribed(string[] channels, bool[] results) { }
    public void OnUnsubscribed(string[] channels) { }
    public void OnStatusUpdate(string user, int status, bool gotMessage, object message) { statuses.Add(user + ":" + status); }
}

/// <summary>The stand-in servers (stubs/Servers/run) on free ports, with the game's hosts pointed at them.</summary>
public class StandInServers : IDisposable
{
    readonly Process process;
    public readonly string files = Path.Combine(Path.GetTempPath(), "game-tests", "files-" + Guid.NewGuid().ToString("N"));
    /// <summary>The IAP flag server's address; GET /commits lists the commits it received.</summary>
    public readonly string iap;

    public StandInServers() : this("1") { }

    /// <summary>allowIap: the allowIAP the IAP flag server answers.</summary>
    protected StandInServers(string allowIap)
    {
        string root = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(root, "Game.slnx"))) root = Path.GetDirectoryName(root);
        Directory.CreateDirectory(files);
        var start = new ProcessStartInfo("sh") { RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false };
        foreach (string a in new[] { Path.Combine(root, "stubs/Servers/run"), "--files", files, "--files-port", "0", "--ddb-port", "0", "--iap-port", "0", "--allow-iap", allowIap, "--table-key", "userId" })
            start.ArgumentList.Add(a);
        process = Process.Start(start);
        process.ErrorDataReceived += (s, e) => { };
        process.BeginErrorReadLine();
        var ports = new Dictionary<string, string>();
        for (string line; (line = process.StandardOutput.ReadLine()) != null && line != "ready";)
            ports[line.Split(' ')[0]] = line.Split(' ')[1].Replace("http://", "");
        if (ports.Count < 3) throw new InvalidOperationException("the stand-in servers did not start");
        Environment.SetEnvironmentVariable("UNITY_WWW_HOSTS", "events.example=" + ports["files"] + ",www.promo-host.example=" + ports["files"]
            + ",dynamodb.us-east-1.amazonaws.com=" + ports["dynamodb"] + ",game.example:8081=" + ports["iap"]);
        iap = ports["iap"];
    }

    public void Clear()
    {
        Directory.Delete(files, true);
        Directory.CreateDirectory(files);
    }

    /// <summary>A file the host serves at the URL.</summary>
    public void Serve(string url, byte[] content)
    {
        var uri = new Uri(url);
        string path = Path.Combine(files, uri.Authority + uri.AbsolutePath);
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllBytes(path, content);
    }

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("UNITY_WWW_HOSTS", null);
        process.Kill(true);
        process.Dispose();
    }
}
