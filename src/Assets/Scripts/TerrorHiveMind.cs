/*
 * Coordinates all terror mobs through one shared cycle. While at least one terror is registered,
 * it alternates a quiet phase of timeBetweenTerrorAttacks with an active phase that shows the
 * fog-of-war mesh. Each TerrorAI polls CurrentlyTerrorizing to follow the cycle and changes the
 * counter when it registers or leaves.
 */
using UnityEngine;

class TerrorHiveMind : MonoBehaviour
{
    public float timeBetweenTerrorAttacks;
    public float activeTimeForTerrorAttack;
    int activeTerrors;

    GameObject fogOfWar;

    float stateChangeMoment;
    bool currentlyTerrorizing;

    Boosts boostsObj;

    void Start() 
    {
        fogOfWar = GameObject.Find("Fog of war");
        boostsObj = FindObjectOfType<Boosts>();
        stateChangeMoment = Time.time;
    }

    public void AddActiveTerror() {
        activeTerrors += 1;
    }

    public void RemoveActiveTerror() {
        activeTerrors -= 1;
    }

    void Update()
    {
        if (currentlyTerrorizing) {
            float elapsedTime = Time.time - stateChangeMoment;
            // A missing key reads as 0, which means no shortening. Example: 10 s minus a 3 s boost
            // ends the phase after 7 s.
            float timeToApply = activeTimeForTerrorAttack;
            if (PlayerPrefs.GetInt("Shorter terror") != 0) {
                timeToApply -= boostsObj.ShorterTerrorDuration;
            }
            // An empty registry ends the active phase at once, whatever time is left.
            if (activeTerrors <= 0 || elapsedTime > timeToApply) {
                fogOfWar.GetComponent<MeshRenderer>().enabled = false;
                currentlyTerrorizing = false;
                stateChangeMoment = Time.time;
            }
        }
        else {
            float elapsedTime = Time.time - stateChangeMoment;
            if (activeTerrors > 0 && elapsedTime > timeBetweenTerrorAttacks) {
                fogOfWar.GetComponent<MeshRenderer>().enabled = true;
                currentlyTerrorizing = true;
                stateChangeMoment = Time.time;
            }
        }
    }

    public bool CurrentlyTerrorizing() {
        return currentlyTerrorizing;
    }

    public void Freeze() {
        // Moves the phase start five seconds later, which delays whichever transition is pending.
        stateChangeMoment += 5.0f;
    }
}
