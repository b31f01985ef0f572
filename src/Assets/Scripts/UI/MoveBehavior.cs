/*
 * Previews a move from this object to a chosen destination and charges energy for it. SetPosition
 * sets the destination and turns the preview on. Each Update places the target marker there, then
 * draws a valid line over the distance the current energy covers and an invalid line over the
 * rest, tinting the marker by whether any distance is missing. MoveAtPosition spends energy equal
 * to the full distance and hides the preview, AtPosition tests a point against the marker's
 * collider while shown, and CanMove compares energy with the distance.
 */
using UnityEngine;

public class MoveBehavior : MonoBehaviour
{
    private GameObject moveTarget;
    private GameObject validMoveLine;
    private GameObject invalidMoveLine;

    private GameObject player;
    private Energy energy;
    private bool showing;
    private Vector3 destination;

    void Start()
    {
        // The marker and both lines are looked up by tag, so an object with each tag must exist
        // when this starts.
        moveTarget = GameObject.FindGameObjectWithTag("MoveTarget");
        validMoveLine = GameObject.FindGameObjectWithTag("ValidMoveLine");
        invalidMoveLine = GameObject.FindGameObjectWithTag("InvalidMoveLine");

        player = gameObject;
        energy = player.GetComponent<Energy>();
    }

    void Update ()
    {
        // Move target
        moveTarget.transform.position = destination;

        float radius = moveTarget.GetComponent<CircleCollider2D>().radius;

        Vector3 pos = player.transform.position;
        Vector3 goal = destination;

        Vector3 diff = goal - pos;

        float currentEnergy = this.energy.GetEnergy();
        // The local energy shadows the field and is clamped from 0 up to the full distance. For
        // example, distance 10 and energy 4 draw the valid line out to 4 units and the invalid
        // line over the remaining 6.
        float energy = currentEnergy < 0 ? 0 : currentEnergy;
        energy = energy > diff.magnitude ? diff.magnitude : energy;

        if (energy == 0)
        {
            validMoveLine.GetComponent<SpriteRenderer>().enabled = false;
        }
        else
        {
            validMoveLine.GetComponent<SpriteRenderer>().enabled = showing;
            Vector3 validEnd = pos + diff.normalized * energy;
            // When energy covers the whole distance, the valid line stops one marker radius short
            // of the goal so it ends at the marker's edge.
            if (Mathf.Abs(energy - diff.magnitude) < 0.001) SetLine(validMoveLine, pos + diff.normalized * radius, validEnd - diff.normalized * radius);
            else SetLine(validMoveLine, pos + diff.normalized * radius, validEnd);
        }

        float missing = diff.magnitude - energy;
        missing = missing < 0 ? 0 : missing;
        missing = missing > diff.magnitude ? diff.magnitude : missing;

        if (missing == 0)
        {
            invalidMoveLine.GetComponent<SpriteRenderer>().enabled = false;
        }
        else
        {
            invalidMoveLine.GetComponent<SpriteRenderer>().enabled = showing;
            Vector3 invalidStart = pos + diff.normalized * energy;
            // With no usable energy, the invalid line starts one radius out from the player,
            // matching the valid line's start offset.
            if (Mathf.Abs(missing - diff.magnitude) < 0.001) SetLine(invalidMoveLine, invalidStart + diff.normalized * radius, goal - diff.normalized * radius);
            else SetLine(invalidMoveLine, invalidStart, goal - diff.normalized * radius);
        }

        moveTarget.GetComponent<SpriteRenderer>().enabled = showing;
        if (missing == 0) moveTarget.GetComponent<SpriteRenderer>().color = validMoveLine.GetComponent<SpriteRenderer>().color;
        else moveTarget.GetComponent<SpriteRenderer>().color = invalidMoveLine.GetComponent<SpriteRenderer>().color;
    }

    private void SetLine(GameObject line, Vector3 start, Vector3 end)
    {
        Vector3 diff = end - start;
        line.transform.position = start + diff / 2;
        line.transform.localScale = new Vector3(diff.magnitude, line.transform.localScale.y, line.transform.localScale.z);

        // The sprite is centered on the segment, stretched along its local x axis to the segment's
        // length, and turned about z by the angle from world right to the segment.
        float angle = Quaternion.FromToRotation(Vector3.right, diff).eulerAngles.z;
        line.transform.rotation = Quaternion.AngleAxis(angle, Vector3.forward);
    }

    public void SetPosition(Vector3 pos)
    {
        destination = pos;
        showing = true;
    }

    public void MoveAtPosition()
    {
        Vector3 pos = player.transform.position;
        Vector3 goal = destination;

        Vector3 diff = goal - pos;

        energy.SpendEnergy(diff.magnitude);

        showing = false;
    }

    public bool AtPosition(Vector3 pos)
    {
        if (!showing) return false;
        return moveTarget.GetComponent<CircleCollider2D>().OverlapPoint(new Vector2(pos.x, pos.y));
    }

    public bool CanMove()
    {
        Vector3 pos = player.transform.position;
        Vector3 goal = destination;

        Vector3 diff = goal - pos;

        return energy.GetEnergy() >= diff.magnitude;
    }
}
