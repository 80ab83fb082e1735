using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

public class CommonComponentsTests
{
    [Fact]
    public void TheMenusFailureToJoinHidesAfterThreeSecondsEachTimeItShows()
    {
        MenuWorld.StartReturning();
        ConnectionOverlay overlay = ConnectionOverlay.Instance();
        GameObject prompt = MenuWorld.Get<GameObject>(overlay, "joinFailPrompt");
        // Running 2.9 then 0.2 seconds straddles the three-second mark: the prompt is visible at
        // 2.9 and hidden by 3.1.
        overlay.ShowJoinFailPrompt(-1);
        Engine.RunFor(2.9f);
        Assert.True(prompt.activeSelf);
        Engine.RunFor(0.2f);
        Assert.False(prompt.activeSelf);

        // Hiding stops the pending timer; the next showing starts a new one.
        overlay.ShowJoinFailPrompt(-1);
        Engine.RunFor(1.5f);
        overlay.Hide();
        // This showing comes 1.5 seconds after the previous one, whose timer would have fired 1.5
        // seconds from here, so the prompt still being visible at 2.9 shows that Hide cancelled
        // it.
        overlay.ShowJoinFailPrompt(-1);
        Engine.RunFor(2.9f);
        Assert.True(prompt.activeSelf);
        Engine.RunFor(0.2f);
        Assert.False(prompt.activeSelf);
    }

    [Fact]
    public void HighlightFlashStartsHiddenAndHidesAfterEachActivation()
    {
        HighlightFlash flash = null;
        World.Load(() => flash = World.Add<HighlightFlash>("flash"));
        // This is checked as soon as World.Load returns, so the flash must deactivate itself while
        // being set up.
        Assert.False(flash.gameObject.activeSelf);
        flash.gameObject.SetActive(true);
        // The 0.4 and 0.2 second steps place the hiding between 0.4 and 0.6 seconds after
        // activation.
        Engine.RunFor(0.4f);
        Assert.True(flash.gameObject.activeSelf);
        Engine.RunFor(0.2f);
        Assert.False(flash.gameObject.activeSelf);
    }

    [Fact]
    public void SinColorTintsTextAndImageBetweenItsColours()
    {
        SinColor sin = null;
        World.Load(() =>
        {
            sin = World.Add<SinColor>("label");
            sin.gameObject.AddComponent<Text>();
            sin.gameObject.AddComponent<Image>();
            sin.ChangeColors(Color.red, Color.blue);
            // With speed 1 the expected phases are plain: at time π/2 the tint is fully the second
            // colour, blue, and at 3π/2 fully the first, red.
            Engine.Set(sin, "speed", 1f);
        });
        Engine.RunUntil(() => Time.time >= Mathf.PI / 2f);
        Color text = sin.GetComponent<Text>().color;
        Assert.Equal(text, sin.GetComponent<Image>().color);
        Assert.True(text.b > 0.99f && text.r < 0.01f);
        Engine.RunUntil(() => Time.time >= 3f * Mathf.PI / 2f);
        Assert.True(sin.GetComponent<Text>().color.r > 0.99f);
    }

    [Fact]
    public void DotPulseScalesBetweenNothingAndOneAndAHalf()
    {
        dotPulse dot = null;
        World.Load(() => dot = World.Add<dotPulse>("dot"));
        float min = float.MaxValue, max = 0f;
        // The test relies on 200 frames covering a full pulse, so the smallest scale must come
        // near 0 and the largest reach 1.45 to 1.5.
        for (int i = 0; i < 200; i++)
        {
            Engine.Frame();
            min = Mathf.Min(min, dot.transform.localScale.x);
            max = Mathf.Max(max, dot.transform.localScale.x);
        }
        Assert.InRange(min, 0f, 0.05f);
        Assert.InRange(max, 1.45f, 1.5f);
    }

    [Fact]
    public void FaceCameraTurnsAboutTheVerticalAxisTowardTheMainCamera()
    {
        FaceCamera face = null;
        World.Load(() =>
        {
            // The camera is 10 units to the right and 20 up, yet the sign must face +x with its up
            // still world up, so the height difference is ignored.
            World.Add<Camera>("camera").transform.position = new Vector3(10f, 20f, 0f);
            face = World.Add<FaceCamera>("sign");
        });
        Engine.Frame();
        // Vector3's == compares within a small tolerance, which is why these checks use it rather
        // than Assert.Equal.
        Assert.True(face.transform.forward == Vector3.right);
        Assert.True(face.transform.up == Vector3.up);
    }

    [Fact]
    public void AlertWindowOpensWithMessageAndTitle()
    {
        World.Load(() =>
        {
            AlertWindow alert = World.Add<AlertWindow>("alert");
            World.Add<Text>("titleText", alert.transform);
            World.Add<Text>("text", alert.transform);
            // The window child starts inactive, so the check below shows that Open activates it.
            new GameObject("window").transform.SetParent(alert.transform);
            alert.transform.Find("window").gameObject.SetActive(false);
        });
        AlertWindow.Instance().Open("No connection", "Oops");
        Assert.Equal("Oops", AlertWindow.Instance().transform.Find("titleText").GetComponent<Text>().text);
        Assert.Equal("No connection", AlertWindow.Instance().transform.Find("text").GetComponent<Text>().text);
        Assert.True(AlertWindow.Instance().transform.Find("window").gameObject.activeSelf);
    }

    [Fact]
    public void SingletonFindsTheObjectInTheSceneAgainOnceItIsDestroyed()
    {
        AlertWindow first = null;
        World.Load(() => first = World.Add<AlertWindow>("alert"));
        Assert.Same(first, Singleton<AlertWindow>.Instance);
        // Unity destroys objects at the end of the frame, so the cached instance is still returned
        // until Engine.Frame runs; after that, Unity's overloaded == reports it as null, and a
        // newly added AlertWindow is found.
        Object.Destroy(first.gameObject);
        Assert.Same(first, Singleton<AlertWindow>.Instance);
        Engine.Frame();
        Assert.True(Singleton<AlertWindow>.Instance == null);
        AlertWindow second = World.Add<AlertWindow>("alert");
        Assert.Same(second, Singleton<AlertWindow>.Instance);
    }

    [Fact]
    public void DontDestroyKeepsItsObjectAcrossASceneLoad()
    {
        DontDestroy keep = null;
        Transform other = null;
        World.Load(() =>
        {
            keep = World.Add<DontDestroy>("music");
            other = new GameObject("level").transform;
        });
        Engine.RegisterScene("Next", () => new GameObject("next"));
        SceneManager.LoadScene("Next");
        Engine.Frame();
        Assert.True(keep != null && keep.gameObject.activeInHierarchy);
        // This null check uses Unity's test for destroyed objects, so it confirms that the load
        // destroyed the plain object.
        Assert.True(other == null);
        Assert.Equal("Next", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void ArButtonHidesItself()
    {
        ArButton button = null;
        World.Load(() => button = World.Add<ArButton>("arButton"));
        // No frame runs, so the button must hide itself during loading.
        Assert.False(button.gameObject.activeSelf);
    }
}
