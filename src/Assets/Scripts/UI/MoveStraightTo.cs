using UnityEngine;
using Pathfinding;
using System.Collections.Generic;

/// <summary>
/// Steps toward the target each frame, stopping within 20 units, and cancels any step that ends on
/// an unwalkable grid node.
/// </summary>
public class MoveStraightTo : MonoBehaviour
{
    bool targetSet = false;
    Vector2 target;
    float speed;

    GridGraph gridGraph;

    void Start()
    {
        // Uses the first graph of the scene's AstarPath, and that graph must be a GridGraph or the
        // cast throws.
        gridGraph = (GridGraph)FindObjectOfType<AstarPath>().graphs[0];
    }

    void Update()
    {
        if (!targetSet)
            return;

        if (AtTarget())
            return;

        Rigidbody2D rb = GetComponent<Rigidbody2D>();
        rb.velocity = Vector3.zero;
        rb.angularVelocity = 0f;
        Vector2 dir = (target - rb.position);
        Vector2 move = dir.normalized * speed * Time.deltaTime;
        Vector2 attempt = rb.position + move;

        // We need to check that the path isn't obstructed by terrain or other mobs
        // We detect obstruction by casting a huge line downwards: if at any of those nodes there is an obstruction we cancel the move
        // Current barebones approach, but works:

        bool valid = true;
        Bounds pathExtent = new Bounds();
        // A 0.2 by 0.2 box at the step's end. It is deep in z so nodes at any height are included.
        pathExtent.extents = new Vector3(0.1f, 0.1f, 1000.0f);
        pathExtent.center = new Vector3(attempt.x, attempt.y);
        List<GraphNode> nodesInExtent = gridGraph.GetNodesInRegion(pathExtent);
        foreach (GraphNode node in nodesInExtent)
        {
            if (!node.Walkable)
            {
                valid = false;
                break;
            }
        }

        // Due to some error there occurs sometimes an error in A* causing the spawned runner to get stuck in an
        // invalid position, but outside of the map. This prevents this behaviour by checking for this possibility
        // and cancelling the move, pausing the mob.

        if (valid)
        {
            rb.MovePosition(attempt);
        }
        else
        {
            // Retargeting to the current position makes AtTarget true, which halts the mob until
            // SetTarget is called again.
            target = rb.position;
        }
    }
    
    public void SetTarget(Vector2 target, float speed)
    {
        targetSet = true;
        this.target = target;
        this.speed = speed;
    }

    public bool AtTarget()
    {
        Rigidbody2D rb = GetComponent<Rigidbody2D>();
        // Any target already within 20 units is never moved toward.
        return (target - rb.position).magnitude < 20.0f;
    }

    public void Disable()
    {
        targetSet = false;
    }
}
