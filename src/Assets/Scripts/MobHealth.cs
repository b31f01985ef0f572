/*
 * Tracks a mob's hit points and shows them as one child marker per point of maxHealth, with a
 * marker active for each point left. Start fixes the starting health and lays the markers out in a
 * row above the sprite or around a circle. Hit and SetHealth change health and refresh which
 * markers show.
 */
using UnityEngine;

public class MobHealth : MonoBehaviour {

    public bool alive = true;
    public bool startAtMax = true;
    public int maxHealth;
    public int startHealth;
    
    int health;
    
    GameObject[] healthPieces;
    
    public GameObject healthPiece;
    public float offsetX;
    public float offsetY;
    public bool circularPlacement;
    public float radius;
    
	void Start () {
        // A startHealth of 0 is treated as unset, so the mob starts at maxHealth.
        if (startHealth == 0 || startAtMax) {
            startHealth = maxHealth;
        }
        health = startHealth;
        if (healthPiece != null) {
            healthPieces = new GameObject[maxHealth];
            SpriteRenderer renderer = GetComponent<SpriteRenderer>();
            if (renderer == null) {
                renderer = transform.Find("MainSprite").gameObject.GetComponent<SpriteRenderer>();
            }
            Bounds parentBounds = renderer.bounds;
            float pieceWidth = healthPiece.GetComponent<SpriteRenderer>().bounds.size.x;
            float pieceHeight = healthPiece.GetComponent<SpriteRenderer>().bounds.size.y;
            if (circularPlacement) {
                Vector2 center = parentBounds.center;
                center += new Vector2(offsetX, offsetY);
                float perimeter = radius * 2 * Mathf.PI;
                // maxArcLength is how many markers, each spaced 10% wider than its sprite, fit
                // around the circle, and angleSpan is the degrees each one takes: radius 1 and
                // width 0.5 give 6.283 / 0.55 = 11.4 markers and 31.5 degrees.
                float maxArcLength = perimeter / (pieceWidth * 1.1f);
                float angleSpan = 360 / maxArcLength;
                
                float angleStart = -maxHealth * angleSpan / 2;
                for (int i=0; i<maxHealth; i++) {
                    // Markers are centred on the up direction; four at 31.5 degrees sit at -47.25,
                    // -15.75, 15.75 and 47.25.
                    float angle = angleStart + angleSpan * i + angleSpan / 2;
                    Vector2 v1 = Quaternion.Euler(0, 0, angle) * new Vector2(0.0f, 1.0f);
                    Vector2 pos = center + radius * v1;
                    healthPieces[i] = Instantiate(healthPiece, new Vector3(pos.x, pos.y, 0), Quaternion.identity) as GameObject;
                    healthPieces[i].transform.parent = transform;
                }
            } else {
                Vector2 first = new Vector2();
                // Centres the row over the sprite: bounds width 2 and three markers 0.4 wide give
                // first.x = min.x + 0.4 and centres at 0.6, 1.0 and 1.4 past min.x.
                first.x = parentBounds.min.x + (parentBounds.size.x - pieceWidth * maxHealth) / 2;
                first.x += offsetX;
                first.y = parentBounds.max.y + offsetY;

                for (int i=0; i<maxHealth; i++) {
                    Vector2 pos = first;
                    pos.x += pieceWidth * (i + 0.5f);
                    healthPieces[i] = Instantiate(healthPiece, new Vector3(pos.x, pos.y, 0), Quaternion.identity) as GameObject;
                    healthPieces[i].transform.parent = transform;
                }
            }
            UpdateHealthPieces();
        }
    }
    
    public void Hit(int damage) {
        int newHealth = health - damage;
        // Health is clamped at 0, and Hit only ever sets alive to false.
        if (newHealth < 0) {
            newHealth = 0;
        }
        health = newHealth;
        if (health == 0) {
            alive = false;
        }
        UpdateHealthPieces();
    }
    
    public int GetHealth() {
        return health;
    }
    
    public void SetHealth(int val) {
        health = val;
        // Unlike Hit, this does not clamp, and a positive value sets alive back to true.
        alive = health > 0;
        UpdateHealthPieces();
    }
    
    void UpdateHealthPieces() {
        if (healthPiece && healthPieces != null) {
            for (int i=maxHealth-1; i>=0; i--) {
                // Marker i shows while i is below health, so health 2 keeps markers 0 and 1
                // active.
                if (i >= health) {
                    healthPieces[i].SetActive(false);
                } else {
                    healthPieces[i].SetActive(true);
                }
            }
        }
    }
    
    public void HideHealth() {
        foreach (GameObject piece in healthPieces) {
            piece.SetActive(false);
        }
    }
    
    public void ShowHealth() {
        UpdateHealthPieces();
    }
}
