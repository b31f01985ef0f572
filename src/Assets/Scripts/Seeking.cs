/*
 * Moves this Rigidbody2D straight toward a target's Rigidbody2D at a fixed speed each frame,
 * stopping within 0.1 units and, if asked, destroying the target there. SetTarget picks the target
 * and that choice; Clicked tests a point against this object's collider.
 */
using UnityEngine;

public class Seeking : MonoBehaviour
{
    // state
    private GameObject target;
    private bool deleteTarget;
    public float speed = 10;

    void Start()
    {
    }

    void Update()
    {
        if(target==null) return;

        // initialing variables for quality of life
        Rigidbody2D rb = GetComponent<Rigidbody2D>();
        Rigidbody2D targetRB = target.GetComponent<Rigidbody2D>();

        // vector towards target
        Vector2 towardsTarget = targetRB.position - rb.position;

        // see if we are close enough to consider the target reached
        if (towardsTarget.magnitude < 0.1)
        {
            if (deleteTarget)
            {
                Destroy(target);
                target=null;
            }
            rb.velocity = Vector3.zero;
            return;

        }

        towardsTarget.Normalize();

        // Clearing velocity and spin leaves MovePosition as the only motion this frame.
        rb.velocity = Vector3.zero;
        rb.angularVelocity = 0;

        // The step is speed * deltaTime along the unit vector; e.g. speed 10 at 60 fps moves about
        // 0.167 units per frame.
        rb.MovePosition(rb.position + towardsTarget * speed * Time.deltaTime);
    }

    public void SetTarget(GameObject target, bool deleteWhenReached = false)
    {
        this.target = target;
        this.deleteTarget = deleteWhenReached;
    }

    public bool Clicked(Vector3 pt)
    {
        Collider2D collider = GetComponent<Collider2D>();
        return collider.OverlapPoint(new Vector2(pt.x, pt.y));
    }

}
