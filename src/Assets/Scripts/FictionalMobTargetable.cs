using UnityEngine;

public class FictionalMobTargetable : MonoBehaviour
{
    private float startTime;

    private float duration = 0.5f;

    /*
        Mobs are not targetable immediately after spawning, see use in Globals.cs
    */

    void OnSpawned()
    {
        startTime = Time.time;
    }

    /// <summary>
    /// False for 0.5 s after OnSpawned. Before any OnSpawned, startTime is 0, so it counts from
    /// game start.
    /// </summary>
    public bool IsTargetable()
    {
        return (Time.time - startTime) > duration;
    }
}
