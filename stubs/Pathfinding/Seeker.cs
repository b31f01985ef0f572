// Small working replacement for the A* Pathfinding Project (not its code): Seeker, Path and the path callback.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Pathfinding
{
    public delegate void OnPathDelegate(Path p);

    public class Path
    {
        // Waypoints in world points, from the start to the end.
        public List<Vector3> vectorPath = new List<Vector3>();
        // True when there is no way (or no graph).
        public bool error;
    }

    public class Seeker : MonoBehaviour
    {
        Path pending;

        // Searches at once; the callback gets the result on a later frame, as the library's does.
        public Path StartPath(Vector3 start, Vector3 end, OnPathDelegate callback)
        {
            Path p = Search(start, end);
            pending = p;
            StartCoroutine(Deliver(p, callback));
            return p;
        }

        // True when no asked path awaits its callback.
        public bool IsDone()
        {
            return pending == null;
        }

        void OnDisable()
        {
            // Deactivation stops the delivering coroutine; do not stay busy forever.
            pending = null;
        }

        IEnumerator Deliver(Path p, OnPathDelegate callback)
        {
            yield return null;
            if (pending != p) yield break;
            pending = null;
            if (callback != null) callback(p);
        }

        static Path Search(Vector3 start, Vector3 end)
        {
            Path p = new Path();
            AstarPath astar = Object.FindObjectOfType<AstarPath>();
            GridGraph grid = astar != null ? astar.graphs?.OfType<GridGraph>().FirstOrDefault() : null;
            if (grid == null) { p.error = true; return p; }
            GraphNode startNode = grid.GetNearestWalkable(start);
            GraphNode endNode = grid.GetNearestWalkable(end);
            List<GraphNode> nodes = grid.FindPath(startNode, endNode);
            if (nodes == null) { p.error = true; return p; }
            foreach (GraphNode n in nodes) p.vectorPath.Add(n.position);
            // The exact start and end points stand in for their nodes' centres when they lie on those nodes.
            if (grid.GetNode(start) == startNode) p.vectorPath[0] = start;
            if (grid.GetNode(end) == endNode)
            {
                if (nodes.Count == 1) p.vectorPath.Add(end);
                else p.vectorPath[p.vectorPath.Count - 1] = end;
            }
            return p;
        }
    }
}
