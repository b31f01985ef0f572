/*
 * Sets the public destroyed flag when a 2D trigger is entered by a collider tagged Blob, Guard,
 * Patrol, Depression or SocialAnxiety; after Start nothing here clears it.
 */
using UnityEngine;

public class Target : MonoBehaviour
{
    public bool destroyed;
    void Start()
    {
        destroyed = false;
    }

    // Update is called once per frame
    void Update()
    {

    }
    void OnTriggerEnter2D(Collider2D collider)
    {
        if (collider.tag == "Blob" || collider.tag == "Guard" || collider.tag == "Patrol" || collider.tag == "Depression" || collider.tag == "SocialAnxiety")
        {
            destroyed = true;
        }
    }
}
