/*
 * A pooled projectile that aims at the player's position on spawn and moves straight via
 * MoveStraight. It returns to the "Main" pool after lifetime seconds, or on touching a
 * "Player"-tagged collider, which takes damage. Freeze halts it for 5 seconds and pushes its
 * expiry back by as much.
 */
using PathologicalGames;
using UnityEngine;

public class RejectionWave : MonoBehaviour
{
    public int damage = 2;
    public float lifetime = 20f;

    float spawnMoment;
    float oldSpeed;
    float timeSinceFreeze;
    bool freeze;

    void OnSpawned()
    {
        // A wave despawned while frozen comes back moving.
        if (freeze)
        {
            freeze = false;
            GetComponent<MoveStraight>().speed = oldSpeed;
        }

        spawnMoment = Time.time;

        // Head for where the player is now.
        Vector2 toPlayer = Globals.GetPlayerObject().transform.position - transform.position;
        GetComponent<MoveStraight>().move = toPlayer.normalized;
    }

    void Update()
    {
        if (freeze)
        {
            float now = Time.time;
            float duration = now - timeSinceFreeze;
            if (duration > 5f)
            {
                freeze = false;
                GetComponent<MoveStraight>().speed = oldSpeed;
            }
        }

        if (Time.time - spawnMoment > lifetime)
        {
            PoolManager.Pools["Main"].Despawn(transform);
        }
    }

    void OnTriggerEnter2D(Collider2D collider)
    {
        if (collider.tag == "Player")
        {
            Record.Event("mob attack", "rejection", "wave hit player");
            collider.GetComponent<Player>().RejectionWaveAttack(damage);
            PoolManager.Pools["Main"].Despawn(transform);
        }
    }

    public void Freeze()
    {
        if (!freeze)
        {
            // The speed is saved only on the first freeze, so refreezing a stopped wave does not
            // store 0 as its speed.
            oldSpeed = GetComponent<MoveStraight>().speed;
        }
        GetComponent<MoveStraight>().speed = 0;
        freeze = true;
        timeSinceFreeze = Time.time;
        // Each call adds 5 s, so a 20 s wave frozen once lives 25 s and does not expire while
        // stopped.
        spawnMoment += 5f;
    }
}
