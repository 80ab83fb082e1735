/*
 * Handles a back-button press by calling the static onReturnButtonClicked method on the Android
 * UnityPlayer Java class.
 */
using UnityEngine;

public class QuitBack : BackButton
{
    public override void Press()
    {
        Debug.Log("####################OnReturnButtonClicked1");
        using (AndroidJavaClass cls = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
        {
            cls.CallStatic("onReturnButtonClicked");
        }
    }
}
