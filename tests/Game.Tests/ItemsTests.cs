using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

public class ItemsTests
{
    [Fact]
    public void DroneLaserShowsItsBeamAndFlashThenGoesBackToItsPool()
    {
        World.Load(() => { });
        GameObject prefab = Engine.RegisterPrefab("DroneLaser", go =>
        {
            var beams = new[] { World.Add<LineRenderer>("beam", go.transform), World.Add<LineRenderer>("glow", go.transform) };
            beams[0].widthMultiplier = 2f;
            World.Add<ParticleSystem>("spark", World.Add<Transform>("muzzleFlash", go.transform));
            Engine.Set(go.AddComponent<DroneLaser>(), "lineRenderers", beams);
            Engine.Set(go.GetComponent<DroneLaser>(), "timeToLive", 1f);
        });
        GameObject laser = ObjectPoolManager.CreatePooled(prefab, Vector3.zero, Quaternion.identity);
        laser.GetComponent<DroneLaser>().Show(new Vector3(0f, 1f, 0f), new Vector3(0f, 1f, 10f));
        LineRenderer beam = laser.transform.Find("beam").GetComponent<LineRenderer>();
        Transform flash = laser.transform.Find("muzzleFlash");
        Assert.Equal(2, beam.positionCount);
        Assert.Equal(new Vector3(0f, 1f, 10f), beam.GetPosition(1));
        Assert.Equal(new Vector3(0f, 1f, 0f), flash.position);
        Assert.True(flash.forward == Vector3.forward);
        Assert.True(flash.GetComponentInChildren<ParticleSystem>().isPlaying);

        Engine.RunFor(0.5f);
        Assert.InRange(beam.widthMultiplier, 1.45f, 1.55f);
        Engine.RunFor(0.6f);
        Assert.False(laser.activeSelf);
        Assert.Same(laser, ObjectPoolManager.CreatePooled(prefab, Vector3.one, Quaternion.identity));
        laser.GetComponent<DroneLaser>().Show(Vector3.zero, Vector3.right);
        Assert.Equal(2f, beam.widthMultiplier);
    }

    [Fact]
    public void ThePoolDestroysWhatItDidNotMakeAndTakesBackItsOwnLater()
    {
        World.Load(() => { });
        GameObject prefab = Engine.RegisterPrefab("Tracer", null);
        var stray = new GameObject("stray");
        ObjectPoolManager.DestroyPooled(stray, 0.5f);
        GameObject tracer = ObjectPoolManager.CreatePooled(prefab, Vector3.zero, Quaternion.identity);
        ObjectPoolManager.DestroyPooled(tracer, 0.5f);
        Engine.RunFor(0.3f);
        Assert.True(stray != null && tracer.activeSelf);
        Engine.RunFor(0.3f);
        Assert.True(stray == null);
        Assert.True(tracer != null && !tracer.activeSelf);
        Assert.Same(tracer, ObjectPoolManager.CreatePooled(prefab, Vector3.one, Quaternion.identity));
        Assert.Equal(Vector3.one, tracer.transform.position);
        Assert.NotSame(tracer, ObjectPoolManager.CreatePooled(prefab, Vector3.zero, Quaternion.identity));
    }
}
