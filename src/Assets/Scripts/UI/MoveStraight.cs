/*
 * Moves the body at a constant velocity every frame, clearing any physics velocity and spin before
 * each step.
 */
using UnityEngine;

public class MoveStraight : MonoBehaviour
{
    public Vector2 move;
    public float speed;

    void Start()
    {

    }

    void Update()
    {
        Rigidbody2D rb = GetComponent<Rigidbody2D>();
        rb.velocity = Vector3.zero;
        rb.angularVelocity = 0f;
        rb.MovePosition(rb.position + move * speed * Time.deltaTime);
    }
}
