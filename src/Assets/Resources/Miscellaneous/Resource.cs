using UnityEngine;

// A shard the player picks up: adds amount to the player's resources.
public class Resource : MonoBehaviour {
    public int amount = 1;
}
