// Stand-in for Unity's ARKit plug-in (UnityEngine.XR.iOS), a device that is absent: the session is that
// of a device that has not started tracking, until a test feeds it camera frames (FeedFrame). A world
// map holds the camera positions seen while tracking normally; it serializes to and from bytes for real.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.XR.iOS;

public class UnityARCameraManager : MonoBehaviour
{
    /// <summary>The world-tracking configuration the session runs with: no world map.</summary>
    public ARKitWorldTrackingSessionConfiguration sessionConfiguration { get { return new ARKitWorldTrackingSessionConfiguration(); } }
}

namespace UnityEngine.XR.iOS
{
    public enum ARTrackingState { ARTrackingStateNotAvailable, ARTrackingStateLimited, ARTrackingStateNormal }

    public enum ARTrackingStateReason { ARTrackingStateReasonNone, ARTrackingStateReasonInitializing, ARTrackingStateReasonRelocalizing }

    public enum ARWorldMappingStatus { ARWorldMappingStatusNotAvailable, ARWorldMappingStatusLimited, ARWorldMappingStatusExtending, ARWorldMappingStatusMapped }

    [Flags]
    public enum UnityARSessionRunOption { ARSessionRunOptionResetTracking = 1, ARSessionRunOptionRemoveExistingAnchors = 2 }

    public struct UnityARMatrix4x4
    {
        public Vector4 column0, column1, column2, column3;
    }

    public struct UnityARCamera
    {
        public UnityARMatrix4x4 worldTransform;
        public ARTrackingState trackingState;
        public ARTrackingStateReason trackingReason;
        public ARWorldMappingStatus worldMappingStatus;
    }

    public struct ARKitWorldTrackingSessionConfiguration
    {
        public ARWorldMap worldMap;
    }

    public class ARWorldMap
    {
        internal readonly Vector3[] points;

        internal ARWorldMap(Vector3[] points) { this.points = points; }

        Bounds bounds
        {
            get
            {
                var b = new Bounds(points.Length > 0 ? points[0] : Vector3.zero, Vector3.zero);
                foreach (Vector3 p in points) b.Encapsulate(p);
                return b;
            }
        }

        public Vector3 center { get { return bounds.center; } }
        public Vector3 extent { get { return bounds.size; } }

        public byte[] SerializeToByteArray()
        {
            var s = new MemoryStream();
            var w = new BinaryWriter(s);
            w.Write(0x4D575241);
            w.Write(points.Length);
            foreach (Vector3 p in points) { w.Write(p.x); w.Write(p.y); w.Write(p.z); }
            return s.ToArray();
        }

        /// <summary>Null when the bytes are not a world map, as ARKit fails to unarchive them.</summary>
        public static implicit operator ARWorldMap(serializableARWorldMap serialized)
        {
            byte[] b = serialized?.bytes;
            if (b == null || b.Length < 8 || BitConverter.ToInt32(b, 0) != 0x4D575241 || b.Length != 8 + 12L * BitConverter.ToInt32(b, 4)) return null;
            var points = new Vector3[BitConverter.ToInt32(b, 4)];
            for (int i = 0; i < points.Length; i++)
                points[i] = new Vector3(BitConverter.ToSingle(b, 8 + 12 * i), BitConverter.ToSingle(b, 12 + 12 * i), BitConverter.ToSingle(b, 16 + 12 * i));
            return new ARWorldMap(points);
        }
    }

    public class serializableARWorldMap
    {
        internal readonly byte[] bytes;

        public serializableARWorldMap(byte[] bytes) { this.bytes = bytes; }
    }

    public class UnityARSessionNativeInterface
    {
        public delegate void ARFrameUpdate(UnityARCamera camera);
        public delegate void ARSessionTrackingChanged(UnityARCamera camera);

        public static event ARFrameUpdate ARFrameUpdatedEvent;
        public static event ARSessionTrackingChanged ARSessionTrackingChangedEvent;
        public static bool ARSessionShouldAttemptRelocalization { get; set; }

        static UnityARSessionNativeInterface session;

        /// <summary>The last run's configuration and options, for a test to read.</summary>
        public ARKitWorldTrackingSessionConfiguration runConfiguration;
        public UnityARSessionRunOption runOptions;
        UnityARCamera last;
        readonly List<Vector3> seen = new List<Vector3>();

        static UnityARSessionNativeInterface()
        {
            Engine.Hook(Engine.Phase.Reset, () => { session = null; ARFrameUpdatedEvent = null; ARSessionTrackingChangedEvent = null; ARSessionShouldAttemptRelocalization = false; });
        }

        public static UnityARSessionNativeInterface GetARSessionNativeInterface() { return session ?? (session = new UnityARSessionNativeInterface()); }

        /// <summary>Resetting tracking forgets what was seen; a configuration's world map brings its points back.</summary>
        public void RunWithConfigAndOptions(ARKitWorldTrackingSessionConfiguration config, UnityARSessionRunOption runOptions)
        {
            runConfiguration = config;
            this.runOptions = runOptions;
            if ((runOptions & UnityARSessionRunOption.ARSessionRunOptionResetTracking) != 0) { seen.Clear(); last = default(UnityARCamera); }
            if (config.worldMap != null) seen.AddRange(config.worldMap.points);
        }

        /// <summary>On a later frame: the map of what was seen, or null while the mapping status is below Extending.</summary>
        public void GetCurrentWorldMapAsync(Action<ARWorldMap> onComplete)
        {
            ARWorldMap map = last.worldMappingStatus >= ARWorldMappingStatus.ARWorldMappingStatusExtending ? new ARWorldMap(seen.ToArray()) : null;
            Later.Do(() => onComplete(map));
        }

        /// <summary>A test's camera frame: the tracking-changed event when the state or its reason changed, then the frame event.</summary>
        public static void FeedFrame(UnityARCamera camera)
        {
            UnityARSessionNativeInterface s = GetARSessionNativeInterface();
            bool changed = camera.trackingState != s.last.trackingState || camera.trackingReason != s.last.trackingReason;
            s.last = camera;
            Vector4 c = camera.worldTransform.column3;
            if (camera.trackingState == ARTrackingState.ARTrackingStateNormal) s.seen.Add(new Vector3(c.x, c.y, c.z));
            if (changed) ARSessionTrackingChangedEvent?.Invoke(camera);
            ARFrameUpdatedEvent?.Invoke(camera);
        }
    }
}
