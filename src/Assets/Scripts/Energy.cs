/*
 * Tracks an energy pool that actions spend. It refills at a fixed rate only after a quiet period,
 * and it is clamped between zero and maxEnergy.
 */
using UnityEngine;

public class Energy : MonoBehaviour
{
    public float maxEnergy = 10.0f;

    public float energyPerMove = 3.0f;

    //Energy restored per second
    public float regenPerSecond = 1.5f;

    public float timeBeforeRegen = 1.0f;

    private float energy = 1.0f;
    private float timeSinceLastSpending = 0.0f;

    void Start()
    {
        //Initial energy
        energy = maxEnergy;
    }

    void Update()
    {
        timeSinceLastSpending += Time.deltaTime;
        // Refill starts only after timeBeforeRegen seconds with no spending; with the defaults, an
        // empty pool is full again after about 1 + 10 / 1.5 ≈ 7.7 seconds.
        if (timeSinceLastSpending > timeBeforeRegen)
        {
            //Add energy
            if (energy < maxEnergy)
            {
                energy += regenPerSecond * Time.deltaTime;
            }
            if (energy > maxEnergy)
            {
                energy = maxEnergy;
            }
        }

    }

    public float GetEnergy()
    {
        return energy;
    }

    public void SpendEnergy(float value)
    {
        energy -= value;
        if (energy < 0)
        {
            energy = 0;
        }
        // Any spending, even an amount that hits the zero clamp, restarts the wait before refill.
        timeSinceLastSpending = 0.0f;
    }
}
