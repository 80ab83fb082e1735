using System;
using System.IO;
using System.Linq;
using GoogleARCore;
using GoogleARCore.Examples.Common;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using UnityEngine.UI;
using UnityEngine.XR.iOS;
using Xunit;

/// <summary>AR mode's scene as the host builds it, in the AR room that NetworkedARManager joins from the lobby.</summary>
public class ArTests : IDisposable
{
    /// <summary>
    /// 108008 bytes is an 8-byte header plus 12 bytes per point (8 + 12 × 9000). With chunks of
    /// 100000 bytes, that makes one full chunk and one of 8008 bytes.
    /// </summary>
    const int Points = 9000; // a map of 108008 bytes: two chunks
    NetworkedARManager manager;

    /// <summary>
    /// Each call gets its own temporary data folder, so no saved state carries over from another
    /// test.
    /// </summary>
    void Start(Action before = null)
    {
        string data = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(data);
        Engine.Reset(data);
        Engine.echo = false;
        // The hook runs after the reset, so what it creates survives. It also runs before the
        // scene loads, so a host's room already exists and this client joins it as client instead
        // of becoming master.
        before?.Invoke();
        Scenes.Register();
        SceneManager.LoadScene(Level.AR.ToString());
        Engine.Frame();
        manager = UnityEngine.Object.FindObjectOfType<NetworkedARManager>();
        PhotonNetwork.playerName = "Me";
        PhotonNetwork.ConnectUsingSettings("ar");
        Assert.True(Engine.RunUntil(() => PhotonNetwork.connected, 10));
        PhotonNetwork.JoinLobby();
        // Being in a room is not enough: the wait also needs this client's own ArClient to have
        // been instantiated.
        Assert.True(Engine.RunUntil(() => PhotonNetwork.inRoom && ArClient.mine != null, 10));
        Engine.Frame();
    }

    // The game's statics outlive Engine.Reset: the next test's menu is not in AR mode.
    public void Dispose() { ArMatchManager.inArMode = ArMatchManager.freeze = false; }

    /// <summary>
    /// Reads a field of the NetworkedARManager by name, such as a button or label the scene wires
    /// into it.
    /// </summary>
    T Ui<T>(string field) { return MenuWorld.Get<T>(manager, field); }

    static void Feed(ARTrackingState tracking, ARWorldMappingStatus mapping, Vector3 at = default(Vector3))
    {
        var cam = new UnityARCamera { trackingState = tracking, worldMappingStatus = mapping };
        // Column 3 of the world transform holds the translation, so the frame places the camera at
        // the given point.
        cam.worldTransform.column3 = new Vector4(at.x, at.y, at.z, 1f);
        UnityARSessionNativeInterface.FeedFrame(cam);
    }

    /// <summary>The device walks about while ARKit maps: one point seen a frame.</summary>
    static void Map()
    {
        // x = i % 30 and z = i / 300 both run from 0 to 29, and each (x, z) pair is seen 10 times.
        // That gives the centre (14.5, 1, 14.5) and extent (29, 0, 29) checked after transmission.
        for (int i = 0; i < Points; i++)
            Feed(ARTrackingState.ARTrackingStateNormal, ARWorldMappingStatus.ARWorldMappingStatusMapped, new Vector3(i % 30, 1f, i / 300));
    }

    /// <summary>A frame of limited tracking: no point is seen.</summary>
    static void Status(ARWorldMappingStatus mapping) { Feed(ARTrackingState.ARTrackingStateLimited, mapping); }

    static string Rpc((int view, string method, object[] args) rpc) { return rpc.method + " " + string.Join(" ", rpc.args); }

    static byte[] MapBytes()
    {
        // The world map is delivered to the callback a frame after the request, which is why the
        // frame comes before the map is read.
        Map();
        ARWorldMap map = null;
        UnityARSessionNativeInterface.GetARSessionNativeInterface().GetCurrentWorldMapAsync(m => map = m);
        Engine.Frame();
        return map.SerializeToByteArray();
    }

    static byte[] Chunk(byte[] bytes, int i)
    {
        // Every chunk is a full 100000-byte buffer. Chunk 1 of the 108008-byte map holds 8008 map
        // bytes followed by zeros, which is why the sender's chunks are trimmed back to the map's
        // length.
        var chunk = new byte[100000];
        Array.Copy(bytes, i * 100000, chunk, 0, Math.Min(100000, bytes.Length - i * 100000));
        return chunk;
    }

    /// <summary>The player turns the device to each node until the guide reports done.</summary>
    static void Calibrate()
    {
        var guide = UnityEngine.Object.FindObjectOfType<ARCalibrationGuide>();
        Transform cam = Camera.main.transform;
        // The 3 s first wait out the nodes' grace period. A node left under gaze fills only after
        // about 2.5 s.
        Engine.RunFor(3f);
        foreach (ARCalibrationNode node in guide.GetComponentsInChildren<ARCalibrationNode>())
        {
            cam.rotation = Quaternion.LookRotation(node.transform.position - cam.position);
            // Each node switches itself off once it has filled under the camera's gaze.
            Assert.True(Engine.RunUntil(() => !node.gameObject.activeSelf, 40));
        }
        Assert.True(Engine.RunUntil(guide.IsDone, 60));
    }

    [Fact]
    public void NodesFillUnderGazeAndTheGuideReportsDone()
    {
        Start();
        var guide = UnityEngine.Object.FindObjectOfType<ARCalibrationGuide>();
        ARCalibrationNode[] nodes = guide.GetComponentsInChildren<ARCalibrationNode>();
        Assert.Equal(18, nodes.Length);
        // All 18 nodes sit on a unit sphere around the guide, to three decimal places.
        Assert.All(nodes, n => Assert.Equal(1f, (n.transform.position - guide.transform.position).magnitude, 3));
        Transform cam = Camera.main.transform;
        cam.rotation = Quaternion.LookRotation(nodes[5].transform.position - cam.position);
        Engine.RunFor(2.5f);
        // Before the grace period has passed, the node under gaze has not started filling.
        Assert.Equal(0f, MenuWorld.Get<Image>(nodes[5], "fillImage").fillAmount); // the grace period
        Assert.True(Engine.RunUntil(() => !nodes[5].gameObject.activeSelf, 100));
        // The node fills and switches off between 3.5 and 3.65 s of simulated time, while a node
        // that was never looked at stays empty.
        Assert.InRange(Time.time, 3.5f, 3.65f);
        Assert.Equal(0f, MenuWorld.Get<Image>(nodes[6], "fillImage").fillAmount);
        Assert.False(guide.IsDone());
        cam.position = new Vector3(2f, 0f, -1f);
        Calibrate();
        // After calibrating from a moved camera, the guide sits at the camera's new position.
        Assert.Equal(new Vector3(2f, 0f, -1f), guide.transform.position);
    }

    [Fact]
    public void TheMasterSendsItsWorldMapInChunksAndLateJoinersGetItWhole()
    {
        Start();
        // No room existed before this client's, so it is the master.
        Assert.Equal("master", Ui<TMP_Text>("networkRoleText").text);
        GameObject transmit = Ui<GameObject>("transmitButton");
        Status(ARWorldMappingStatus.ARWorldMappingStatusMapped);
        // A mapped world alone does not show the transmit button: calibration must come first.
        Assert.False(transmit.activeSelf); // not calibrated yet
        Calibrate();
        Status(ARWorldMappingStatus.ARWorldMappingStatusExtending);
        Map();
        // After calibration, an extending map status followed by mapping frames shows both the
        // transmit and place buttons.
        Assert.True(transmit.activeSelf);
        Assert.True(Ui<GameObject>("placeButton").activeSelf);
        OtherClient other = OtherClient.JoinRoom("Friend");
        Engine.Frame();
        Assert.Equal("2 players", Ui<TMP_Text>("networkCountText").text);

        transmit.GetComponent<Button>().onClick.Invoke();
        Assert.True(Engine.RunUntil(() => other.rpcs.Count > 0, 5));
        Assert.Equal("StartBytesTransmission", other.rpcs[0].method);
        object[] start = other.rpcs[0].args;
        // The first argument is the transmission id. The other two are the map's length (108008)
        // and the chunk size.
        Assert.Equal(new object[] { 8 + 12 * Points, 100000 }, start[1..]);
        for (int i = 0; i < 2; i++)
        {
            other.RPC(manager.photonView, "RequestBytesChunk", start[0], i);
            Engine.Frame();
            // The master sends a chunk only when asked for it by id and index, and the fill shows
            // chunks sent out of two: 0.5, then 1.
            Assert.Equal((i + 1) / 2f, Ui<Image>("transmitFill").fillAmount);
        }
        // The chunk payloads are joined and the zero padding of the last chunk is dropped before
        // the map is rebuilt from them.
        byte[] sent = other.rpcs.Where(r => r.method == "SendBytesChunk").SelectMany(r => (byte[])r.args[2]).Take(8 + 12 * Points).ToArray();
        ARWorldMap map = new serializableARWorldMap(sent);
        Assert.Equal(new Vector3(14.5f, 1f, 14.5f), map.center);
        Assert.Equal(new Vector3(29f, 0f, 29f), map.extent);
        Engine.Frame();
        // Once every chunk has been sent, the transmit status clears on the next frame.
        Assert.Equal("", Ui<TMP_Text>("transmitStatus").text);

        OtherClient late = OtherClient.JoinRoom("Late");
        Engine.Frame();
        Assert.Equal("ReceiveSerializedARWorldMap", late.rpcs[0].method);
        // A client that joins after a completed transmission gets the whole map in one RPC, byte
        // for byte the same as the chunks.
        Assert.Equal(sent, late.rpcs[0].args[0]);
    }

    [Fact]
    public void TheMasterSendsAtMostOnceInFiveSecondsAndGivesUpOnASilentReceiver()
    {
        Start();
        Map();
        OtherClient other = OtherClient.JoinRoom("Friend");
        Engine.Frame();
        manager.TransmitSerializedARWorldMap();
        Engine.RunFor(1f);
        // A second transmit one second after the first is ignored: the other client still holds
        // only the one StartBytesTransmission.
        manager.TransmitSerializedARWorldMap();
        Engine.RunFor(1f);
        Assert.Single(other.rpcs);
        object id = other.rpcs[0].args[0];
        other.RPC(manager.photonView, "RequestBytesChunk", id, 2);
        // A request for a chunk index past the last one and a request with a different id are both
        // left unanswered.
        other.RPC(manager.photonView, "RequestBytesChunk", (int)id + 1, 0);
        Assert.Single(other.rpcs);
        Assert.StartsWith("transmitting (108008)", Ui<TMP_Text>("transmitStatus").text);
        Engine.RunFor(4.5f);
        // With no chunk requested, the transmission has timed out and its status cleared by 6.5 s
        // after it started.
        Assert.True(MenuWorld.Logged("Bytes transmission '" + id + "' timed out"));
        Assert.Equal("", Ui<TMP_Text>("transmitStatus").text);
    }

    [Fact]
    public void AClientPullsTheChunksFromTheMasterAndLoadsTheMap()
    {
        OtherClient host = null;
        Start(() => host = OtherClient.CreateRoom("Host", "theRoom", "testLobby"));
        Assert.Equal("client", Ui<TMP_Text>("networkRoleText").text);
        byte[] bytes = MapBytes();
        UnityARSessionNativeInterface session = UnityARSessionNativeInterface.GetARSessionNativeInterface();

        host.RPC(manager.photonView, "StartBytesTransmission", 7, bytes.Length, 100000);
        // The client asks for chunk 0 as soon as the start arrives, without waiting for a frame.
        Assert.Equal("RequestBytesChunk 7 0", Rpc(host.rpcs.Last()));
        host.RPC(manager.photonView, "SendBytesChunk", 7, 0, Chunk(bytes, 0));
        Assert.Equal("RequestBytesChunk 7 1", Rpc(host.rpcs.Last()));
        Engine.Frame();
        Assert.Equal("receiving (108008)...", Ui<TMP_Text>("transmitStatus").text);
        // One chunk of two received shows a fill of 0.5.
        Assert.Equal(0.5f, Ui<Image>("transmitFill").fillAmount);
        host.RPC(manager.photonView, "SendBytesChunk", 7, 1, Chunk(bytes, 1));
        Engine.Frames(2);

        Assert.Equal(bytes, session.runConfiguration.worldMap.SerializeToByteArray());
        Assert.Equal(UnityARSessionRunOption.ARSessionRunOptionRemoveExistingAnchors | UnityARSessionRunOption.ARSessionRunOptionResetTracking, session.runOptions);
        // The map from the second chunk restarts the session with that map, removing existing
        // anchors, resetting tracking and attempting relocalization.
        Assert.True(UnityARSessionNativeInterface.ARSessionShouldAttemptRelocalization);
        Assert.Equal("remote", Ui<TMP_Text>("worldmapStatusText").text);
        Assert.Equal("", Ui<TMP_Text>("transmitStatus").text);
        Status(ARWorldMappingStatus.ARWorldMappingStatusExtending);
        // The status goes from remote to loadedFromRemote once ARKit reports an extending map.
        Assert.Equal("loadedFromRemote", Ui<TMP_Text>("worldmapStatusText").text);
    }

    [Fact]
    public void ALateJoinerLoadsTheWholeMapTheMasterSends()
    {
        OtherClient host = null;
        Start(() => host = OtherClient.CreateRoom("Host", "theRoom", "testLobby"));
        byte[] bytes = MapBytes();
        host.RPC(manager.photonView, "ReceiveSerializedARWorldMap", bytes);
        Assert.Equal(bytes, UnityARSessionNativeInterface.GetARSessionNativeInterface().runConfiguration.worldMap.SerializeToByteArray());
        // The whole map loads directly, and the log holds no line containing PunRPC.
        Assert.False(MenuWorld.Logged("PunRPC"));
    }

    [Fact]
    public void AClientIgnoresBadChunksAndLoadsNothingAfterATimeout()
    {
        OtherClient host = null;
        Start(() => host = OtherClient.CreateRoom("Host", "theRoom", "testLobby"));
        byte[] bytes = MapBytes();
        host.RPC(manager.photonView, "StartBytesTransmission", 7, bytes.Length, 100000);
        host.RPC(manager.photonView, "SendBytesChunk", 7, 2, Chunk(bytes, 1));
        host.RPC(manager.photonView, "SendBytesChunk", 7, -1, Chunk(bytes, 1));
        host.RPC(manager.photonView, "SendBytesChunk", 7, 1, new byte[10]);
        host.RPC(manager.photonView, "SendBytesChunk", 8, 1, Chunk(bytes, 1));
        // Chunks with index 2 or -1, a 10-byte chunk, and a chunk under another id are all
        // dropped. The host has still only been asked for chunk 0.
        Assert.All(host.rpcs, r => Assert.Equal("RequestBytesChunk 7 0", Rpc(r)));
        host.RPC(manager.photonView, "SendBytesChunk", 7, 0, Chunk(bytes, 0));
        Engine.Frame();
        Assert.Equal(0.5f, Ui<Image>("transmitFill").fillAmount);

        Engine.RunFor(5.5f);
        // Without chunk 1 for 5.5 s, the receive times out. No map is loaded, the status falls
        // back to waitingForRemote, and the transmit status clears.
        Assert.True(MenuWorld.Logged("Bytes receive '7' timed out"));
        Assert.Null(UnityARSessionNativeInterface.GetARSessionNativeInterface().runConfiguration.worldMap);
        Assert.Equal("waitingForRemote", Ui<TMP_Text>("worldmapStatusText").text);
        Assert.Equal("", Ui<TMP_Text>("transmitStatus").text);
    }

    [Fact]
    public void ReadyStateSyncsBetweenArClientsAndPlayWaitsForEveryone()
    {
        Start();
        ArClient mine = ArClient.mine;
        Assert.Equal("ArClient (Me)", mine.name);
        // The master's sync progress starts at 1, and a joining client's ArClient starts at 0.
        Assert.Equal(1f, mine.syncProgress); // the master's
        OtherClient other = OtherClient.JoinRoom("Friend");
        ArClient theirs = other.Instantiate("ArClient").GetComponent<ArClient>();
        Assert.Equal(0f, theirs.syncProgress);
        mine.ToggleReady();
        Engine.RunFor(0.2f);
        // The serialized state is ready, readyForSync, doneScanning and sync progress. The other
        // client receives this client's state but has not received one for its own ArClient.
        Assert.Equal(new object[] { true, false, false, 1f }, other.views[mine.photonView.viewID]);
        Assert.False(other.views.ContainsKey(theirs.photonView.viewID));
        // The freeze holds while the other ArClient is not ready.
        Assert.True(ArMatchManager.freeze);

        other.Serialize(theirs.photonView, true, true, true, 0.5f);
        Engine.Frame();
        Assert.True(theirs.ready && theirs.readyForSync && theirs.doneScanning);
        Assert.Equal(0.5f, theirs.syncProgress);
        // Once every ArClient present is ready, the freeze lifts while AR mode stays on.
        Assert.False(ArMatchManager.freeze);
        Assert.True(ArMatchManager.inArMode);

        UnityEngine.Object.Destroy(theirs.gameObject);
        mine.ToggleReady();
        Engine.Frame();
        // Turning ready off freezes again. Turning it back on unfreezes even though the other
        // ArClient was destroyed.
        Assert.True(ArMatchManager.freeze);
        mine.ToggleReady();
        Engine.Frame();
        Assert.False(ArMatchManager.freeze); // the one who left is not waited for
    }

    [Fact]
    public void ArCoreShowsPlanesWhileTrackingAndQuitsOnAnError()
    {
        Start();
        Assert.True(MenuWorld.Logged("Session status is None"));
        // Before ARCore tracks, the screen sleep timeout is 15. Tracking a plane sets it to never
        // sleep and puts a visualizer for that plane under the controller.
        Assert.Equal(15, Screen.sleepTimeout);
        var plane = new DetectedPlane();
        Session.Feed(SessionStatus.Tracking, plane);
        Engine.Frames(2);
        var controller = UnityEngine.Object.FindObjectOfType<ARCoreController>();
        Assert.Same(plane, controller.GetComponentInChildren<DetectedPlaneVisualizer>().plane);
        Assert.Equal(SleepTimeout.NeverSleep, Screen.sleepTimeout);

        Engine.RunFor(1f);
        Session.Feed(SessionStatus.ErrorPermissionNotGranted);
        Engine.Frame();
        // A permission error leaves the room at once and loads the menu scene on the next frame,
        // out of AR mode.
        Assert.True(MenuWorld.Logged("GetStatic currentActivity")); // the toast, on Android only
        Assert.False(PhotonNetwork.inRoom);
        Engine.Frame();
        Assert.Equal(Scenes.Menu, SceneManager.GetActiveScene().name);
        Assert.False(ArMatchManager.inArMode);
    }

    [Fact]
    public void ArCoreGivesTheSessionASecondBeforeQuitting()
    {
        Start(() => Session.Feed(SessionStatus.FatalError));
        // After a fatal error, the client stays in the room for about a second, and by 0.1 s later
        // it has left.
        Assert.True(Engine.RunUntil(() => Time.time > 0.95f));
        Assert.True(PhotonNetwork.inRoom);
        Engine.RunFor(0.1f);
        Assert.False(PhotonNetwork.inRoom);
    }

    [Fact]
    public void TheArCameraCullsWithTheCapturedMatrix()
    {
        Start();
        Camera ar = Camera.main;
        var culling = UnityEngine.Object.FindObjectOfType<ArCullingSetup>();
        culling.transform.position = new Vector3(0f, 0f, -5f);
        Matrix4x4 captured = culling.GetComponent<Camera>().cullingMatrix;
        Engine.RunFor(3.1f);
        // The culling setup's own camera is removed once 3.1 s have passed.
        Assert.Null(culling.GetComponent<Camera>());
        ar.transform.position = new Vector3(3f, 0f, 0f);
        Engine.Frame();
        // The main AR camera keeps culling with the matrix captured from the setup's camera, even
        // after it moves.
        Assert.Equal(captured, ar.cullingMatrix);
    }
}
