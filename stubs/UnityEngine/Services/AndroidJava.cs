// Stand-in for UnityEngine's Android bridge (AndroidJavaClass, AndroidJavaObject, AndroidJavaRunnable):
// no Android host is here. Calls are logged and return nothing, as on a device without that class: a
// getter or a call with a result gives null or 0. The billing calls of the custom UnityPlayer answer
// unpaid: "purchaseProduct" is only remembered, and nothing is restored; a purchase is reported only
// when a test calls Billing.ReportPurchase.
using System;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public delegate void AndroidJavaRunnable();

    public class AndroidJavaObject : IDisposable
    {
        protected readonly string className;

        internal AndroidJavaObject(string className) { this.className = className; }

        public void Call(string methodName, params object[] args) { Log("Call", methodName, args); }

        public T Call<T>(string methodName, params object[] args)
        {
            Log("Call", methodName, args);
            return default(T);
        }

        public void Dispose() { }

        protected void Log(string kind, string member, object[] args)
        {
            Debug.Log("Android " + className + ": " + kind + " " + member + "(" + string.Join(", ", args ?? new object[0]) + ")");
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }

        public void CallStatic(string methodName, params object[] args)
        {
            Log("CallStatic", methodName, args);
            if (className == "com.unity3d.player.UnityPlayer" && methodName == "purchaseProduct" && args.Length == 1)
                Billing.requested.Add(args[0] as string);
        }

        public T CallStatic<T>(string methodName, params object[] args)
        {
            Log("CallStatic", methodName, args);
            return default(T);
        }

        public T GetStatic<T>(string fieldName)
        {
            Log("GetStatic", fieldName, null);
            return default(T);
        }
    }
}

namespace UnityEngine.StandIn
{
    /// <summary>The device's billing behind the custom UnityPlayer: purchases the game asked for, unpaid.</summary>
    public static class Billing
    {
        /// <summary>Product indices the game asked "purchaseProduct" for and that were not reported yet.</summary>
        public static readonly List<string> requested = new List<string>();

        static Billing() { Engine.Hook(Engine.Phase.Reset, requested.Clear); }

        /// <summary>Only a test calls this: the oldest purchase asked for is paid, and reported as the native
        /// plug-in does, by SendMessage("OnPurchaseSuccess", index) to the named game object. False when
        /// nothing was asked for.</summary>
        public static bool ReportPurchase(string gameObjectName)
        {
            if (requested.Count == 0) return false;
            string index = requested[0];
            requested.RemoveAt(0);
            GameObject target = GameObject.Find(gameObjectName);
            if (target == null) Debug.Log("SendMessage: object " + gameObjectName + " not found!");
            else target.SendMessage("OnPurchaseSuccess", index);
            return true;
        }
    }
}
