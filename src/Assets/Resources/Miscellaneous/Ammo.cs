using UnityEngine;

// A flame the player picks up to refill the lamp.
public class Ammo : MonoBehaviour {
    public int Quantity = 1;

    bool frozen;
    float timeSinceFreeze;

    void Update () {
        if (frozen && Time.time - timeSinceFreeze > 5.0f) {
            frozen = false;
            GetComponent<Animator>().speed = 1;
        }
    }

    public void Freeze() {
        frozen = true;
        GetComponent<Animator>().speed = 0;
        timeSinceFreeze = Time.time;
    }
}
