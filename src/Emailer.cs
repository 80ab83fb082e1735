/*
 * Opens the device mail client with a prefilled support message. The body is the inspector text
 * followed by the device model and operating system. The first Emailer to wake becomes the static
 * instance, and later ones leave it unchanged.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Networking;

public class Emailer : MonoBehaviour
{
    [SerializeField] private string subject;
    [SerializeField] private string body;

    public static Emailer emailer;
    public static Emailer Instance()
    {
        return emailer;
    }
    void Awake()
    {
        if (emailer == null)
        {
            emailer = this;
        }
    }
    public void SendEmail()
    {
        string email = "support@studio.example";

        string subject = MyEscapeURL(this.subject);
        string body = MyEscapeURL(this.body + "\n\nDevice Info:\n" + SystemInfo.deviceModel + "\n" + SystemInfo.operatingSystem);
        Application.OpenURL("mailto:" + email + "?subject=" + subject + "&body=" + body);
    }

    string MyEscapeURL(string url)
    {
        // EscapeURL encodes spaces as '+', which a mailto body would show literally, so they are
        // turned into %20.
        return WWW.EscapeURL(url).Replace("+", "%20");
    }
}
