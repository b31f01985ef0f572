/*
 * Applies one melee hit over a circular sector and draws that sector. Initialize aims the object
 * from source toward target, schedules its destruction after duration and starts Hit. Hit damages
 * each collider with a listed tag that lies within radius and within the arc of width angle. The
 * sector outline is then built from the same source, radius and angle.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Melee : MonoBehaviour {
    public float duration;
    public float radius;
    public float angle;
    public int damage;

    Vector2 source;
    Vector2 target;
    
    public void Initialize(Vector2 source, Vector2 target) {
        this.source = source;
        this.target = target;
        
        Vector2 direction = this.target - this.source;
        Quaternion rotation = Quaternion.FromToRotation(Vector3.right, direction);
        float angle = rotation.eulerAngles.z;
        transform.Rotate(Vector3.forward, angle);
        
        transform.position = source;           
        
        Destroy(gameObject, duration);
        // StartCoroutine runs Hit up to its first yield at once, so damage lands before this
        // method returns.
        StartCoroutine(Hit());
        
        // Draw the filled projectile
        Vector2 middle = (target - source).normalized * radius;
        // edge1 is the aim vector turned back by half the arc; with angle 90 it sits 45 degrees
        // clockwise of the aim.
        Vector2 edge1 = Quaternion.Euler(0, 0, -this.angle/2) * middle;
        List<Vector3> points = new List<Vector3>();
        points.Add(source);
        int numSegments = 20;
        // The rim points are angle/20 degrees apart, so for angle 90 they step 4.5 degrees from
        // -45 to +45, giving 22 points with the source.
        for (int i=0; i<=numSegments; i++) {
            Vector2 v = Quaternion.Euler(0, 0, i*this.angle/numSegments) * edge1;
            points.Add(source + v);
        }
        LineRenderer renderer = GetComponent<LineRenderer>();
        renderer.positionCount = points.Count;
        renderer.SetPositions(points.ToArray());
    }
    
    IEnumerator Hit() {
        Vector2 middle = (target - source).normalized * radius;
        Vector2 edge1 = Quaternion.Euler(0, 0, -this.angle/2) * middle;
        
        List<string> tags = new List<string>();
        tags.Add("Blob");
        tags.Add("Guard");
        tags.Add("Patrol");
        tags.Add("Target");
        tags.Add("Depression");
        tags.Add("SocialAnxiety");

        // check collissions
        Collider2D[] colliders = Physics2D.OverlapCircleAll(source, radius);
        foreach (Collider2D col in colliders) {
            if (!tags.Contains(col.transform.gameObject.tag)) {
                continue;
            }
            Vector2 enemyPosition = new Vector2(col.transform.position.x, col.transform.position.y);
            Vector2 targetEnemy = enemyPosition - source;
            // The z rotation from edge1 to the enemy lies in [0, 360), so only enemies within
            // angle degrees counterclockwise of edge1 pass.
            double proj = Quaternion.FromToRotation(edge1, targetEnemy).eulerAngles.z;
            if (proj > angle) {
                continue;
            }
            col.GetComponent<MobHealth>().Hit(damage);
        }
        yield return null;
    }
}
