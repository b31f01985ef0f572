/*
 * Holds the player's hit points and the three shield flags, which are stored as PlayerPrefs
 * values. Each shield is tied to an exact health value: 6, 4 or 2. A hit at that value with the
 * matching shield up spends the shield instead of health, and a heal at that value with the shield
 * bought but spent restores the shield instead of adding a point. Every change sets a flag that UI
 * code reads with UINeedsUpdating and clears with ResetUpdateFlag.
 */
using UnityEngine;

public class PlayerHealth : MonoBehaviour
{
    public int maxHealth;
    /// <summary>
    /// Starts at 0 until SetHealth or AddHealth runs, while alive starts true.
    /// </summary>
    private int health;
    private bool updateUI;

    public bool alive = true;

    // Start is called before the first frame update
    void Start()
    {

    }

    public void Hit(int damage)
    {
        updateUI = true;

        if (health == 6 && PlayerPrefs.GetInt("Shield 1") == 1)
        {
            PlayerPrefs.SetInt("Shield 1", 0);
            return;
        }

        if (health == 4 && PlayerPrefs.GetInt("Shield 2") == 1)
        {
            PlayerPrefs.SetInt("Shield 2", 0);
            return;
        }

        if (health == 2 && PlayerPrefs.GetInt("Shield 3") == 1)
        {
            PlayerPrefs.SetInt("Shield 3", 0);
            return;
        }

        // Example: health 3 and damage 5 give 0 and mark the player dead.
        int newHealth = health - damage;
        if (newHealth < 0)
            newHealth = 0;

        health = newHealth;

        if (health == 0)
        {
            // Player is dead
            alive = false;
        }

        PlayerPrefs.SetInt("PlayerHealth", health);
        // Only hits that reach health are counted; hits absorbed by a shield return earlier.
        PlayerPrefs.SetInt("Hits in the last level", PlayerPrefs.GetInt("Hits in the last level") + 1);
    }

    public void AddHealth()
    {
        // If we have a shield we cannot exceed max health
        if (health >= maxHealth && PlayerPrefs.GetInt("Shield 1") == 1)
            return;

        updateUI = true;

        // Example: at health 6 with shield 1 bought but spent, the heal restores the shield and
        // health stays 6.
        if (health == 6 && PlayerPrefs.GetInt("Bought Shield 1") == 1 && PlayerPrefs.GetInt("Shield 1") == 0)
        {
            PlayerPrefs.SetInt("Shield 1", 1);
            return;
        }

        if (health == 4 && PlayerPrefs.GetInt("Bought Shield 2") == 1 && PlayerPrefs.GetInt("Shield 2") == 0)
        {
            PlayerPrefs.SetInt("Shield 2", 1);
            return;
        }

        if (health == 2 && PlayerPrefs.GetInt("Bought Shield 3") == 1 && PlayerPrefs.GetInt("Shield 3") == 0)
        {
            PlayerPrefs.SetInt("Shield 3", 1);
            return;
        }

        if (health >= maxHealth)
            return;

        health += 1;

        if (health > 0)
            alive = true;

        PlayerPrefs.SetInt("PlayerHealth", health);
    }

    public int GetHealth()
    {
        return health;
    }

    public void SetHealth(int val)
    {
        updateUI = true;

        health = val;

        alive = (health > 0);

        PlayerPrefs.SetInt("PlayerHealth", health);
    }

    public bool UINeedsUpdating()
    {
        return updateUI;
    }

    public void ResetUpdateFlag()
    {
        updateUI = false;
    }

}
