/*
 * Places and sizes a beam sprite between a source and an end point, and applies its hits all at
 * once when it is set up. Initialize picks the end point at the target's click area and may push
 * it out to a long range. It can then cut the beam short at the nearest live mob on layer 25 or at
 * the nearest obstacle on layer 26. Next it stretches, rotates and centres the sprite and
 * schedules its destruction. It then hits either one target or every live mob in the source's
 * minimap region along the line.
 */
using System.Collections.Generic;
using UnityEngine;

public class EnergyBeam : MonoBehaviour
{
    public float duration;

    //Called from inspector
    public int ammoCost;

    /// <summary>
    /// Found during Initialize and used by HitAll to limit hits to the source's region.
    /// </summary>
    private MinimapBehavior minimapBehavior;

    //Explaining hitMultiple & stopAtFirstMob:
    //  if stopAtFirstMob is true & hitMultiple is false, beam length may be limited by mobs & hit only the closest one
    //  if hitMultiple is true, all mobs in line within the source's minimap region are hit
    //  (doesn't make much sense to have {hitMultiple: false, stopAtFirstMob: false})
    public void Initialize(Vector2 source, GameObject target, bool hitMultiple, bool stopAtFirstMob, bool stopAtObstacle)
    {
        // Defaults to the target's pivot position and is moved to the click area's collider centre
        // when there is one.
        Vector2 dest = new Vector2(target.transform.position.x, target.transform.position.y);

        //mob is considered hit if its click area is hit
        if (target.transform.Find("ClickArea") != null)
        {
            var clickArea = target.transform.Find("ClickArea").GetComponent<Collider2D>();
            var center = clickArea.bounds.center;
            dest = new Vector2(center.x, center.y);
        }

        if (hitMultiple || stopAtFirstMob)
        {
            Extend(source, ref dest);
        }

        if (stopAtFirstMob && !hitMultiple)
        {
            ApplyMobLimit(source, ref dest, ref target);
        }

        //mirror beam: stops at obstacle
        if (stopAtObstacle && ApplyObstaclesLimit(source, ref dest))
        {
            //sparks
            target = null; //the target is no longer the mob, because the beam is hitting an obstacle, not reaching till the mob
            // An obstacle hit leaves target null, so Hit does nothing and only the splash marks
            // the impact point.
            Globals.Splash(dest);
        }
            
        var sprite = transform.Find("Sprite");
        float length = (dest - source).magnitude;
        {
            var spriteRenderer = sprite.GetComponent<SpriteRenderer>();
            var spriteWidth = spriteRenderer.bounds.extents.x * 2;
            // Scales the sprite's x so its width matches the beam; a 600-unit beam on a
            // 100-unit-wide sprite gives a scale of 6.
            sprite.localScale = new Vector3(length / spriteWidth, sprite.localScale.y, sprite.localScale.z);
        }

        var directionVec2 = dest - source;
        // Angle of the beam direction measured from the x axis, so the stretched sprite lines up
        // with the beam.
        float angle = Quaternion.FromToRotation(Vector3.right, directionVec2).eulerAngles.z;
        transform.Rotate(Vector3.forward, angle);

        // Placing the centre at the midpoint makes the sprite span from source to dest.
        transform.position = (source + dest) / 2;

        minimapBehavior = FindObjectOfType<MinimapBehavior>(); 

        // The beam object is removed after duration seconds; hits are not delayed by it.
        Destroy(gameObject, duration);

        if (hitMultiple)
        {
            //hits all
            HitAll(source, dest);
        }
        else
        {
            //hits (at most) one
            Hit(target);
        }
    }

    /// <summary>
    /// Keeps the direction but moves dest 3000 units from the source, so the ray casts reach past
    /// the clicked target.
    /// </summary>
    private void Extend(Vector2 source, ref Vector2 dest)
    {
        Vector2 directionVec2 = dest - source;
        directionVec2.Normalize();

        float bigNumber = 3000;
        dest = source + directionVec2 * bigNumber;
    }

    private void ApplyMobLimit(Vector2 source, ref Vector2 dest, ref GameObject target)
    {
        Vector2 directionVec2 = dest - source;
        float directionMagnitude = (dest - source).magnitude;
        directionVec2.Normalize();

        // Only colliders on layer 25 are tested.
        var mask = 1 << 25;
        var hits = Physics2D.RaycastAll(source, directionVec2, directionMagnitude, mask);
        if (hits.Length <= 0)
        {
            return;
        }

        float minDistance = 0;
        bool first = true;

        foreach (var hit in hits)
        {
            // Each hit collider's parent must have a MobExpiration component; expired mobs are
            // passed over.
            var mobExpiration = hit.collider.transform.parent.gameObject.GetComponent<MobExpiration>();
            bool expired = mobExpiration.Expired();
            if (expired)
            {
                continue;
            }

            Vector2 hitPoint = hit.collider.bounds.center;
            // Squared distance is enough to find the nearest hit, so no square root is taken.
            float distance = (source - hitPoint).sqrMagnitude;
            if (first || distance < minDistance)
            {
                minDistance = distance;
                first = false;

                dest = hitPoint;
                // The collider's parent becomes the new target, so the nearest live mob is hit in
                // place of the clicked one.
                target = hit.collider.gameObject.transform.parent.gameObject;
            }
        }
    }

    /// <summary>
    /// Moves dest to the nearest layer-26 hit point and returns true, or leaves dest unchanged and
    /// returns false when nothing is hit.
    /// </summary>
    private bool ApplyObstaclesLimit(Vector2 source, ref Vector2 dest)
    {
        Vector2 directionVec2 = dest - source;
        float directionMagnitude = (dest - source).magnitude;
        directionVec2.Normalize();

        var mask = 1 << 26;
        var hits = Physics2D.RaycastAll(source, directionVec2, directionMagnitude, mask);

        //check that there is actually a hit
        if (hits.Length <= 0) return false;

        float minDistance = 0;
        bool first = true;

        foreach (var hit in hits)
        {
            float distance = (source - hit.point).sqrMagnitude;
            if (first || distance < minDistance)
            {
                minDistance = distance;
                first = false;

                dest = hit.point;
            }
        }

        return true;
    }

    //hits all mobs in line with minimap
    private void HitAll(Vector2 source, Vector2 dest)
    {
        // Casts along the full beam length, so the end point from Extend sets how far hits reach.
        Vector2 directionVec2 = dest - source;

        var mask = 1 << 25;
        var hits = Physics2D.RaycastAll(source, directionVec2, directionVec2.magnitude, mask);

        // Only objects with these tags are counted as mobs.
        var tags = new List<string>();
        tags.Add("Depression");
        tags.Add("SocialAnxiety");
        tags.Add("Anger");
        tags.Add("Paranoia");
        tags.Add("Terror");
        tags.Add("RejectionAux");

        // The region is taken from the source point, so mobs on the same line in another region
        // are skipped.
        var region = minimapBehavior.Region(source); //this is done to make it so the mobs in different regions (but same line) won't get hit

        foreach (var hit in hits)
        {
            if (!tags.Contains(hit.transform.gameObject.tag))
            {
                continue;
            }

            var mobExpiration = hit.transform.gameObject.GetComponent<MobExpiration>();
            bool expired = mobExpiration.Expired();
            if (expired)
            {
                continue;
            }

            bool inRegion = minimapBehavior.MobPartiallyInRegion(hit.transform.gameObject, region);
            
            if (!inRegion)
            {
                continue;
            }

            Hit(hit.transform.gameObject);
        }
    }

    /// <summary>
    /// Deals one point of damage through MobHealth when present, then calls OnHit on each AI
    /// component that the target has.
    /// </summary>
    private void Hit(GameObject target)
    {
        if (target == null)
        {
            //happens with mirrorbeam that hits a wall
            return;
        }

        if (target.GetComponent<MobHealth>() != null)
        {
            target.GetComponent<MobHealth>().Hit(1);
        }

        var depressionAI = target.GetComponent<DepressionAI>();
        if (depressionAI != null)
        {
            depressionAI.OnHit();
        }

        var socialAnxietyAI = target.GetComponent<SocialAnxietyAI>();
        if (socialAnxietyAI != null)
        {
            socialAnxietyAI.OnHit();
        }

        var angerAI = target.GetComponent<AngerAI>();
        if (angerAI != null)
        {
            angerAI.OnHit();
        }

        var paranoiaAI = target.GetComponent<ParanoiaAI>();
        if (paranoiaAI != null)
        {
            paranoiaAI.OnHit();
        }

        var terrorAI = target.GetComponent<TerrorAI>();
        if (terrorAI != null)
        {
            terrorAI.OnHit();
        }

        var rejectionAuxAI = target.GetComponent<RejectionAuxAI>();
        if (rejectionAuxAI != null)
        {
            rejectionAuxAI.OnHit();
        }
    }
}
