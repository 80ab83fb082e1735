/*
 * Shares an ARKit world map from the Photon master client with the other players in the room, and
 * loads any received map into the local AR session. The master fetches the current map
 * asynchronously and serializes it. For each other player it starts a coroutine that splits the
 * bytes into fixed-size chunks. That player answers a StartBytesTransmission RPC by pulling chunks
 * one at a time (RequestBytesChunk, then SendBytesChunk) until all have arrived or five seconds
 * pass with no activity. The reassembled bytes are cached and the session is restarted with the
 * map. Update and the AR frame and tracking events, subscribed in Start and removed in OnDestroy,
 * keep the status text and progress fill current.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;
using UnityEngine.XR.iOS;

using TMPro;

public class NetworkedARManager : Photon.PunBehaviour
{
    [SerializeField]
    UnityARCameraManager m_ARCameraManager = null;

    [SerializeField]
    ARCalibrationGuide calibrationGuide = null;

    [SerializeField, Header("UI")]
    TMP_Text networkRoleText = null;

    [SerializeField]
    TMP_Text networkStatusText = null;

    [SerializeField]
    TMP_Text networkCountText = null;

    [SerializeField]
    TMP_Text trackingStatusText = null;

    [SerializeField]
    TMP_Text trackingReasonText = null;

    [SerializeField]
    TMP_Text worldmapStatusText = null;

    [SerializeField]
    TMP_Text transmitStatus = null;

    [SerializeField]
    GameObject transmitButton = null;

    [SerializeField]
    GameObject placeButton = null;

    [SerializeField]
    Image transmitFill = null;

    serializableARWorldMap serializedWorldMap;

    /// <summary>
    /// Last values shown in the UI, so Update rewrites text only on change; _playerCount starts at
    /// -1 so the first in-room check always writes the count.
    /// </summary>
    private ConnectionState _connectionState = ConnectionState.InitializingApplication;
    private int _playerCount = -1;
    private ARWorldMappingStatus _worldMappingStatus = ARWorldMappingStatus.ARWorldMappingStatusExtending;
    private bool _isMaster = false;
    private bool _transmitting = false;
    /// <summary>
    /// Set on the master once the map is mapped and calibration is done, and not reset anywhere in
    /// this class, so the transmit button stays on afterwards.
    /// </summary>
    private bool _hasMapping = false;
    private ARTrackingState _trackingState = ARTrackingState.ARTrackingStateNotAvailable;
    private ARTrackingStateReason _trackingStateReason = ARTrackingStateReason.ARTrackingStateReasonNone;
    /// <summary>
    /// Last tracking reason logged by OnFrameUpdate, so logging happens only when the reason
    /// changes.
    /// </summary>
    private ARTrackingStateReason m_LastReason = ARTrackingStateReason.ARTrackingStateReasonNone;
    private bool _loadedWorldMapFromRemote = false;
    /// <summary>
    /// Latest serialized map: on the master it is set after a fetch, and elsewhere it is set when a
    /// map arrives. It is sent whole to newly connected players, and cleared when loading it yields
    /// no map.
    /// </summary>
    private byte[] lastWorldMapBytes = null;
    /// <summary>
    /// Earliest Time.time at which TransmitSerializedARWorldMap may fetch again, spacing attempts
    /// five seconds apart.
    /// </summary>
    private float nextMapTransmissionTime = 0f;
    private byte[] sentBytes_debug = null;
    private byte[] receivedBytes_debug = null;

    /// <summary>
    /// One transfer's bytes, split into chunkSize pieces, with a flag per chunk. On the sender a
    /// flag means the chunk was handed out; on the receiver it means the chunk arrived. lastAction
    /// drives the five-second inactivity timeout.
    /// </summary>
    public class BytesWrapper
    {
        public int id;
        public int totalBytes;
        public int chunkSize;
        public byte[][] chunkArray;
        public bool[] doneArray;
        public float lastAction;
        public PhotonPlayer target = null;

        public BytesWrapper(int id, byte[] bytes, int chunkSize, PhotonPlayer target)
        {
            this.id = id;
            this.totalBytes = bytes.Length;
            this.chunkSize = chunkSize;
            this.target = target;

            // For example, 250000 bytes with chunkSize 100000 gives 2.5, rounded up to 3 chunks;
            // chunk 2 holds 50000 real bytes followed by zeros.
            int numChunks = Mathf.CeilToInt(((float)totalBytes) / chunkSize);

            chunkArray = new byte[numChunks][];
            for(int i = 0; i < chunkArray.Length; i++)
            {
                // Every chunk, including the last, is allocated at the full chunkSize, because the
                // receiver's ApplyChunk rejects chunks of any other length.
                chunkArray[i] = new byte[chunkSize];

                int j = i * chunkSize;
                int endj = j + chunkSize;

                // Clamps the copy range for the final, partial chunk so reading stops at the end
                // of the input.
                if (endj > bytes.Length)
                    endj = bytes.Length;

                for(int k = 0; k < (endj - j); k++)
                {
                    chunkArray[i][k] = bytes[j + k];
                }
            }
            doneArray = new bool[chunkArray.Length];
            lastAction = Time.time;
        }

        /// <summary>
        /// Receiver-side constructor: it only allocates zeroed full-size chunks to be filled by
        /// ApplyChunk, and target stays null.
        /// </summary>
        public BytesWrapper(int id, int numBytes, int chunkSize)
        {
            this.id = id;
            this.totalBytes = numBytes;
            this.chunkSize = chunkSize;

            int numChunks = Mathf.CeilToInt(((float)totalBytes) / chunkSize);
            chunkArray = new byte[numChunks][];
            for (int i = 0; i < chunkArray.Length; i++)
            {
                chunkArray[i] = new byte[chunkSize];
            }
            doneArray = new bool[chunkArray.Length];
            lastAction = Time.time;
        }

        /// <summary>
        /// Silently ignores an out-of-range index or a chunk whose length differs from the
        /// allocated size. It stores the given array itself and refreshes the timeout.
        /// </summary>
        public void ApplyChunk(int index, byte[] chunk)
        {
            if(index < 0 || index >= chunkArray.Length)
            {
                return;
            }
            if(chunk.Length != chunkArray[index].Length)
            {
                return;
            }

            chunkArray[index] = chunk;
            doneArray[index] = true;

            lastAction = Time.time;
        }
        /// <summary>
        /// Returns the stored chunk array itself and refreshes the timeout; an out-of-range index
        /// yields an empty array and false.
        /// </summary>
        public bool GetChunk(int index, out byte[] chunk)
        {
            if (index >= 0 && index < chunkArray.Length)
            {
                chunk = chunkArray[index];
                lastAction = Time.time;
                return true;
            }
            chunk = new byte[0]; //forced init
            return false;
        }
        /// <summary>
        /// Unlike GetChunk, this does not refresh lastAction.
        /// </summary>
        public void MarkChunkSent(int index)
        {
            if (index >= 0 && index < doneArray.Length)
                doneArray[index] = true;
        }

        /// <summary>
        /// Lowest index not yet marked done, or -1 when every chunk is done.
        /// </summary>
        public int GetNextEmptyChunkId()
        {
            for (int i = 0; i < doneArray.Length; i++)
                if (doneArray[i] == false)
                    return i;
            return -1;
        }

        /// <summary>
        /// Reassembles the chunks in order and drops the padding past totalBytes; in the
        /// 250000-byte example, position 250000 onward of chunk 2 is skipped.
        /// </summary>
        public byte[] GetBytes()
        {
            byte[] bytes = new byte[totalBytes];
            for(int i = 0; i < chunkArray.Length; i++)
            {
                for(int j = 0; j < chunkArray[i].Length; j++)
                {
                    int k = (i * chunkSize) + j;
                    if (k < bytes.Length)
                       bytes[k] = chunkArray[i][j];
                }
            }
            return bytes;
        }

        /// <summary>
        /// Fraction of chunks marked done. It returns exactly 1 when all are done, because summing
        /// 1/3 three times in floats need not equal 1f, and callers compare against 1f. With zero
        /// chunks the loop never runs, so it returns 1.
        /// </summary>
        public float Progress()
        {
            float progress = 0f;
            float chunkProgress = 1f / doneArray.Length;

            bool done = true;
            foreach (bool b in doneArray)
            {
                done &= b;
                if (b == true)
                    progress += chunkProgress;
            }
            if (done)
                return 1f;
            
            return progress;
        }

        /// <summary>
        /// True once five seconds have passed since the last chunk get or apply, or since
        /// construction.
        /// </summary>
        public bool TimedOut()
        {
            return Time.time > (lastAction + 5f);
        }
    }

    /// <summary>
    /// Active transfers keyed by transmission id: outgoing ones on the master, incoming ones
    /// elsewhere.
    /// </summary>
    Dictionary<int, BytesWrapper> transmittingBytesWrappers = new Dictionary<int, BytesWrapper>();
    Dictionary<int, BytesWrapper> receivingBytesWrappers = new Dictionary<int, BytesWrapper>();

    // Use this for initialization
    void Awake()
    {
        // Every client starts labelled as a client; Update switches the label once PhotonNetwork
        // reports master status.
        networkRoleText.text = "client";
        networkStatusText.text = " ";
        networkCountText.text = " ";
        trackingStatusText.text = " ";
        trackingReasonText.text = " ";
        worldmapStatusText.text = " ";
        transmitStatus.text = " ";
    }

    void Start()
    {
        // Two handlers share the frame event: one tracks world-mapping status changes, the other
        // logs tracking-reason changes.
        UnityARSessionNativeInterface.ARFrameUpdatedEvent += CheckWorldMapStatus;
        UnityARSessionNativeInterface.ARFrameUpdatedEvent += OnFrameUpdate;
        UnityARSessionNativeInterface.ARSessionTrackingChangedEvent += OnTrackingChanged;
    }

    void Update()
    {
        if (PhotonNetwork.connectionState != _connectionState)
        {
            networkStatusText.text = PhotonNetwork.connectionState.ToString();
            _connectionState = PhotonNetwork.connectionState;
        }
        // For example, 1 player gives "1 player" and 3 players give "3 players".
        if (PhotonNetwork.inRoom && PhotonNetwork.playerList.Length != _playerCount)
        {
            networkCountText.text = string.Format("{0} {1}",
                PhotonNetwork.playerList.Length,
                PhotonNetwork.playerList.Length != 1 ? "players" : "player");
            _playerCount = PhotonNetwork.playerList.Length;
        }
        if (PhotonNetwork.isMasterClient != _isMaster)
        {
            networkRoleText.text = PhotonNetwork.isMasterClient ? "master" : "client";
            _isMaster = PhotonNetwork.isMasterClient;
        }

        UpdateTransmissionStatus();
    }

    /// <summary>
    /// Shows outgoing transfers on the master and incoming ones elsewhere. It sums their sizes and
    /// averages their progress, so transfers at 0.5 and 1.0 fill the bar to 0.75. _transmitting
    /// makes the clearing branch run once, after the last transfer ends.
    /// </summary>
    void UpdateTransmissionStatus()
    {
        if(PhotonNetwork.isMasterClient)
        {
            if (transmittingBytesWrappers.Count > 0)
            {
                float progress = 0f;
                int totalBytes = 0;
                foreach (BytesWrapper bw in transmittingBytesWrappers.Values)
                {
                    progress += bw.Progress();
                    totalBytes += bw.totalBytes;
                }
                transmitStatus.text = string.Format("transmitting ({0})...", totalBytes);

                progress /= transmittingBytesWrappers.Count;
                transmitFill.fillAmount = progress;

                _transmitting = true;
            }
            else
            {
                if(_transmitting)
                {
                    transmitStatus.text = string.Empty;
                    transmitFill.fillAmount = 0f;
                    _transmitting = false;
                }
            }
        }
        else
        {
            if(receivingBytesWrappers.Count > 0)
            {
                float progress = 0f;
                int totalBytes = 0;
                foreach (BytesWrapper bw in receivingBytesWrappers.Values)
                {
                    progress += bw.Progress();
                    totalBytes += bw.totalBytes;
                }
                transmitStatus.text = string.Format("receiving ({0})...", totalBytes);

                progress /= receivingBytesWrappers.Count;
                transmitFill.fillAmount = progress;

                _transmitting = true;
            }
            else
            {
                if (_transmitting)
                {
                    transmitStatus.text = string.Empty;
                    transmitFill.fillAmount = 0f;
                    _transmitting = false;
                }
            }
        }
    }

    /// <summary>
    /// Unsubscribes exactly the handlers added in Start, so the static native events do not keep
    /// calling a destroyed component.
    /// </summary>
    void OnDestroy()
    {
        UnityARSessionNativeInterface.ARFrameUpdatedEvent -= CheckWorldMapStatus;
        UnityARSessionNativeInterface.ARFrameUpdatedEvent -= OnFrameUpdate;
        UnityARSessionNativeInterface.ARSessionTrackingChangedEvent -= OnTrackingChanged;
    }

    /// <summary>
    /// Called only when the mapping status changes, from CheckWorldMapStatus.
    /// </summary>
    void UpdateWorldMapDebugUI(ARWorldMappingStatus status)
    {
        if(PhotonNetwork.isMasterClient)
        {
            // The master sees the raw ARKit mapping status.
            worldmapStatusText.text = status.ToString();

            // check for successful map scanning
            if(!_hasMapping && status == ARWorldMappingStatus.ARWorldMappingStatusMapped)
            {
                //also, wait until calibration has been done
                //at least once before proceeding to allow
                //the user time to bind the two worlds together
                if(calibrationGuide.IsDone())
                    _hasMapping = true;
            }

            //turn the button to transmit the map on only once a mapping is available
            if (_hasMapping != transmitButton.activeSelf)
                transmitButton.SetActive(_hasMapping);
        }
        else
        {
            //just to be sure :(
            if(transmitButton.activeSelf)
                transmitButton.SetActive(false);

            //repurpose the world map debug UI to say whether or not
            //we're using an ARWorldMap from the map host
            if (_loadedWorldMapFromRemote)
            {
                // Non-master players instead see whether a remote map has been loaded.
                worldmapStatusText.text = "loadedFromRemote";
            }
            else
            {
                worldmapStatusText.text = "waitingForRemote";
            }
        }
    }

    /// <summary>
    /// Runs for every role: the place button is available whenever tracking is available at all.
    /// </summary>
    void UpdateTrackingStateDebugUI(ARTrackingState state, ARTrackingStateReason reason)
    {
        placeButton.SetActive(state != ARTrackingState.ARTrackingStateNotAvailable);

        // only do this UI update if we're not host.
        // host already gets the world map ready status printed out.
        if (PhotonNetwork.isMasterClient)
        {
            return;
        }

        trackingStatusText.text = state.ToString();
        trackingReasonText.text = reason.ToString();
    }

    /// <summary>
    /// Caches the camera's tracking state and reason before refreshing the UI.
    /// </summary>
    void OnTrackingChanged(UnityARCamera cam)
    {
        _trackingState = cam.trackingState;
        _trackingStateReason = cam.trackingReason;
        UpdateTrackingStateDebugUI(_trackingState, _trackingStateReason);
    }

    /// <summary>
    /// Runs every AR frame but forwards only changes, so the UI update and the calibration check
    /// happen on transitions.
    /// </summary>
    void CheckWorldMapStatus(UnityARCamera cam)
    {
        if (cam.worldMappingStatus != _worldMappingStatus)
        {
            UpdateWorldMapDebugUI(cam.worldMappingStatus);
            _worldMappingStatus = cam.worldMappingStatus;
        }
    }

    /// <summary>
    /// The stack-trace setting is global, so after the first reason change every Log message in the
    /// app omits stack traces.
    /// </summary>
    void OnFrameUpdate(UnityARCamera arCamera)
    {
        if (arCamera.trackingReason != m_LastReason)
        {
            Application.SetStackTraceLogType(LogType.Log, StackTraceLogType.None);
            Util.LogFormat("worldTransform: {0}", arCamera.worldTransform.column3);
            Util.LogFormat("trackingState: {0} {1}", arCamera.trackingState, arCamera.trackingReason);
            m_LastReason = arCamera.trackingReason;
        }
    }

    /// <summary>
    /// Fetches the native session interface on every access rather than caching it.
    /// </summary>
    static UnityARSessionNativeInterface session
    {
        get { return UnityARSessionNativeInterface.GetARSessionNativeInterface(); }
    }
    
    /// <summary>
    /// Converts the serializable map to an ARWorldMap. On success it restarts the session with that
    /// map, removing anchors and resetting tracking so ARKit relocalizes against it. On failure it
    /// clears the cache so a bad map is not forwarded to new players.
    /// </summary>
    public void LoadSerialized(serializableARWorldMap serializedWorldMap)
    {
        Util.Log("Loading ARWorldMap from serialized data");
        ARWorldMap worldMap = serializedWorldMap;
        if (worldMap != null)
        {
            Util.LogFormat("Map loaded. Center: {0} Extent: {1}", worldMap.center, worldMap.extent);
            UnityARSessionNativeInterface.ARSessionShouldAttemptRelocalization = true;

            var config = m_ARCameraManager.sessionConfiguration;
            config.worldMap = worldMap;
            var runOption = UnityARSessionRunOption.ARSessionRunOptionRemoveExistingAnchors | UnityARSessionRunOption.ARSessionRunOptionResetTracking;

            Util.Log("Restarting session with worldMap");
            session.RunWithConfigAndOptions(config, runOption);

            _loadedWorldMapFromRemote = true;
            worldmapStatusText.text = "remote";
        }
        else
        {
            lastWorldMapBytes = null;
        }

        transmitStatus.text = string.Empty;
    }

    // PUN CALLBACKS

    public override void OnJoinedLobby()
    {
        // Joins a fixed room in a fixed lobby, creating it if absent, with up to 10 players.
        base.OnJoinedLobby();

        RoomOptions ro = new RoomOptions();
        ro.IsOpen = true;
        ro.IsVisible = true;
        ro.MaxPlayers = 10;

        PhotonNetwork.JoinOrCreateRoom("theRoom", ro, new TypedLobby("testLobby", LobbyType.Default));
    }

    public override void OnJoinedRoom()
    {
        base.OnJoinedRoom();
        Util.LogFormat("Joined room {0}", PhotonNetwork.room.Name);
    }

    /// <summary>
    /// Late joiners get the cached map in a single RPC through ReceiveSerializedARWorldMap, not
    /// through the chunked path.
    /// </summary>
    public override void OnPhotonPlayerConnected(PhotonPlayer newPlayer)
    {
        base.OnPhotonPlayerConnected(newPlayer);
        //show the map immediately to any new connections
        if (PhotonNetwork.isMasterClient && newPlayer != PhotonNetwork.player)
        {
            if(lastWorldMapBytes != null && lastWorldMapBytes.Length > 0 && lastWorldMapBytes.Length <= int.MaxValue)
                photonView.RPC("ReceiveSerializedARWorldMap", newPlayer, lastWorldMapBytes);
        }
    }

    //submit world data

    public void TransmitSerializedARWorldMap()
    {
        // The log line precedes the throttle check, so it prints even when the call returns early.
        Util.LogFormat("Performing async fetch of ARWorldMap...");
        if (Time.time < nextMapTransmissionTime)
            return;

        // The deadline is set before the async fetch, to block repeat calls while it is pending,
        // and again after a successful fetch.
        nextMapTransmissionTime = Time.time + 5f;
       session.GetCurrentWorldMapAsync(worldMap =>
        {
            Util.LogFormat("Retrieved ARWorldMap");
            // Checked inside the callback because master status can change while the fetch is
            // pending.
            if (!PhotonNetwork.isMasterClient)
                return;

            if (worldMap != null)
            {
                lastWorldMapBytes = worldMap.SerializeToByteArray();
                foreach (PhotonPlayer player in PhotonNetwork.playerList)
                {
                    if (player != PhotonNetwork.player)
                        StartCoroutine(TransmitBytes(player, lastWorldMapBytes));
                }
                nextMapTransmissionTime = Time.time + 5f;
            }
        });
    }

    /// <summary>
    /// Sender side of one chunked transfer to a single player. It uses a random id and 100000-byte
    /// chunks. It waits a frame and checks that chunking round-trips, registers the wrapper, and
    /// tells the target to start pulling. It ends when every chunk has been handed out or five
    /// seconds pass with no requests; it does not wait for acknowledgement.
    /// </summary>
    IEnumerator TransmitBytes(PhotonPlayer target, byte[] bytes)
    {
        Util.LogFormat("Transmit {0} bytes", bytes.Length);
        var wrapper = new BytesWrapper(
            UnityEngine.Random.Range(0, int.MaxValue),
            bytes,
            100000,
            target
            );

        yield return null; //delay a frame - test whether writing bytes worked!
        
        byte[] wrappedBytes = wrapper.GetBytes();
        if(bytes.Length != wrappedBytes.Length)
        {
            Util.LogErrorFormat("BYTES LENGTH MISMATCH: {0} != {1}", bytes.Length, wrappedBytes.Length);
        }
        for(int i = 0; i < bytes.Length; i++)
        {
            if(bytes[i] != wrappedBytes[i])
            {
                Util.LogErrorFormat("BYTES ENTRY MISMATCH: bytes[{0}] != wrappedBytes[{0}]", i);
            }
        }
        sentBytes_debug = wrappedBytes;

        // Dictionary.Add throws on a duplicate key, so the random id must not match an active
        // transfer.
        transmittingBytesWrappers.Add(wrapper.id, wrapper);

        Util.LogFormat("Transmitting {0} bytes in {1} chunks of size {2}",
            wrapper.totalBytes,
            wrapper.chunkArray.Length,
            wrapper.chunkSize);
        
        //start transmitting
        photonView.RPC("StartBytesTransmission", target, wrapper.id, wrapper.totalBytes, wrapper.chunkSize);
        
        while (wrapper.Progress() < 1f && !wrapper.TimedOut())
            yield return null;

        // A timed-out transfer is still removed below, so the master stops answering requests for
        // it.
        if(wrapper.Progress() != 1f && wrapper.TimedOut())
        {
            Util.LogErrorFormat("Bytes transmission '{0}' timed out", wrapper.id);
        }

        //done
        transmittingBytesWrappers.Remove(wrapper.id);
    }

    /// <summary>
    /// Direct path for a whole map sent to a newly connected player.
    /// </summary>
    [PunRPC]
    void ReceiveSerializedARWorldMap(byte[] bytes)
    {
        HandleSerializedWorldMapping(bytes);
    }

    /// <summary>
    /// Receiver creates an empty wrapper under the sender's id, so the id, size and chunk size must
    /// match the sender's wrapper.
    /// </summary>
    [PunRPC]
    void StartBytesTransmission(int transmissionId, int numBytes, int chunkSize)
    {
        BytesWrapper wrapper = new BytesWrapper(transmissionId, numBytes, chunkSize);
        StartCoroutine(ReceiveBytes(wrapper));
    }

    /// <summary>
    /// Requests only chunk 0; each arriving chunk triggers the next request in SendBytesChunk, so
    /// one chunk is in flight at a time. A timeout discards the partial data without loading it.
    /// </summary>
    IEnumerator ReceiveBytes(BytesWrapper wrapper)
    {
        receivingBytesWrappers.Add(wrapper.id, wrapper);
        
        //send the master the first request, and then wait til we're done
        Util.LogFormat("Requesting chunk {0}:{1}", string.Empty, 0);
        photonView.RPC("RequestBytesChunk", PhotonTargets.MasterClient, wrapper.id, 0);
        
        while (wrapper.Progress() < 1f && !wrapper.TimedOut())
            yield return null;

        if (wrapper.Progress() != 1f && wrapper.TimedOut())
        {
            Util.LogErrorFormat("Bytes receive '{0}' timed out", wrapper.id);
            receivingBytesWrappers.Remove(wrapper.id);
            yield break;
        }
        // The wrapper is removed before the map is loaded, so the progress bar clears on the next
        // Update.
        receivedBytes_debug = wrapper.GetBytes();

        receivingBytesWrappers.Remove(wrapper.id);
        //should be good now
        HandleSerializedWorldMapping(wrapper.GetBytes());
    }

    /// <summary>
    /// Runs on the master. Unknown ids and out-of-range chunk ids are ignored; a served chunk is
    /// marked done, which advances the sender's progress.
    /// </summary>
    [PunRPC]
    void RequestBytesChunk(int transmissionId, int chunkId)
    {
        BytesWrapper wrapper;
        byte[] chunk;
        if(transmittingBytesWrappers.TryGetValue(transmissionId, out wrapper) && wrapper.GetChunk(chunkId, out chunk))
        {
            wrapper.MarkChunkSent(chunkId);

            Util.LogFormat("Sending chunk {0}:{1}", string.Empty, chunkId);
            photonView.RPC("SendBytesChunk", wrapper.target, transmissionId, chunkId, chunk);
        }
    }

    /// <summary>
    /// With three chunks: request 0, apply 0, request 1, apply 1, request 2, apply 2. Progress then
    /// reaches 1 and ReceiveBytes finishes on its next frame.
    /// </summary>
    [PunRPC]
    void SendBytesChunk(int transmissionId, int chunkId, byte[] chunk)
    {
        Util.LogFormat("Receiving chunk {0}:{1}", string.Empty, chunkId);
        BytesWrapper wrapper;
        if (receivingBytesWrappers.TryGetValue(transmissionId, out wrapper))
        {
            wrapper.ApplyChunk(chunkId, chunk);
            Util.LogFormat("Applied chunk for progress {0}", wrapper.Progress());
            if (wrapper.Progress() != 1f)
            {
                int nextChunkId = wrapper.GetNextEmptyChunkId();
                if (nextChunkId >= 0)
                {
                    Util.LogFormat("Requesting chunk {0}:{1}", string.Empty, nextChunkId);
                    photonView.RPC("RequestBytesChunk", PhotonTargets.MasterClient, wrapper.id, nextChunkId);
                }
            }
        }
    }
    
    /// <summary>
    /// Runs the action once Util.WaitForSeconds(2f, .1f) completes.
    /// </summary>
    IEnumerator WaitThenDo(Action action)
    {
        yield return Util.WaitForSeconds(2f, .1f);
        action();
    }

    /// <summary>
    /// Ignores null or empty input. Otherwise it caches the bytes before loading, so this player
    /// can forward the map to newcomers if it later becomes master.
    /// </summary>
    void HandleSerializedWorldMapping(byte[] byteArray)
    {
        if(byteArray != null && byteArray.Length > 0)
        {
            lastWorldMapBytes = byteArray; //cache
            serializableARWorldMap serializableARWorldMap = new serializableARWorldMap(byteArray);
            if (serializableARWorldMap != null)
            {
                LoadSerialized(serializableARWorldMap);
            }
        }
    }
}
