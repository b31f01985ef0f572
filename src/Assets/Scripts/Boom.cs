/*
 * Fires a chain of energy beams among mobs that share this object's minimap region. ChainReaction
 * gathers every object carrying one of six tags and keeps those that have not expired and lie in
 * the source region, placing them after the start mob, which SetStartMob must set before Start
 * runs. Beams then fire one every 0.15 seconds, each from one mob to the next in list order.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

public class Boom : MonoBehaviour {

    public float duration;

    private MinimapBehavior minimapBehavior;
    private GameObject startMob;

    void Start() {
        StartCoroutine(ChainReaction());
    }

    public void SetStartMob(GameObject mob) {
        startMob = mob;
    }

    IEnumerator ChainReaction() {
        minimapBehavior = FindObjectOfType<MinimapBehavior>();

        Vector2 sourceRegion = minimapBehavior.Region(transform.position);

        List<string> tags = new List<string>();
        tags.Add("Depression");
        tags.Add("SocialAnxiety");
        tags.Add("Anger");
        tags.Add("Paranoia");
        tags.Add("Terror");
        tags.Add("RejectionAux");

        List<GameObject> mobs = new List<GameObject>();
        foreach (string tag in tags) {
            mobs.AddRange(GameObject.FindGameObjectsWithTag(tag));
        }
        
        // The start mob sits at index 0, so it is the origin of the first beam, and it is skipped
        // below so it appears only once.
        List<GameObject> affectedMobs = new List<GameObject>();
        affectedMobs.Add(startMob);

        foreach(GameObject mob in mobs) {
            if (mob.GetComponent<MobExpiration>().Expired()) {
                continue;
            }

            Vector2 region = minimapBehavior.Region(mob.transform.position);
            if (region == sourceRegion && mob != startMob) {
                affectedMobs.Add(mob);
            }
        }

        // Starting at 1 pairs each mob with the one before it: with the list [S, A, B] the beams
        // go S to A, then A to B.
        for (int idx = 1; idx < affectedMobs.Count; idx++) {
            yield return new WaitForSeconds(0.15f);

            GameObject projectile = Instantiate(Resources.Load("Prefabs/Player/EnergyBeam")) as GameObject;
            // The target's chain reaction is disabled before the beam aimed at it is created.
            affectedMobs[idx].GetComponent<Explodable>().DisableChainReaction();
            projectile.GetComponent<EnergyBeam>().Initialize(affectedMobs[idx - 1].transform.position, affectedMobs[idx], false, false, false);
        }

        yield return null;
    }
}
