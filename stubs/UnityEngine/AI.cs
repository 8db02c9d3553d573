// Stands in for the Unity engine's navigation: no pathfinding, an agent goes straight to its destination.
namespace UnityEngine.AI {
    public struct NavMeshTriangulation { public Vector3[] vertices; }

    public static class NavMesh {
        /// <summary>The scene's navmesh, set by the host.</summary>
        public static NavMeshTriangulation triangulation = new NavMeshTriangulation { vertices = new Vector3[0] };
        public static NavMeshTriangulation CalculateTriangulation() => triangulation;
    }

    public class NavMeshAgent : Behaviour {
        public bool updatePosition = true;
        public float speed, radius, stoppingDistance;
        public int avoidancePriority;
        Vector3 next, destination;
        bool placed, hasDestination;

        /// <summary>Where the agent is; it starts where its object stands.</summary>
        public Vector3 nextPosition {
            get => placed ? next : transform.position;
            set { next = value; placed = true; }
        }

        public Vector3 steeringTarget => hasDestination ? destination : nextPosition;

        public bool SetDestination(Vector3 target) {
            destination = target;
            hasDestination = true;
            return true;
        }

        /// <summary>Each frame: straight toward the destination by speed × deltaTime.</summary>
        internal void Move() {
            if (!hasDestination) return;
            Vector3 gap = destination - nextPosition;
            float step = speed * Time.deltaTime;
            nextPosition = gap.magnitude <= step ? destination : nextPosition + gap.normalized * step;
            if (updatePosition) transform.position = nextPosition;
        }
    }
}
