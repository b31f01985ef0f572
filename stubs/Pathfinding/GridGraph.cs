// Small working replacement for the A* Pathfinding Project (not its code): grid graph and its nodes.
using System.Collections.Generic;
using UnityEngine;

namespace Pathfinding
{
    public abstract class NavGraph
    {
    }

    public class GraphNode
    {
        public bool Walkable { get; set; }
        // World point of the node's centre.
        public Vector3 position;
        // Grid cell (x along world x, z along world y).
        public readonly int x;
        public readonly int z;

        public GraphNode(int x, int z, Vector3 position)
        {
            this.x = x;
            this.z = z;
            this.position = position;
            Walkable = true;
        }
    }

    // A 2D grid on the world's x/y plane: "width" cells along x, "depth" cells along y.
    public class GridGraph : NavGraph
    {
        public int width;
        public int depth;
        public float nodeSize;
        public Vector3 center;
        public GraphNode[] nodes;

        public GridGraph(int width, int depth, float nodeSize, Vector3 center)
        {
            this.width = width;
            this.depth = depth;
            this.nodeSize = nodeSize;
            this.center = center;
            nodes = new GraphNode[width * depth];
            for (int z = 0; z < depth; z++)
                for (int x = 0; x < width; x++)
                    nodes[z * width + x] = new GraphNode(x, z, new Vector3(OriginX + (x + 0.5f) * nodeSize, OriginY + (z + 0.5f) * nodeSize, center.z));
        }

        float OriginX { get { return center.x - width * nodeSize * 0.5f; } }
        float OriginY { get { return center.y - depth * nodeSize * 0.5f; } }

        // Node at cell (x, z), or null outside the grid.
        public GraphNode GetNode(int x, int z)
        {
            if (x < 0 || z < 0 || x >= width || z >= depth) return null;
            return nodes[z * width + x];
        }

        // Node whose cell holds the world point (x, y), or null outside the grid.
        public GraphNode GetNode(Vector3 point)
        {
            return GetNode(Mathf.FloorToInt((point.x - OriginX) / nodeSize), Mathf.FloorToInt((point.y - OriginY) / nodeSize));
        }

        // Walkable node nearest to the point (the point's own node when walkable), or null when none is.
        public GraphNode GetNearestWalkable(Vector3 point)
        {
            int x = Mathf.Clamp(Mathf.FloorToInt((point.x - OriginX) / nodeSize), 0, width - 1);
            int z = Mathf.Clamp(Mathf.FloorToInt((point.y - OriginY) / nodeSize), 0, depth - 1);
            GraphNode own = GetNode(x, z);
            if (own == null || own.Walkable) return own;
            GraphNode best = null;
            float bestDist = float.MaxValue;
            foreach (GraphNode n in nodes)
            {
                if (!n.Walkable) continue;
                float dx = n.position.x - point.x, dy = n.position.y - point.y;
                float d = dx * dx + dy * dy;
                if (d < bestDist) { bestDist = d; best = n; }
            }
            return best;
        }

        // Marks every node whose centre lies in the box (in x and y).
        public void SetWalkable(Bounds bounds, bool walkable)
        {
            foreach (GraphNode n in GetNodesInRegion(bounds)) n.Walkable = walkable;
        }

        // Nodes whose centres lie in the box in x and y.
        public List<GraphNode> GetNodesInRegion(Bounds bounds)
        {
            List<GraphNode> result = new List<GraphNode>();
            Vector3 min = bounds.min, max = bounds.max;
            int x0 = Mathf.Max(0, Mathf.CeilToInt((min.x - OriginX) / nodeSize - 0.5f));
            int x1 = Mathf.Min(width - 1, Mathf.FloorToInt((max.x - OriginX) / nodeSize - 0.5f));
            int z0 = Mathf.Max(0, Mathf.CeilToInt((min.y - OriginY) / nodeSize - 0.5f));
            int z1 = Mathf.Min(depth - 1, Mathf.FloorToInt((max.y - OriginY) / nodeSize - 0.5f));
            for (int z = z0; z <= z1; z++)
            {
                for (int x = x0; x <= x1; x++)
                {
                    GraphNode n = nodes[z * width + x];
                    Vector3 p = n.position;
                    if (p.x >= min.x && p.x <= max.x && p.y >= min.y && p.y <= max.y) result.Add(n);
                }
            }
            return result;
        }

        // True when an unwalkable node lies on the segment (cells outside the grid are ignored).
        public bool Linecast(Vector3 from, Vector3 to)
        {
            float fx = (from.x - OriginX) / nodeSize, fy = (from.y - OriginY) / nodeSize;
            float tx = (to.x - OriginX) / nodeSize, ty = (to.y - OriginY) / nodeSize;
            int x = Mathf.FloorToInt(fx), z = Mathf.FloorToInt(fy);
            int endX = Mathf.FloorToInt(tx), endZ = Mathf.FloorToInt(ty);
            float dx = tx - fx, dy = ty - fy;
            int stepX = dx > 0 ? 1 : (dx < 0 ? -1 : 0);
            int stepZ = dy > 0 ? 1 : (dy < 0 ? -1 : 0);
            // Segment parameter at the next cell border and per cell, along each axis.
            float tMaxX = stepX == 0 ? float.MaxValue : ((stepX > 0 ? x + 1 - fx : fx - x) / Mathf.Abs(dx));
            float tMaxZ = stepZ == 0 ? float.MaxValue : ((stepZ > 0 ? z + 1 - fy : fy - z) / Mathf.Abs(dy));
            float tDeltaX = stepX == 0 ? float.MaxValue : 1f / Mathf.Abs(dx);
            float tDeltaZ = stepZ == 0 ? float.MaxValue : 1f / Mathf.Abs(dy);
            int maxSteps = Mathf.Abs(endX - x) + Mathf.Abs(endZ - z) + 1;
            for (int i = 0; i <= maxSteps; i++)
            {
                GraphNode n = GetNode(x, z);
                if (n != null && !n.Walkable) return true;
                if (x == endX && z == endZ) break;
                if (tMaxX < tMaxZ) { x += stepX; tMaxX += tDeltaX; }
                else { z += stepZ; tMaxZ += tDeltaZ; }
            }
            return false;
        }

        // A* over walkable nodes with eight neighbours (no cutting past unwalkable corners).
        // Returns the nodes from start to end, or null when there is no way.
        public List<GraphNode> FindPath(GraphNode start, GraphNode end)
        {
            if (start == null || end == null || !start.Walkable || !end.Walkable) return null;
            int count = nodes.Length;
            float[] g = new float[count];
            int[] parent = new int[count];
            bool[] closed = new bool[count];
            for (int i = 0; i < count; i++) { g[i] = float.MaxValue; parent[i] = -1; }
            int startIndex = start.z * width + start.x, endIndex = end.z * width + end.x;
            PriorityQueue<int, float> open = new PriorityQueue<int, float>();
            g[startIndex] = 0f;
            open.Enqueue(startIndex, Heuristic(start, end));
            while (open.Count > 0)
            {
                int current = open.Dequeue();
                if (closed[current]) continue;
                closed[current] = true;
                if (current == endIndex) break;
                int cx = current % width, cz = current / width;
                for (int ox = -1; ox <= 1; ox++)
                {
                    for (int oz = -1; oz <= 1; oz++)
                    {
                        if (ox == 0 && oz == 0) continue;
                        GraphNode next = GetNode(cx + ox, cz + oz);
                        if (next == null || !next.Walkable) continue;
                        if (ox != 0 && oz != 0 && (!GetNode(cx + ox, cz).Walkable || !GetNode(cx, cz + oz).Walkable)) continue;
                        int ni = next.z * width + next.x;
                        if (closed[ni]) continue;
                        float cost = g[current] + (ox != 0 && oz != 0 ? 1.41421356f : 1f);
                        if (cost < g[ni])
                        {
                            g[ni] = cost;
                            parent[ni] = current;
                            open.Enqueue(ni, cost + Heuristic(next, end));
                        }
                    }
                }
            }
            if (!closed[endIndex]) return null;
            List<GraphNode> path = new List<GraphNode>();
            for (int i = endIndex; i != -1; i = parent[i]) path.Add(nodes[i]);
            path.Reverse();
            return path;
        }

        static float Heuristic(GraphNode a, GraphNode b)
        {
            int dx = Mathf.Abs(a.x - b.x), dz = Mathf.Abs(a.z - b.z);
            return Mathf.Max(dx, dz) + 0.41421356f * Mathf.Min(dx, dz);
        }
    }
}
