/*
 * A projectile that destroys itself when it leaves the minimap region it spawned in. It damages a
 * Player on touching a collider with a listed tag and stops at hard obstacles. Freezing it zeroes
 * its MoveStraight speed for five seconds.
 */
using System.Collections.Generic;
using UnityEngine;

public class Projectile : MonoBehaviour
{
    public int damage;
    public int ammoCost;
    
    public List<string> attackTags = new List<string>();
    
    MinimapBehavior minimapBehavior;
    Vector2 startRegion;

    float oldSpeed;
    float timeSinceFreeze;
    bool freeze;

    void Start()
    {
        minimapBehavior = FindObjectOfType<MinimapBehavior>();
        // The region is fixed at Start, and Update compares the current region against it each
        // frame.
        startRegion = minimapBehavior.Region(gameObject.transform.position);
    }

    void Update()
    {
        if (minimapBehavior.Region(gameObject.transform.position) != startRegion)
        {
            Destroy(gameObject);
        }

        if (freeze)
        {
            float now = Time.time;
            float duration = now - timeSinceFreeze;
            // Example: a projectile frozen at 10 s gets its speed back on the first frame after 15
            // s.
            if (duration > 5f)
            {
                freeze = false;
                GetComponent<MoveStraight>().speed = oldSpeed;
            }
        }
    }

    void OnTriggerEnter2D(Collider2D collider)
    {
        // Any collider tagged with one of attackTags is expected to carry a Player component.
        foreach (string attack in attackTags)
        {
            if (collider.tag == attack)
            {
                Record.Event("mob attack", "social anxiety", "projectile hit player");
                collider.GetComponent<Player>().SocialAnxietyAttack(damage);
                Instantiate(Resources.Load("Prefabs/Mobs/SocialAnxietyProjectileEnd"), transform.position, Quaternion.identity);
                Destroy(gameObject);
            }
        }

        if (collider.tag == "HardObstacle")
        {
            Instantiate(Resources.Load("Prefabs/Mobs/SocialAnxietyProjectileEnd"), transform.position, Quaternion.identity);
            Destroy(gameObject);
        }
    }

    public void Freeze()
    {
        // Only the first freeze stores the speed, so freezing again while frozen keeps the real
        // speed instead of 0 and just restarts the five-second timer.
        if (!freeze)
        {
            oldSpeed = GetComponent<MoveStraight>().speed;
        }
        GetComponent<MoveStraight>().speed = 0;
        freeze = true;
        timeSinceFreeze = Time.time;
    }

    public void MakeFictional()
    {
        SpriteRenderer sprite = transform.Find("Icon").GetComponent<SpriteRenderer>();
        sprite.enabled = false;
    }
}
