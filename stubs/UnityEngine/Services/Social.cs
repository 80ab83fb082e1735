// Stand-in for UnityEngine.Social, the sign-in service (Google Play Games on the phone): Authenticate
// signs in the local user of this machine, its user name as id and name, and answers on a later frame;
// while a test sets SignIn.declines, the user declines and stays signed out.
using System;
using UnityEngine.SocialPlatforms;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public static class Social
    {
        public static SocialPlatform Active { get; } = new SocialPlatform();
        public static LocalUser localUser { get { return Active.localUser; } }
    }
}

namespace UnityEngine.SocialPlatforms
{
    public class SocialPlatform
    {
        public LocalUser localUser { get; } = new LocalUser();
    }

    public class LocalUser
    {
        static LocalUser() { Engine.Hook(Engine.Phase.Reset, () => Social.localUser.authenticated = false); }

        public bool authenticated { get; private set; }
        public string id { get { return authenticated ? Environment.UserName : ""; } }
        public string userName { get { return authenticated ? Environment.UserName : ""; } }

        public void Authenticate(Action<bool> callback)
        {
            Later.Do(() =>
            {
                authenticated = !SignIn.declines;
                Debug.Log(authenticated ? "Social: signed in as " + userName : "Social: sign-in declined");
                callback(authenticated);
            });
        }
    }
}

namespace UnityEngine.StandIn
{
    /// <summary>Only a test sets this: the user declines every sign-in until Reset.</summary>
    public static class SignIn
    {
        static SignIn() { Engine.Hook(Engine.Phase.Reset, () => declines = false); }

        public static bool declines;
    }
}
