// Stand-in for UnityEngine.AI: the navigation mesh is one flat walkable plane without edges, at the
// height a host sets (NavMesh.planeHeight, 0 by default), in every area. NavMeshAgent walks straight
// toward its destination each frame at its speed; NavMeshObstacle only keeps its radius.
using UnityEngine.StandIn;

namespace UnityEngine.AI
{
    public struct NavMeshHit
    {
        public Vector3 position { get; internal set; }
        public float distance { get; internal set; }
    }

    public sealed class NavMeshPath
    {
        public Vector3[] corners { get; internal set; } = new Vector3[0];
    }

    public static class NavMesh
    {
        public const int AllAreas = -1;

        /// <summary>Stand-in setting: the height of the walkable plane.</summary>
        public static float planeHeight;

        internal static Vector3 OnPlane(Vector3 p) { return new Vector3(p.x, planeHeight, p.z); }

        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = new NavMeshHit { position = OnPlane(sourcePosition), distance = Mathf.Abs(sourcePosition.y - planeHeight) };
            if (hit.distance <= maxDistance) return true;
            hit = default(NavMeshHit);
            return false;
        }

        /// <summary>True when an edge stops the way; the plane has none, so the target is reached.</summary>
        public static bool Raycast(Vector3 sourcePosition, Vector3 targetPosition, out NavMeshHit hit, int areaMask)
        {
            hit = new NavMeshHit { position = OnPlane(targetPosition), distance = Vector3.Distance(OnPlane(sourcePosition), OnPlane(targetPosition)) };
            return false;
        }

        public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, int areaMask, NavMeshPath path)
        {
            path.corners = new[] { OnPlane(sourcePosition), OnPlane(targetPosition) };
            return true;
        }
    }

    public sealed class NavMeshAgent : Behaviour
    {
        public float speed = 3.5f;
        Vector3 target;
        bool walking;
        Vector3 moved;

        static NavMeshAgent() { Engine.Hook(Engine.Phase.Update, WalkAll); }

        public Vector3 destination
        {
            get { return walking ? target : transform.position; }
            set { SetDestination(value); }
        }

        public Vector3 velocity { get { return moved; } }

        public bool isOnOffMeshLink { get { return false; } }

        public bool SetDestination(Vector3 target)
        {
            this.target = NavMesh.OnPlane(target);
            walking = true;
            return true;
        }

        static void WalkAll()
        {
            foreach (GameObject go in Engine.Live())
                if (go.activeInHierarchy)
                    foreach (NavMeshAgent agent in go.GetComponents<NavMeshAgent>())
                        if (agent.enabled) agent.Walk();
        }

        void Walk()
        {
            moved = Vector3.zero;
            if (!walking || Time.deltaTime <= 0f) return;
            Vector3 from = NavMesh.OnPlane(transform.position);
            transform.position = Vector3.MoveTowards(from, target, speed * Time.deltaTime);
            moved = (transform.position - from) / Time.deltaTime;
            walking = transform.position != target;
        }
    }

    public sealed class NavMeshObstacle : Behaviour
    {
        public float radius = 0.5f;
    }
}
