// Stand-in for UnityEngine.Camera: keeps its settings and draws nothing. Each frame, after
// LateUpdate, every enabled camera of the active objects sends OnPreCull, OnPreRender and
// OnPostRender to the scripts on its object, as Render() does for one camera. The projection is real.
using System.Linq;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;
        public float orthographicSize = 5f;
        Matrix4x4? culling;

        static Camera() { Engine.Hook(Engine.Phase.Render, () => { foreach (Camera c in All()) c.Render(); }); }

        static Camera[] All()
        {
            return Engine.Live().Where(g => g.activeInHierarchy).SelectMany(g => g.components).OfType<Camera>().Where(c => c.enabled && !c.destroyed).ToArray();
        }

        /// <summary>The first enabled camera of the active objects.</summary>
        public static Camera main { get { return All().FirstOrDefault(); } }

        Matrix4x4 projection
        {
            get { return Matrix4x4.Perspective(fieldOfView, Screen.width / (float)Screen.height, 0.3f, 1000f); }
        }

        /// <summary>World to camera space: the camera looks down its local +z, camera space down -z.</summary>
        Matrix4x4 worldToCamera
        {
            get
            {
                Matrix4x4 flip = Matrix4x4.identity;
                flip.m22 = -1f;
                return flip * transform.worldToLocalMatrix;
            }
        }

        public Matrix4x4 cullingMatrix
        {
            get { return culling ?? projection * worldToCamera; }
            set { culling = value; }
        }

        /// <summary>x and y from 0 to 1 across the view, z the distance in front of the camera.</summary>
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 view = worldToCamera.MultiplyPoint3x4(position);
            Vector4 clip = projection * new Vector4(view.x, view.y, view.z, 1f);
            return new Vector3((clip.x / clip.w + 1f) * 0.5f, (clip.y / clip.w + 1f) * 0.5f, -view.z);
        }

        public void Render()
        {
            foreach (string message in new[] { "OnPreCull", "OnPreRender", "OnPostRender" })
                foreach (MonoBehaviour mb in gameObject.GetComponents<MonoBehaviour>())
                    if (mb.enabled && !mb.destroyed) Engine.Send(mb, message, null);
        }
    }
}
