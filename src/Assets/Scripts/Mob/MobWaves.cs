/*
 * Runs timed enemy waves for a level. Initialize loads tuning values, collects spawn points, sets
 * the difficulty phase and starts two coroutines: one advances the phase over time, and one spawns
 * a wave after each random delay. Play time and the moment of the last wave are stored in
 * PlayerPrefs under separate campaign and endless keys, chosen by noBigMobs, so a resumed session
 * continues both the phase schedule and the wait for the next wave. Each wave draws a health
 * budget from the current phase's range and splits it into mobs whose health sums to it exactly.
 * It then spreads those mobs over randomly chosen spawn points and instantiates one MobSpawner per
 * occupied point.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using System;

public class MobWaves : MonoBehaviour
{
    public enum Mode { Phase1, Phase2, Phase3 }
    /// <summary>
    /// Current difficulty phase; it selects which min/max health pair each wave draws its budget
    /// from.
    /// </summary>
    public Mode mode;

    /// <summary>
    /// When true, waves never contain Paranoia or Terror, the saved tuning values are not loaded,
    /// and timing keys use the Campaign prefix instead of Endless.
    /// </summary>
    public bool noBigMobs;

    /// <summary>
    /// Per-phase bounds passed to Globals.RndValBetween to draw a wave's total mob health;
    /// Initialize overwrites them from PlayerPrefs unless noBigMobs is set.
    /// </summary>
    public int minTotalHealthPhase1 = 8;
    public int maxTotalHealthPhase1 = 21;
    public int minTotalHealthPhase2 = 18;
    public int maxTotalHealthPhase2 = 23;
    public int minTotalHealthPhase3 = 11;
    public int maxTotalHealthPhase3 = 38;

    public float minDelayBetweenWaves = 15.0f;
    public float maxDelayBetweenWaves = 30.0f;

    /// <summary>
    /// Phase 1 lasts phase1Duration seconds of saved play time and phase 2 the following
    /// phase2Duration seconds; after that the mode stays Phase3.
    /// </summary>
    public float phase1Duration = 90.0f;
    public float phase2Duration = 180.0f;

    /// <summary>
    /// Filled once in Initialize from the world positions of this object's direct children;
    /// GetSpawnPositions works with indices into this list.
    /// </summary>
    List<Vector3> possibleSpawnPositions = new List<Vector3>();

    /// <summary>
    /// Must be called by other code before any wave can run, since spawn points, phase and both
    /// coroutines are set up only here.
    /// </summary>
    public void Initialize()
    {
        // Get saved numbers
        if (!noBigMobs)
        {
            minTotalHealthPhase1 = PlayerPrefs.GetInt("minTotalHealthPhase1");
            maxTotalHealthPhase1 = PlayerPrefs.GetInt("maxTotalHealthPhase1");
            minTotalHealthPhase2 = PlayerPrefs.GetInt("minTotalHealthPhase2");
            maxTotalHealthPhase2 = PlayerPrefs.GetInt("maxTotalHealthPhase2");
            minTotalHealthPhase3 = PlayerPrefs.GetInt("minTotalHealthPhase3");
            maxTotalHealthPhase3 = PlayerPrefs.GetInt("maxTotalHealthPhase3");
            // Delays and durations are saved as ints and widened to float here, so they hold whole
            // seconds when loaded.
            minDelayBetweenWaves = PlayerPrefs.GetInt("minDelayBetweenWaves");
            maxDelayBetweenWaves = PlayerPrefs.GetInt("maxDelayBetweenWaves");
            phase1Duration = PlayerPrefs.GetInt("phase1Duration");
            phase2Duration = PlayerPrefs.GetInt("phase2Duration");
        }

        // Get spawn locations
        foreach (Transform child in transform)
        {
            possibleSpawnPositions.Add(child.position);
        }

        // The phase is set from saved play time before the coroutines start, so the first wave
        // already uses the right health range.
        InitializeDifficulty();

        StartCoroutine(ProgressDifficulty());
        StartCoroutine(SpawnWaves());
    }

    void Update()
    {
        // Adds this frame's time to the saved play time every frame; phase changes and wave timing
        // are measured against this running total.
        SetTimeSinceLevelStart(GetTimeSinceLevelStart() + Time.deltaTime);
    }

    int GetMinTotalHealth()
    {
        if (mode == Mode.Phase1) return minTotalHealthPhase1;
        else if (mode == Mode.Phase2) return minTotalHealthPhase2;
        else if (mode == Mode.Phase3) return minTotalHealthPhase3;
        // Reached only for a mode value outside the three named phases.
        return 0;
    }

    int GetMaxTotalHealth()
    {
        if (mode == Mode.Phase1) return maxTotalHealthPhase1;
        else if (mode == Mode.Phase2) return maxTotalHealthPhase2;
        else if (mode == Mode.Phase3) return maxTotalHealthPhase3;
        return 0;
    }

    /// <summary>
    /// Resumes a wait left over from earlier play: a fresh random delay minus the time already
    /// passed since the saved last spawn. For example, last spawn at 100 s, now 110 s and a drawn
    /// delay of 25 s leaves 15 s.
    /// </summary>
    float TimeUntilNextWave()
    {
        // A negative saved spawn moment is treated as no previous wave, so the first wave comes at
        // once.
        if (GetLastSpawnMoment() < 0) return 0.0f;

        float timeSinceSpawn = GetTimeSinceLevelStart() - GetLastSpawnMoment();
        float proposedDelay = Globals.RndValBetween(minDelayBetweenWaves, maxDelayBetweenWaves);
        float delayLeft = proposedDelay - timeSinceSpawn;

        return delayLeft;
    }

    IEnumerator SpawnWaves()
    {
        yield return new WaitForSeconds(TimeUntilNextWave());

        while (true)
        {
            // The moment is saved before spawning, so TimeUntilNextWave later measures from the
            // start of this wave.
            SetLastSpawnMoment(GetTimeSinceLevelStart());

            // Determine how many mobs to spawn in this wave
            int totalHealth = (int)Globals.RndValBetween(
            GetMinTotalHealth(),
            GetMaxTotalHealth());

            // Get mobs that should be spawned in this wave
            SpawnWave(totalHealth);

            // Wait until next wave
            float delayUntilNextWave =
                Globals.RndValBetween(minDelayBetweenWaves, maxDelayBetweenWaves);
            yield return new WaitForSeconds(delayUntilNextWave);
        }
    }

    /// <summary>
    /// Paranoia and Terror are the big mobs: each is worth 9 health, they are excluded when
    /// noBigMobs is set, and PlaceMobs gives each its own spawner.
    /// </summary>
    enum MobType { SocialAnxiety, Depression, Anger, Paranoia, Terror }

    /// <summary>
    /// Compares one uniform draw in [0,1) against cumulative chances. For example, with big mobs
    /// allowed, d = 0.72 is not below 0.35 or 0.70 but is below 0.90, so Anger is returned.
    /// </summary>
    MobType PickMob()
    {
        if (noBigMobs)
        {
            float socialAnxietyChance = 0.33f;
            float depressionChance = 0.33f;
            float angerChance = 0.34f;

            System.Random rnd = new System.Random(Globals.GetRndSeed());
            float d = (float)rnd.NextDouble();

            if (d < socialAnxietyChance) return MobType.SocialAnxiety;
            if (d < socialAnxietyChance + depressionChance) return MobType.Depression;
            if (d < socialAnxietyChance + depressionChance + angerChance) return MobType.Anger;
        }
        else
        {
            float socialAnxietyChance = 0.35f;
            float depressionChance = 0.35f;
            float angerChance = 0.20f;
            float paranoiaChance = 0.05f;
            float terrorChance = 0.05f;

            System.Random rnd = new System.Random(Globals.GetRndSeed());
            float d = (float)rnd.NextDouble();

            if (d < socialAnxietyChance) return MobType.SocialAnxiety;
            if (d < socialAnxietyChance + depressionChance) return MobType.Depression;
            if (d < socialAnxietyChance + depressionChance + angerChance) return MobType.Anger;
            if (d < socialAnxietyChance + depressionChance + angerChance + paranoiaChance) return MobType.Paranoia;
            if (d < socialAnxietyChance + depressionChance + angerChance + paranoiaChance + terrorChance) return MobType.Terror;
        }

        throw new Exception("Not supposed to happen");
    }

    int MobHealth(MobType mob)
    {
        if (mob == MobType.SocialAnxiety) return 3;
        if (mob == MobType.Depression) return 2;
        if (mob == MobType.Anger) return 1;
        if (mob == MobType.Paranoia) return 9;
        if (mob == MobType.Terror) return 9;

        throw new Exception("Not supposed to happen");
    }

    /// <summary>
    /// Repeatedly picks random mobs, rejecting any whose health exceeds what remains, so the chosen
    /// healths sum exactly to totalHealth. For example, a budget of 5 could yield SocialAnxiety
    /// (3), a rejected Terror (9), then Depression (2). A budget of zero or less gives an empty
    /// list.
    /// </summary>
    List<MobType> DecideMobs(int totalHealth)
    {
        List<MobType> toBeSpawned = new List<MobType>();

        int remainingHealth = totalHealth;
        while (remainingHealth > 0)
        {
            int health = 0; // health of the mob we generate below
            MobType mob = MobType.Anger; // Placeholder value
            do
            {
                mob = PickMob(); // Get random mob
                health = MobHealth(mob);
            }
            while (health > remainingHealth);

            remainingHealth -= health;
            toBeSpawned.Add(mob);
        }

        return toBeSpawned;
    }

    /// <summary>
    /// Draws random indices until nrSpawners distinct spawn points are marked, then returns them in
    /// the order of possibleSpawnPositions rather than draw order. The loop ends only if nrSpawners
    /// does not exceed the number of spawn points, which SpawnWave ensures through maxNrPositions.
    /// </summary>
    List<Vector3> GetSpawnPositions(int nrSpawners)
    {
        int remainingNrPositions = nrSpawners;

        List<bool> chosenLocation = new List<bool>();
        foreach (Vector3 pos in possibleSpawnPositions)
        {
            chosenLocation.Add(false);
        }

        System.Random rnd = new System.Random(Globals.GetRndSeed());
        while (remainingNrPositions > 0)
        {
            int i = rnd.Next(0, chosenLocation.Count);
            if (!chosenLocation[i])
            {
                chosenLocation[i] = true;
                remainingNrPositions--;
            }
        }

        List<Vector3> spawnPositions = new List<Vector3>();
        for (int i = 0; i < chosenLocation.Count; i ++)
        {
            if (chosenLocation[i])
            {
                spawnPositions.Add(possibleSpawnPositions[i]);
            }
        }

        return spawnPositions;
    }

    /// <summary>
    /// Empties the passed list while building one group per spawner. Each Paranoia or Terror first
    /// gets its own group, from index 0 upward, so nrSpawners must be at least their count. The
    /// remaining mobs are taken from the end of the list and added to random groups, which can
    /// leave some groups empty.
    /// </summary>
    List<List<MobType>> PlaceMobs(List<MobType> mobs, int nrSpawners)
    {
        List<List<MobType>> locationMobs = new List<List<MobType>>();
        for (int i = 0; i < nrSpawners; i++)
        {
            locationMobs.Add(new List<MobType>());
        }

        int locationIndex = 0;
        int mobIndex = 0;
        while (mobIndex < mobs.Count)
        {
            MobType mob = mobs[mobIndex];
            if (mob == MobType.Paranoia || mob == MobType.Terror)
            {
                locationMobs[locationIndex].Add(mob);
                locationIndex = locationIndex + 1;
                // The index is not advanced after RemoveAt because the next mob has shifted into
                // this slot.
                mobs.RemoveAt(mobIndex);
            }
            else
            {
                mobIndex = mobIndex + 1;
            }
        }

        System.Random rnd = new System.Random(Globals.GetRndSeed());
        while (mobs.Count > 0)
        {
            MobType mob = mobs[mobs.Count - 1];
            int i = rnd.Next(locationMobs.Count);

            locationMobs[i].Add(mob);
            mobs.RemoveAt(mobs.Count - 1);
        }

        return locationMobs;
    }

    // Decides which monsters need to be spawned and from which spawners
    // Places monsters at spawners
    // Spawns spawners
    void SpawnWave(int totalHealth)
    {
        // PlaceMobs later empties this list, so the big mobs are counted from it before that call.
        List<MobType> toBeSpawned = DecideMobs(totalHealth);

        int nrDelayedMobs = 0;
        foreach (MobType mob in toBeSpawned)
        {
            if (mob == MobType.Paranoia || mob == MobType.Terror)
            {
                nrDelayedMobs++;
            }
        }
        // At least one spawner is used even when the wave has no big mobs.
        if (nrDelayedMobs == 0)
        {
            nrDelayedMobs = 1;
        }

        int maxNrPositions = Mathf.Min(possibleSpawnPositions.Count, toBeSpawned.Count);

        System.Random rnd = new System.Random(Globals.GetRndSeed());
        // Next excludes its upper bound, so the count runs from nrDelayedMobs to maxNrPositions
        // inclusive. For example, 4 mobs including one Terror and 6 spawn points give a value from
        // 1 to 4.
        int nrPositions = rnd.Next(nrDelayedMobs, maxNrPositions + 1);

        List<List<MobType>> locationMobs = PlaceMobs(toBeSpawned, nrPositions);

        List<Vector3> spawnPositions = GetSpawnPositions(nrPositions);

        // Groups and positions are matched by index, so the big mobs, which PlaceMobs puts in the
        // first groups, go to the chosen points earliest in child order. Empty groups create no
        // spawner.
        for (int i = 0; i < spawnPositions.Count; i++)
        {
            if (locationMobs[i].Count > 0)
            {
                MobSpawner spawner = ((GameObject)Instantiate(
                    Resources.Load("Prefabs/Mobs/MobSpawner"),
                    spawnPositions[i],
                    Quaternion.identity))
                    .GetComponent<MobSpawner>();

                // Default nr of mobs of each kind to spawn
                spawner.NrSocialAnxieties = 0;
                spawner.NrDepressions = 0;
                spawner.NrAngers = 0;
                spawner.NrParanoias = 0;
                spawner.NrTerrors = 0;

                // Wanted nr of mobs
                List<MobType> mobs = locationMobs[i];
                foreach (MobType mob in mobs)
                {
                    if (mob == MobType.SocialAnxiety)
                    {
                        spawner.NrSocialAnxieties++;
                    }
                    if (mob == MobType.Depression)
                    {
                        spawner.NrDepressions++;
                    }
                    if (mob == MobType.Anger)
                    {
                        spawner.NrAngers++;
                    }
                    if (mob == MobType.Paranoia)
                    {
                        spawner.NrParanoias++;
                    }
                    if (mob == MobType.Terror)
                    {
                        spawner.NrTerrors++;
                    }
                }

                // stopped is cleared only after every count has been set, and only then is the
                // spawner registered.
                spawner.stopped = false;
                GetAllMobs.RegisterMobSpawner(spawner.gameObject);
            }
        }
    }

    /// <summary>
    /// For example, with durations 90 and 180, a saved play time of 100 gives Phase2 and 300 gives
    /// Phase3.
    /// </summary>
    void InitializeDifficulty()
    {
        float timeSinceLevelStart = GetTimeSinceLevelStart();

        if (timeSinceLevelStart < phase1Duration)
        {
            mode = Mode.Phase1;
            return;
        }

        if (timeSinceLevelStart < phase1Duration + phase2Duration)
        {
            mode = Mode.Phase2;
            return;
        }

        mode = Mode.Phase3;
    }

    /// <summary>
    /// Waits out the rest of each phase, measured from the saved play time at start. For example,
    /// at 100 s with durations 90 and 180 it skips the first wait, sets Phase2, then waits 180 -
    /// (100 - 90) = 170 s before setting Phase3.
    /// </summary>
    IEnumerator ProgressDifficulty()
    {
        float timeSinceLevelStart = GetTimeSinceLevelStart();

        if (timeSinceLevelStart < phase1Duration)
        {
            yield return new WaitForSeconds(phase1Duration - timeSinceLevelStart);
            // Treats the first phase as just ended, so the second wait is a full phase2Duration.
            timeSinceLevelStart = phase1Duration;
        }
        mode = Mode.Phase2;

        if (timeSinceLevelStart < phase1Duration + phase2Duration)
        {
            yield return new WaitForSeconds(phase2Duration - (timeSinceLevelStart - phase1Duration));
        }
        mode = Mode.Phase3;
    }

    /// <summary>
    /// PlayerPrefs keeps these values between sessions, which lets play time and the last spawn
    /// moment survive a restart; campaign and endless progress use separate keys.
    /// </summary>
    float GetTimeSinceLevelStart()
    {
        if (noBigMobs)
        {
            return PlayerPrefs.GetFloat("CampaignPreviousPlaytime");
        }
        else
        {
            return PlayerPrefs.GetFloat("EndlessPreviousPlaytime");
        }
    }

    void SetTimeSinceLevelStart(float time)
    {
        if (noBigMobs)
        {
            PlayerPrefs.SetFloat("CampaignPreviousPlaytime", time);
        }
        else
        {
            PlayerPrefs.SetFloat("EndlessPreviousPlaytime", time);
        }
    }

    float GetLastSpawnMoment()
    {
        if (noBigMobs)
        {
            return PlayerPrefs.GetFloat("CampaignMobWavesLastSpawnMoment");
        }
        else
        {
            return PlayerPrefs.GetFloat("EndlessMobWavesLastSpawnMoment");
        }
    }

    void SetLastSpawnMoment(float time)
    {
        if (noBigMobs)
        {
            PlayerPrefs.SetFloat("CampaignMobWavesLastSpawnMoment", time);
        }
        else
        {
            PlayerPrefs.SetFloat("EndlessMobWavesLastSpawnMoment", time);
        }
    }
}
