using PathologicalGames;
using UnityEngine;
using UnityEngine.SceneManagement;

public class Splash : MonoBehaviour
{
    public float lifespan;
    
    public void OnSpawned()
    {
        // Each spawn schedules its own return to the Main pool after lifespan seconds.
        PoolManager.Pools["Main"].Despawn(transform, lifespan);
    }
    
    // Update is called once per frame
    void Update()
    {
    }
}
