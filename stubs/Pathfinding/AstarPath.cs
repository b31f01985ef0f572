// Small working replacement for the A* Pathfinding Project (not its code): the scene object holding the graphs.
using Pathfinding;
using UnityEngine;

public class AstarPath : MonoBehaviour
{
    // The host fills this, e.g. graphs = new NavGraph[] { new GridGraph(81, 81, 40f, new Vector3(1620f, 1620f, 0f)) }.
    public NavGraph[] graphs = new NavGraph[0];
}
