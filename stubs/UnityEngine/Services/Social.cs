// Stand-in for UnityEngine.Social, the sign-in service (Google Play Games on the phone): Authenticate
// signs in the local user of this machine, its user name as id and name, and answers on a later frame.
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
                authenticated = true;
                Debug.Log("Social: signed in as " + userName);
                callback(true);
            });
        }
    }
}
