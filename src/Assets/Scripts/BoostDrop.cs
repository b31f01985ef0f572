/*
 * Gives a pickup one boost, chosen at random or by name, and shows that boost's image on itself
 * and on its child named Icon.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class BoostDrop : MonoBehaviour {

    private Boosts.Boost chosenBoost;
    private string[] possibleBoostDrops = new[] { "More ammo", "Free shot", "More health", "Deflect", "Slower depression", "Weaker depression", "Slower projectiles", "Boom", "Slower anger", "Shorter terror", "Shorter paranoia" };

    public void Initialize() {
        System.Random rnd = new System.Random(Globals.GetRndSeed());
        // rnd.Next(n) returns a value from 0 to n-1, so every listed name can be drawn.
        string boostName = possibleBoostDrops[rnd.Next(possibleBoostDrops.Length)];

        Initialize(boostName);
    }

    public void Initialize(string boostName) {

        List<Boosts.Boost> boosts = FindObjectOfType<Boosts>().GetBoosts();

        // The first boost whose InternalName equals the given name is kept.
        foreach (Boosts.Boost boost in boosts) {
            if (boost.InternalName == boostName) {
                chosenBoost = boost;
                break;
            }
        }

        // The sprite path is built from the internal name, so each boost needs an image at
        // "Images/Boosts/Boosts <InternalName>".
        GetComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>("Images/Boosts/Boosts " + chosenBoost.InternalName);
        transform.Find("Icon").gameObject.GetComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>("Images/Boosts/Boosts " + chosenBoost.InternalName);
    }

    public Boosts.Boost GetChosenBoost() {
        return chosenBoost;
    }
}
