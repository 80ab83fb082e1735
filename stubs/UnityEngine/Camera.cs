// Stand-in for UnityEngine.Camera: keeps its settings and draws nothing.
using System.Linq;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;

        /// <summary>The first enabled camera of the active objects.</summary>
        public static Camera main
        {
            get { return Engine.Live().Where(g => g.activeInHierarchy).SelectMany(g => g.components).OfType<Camera>().FirstOrDefault(c => c.enabled); }
        }
    }
}
