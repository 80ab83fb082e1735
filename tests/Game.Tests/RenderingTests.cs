/*
 * Each test loads a world with one object through World.Load, sets private serialized fields with
 * Engine.Set where a component needs them, and checks one rendering helper. The helpers are the
 * animated texture's offsets and scale, the drag threshold, per-layer shadow distances, the pose a
 * camera culls from, and the hologram enemy's effects and sounds.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.StandIn;
using Xunit;

public class RenderingTests
{
    [Fact]
    public void AnimatedTextureStepsThroughItsSheetAndScrolls()
    {
        AnimatedTexture anim = null;
        World.Load(() =>
        {
            anim = World.Add<AnimatedTexture>("water");
            anim.gameObject.AddComponent<MeshRenderer>();
            Transform scale = new GameObject("scale").transform;
            scale.localScale = new Vector3(3f, 1f, 1f);
            Engine.Set(anim, "scaleObject", scale);
        });
        Material mat = anim.GetComponent<Renderer>().material;
        // 30 frames a second over a 2x2 sheet, scrolling one unit a second; v counts from the top.
        AssertVector(new Vector2(0.02f, 0.5f), mat.GetTextureOffset("_MainTex"));
        Engine.frameStep = 0.05f;
        Engine.Frame();
        // The x offset is the time scrolled plus 0.5 when the right column of the sheet shows, and
        // y is 0.5 for the top row. At 0.07 s frame 2 shows bottom-left (0.07, 0). At 0.12 s frame
        // 3 shows bottom-right (0.62, 0). At 0.17 s frame 5 wraps to frame 1, top-right (0.67,
        // 0.5).
        AssertVector(new Vector2(0.07f, 0f), mat.GetTextureOffset("_MainTex"));
        Engine.Frame();
        AssertVector(new Vector2(0.62f, 0f), mat.GetTextureOffset("_MainTex"));
        Engine.Frame();
        AssertVector(new Vector2(0.67f, 0.5f), mat.GetTextureOffset("_MainTex"));
        // The scale is half the sheet per tile, multiplied in x by the scale object's 3, which
        // gives 1.5 in x and 0.5 in y.
        AssertVector(new Vector2(1.5f, 0.5f), mat.GetTextureScale("_MainTex"));
    }

    /// <summary>
    /// Each component is compared to four decimals because offsets built from float time are not
    /// exact.
    /// </summary>
    static void AssertVector(Vector2 expected, Vector2 actual)
    {
        Assert.Equal(expected.x, actual.x, 4);
        Assert.Equal(expected.y, actual.y, 4);
    }

    [Fact]
    public void DragThreshholdSetterScalesTheDragThresholdToTheScreen()
    {
        EventSystem events = null;
        World.Load(() =>
        {
            events = World.Add<EventSystem>("EventSystem");
            // The setter runs during the load, so the threshold has already changed when the load
            // returns.
            events.gameObject.AddComponent<DragThreshholdSetter>();
        });
        // The stand-in phone has 320 dpi: a 64th of an inch is 5 pixels, down from the default 10.
        Assert.Equal(5, events.pixelDragThreshold);
    }

    [Fact]
    public void DisableLightCullingKeepsShadowsOnEveryLayer()
    {
        Light sun = null;
        World.Load(() =>
        {
            sun = World.Add<Light>("sun");
            sun.gameObject.AddComponent<DisableLightCulling>();
        });
        // Unity has 32 layers, and every layer gets the same large shadow cull distance.
        Assert.Equal(32, sun.layerShadowCullDistances.Length);
        Assert.All(sun.layerShadowCullDistances, d => Assert.Equal(99999f, d));
    }

    /// <summary>
    /// OnPreCull runs just before the camera culls, so this records the pose the camera culls from.
    /// The test can still read it after the camera has rendered.
    /// </summary>
    class CullProbe : MonoBehaviour
    {
        public Vector3 position, forward;
        void OnPreCull() { position = transform.position; forward = transform.forward; }
    }

    [Fact]
    public void DisableFrustumCullingCullsFromAboveAndRendersFromItsOwnPose()
    {
        Camera cam = null;
        Quaternion pose = Quaternion.Euler(20f, 45f, 0f);
        World.Load(() =>
        {
            cam = World.Add<Camera>("camera");
            cam.transform.position = new Vector3(5f, 2f, -10f);
            cam.transform.rotation = pose;
            cam.gameObject.AddComponent<DisableFrustumCulling>();
            cam.gameObject.AddComponent<CullProbe>();
        });
        CullProbe probe = cam.GetComponent<CullProbe>();
        // Culling happens from 100 units above the origin, looking straight down, but afterwards
        // the transform is back at the pose set during the load.
        Assert.True(probe.position == new Vector3(0f, 100f, 0f));
        Assert.True(probe.forward == Vector3.down);
        Assert.True(cam.transform.position == new Vector3(5f, 2f, -10f));
        Assert.True(cam.transform.rotation == pose);
    }

    [Fact]
    public void HologramEnemySpawnsWithEffectAndSoundAndHidesWhenHit()
    {
        HologramEnemy enemy = null;
        var spawnSound = new AudioClip { name = "spawn" };
        var dieSound = new AudioClip { name = "die" };
        World.Load(() =>
        {
            enemy = World.Add<HologramEnemy>("hologram");
            enemy.transform.position = new Vector3(3f, 0f, 4f);
            Engine.Set(enemy, "spawnEffect", new GameObject("sparkle"));
            Engine.Set(enemy, "dieEffect", new GameObject("burst"));
            Engine.Set(enemy, "spawnSound", spawnSound);
            Engine.Set(enemy, "dieSound", dieSound);
        });
        // Instantiated copies get the "(Clone)" suffix. The spawn effect and its sound are at the
        // enemy's position, and no die effect exists yet.
        Assert.True(GameObject.Find("sparkle(Clone)").transform.position == enemy.transform.position);
        Assert.Contains(Object.FindObjectsOfType<AudioSource>(), s => s.clip == spawnSound && s.isPlaying && s.transform.position == enemy.transform.position);
        Assert.Null(GameObject.Find("burst(Clone)"));

        enemy.Hit();
        // A hit deactivates the enemy and creates the die effect and the die sound at its
        // position.
        Assert.False(enemy.gameObject.activeSelf);
        Assert.True(GameObject.Find("burst(Clone)").transform.position == enemy.transform.position);
        Assert.Contains(Object.FindObjectsOfType<AudioSource>(), s => s.clip == dieSound && s.isPlaying);
    }
}
