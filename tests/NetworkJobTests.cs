/*
 * Plays the other side of a two-player game over loopback TCP inside the test process, so the game
 * and its peer run together. Peer wraps one socket: a background thread reads lines, answers PING
 * lines with PONG by itself and queues the rest, while Got polls that queue as the game steps
 * frames. TwoPlayers makes the game host on a chosen port and connects a peer to it, while
 * LevelClient loads France and makes the game dial a listener that the test owns. The tests then
 * check labels, PlayerPrefs and the RPC lines each side sends, as well as a local score service
 * reached through http_proxy and the GameCenter binding.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using UnityEngine;
using Xunit;

// The other player: a plain TCP peer on 127.0.0.1 speaking the Network stand-in's line protocol
// (WELCOME, RPC/RPCB lines, BYE; it answers pings), so one test process holds both sides.
sealed class Peer : IDisposable
{
    readonly TcpClient tcp;
    readonly StreamWriter writer;
    /// <summary>
    /// Filled by the reader thread and read by the test thread, hence a concurrent queue; lines are
    /// never removed, so Got also matches a line that arrived earlier.
    /// </summary>
    readonly ConcurrentQueue<string> lines = new();

    public Peer(TcpClient tcp)
    {
        this.tcp = tcp;
        // AutoFlush puts each line on the wire at once, and NewLine fixes the ending to a single
        // \n on every platform.
        writer = new StreamWriter(tcp.GetStream()) { AutoFlush = true, NewLine = "\n" };
        var reader = new StreamReader(tcp.GetStream());
        // ReadLine returns null once the socket closes cleanly, and throws IOException once
        // Dispose closes it, which ends the thread quietly; as a background thread it cannot keep
        // the process alive.
        new Thread(() =>
        {
            try
            {
                // A line such as "PING 42" is answered "PONG 42" straight from this thread, so the
                // game's ping label fills even while the test is not polling.
                for (string l; (l = reader.ReadLine()) != null;)
                    if (l.StartsWith("PING ")) Send("PONG " + l[5..]); else lines.Enqueue(l);
            }
            catch (IOException) { }
        }) { IsBackground = true }.Start();
    }

    public static Peer Connect(int port) => new(new TcpClient("127.0.0.1", port));

    // A server on the port: accepts the game's connection while the game runs frames, and welcomes it.
    public static Peer Accept(TcpListener listener)
    {
        // The accept is started asynchronously and the game is stepped until it completes, because
        // the game dials out only while its frames run; the limit is 5 s.
        var accepted = listener.AcceptTcpClientAsync();
        Assert.True(Steps.Until(() => accepted.IsCompleted, 5, sleep: true));
        var peer = new Peer(accepted.Result);
        // The same greeting the game sends when it serves, which TwoPlayers waits for.
        peer.Send("WELCOME 1");
        return peer;
    }

    /// <summary>
    /// The lock keeps the reader thread's PONG replies and the test's own lines from interleaving
    /// on the writer.
    /// </summary>
    public void Send(string line) { lock (writer) writer.WriteLine(line); }
    public bool Got(string line) => Steps.Until(() => lines.Contains(line), 5, sleep: true);
    /// <summary>
    /// Closing the socket also ends the reader thread, and the game sees the player leave (Job3).
    /// </summary>
    public void Dispose() => tcp.Close();

    public static int FreePort()
    {
        // Port 0 lets the system pick a free port; the listener is stopped before returning so
        // that the game or a later listener can bind it.
        var l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return port;
    }
}

public class NetworkJobTests
{
    /// <summary>
    /// Read afresh on each use, since a scene load can bring a different Multiplayer instance, as
    /// Job2 checks.
    /// </summary>
    static Multiplayer Mp => Multiplayer.Instance;
    static string Label => Mp.MultiplayerLabel.Text;
    static bool Until(Func<bool> done) => Steps.Until(done, 5, sleep: true);

    // The two-player board open; with a port, the game serves there (Create) and a peer joins it.
    static Peer TwoPlayers(int port = 0)
    {
        Steps.Menu();
        Game.Run("click Buttons/TwoPlayers", "wait 1");
        // Without a port only the board is opened, for tests that then connect the game as a
        // client.
        if (port == 0) return null;
        // listenPort is private, so reflection sets it before Create makes the game listen there.
        typeof(Multiplayer).GetField("listenPort", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(Mp, port);
        Game.Run("click Buttons/Create");
        var peer = Peer.Connect(port);
        // The game greets the new peer with WELCOME 1 and then marks the player active.
        Assert.True(peer.Got("WELCOME 1") && Until(() => Mp.PlayerActive));
        return peer;
    }

    // The game in France, connected as a client to a peer that serves on a free port.
    static Peer LevelClient(TcpListener listener)
    {
        Steps.Start();
        PlayerPrefs.SetInt("SceneToLoad", 3);
        Assert.True(Steps.In("France"));
        // The listener is started before ConnectToServer so that the game's dial finds something
        // listening.
        listener.Start();
        // Uses the listener's actual port, taken from its endpoint after Start.
        Game.Run("wait 0.1", "set Multiplayer remoteIP 127.0.0.1", "set Multiplayer remotePort " + ((IPEndPoint)listener.LocalEndpoint).Port, "send Multiplayer ConnectToServer");
        var server = Peer.Accept(listener);
        Assert.True(Until(() => Network.peerType == NetworkPeerType.Client));
        return server;
    }

    [Fact]
    public void Job1_CreateShowsTheServerAndPing_ConnectChecksTheAddressReportsFailureAndConnects()
    {
        // The same port is used first by the game's server, then by a refused connect, then by the
        // test's own listener.
        int port = Peer.FreePort();
        using (var client = TwoPlayers(port))
        {
            // While serving, the IP entry field is hidden.
            Assert.False(Steps.Shown("Buttons/IPlabel"));
            Assert.Equal("Server created: 127.0.0.1", Label);
            // The peer's thread answers the game's pings, so the extra label eventually reads
            // "Player connected - ping N ms".
            Assert.True(Until(() => Mp.AdditionalMultiplayerLabel.Text.StartsWith("Player connected - ping ")));
            Assert.EndsWith(" ms", Mp.AdditionalMultiplayerLabel.Text);
        }

        TwoPlayers();
        // "abc" is refused before any connect attempt is made.
        Game.Run("write IPlabel abc", "click Buttons/Connect");
        Assert.Equal("Bad IP address!", Label);
        // Nothing listens on the port yet, so after "Connecting..." the label turns to "Could not
        // connect to server".
        Game.Run("write IPlabel 127.0.0.1", "set Multiplayer remotePort " + port, "click Buttons/Connect");
        Assert.Equal("Connecting...", Label);
        Assert.True(Until(() => Label == "Could not connect to server"));
        // With a listener now on the port, the same Connect succeeds, and the address is shown and
        // saved as StoredRemoteIP.
        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Game.Run("click Buttons/Connect");
        using var server = Peer.Accept(listener);
        Assert.True(Until(() => Label == "Connected to: 127.0.0.1"));
        Assert.Equal("127.0.0.1", PlayerPrefs.GetString("StoredRemoteIP"));
        listener.Stop();
    }

    [Fact]
    public void Job2_TheServersChapterLoadsOnBothSidesAndAPauseOnOnePausesTheOther()
    {
        using var client = TwoPlayers(Peer.FreePort());
        // PlayDuel then BackDuel returns to the two-player board, where Create sits at x 0.
        Game.Run("click Buttons/PlayDuel", "wait 1", "click Buttons/BackDuel", "wait 1");
        Assert.Equal(0, Steps.X("Buttons/Create")); // back on the two-player board
        Game.Run("click Buttons/PlayDuel", "wait 1");
        Assert.Equal(-24, Steps.X("Buttons/Level1"));
        Game.Run("click Buttons/Level1");
        // Arguments carry a type letter (i int, f float, b bool): the peer is told the client's
        // scene, 3, and an RPCB LoadLevel line follows while the game loads France itself.
        Assert.True(client.Got("RPC\tsetclientsceneloader\ti3") && client.Got("RPCB\tLoadLevel\ti0"));
        Assert.True(Steps.In("France", 1));
        Game.Run("wait 0.1", "click playPauseButton");
        // The local pause goes to the peer as networkplaypausebutton.
        Assert.True(client.Got("RPC\tnetworkplaypausebutton"));
        var gui = Game.Find<GameGUI>();
        Game.Run("wait 0.6");
        // Each received networkplaypausebutton toggles the state: the first resumes Play, the
        // second pauses again with a time scale of 0.
        client.Send("RPC\tnetworkplaypausebutton");
        Assert.True(Until(() => gui.gameState == GameGUI.GameState.Play));
        client.Send("RPC\tnetworkplaypausebutton");
        Assert.True(Until(() => gui.gameState == GameGUI.GameState.Pause && Time.timeScale == 0));

        var listener = new TcpListener(IPAddress.Loopback, 0);
        // Second half, the game as client: LoadLevel and setReady arrive in one write, and
        // setReady must reach the new scene's Multiplayer, checked by a different instance
        // reporting ClientReady.
        using var server = LevelClient(listener); // the client's side: what follows the load reaches the new scene
        listener.Stop();
        var outgoing = Mp;
        server.Send("RPCB\tLoadLevel\ti3\nRPC\tsetReady");
        Thread.Sleep(200);
        Assert.True(Until(() => Mp != outgoing && Mp.ClientReady));
    }

    [Fact]
    public void Job3_WhenThePlayerLeavesTheServerOpensAgain_DisconnectClears_AClientInALevelGoesBackToTheMenu()
    {
        int port = Peer.FreePort();
        // The peer connects and closes at once; the game reports the disconnect and keeps serving,
        // so a second peer can join on the same port.
        TwoPlayers(port).Dispose();
        Assert.True(Until(() => Mp.AdditionalMultiplayerLabel.Text == "Player disconnected..."));
        using (var again = Peer.Connect(port))
        {
            Assert.True(again.Got("WELCOME 1") && Until(() => Mp.PlayerActive));
            // Disconnect sends BYE and resets the board: the label reads Disconnected, the IP
            // field returns, and Disconnect and PlayDuel are hidden.
            Game.Run("click Buttons/Disconnect", "wait 0.1");
            Assert.True(again.Got("BYE"));
        }
        Assert.Equal("Disconnected", Label);
        Assert.True(Steps.Shown("Buttons/IPlabel") && !Steps.Shown("Buttons/Disconnect") && !Steps.Shown("Buttons/PlayDuel"));

        var listener = new TcpListener(IPAddress.Loopback, 0);
        // A client in France whose server goes away returns to MainMenu and is left disconnected.
        LevelClient(listener).Dispose();
        listener.Stop();
        Assert.True(Until(() => Application.loadedLevelName == "MainMenu"));
        Assert.Equal(NetworkPeerType.Disconnected, Network.peerType);
    }

    [Fact]
    public void Job4_AdvantageAndSpecialBlockerReachTheOtherPeerWithinBounds()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        using var server = LevelClient(listener);
        listener.Stop();
        // Outgoing: an advantage of 0.1 and the special blocker leave as RPC lines with typed
        // arguments, f0.1 and b1.
        Game.Run("send NetworkScoreUpdate NetworkAdvantage 0.1 true", "send NetworkScoreUpdate SetSpecialBlocker true");
        Assert.True(server.Got("RPC\tnetworkincreaseadvantage\tf0.1") && server.Got("RPC\tnetworkspecialblocker\tb1"));
        var gui = Game.Find<GameGUI>();
        var blocker = Game.Find<NetworkScoreUpdate>();
        float before = gui.advantagePercent;
        // Incoming: the +0.25 is applied while the 0.9 decrease is expected to change nothing,
        // leaving before + 0.25 to four decimal places.
        server.Send("RPC\tnetworkincreaseadvantage\tf0.25");
        server.Send("RPC\tnetworkdecreaseadvantage\tf0.9");
        server.Send("RPC\tnetworkspecialblocker\tb1");
        Assert.True(Until(() => blocker.SpecialBlocker));
        Assert.Equal(before + 0.25f, gui.advantagePercent, 4);
    }

    [Fact]
    public void Job5_OnlineScoresOnTheCompetitionBoardSetTheEmailSubmitListSyncAndOfflineKeepThemLocally()
    {
        int port = Peer.FreePort();
        // Runs the score service on a free port in a background thread; http_proxy then routes the
        // game's WWW requests to it.
        new Thread(() => new ScoreServer.ScoreService().Run(port)) { IsBackground = true }.Start();
        Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:" + port); // WWW's client reads it at its first request
        Steps.Menu();
        // Host.GuiDrawn lists what the GUI drew as (kind, text) pairs, empty until the competition
        // board opens.
        Assert.Empty(Host.GuiDrawn);
        Game.Run("click Buttons/Competition", "wait 1", "write GUI a@b", "click Set", "wait 0.1");
        Assert.Contains(("field", "Bad email address!"), Host.GuiDrawn);
        Game.Run("write GUI a@b.cd", "click Set", "wait 0.1");
        Assert.Equal(new[] { ("label", "a@b.cd"), ("button", "Change"), ("label", "") }, Host.GuiDrawn);
        // 500 becomes a new top score; 300 is also submitted, and TopScore lists both, marked as
        // the player's own.
        Game.Run("set ManagePoints textScorePoints 500", "send ManagePoints UpdatePoints");
        Assert.Contains("Yeah! Your new TopScore!", Steps.Log.ToString());
        Game.Run("set ManagePoints textScorePoints 300", "send ManagePoints UpdatePoints", "click Buttons/TopScore", "wait 0.1");
        Assert.Equal(("label", "1.  500 <- Your score!\n2.  300 <- Your score!\n"), Host.GuiDrawn[2]);
        Game.Run("click Buttons/YourTop", "wait 0.1");
        Assert.Equal(("label", "500\n300"), Host.GuiDrawn[2]);

        // Offline, the 700 is kept in PlayerPrefs under the email, its stored value ending in
        // ":700".
        Game.Run("set ManagePoints isInternet false", "set ManagePoints textScorePoints 700", "send ManagePoints UpdatePoints", "click Buttons/TopScore", "wait 0.1");
        Assert.Equal(("label", "No internet connection"), Host.GuiDrawn[2]);
        Assert.EndsWith(":700", PlayerPrefs.GetString("a@b.cd"));
        // Sync uploads it, 700 becomes the new top score, and the local key is removed.
        Game.Run("set ManagePoints isInternet true", "click Buttons/Sync", "wait 0.1");
        Assert.Equal(("label", "Yeah! Your new TopScore!"), Host.GuiDrawn[2]);
        Assert.False(PlayerPrefs.HasKey("a@b.cd"));
        // Back closes the board, and the GUI draws nothing.
        Game.Run("click Buttons/Back", "wait 1");
        Assert.Empty(Host.GuiDrawn);
    }

    [Fact]
    public void Job6_GameCenterSignsInASecondAfterStartMergesAchievementsBothWaysAndShowsTheBoards()
    {
        Steps.Start();
        // fromhdca1 is set only locally and fromhdca2 only on the service; after sign-in each side
        // holds both.
        PlayerPrefs.SetInt("fromhdca1", 1);
        Assert.True(Steps.In("Loader"));
        GameCenterBinding.reportAchievement("fromhdca2", 100);
        // Sign-in happens between 0.9 s and 1.1 s after the loader starts.
        Game.Wait(0.9f);
        Assert.False(GameCenterBinding.isPlayerAuthenticated());
        Game.Wait(0.2f);
        Assert.True(GameCenterBinding.isPlayerAuthenticated());
        Assert.Equal(1, PlayerPrefs.GetInt("fromhdca2"));
        // sendScore 500 1 reaches the leaderboard fromhdcl1, and both boards print their contents
        // to the console.
        Game.Run("send GCManager sendScore 500 1", "send GCManager showAchievementBoard", "send GCManager showLeaderBoard");
        var log = Steps.Log.ToString();
        Assert.Contains("  fromhdca1 100% completed", log);
        Assert.Contains("  fromhdcl1 500", log);
    }
}
