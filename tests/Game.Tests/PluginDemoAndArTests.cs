/*
 * Loads small worlds around two components: an AR camera scaler under a moved rig, and the plugin
 * demo's Utility. It checks the pose the scaler keeps over frames and the screenshot that Utility
 * writes to persistent data.
 */
using System.IO;
using UnityEngine;
using UnityEngine.SpatialTracking;
using UnityEngine.StandIn;
using VoxelBusters.NativePlugins.Demo;
using Xunit;

public class PluginDemoAndArTests
{
    [Fact]
    public void ArCoreCameraScalerKeepsItsLocalPositionEachFrame()
    {
        ArCoreCameraScaler scaler = null;
        World.Load(() =>
        {
            var rig = new GameObject("rig");
            rig.transform.position = new Vector3(5f, 0f, 5f);
            scaler = World.Add<ArCoreCameraScaler>("AR Camera", rig.transform);
            scaler.transform.localPosition = new Vector3(0.5f, 1.5f, -2f);
        });
        Engine.Frames(5);
        Assert.NotNull(scaler.GetComponent<TrackedPoseDriver>());
        Assert.Equal(new Vector3(0.5f, 1.5f, -2f), scaler.transform.localPosition);
        // The rig has no rotation or scale, so the world position is the rig's (5, 0, 5) plus the
        // local offset, which gives (5.5, 1.5, 3).
        Assert.Equal(new Vector3(5.5f, 1.5f, 3f), scaler.transform.position);
    }

    [Fact]
    public void DemoUtilityCapturesAScreenshotIntoPersistentData()
    {
        World.Load(() => World.Add<Utility>("Utility"));
        string path = Utility.GetScreenshotPath();
        Assert.Equal(Application.persistentDataPath, Path.GetDirectoryName(path));
        // The file is read only after two frames, once the capture has been written. Its first
        // four bytes must match the expected header.
        Engine.Frames(2);
        byte[] png = File.ReadAllBytes(path);
        Assert.Equal(new byte[] { 137, 80, 78, 71 }, png[..4]);
    }
}
