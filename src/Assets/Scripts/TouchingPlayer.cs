/*
 * Tracks whether a collider tagged Player is inside this object's 2D trigger, ignoring colliders
 * on objects named ClickArea, and exposes that flag through IsTouching.
 */
using UnityEngine;

public class TouchingPlayer : MonoBehaviour
{
    bool touching;

    void OnTriggerEnter2D(Collider2D collider)
    {
        if (collider.gameObject.name == "ClickArea") {
            return;
        }
        if (collider.tag == "Player")
        {
            touching = true;
        }

    }

    void OnTriggerExit2D(Collider2D collider)
    {
        if (collider.gameObject.name == "ClickArea") {
            return;
        }
        if (collider.tag == "Player")
        {
            touching = false;
        }

    }

    public bool IsTouching()
    {
        return touching;
    }
}
