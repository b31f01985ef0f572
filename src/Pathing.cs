/*
 * Moves the object toward a target along paths from a Seeker, asking for a new path every
 * repathRate seconds or when SetTarget or Repath ask. OnPathComplete stores the path and picks the
 * waypoint nearest the current position. Update skips waypoints already within
 * nextWaypointDistance, steps toward the next one and flips the sprite to face the motion.
 * AtTarget reports the end of the path, or that there is nothing to follow.
 */
using UnityEngine;
using Pathfinding;
using System.Diagnostics;

public class Pathing : MonoBehaviour {
	
	private GameObject target;
	
	public float speed = 10;
	public float nextWaypointDistance = 40;
	public float repathRate = 0.5f;
	/// <summary>
	/// A far-past value makes the first Update with a target request a path.
	/// </summary>
	private float lastRepath = -9999;
	private Stopwatch timer = new Stopwatch();
	
	public bool zombie;
	public bool disabled;
	
	// Caches
	private Seeker seeker;
	public Path path;
	private int currentWaypoint;
	
	private bool doRepath;
	
	private MinimapBehavior minimapBehavior;
	private float lastUpdateTime;
	
	public void Start () {
		seeker = (Seeker)GetComponent(typeof(Seeker));
		minimapBehavior = FindObjectOfType(typeof(MinimapBehavior)) as MinimapBehavior;
		
		timer.Start();
		
		lastUpdateTime = timer.ElapsedMilliseconds;
	}
	
	public void OnPathComplete (Path p) {
		
		// The object may have moved while the path was computed, so the waypoint nearest in x and
		// y (z is copied from this object) becomes the start instead of index 0. An errored path
		// leaves path null, so movement stays stopped until the next request.
		if (!p.error) {
			
			path = p;
		    
		    bool firstElement = true;
		    double minDistance = 0.0f;
		    int closestIndex = 0;
		    
		    for (int i = 0; i < path.vectorPath.Count; i++) {
		    	
		    	Vector3 waypoint = new Vector3(path.vectorPath[i].x, path.vectorPath[i].y, transform.position.z);
		    	
		    	double candidateDistance = (waypoint - transform.position).sqrMagnitude;
		    	if (firstElement || candidateDistance < minDistance) {
		    		closestIndex = i;
		    		minDistance = candidateDistance;
		    		firstElement = false;
		    	}
		    }
		    
		    currentWaypoint = closestIndex;
		}
	}
	
	public void SetTarget(GameObject obj) {
		target = obj;
		doRepath = true;
	}
	
	public void Update () {
		if (disabled) {
			return;
		}
		
		if (zombie) {
			return;
		}
		
		if (target == null) {
			return;
		}
		
		Rigidbody2D targetRB = target.GetComponent<Rigidbody2D>();
		
		if (Time.time - lastRepath > repathRate) {
			doRepath = true;
		}
		
		if (doRepath && seeker.IsDone ()) {
			// Adds up to half repathRate of random delay to stagger requests; with 0.5, the next
			// repath comes after 0.5 to 0.75 s.
			lastRepath = Time.time+Random.value*repathRate*0.5f;
			seeker.StartPath (transform.position,targetRB.position,OnPathComplete);
			
			doRepath = false;

			
			// Cleared so nothing moves along a stale path until the callback delivers the new one.
			path = null;
		}
		
		if (path == null) {
			return;
		}
		
		// Finished
		if (currentWaypoint == path.vectorPath.Count) {
			return;
		}
		
		// Direction to the next waypoint
		
		Vector3 dist;
		bool nextFound = false;
		// Skips every waypoint already reached, comparing squared distances; with 40 that means
		// within 1600 squared units. It returns when the list runs out.
		while (!nextFound) {
			dist = transform.position - new Vector3(path.vectorPath[currentWaypoint].x, path.vectorPath[currentWaypoint].y, transform.position.z);
	    	double dist_to_waypoint = (dist).sqrMagnitude;
	    	
		    if (dist_to_waypoint < nextWaypointDistance*nextWaypointDistance) {
				currentWaypoint++;
				if (currentWaypoint == path.vectorPath.Count) {
					return;
				}
			}
			else {
				nextFound = true;
			}
		}
		
		Vector3 dir = (new Vector3(path.vectorPath[currentWaypoint].x, path.vectorPath[currentWaypoint].y, transform.position.z)-transform.position).normalized;
		
		// Rotate sprite:
		if (dir.x < 0.0f) {
			transform.localEulerAngles = new Vector3(0.0f, 180.0f, 0.0f);
		}
		else {
			transform.localEulerAngles = new Vector3(0.0f, 0.0f, 0.0f);
		}

		// Multiply by speed
		dir *= speed * Time.deltaTime * 10.0f;
		
		// Move the object
		transform.position += dir;
	}
	
	//////////////////
	// API FUNCTIONS
	//////////////////
	
	public void Repath () {
		doRepath = true;
	}
	
	/// <summary>
	/// Also true when disabled, a zombie or without a target, so callers treat those cases as
	/// arrived.
	/// </summary>
	public bool AtTarget() {
		if (disabled || zombie || target == null) {
			return true;
		}
		if (path != null && currentWaypoint == path.vectorPath.Count) {
			return true;
		}
		return false;
	}
}
