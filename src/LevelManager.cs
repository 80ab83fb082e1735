using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Which map a new room uses, and loading a map's scene (named after its Level).
/// </summary>
public static class LevelManager
{
    public static int HostLevel()
    {
        return (int)(GameController.arMode ? Level.AR : Level.BLITZ);
    }

    public static AsyncOperation LoadLevel(Level level)
    {
        return SceneManager.LoadSceneAsync(level.ToString());
    }
}
