// Part of the services stand-ins: what a device or a service answers comes on a later frame, after
// Update, as the SDKs call back.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.StandIn
{
    internal static class Later
    {
        static readonly List<(int frame, Action action)> queue = new List<(int, Action)>();

        static Later()
        {
            Engine.Hook(Engine.Phase.Update, Run);
            Engine.Hook(Engine.Phase.Reset, queue.Clear);
        }

        internal static void Do(Action action) { queue.Add((Time.frameCount, action)); }

        static void Run()
        {
            var due = queue.Where(q => q.frame < Time.frameCount).ToArray();
            queue.RemoveAll(q => q.frame < Time.frameCount);
            Exception failed = null;
            foreach (var d in due)
                try { d.action(); }
                catch (Exception e) { failed = failed ?? e; }
            if (failed != null) throw failed;
        }
    }
}
