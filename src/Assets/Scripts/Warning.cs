/*
 * Shows its SpriteRenderer for flashDuration seconds after each RegisterHit. Stopping the running
 * coroutines first means a new hit restarts a full flash instead of being cut short when the
 * earlier flash ends.
 */
using System.Collections;
using UnityEngine;

// The warning overlay: flashes when the player is hit.
public class Warning : MonoBehaviour
{
    public float flashDuration = 0.5f;

    void Start()
    {
        GetComponent<SpriteRenderer>().enabled = false;
    }

    public void RegisterHit()
    {
        StopAllCoroutines();
        StartCoroutine(Flash());
    }

    IEnumerator Flash()
    {
        GetComponent<SpriteRenderer>().enabled = true;
        yield return new WaitForSeconds(flashDuration);
        GetComponent<SpriteRenderer>().enabled = false;
    }
}
