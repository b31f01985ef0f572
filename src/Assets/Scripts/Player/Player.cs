/*
 * Drives the player character. Each frame it collects overlapping pickups (coins, ammo, health,
 * boosts and consumables) and chooses which visibility child is shown. On request it fires energy
 * beams at a target, teleports, takes enemy hits and plays the end, death and revival animations.
 * Ammo lives in a field that is mirrored to the PlayerPrefs key "PlayerAmmo" and to a row of icon
 * children, while health and shields are handled by the sibling PlayerHealth component. Hits pass
 * through a shared invulnerability window and an optional random deflect; an anger hit instead
 * costs resources or score and starts a frenzy that fires the remaining ammo in random directions.
 * Start must run before the other methods, since it looks up every scene object they use.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Player : MonoBehaviour
{
    /// <summary>
    /// Current shot count. Pickups, SetAmmo and every fired beam change it, and after each of those
    /// changes it is written to the PlayerPrefs key "PlayerAmmo".
    /// </summary>
    private int ammo;

    public float timeBetweenFrenzyShots;
    public float invulnerabilityDurationAfterHit;
    public float invulnerabilityDurationAfterRevival;
    public int maxAmmo;
    public bool beamHitsMultiple;
    /// <summary>
    /// These public flags are set once by a full-ammo or full-health contact while the one-shot
    /// gate is armed; nothing in this class clears them.
    /// </summary>
    public bool justHitExcessAmmo;
    public bool justHitExcessHealth;
    public float disappearTime;
    public AudioClip attack;
    public AudioClip teleport;
    public AudioClip hit;
    public AudioClip death;
    public AudioClip ammoPickUp;
    public AudioClip reviveClip;
    public AudioClip freeShotClip;
    public AudioClip resourcePickUpClip;
    public AudioClip healingClip;
    private Warning warningFog;
    private Animator Anim;
    /// <summary>
    /// While this is set, Update clears it once more than invulnerabilityDuration seconds have
    /// passed since invulnerableStartTime; Attack and Teleport clear it at once.
    /// </summary>
    private bool invulnerable;
    private float invulnerableStartTime;
    private float invulnerabilityDuration;
    private bool disappeared;
    private Camera mainCamera;
    private MinimapBehavior minimapBehavior;
    /// <summary>
    /// Set by DepressionAttack and cleared only by Teleport; while it is set, Attack fires nothing.
    /// </summary>
    private bool depressionAttached;
    private Boosts boostsObj;
    private AudioManager audioManager;
    /// <summary>
    /// Reused result buffer for OverlapCollider; overlaps beyond its 100 slots are not seen that
    /// frame.
    /// </summary>
    private Collider2D[] colliders;
    private MainScript mainScript;
    private Endless endless;
    private GameObject visibility1;
    private GameObject visibility2;
    private Globals globals;
    /// <summary>
    /// Handle to the running evade fade, kept so that a new deflect can stop the old fade before
    /// restarting it.
    /// </summary>
    private Coroutine runningEvade;
    /// <summary>
    /// Ammo icon objects in the child order of the AmmoStack transform; index i is shown while ammo
    /// is above i.
    /// </summary>
    private List<GameObject> ammoStack = new List<GameObject>();
    /// <summary>
    /// Free-shot labels spawned on the canvas, kept until DestroyFreeShots removes them.
    /// </summary>
    private List<GameObject> freeShots = new List<GameObject>();
    /// <summary>
    /// Set when the disappear sequence begins, so an ammo pickup cannot replace its animation
    /// state.
    /// </summary>
    private bool disappearing;
    /// <summary>
    /// Counts every call to RegisterHit, including hits that are ignored during invulnerability.
    /// </summary>
    private int hitsTaken;

    /// <summary>
    /// Offset of the beam's spawn point from the player: 55 units horizontally toward the target
    /// and 65 units up.
    /// </summary>
    int BeamOffsetX = 55, BeamOffsetY = 65;

    /// <summary>
    /// One-shot gate for the excess-pickup flags; each teleport re-arms it.
    /// </summary>
    private bool displayFullAmmoFullHealthMessages = true;

    // Start is called before the first frame update
    void Start()
    {
        warningFog = FindObjectOfType<Warning>();
        boostsObj = FindObjectOfType<Boosts>();
        Anim = GetComponent<Animator>();

        Transform ammoStackParent = transform.Find("AmmoStack");
        for (int i = 0; i < ammoStackParent.childCount; i++)
        {
            ammoStack.Add(ammoStackParent.GetChild(i).gameObject);
        }
        // ammo is still zero here unless SetAmmo ran earlier, so this call normally hides every
        // icon.
        UpdateAmmoStackDisplay();

        mainCamera = GameObject.Find("Main camera").GetComponent<Camera>();
        minimapBehavior = FindObjectOfType<MinimapBehavior>();

        visibility1 = transform.Find("Visibility1").gameObject;
        visibility2 = transform.Find("Visibility2").gameObject;

        audioManager = FindObjectOfType<AudioManager>();

        colliders = new Collider2D[100];
        mainScript = FindObjectOfType<MainScript>();
        endless = FindObjectOfType<Endless>();
        globals = FindObjectOfType<Globals>();
    }

    // Update is called once per frame
    void Update()
    {
        if (invulnerable)
        {
            // Example: MakeInvulnerable(1.5) at time 10 keeps the player protected until the first
            // frame after time 11.5.
            if (Time.time - invulnerableStartTime > invulnerabilityDuration)
            {
                invulnerable = false;
            }
        }

        // Pick up stuff we're overlapping
        ContactFilter2D contFilter = new ContactFilter2D();
        // Includes trigger colliders in the overlap query. The filter is otherwise left at its
        // defaults, so no layer mask applies.
        contFilter.useTriggers = true;
        int numColliders = GetComponent<Collider2D>().OverlapCollider(contFilter, colliders);

        for (int i = 0; i < numColliders; i++)
        {
            Collider2D col = colliders[i];

            // These returns leave Update itself, not just the loop. An inactive overlap or a dead
            // player therefore also skips the remaining overlaps and the visibility toggle below
            // for this frame.
            if (!colliders[i].gameObject.activeSelf)
                return;

            if (!GetComponent<PlayerHealth>().alive)
                return;

            // Each branch below that consumes its pickup sets this flag, and the object is
            // destroyed once after all the tag checks.
            bool destroyTarget = false;

            // Resource
            if (col.tag == "Resource")
            {
                // Coins are added to the persistent PlayerPrefs total with no upper bound.
                int nrResources = col.gameObject.GetComponent<Resource>().amount;
                int oldResources = PlayerPrefs.GetInt("Resources");
                int newResources = oldResources + nrResources;
                PlayerPrefs.SetInt("Resources", newResources);
                destroyTarget = true;

                Record.Event("player collected", "coins", oldResources.ToString(), newResources.ToString(), string.Empty, string.Empty);

                mainScript.ShowFloatingText("ResourceChange", nrResources, transform.position, GetComponent<Collider2D>().bounds);
                audioManager.PlayPositionIndependentClip(resourcePickUpClip);
            }

            // Ammo

            if (col.tag == "Ammo")
            {
                // Only pick up ammo if player doesn't have full ammo
                if (ammo < maxAmmo)
                {
                    int oldAmmo = ammo;
                    // Clamped to maxAmmo. Example: ammo 4, quantity 3 and maxAmmo 5 give 5, and
                    // the surplus is lost when the pickup is destroyed.
                    ammo = Mathf.Min(ammo + col.GetComponent<Ammo>().Quantity, maxAmmo);
                    PlayerPrefs.SetInt("PlayerAmmo", ammo);

                    UpdateAmmoStackDisplay();

                    Record.Event("player collected", "ammo", oldAmmo.ToString(), ammo.ToString(),
                        string.Empty, string.Empty);

                    destroyTarget = true;

                    if (!disappearing)
                    {
                        Anim.SetInteger("AnimationState", 5);
                        Anim.SetInteger("AnimationStateDoReset", 1);
                    }

                    audioManager.PlayPositionIndependentClip(ammoPickUp);
                }
                else
                {
                    // With ammo full, the pickup stays in place; only the first such contact since
                    // the last teleport raises the flag.
                    if (displayFullAmmoFullHealthMessages)
                    {
                        justHitExcessAmmo = true;
                        displayFullAmmoFullHealthMessages = false;
                    }
                }
            }

            // Health

            if (col.tag == "Health")
            {
                int oldHealth = GetComponent<PlayerHealth>().GetHealth();
                // && binds tighter than ||, so this reads as (below max health and first shield
                // not bought) or (first shield bought but currently spent). When the shield is
                // bought and intact, the pickup is left alone even if health is below max.
                if (oldHealth < GetComponent<PlayerHealth>().maxHealth && PlayerPrefs.GetInt("Bought Shield 1") == 0
                    || PlayerPrefs.GetInt("Shield 1") == 0 && PlayerPrefs.GetInt("Bought Shield 1") == 1)
                {
                    GetComponent<PlayerHealth>().AddHealth();
                    ShowHealedAnimation();

                    Record.Event("player collected", "health", oldHealth.ToString(), GetComponent<PlayerHealth>().GetHealth().ToString(), string.Empty, string.Empty);

                    destroyTarget = true;
                }
                else
                {
                    if (displayFullAmmoFullHealthMessages)
                    {
                        justHitExcessHealth = true;
                        displayFullAmmoFullHealthMessages = false;
                    }
                }
            }

            // Boost drops are always consumed; Endless starts the chosen boost's expiration by its
            // internal name.
            if (col.tag == "Boost")
            {
                // Start expiration
                Boosts.Boost boost = col.GetComponent<BoostDrop>().GetChosenBoost();
                endless.StartExpiration(boost.InternalName);
                destroyTarget = true;
            }

            if (col.tag == "FirestormConsumable")
            {
                globals.ExecuteFirestorm();
                destroyTarget = true;
            }

            if (col.tag == "StopwatchConsumable")
            {
                // While a stopwatch is already active, the consumable stays on the ground and can
                // be collected later.
                if (!globals.IsStopwatchActive())
                {
                    globals.ExecuteStopwatch();
                    destroyTarget = true;
                }
            }

            if (destroyTarget)
            {
                Destroy(col.gameObject);
            }
        }

        // Picks one of the two visibility children from the Terror resistance pref. The activeSelf
        // checks avoid calling SetActive every frame when nothing changes.
        if (PlayerPrefs.GetInt("Terror resistance") == 0)
        {
            if (!visibility1.activeSelf)
                visibility1.SetActive(true);

            if (visibility2.activeSelf)
                visibility2.SetActive(false);
        }
        else
        {
            if (visibility1.activeSelf)
                visibility1.SetActive(false);

            if (!visibility2.activeSelf)
                visibility2.SetActive(true);
        }
    }

    /// <summary>
    /// Fires one beam from the player toward target. The facing flip and attack animation happen
    /// before the ammo check, so an attack with no ammo still turns the player. beamHitsMultiple
    /// and stopAtFirstMob are passed on to EnergyBeam.Initialize.
    /// </summary>
    public void Attack(GameObject target, bool stopAtFirstMob = false)
    {
        // Player is under influence of depression
        if (depressionAttached)
            return;

        if (!GetComponent<PlayerHealth>().alive)
            return;

        Vector2 spawnPos = new Vector2(transform.position.x, transform.position.y);
        Vector2 targetPos = new Vector2(target.transform.position.x, target.transform.position.y);

        // Target can be overriden by an overlapping ClickArea
        if (target.transform.Find("ClickArea") != null)
        {
            Collider2D clickAreaCollider = target.transform.Find("ClickArea").GetComponent<Collider2D>();
            // The aim point becomes the ClickArea collider's bounds centre plus its offset,
            // instead of the target's transform position.
            targetPos = (Vector2)clickAreaCollider.bounds.center + clickAreaCollider.offset;
        }

        // A target to the left rotates the player 180 degrees about Y and moves the spawn point 55
        // units left. Otherwise the rotation is reset and the offset goes right; both cases raise
        // the spawn point by 65.
        if (targetPos.x < spawnPos.x)
        {
            spawnPos.x = spawnPos.x - BeamOffsetX;
            spawnPos.y = spawnPos.y + BeamOffsetY;
            transform.localEulerAngles = new Vector3(0.0f, 180.0f, 0.0f);
        }
        else
        {
            spawnPos.x = spawnPos.x + BeamOffsetX;
            spawnPos.y = spawnPos.y + BeamOffsetY;
            transform.localEulerAngles = new Vector3(0.0f, 0.0f, 0.0f);
        }

        // Attacking ends any invulnerability early; state 0 is set first and then overwritten with
        // 1 in the same call.
        if (invulnerable)
        {
            Anim.SetInteger("AnimationState", 0);
            invulnerable = false;
        }

        Anim.SetInteger("AnimationState", 1);

        if (ammo <= 0)
            return;

        bool freeShot = false;

        if (PlayerPrefs.GetInt("Free shot") != 0)
        {
            // A new generator is seeded from Globals for every shot, and the roll lies in [0,
            // 100). Example: FreeShotPercent 25 and a roll of 17.3 make the shot free.
            System.Random rndFreeShot = new System.Random(Globals.GetRndSeed());

            double shotRnd = (rndFreeShot.NextDouble() * 100);
            if (shotRnd <= boostsObj.FreeShotPercent)
            {
                ShowFreeShotAnimation();
                freeShot = true;
            }
        }

        GameObject newLaser;
        if (freeShot)
        {
            audioManager.PlayPositionIndependentClip(freeShotClip);
            // A free shot uses the blue beam prefab and its own sound, and it leaves ammo
            // untouched.
            newLaser = (GameObject)Instantiate(Resources.Load("Prefabs/Player/EnergyBeamBlue"));
        }
        else
        {
            newLaser = (GameObject)Instantiate(Resources.Load("Prefabs/Player/EnergyBeam"));
        }

        // Initialize blue or red laser with positions and minimap trail
        newLaser.GetComponent<EnergyBeam>().Initialize(spawnPos, target, beamHitsMultiple, stopAtFirstMob, true);

        if (!freeShot)
        {
            // When the PlayerInfiniteAmmo pref is set, paid shots also leave ammo unchanged.
            // Otherwise the beam's ammoCost is added to ammo, and the pref and icons are
            // refreshed.
            if (PlayerPrefs.GetInt("PlayerInfiniteAmmo") == 0)
            {
                ammo += newLaser.GetComponent<EnergyBeam>().ammoCost;
                PlayerPrefs.SetInt("PlayerAmmo", ammo);
                UpdateAmmoStackDisplay();
            }
        }

        audioManager.PlayPositionIndependentClip(attack);
    }

    /// <summary>
    /// The three end-sequence triggers only set animation states 8, 9 and 10; this first one also
    /// faces the player right by resetting its rotation.
    /// </summary>
    public void TriggerEndSequence1()
    {
        transform.localEulerAngles = new Vector3(0.0f, 0.0f, 0.0f);
        Anim.SetInteger("AnimationState", 8);
    }

    public void TriggerEndSequence2()
    {
        Anim.SetInteger("AnimationState", 9);
    }

    public void TriggerEndSequence3()
    {
        Anim.SetInteger("AnimationState", 10);
    }

    /// <summary>
    /// Moves the player to newPos, leaves a dissipation effect at the old spot and calls OnTeleport
    /// on every enemy tagged Depression, Anger or SocialAnxiety. Does nothing once the player is
    /// dead.
    /// </summary>
    public void Teleport(Vector2 newPos)
    {
        if (!GetComponent<PlayerHealth>().alive)
            return;

        // The player can't be invulnerable during the teleport
        invulnerable = false;

        // Prevents the depression just discovered (if any) effect on player displacement
        depressionAttached = false;

        Anim.SetInteger("AnimationState", 3);

        // Black dissipation effects
        if (PlayerPrefs.GetString("Gender") == "Male")
        {
            // Any Gender pref value other than "Male" selects the female prefab.
            Instantiate(Resources.Load("Prefabs/Player/PlayerLeaving"), transform.position, Quaternion.identity);
        }
        else
        {
            Instantiate(Resources.Load("Prefabs/Player/PlayerFemLeaving"), transform.position, Quaternion.identity);
        }

        // Move character
        Rigidbody2D playerBody = GetComponent<Rigidbody2D>();
        // The position is set directly and both velocities are zeroed, so no leftover motion
        // carries the player away from newPos.
        playerBody.transform.position = newPos;
        playerBody.velocity = Vector2.zero;
        playerBody.angularVelocity = 0.0f;

        // All depressions need to rebase their positioning target on the player
        List<GameObject> depressions = new List<GameObject>();
        depressions.AddRange(GameObject.FindGameObjectsWithTag("Depression"));
        foreach (GameObject depression in depressions)
        {
            depression.GetComponent<DepressionAI>().OnTeleport();
        }

        // All angers need to rebase their positioning target on the player
        List<GameObject> angers = new List<GameObject>();
        angers.AddRange(GameObject.FindGameObjectsWithTag("Anger"));
        foreach (GameObject anger in angers)
        {
            anger.GetComponent<AngerAI>().OnTeleport();
        }

        // All social anxieties need to rebase their positioning target on the player
        List<GameObject> socialAnxieties = new List<GameObject>();
        socialAnxieties.AddRange(GameObject.FindGameObjectsWithTag("SocialAnxiety"));
        foreach (GameObject socialAnxiety in socialAnxieties)
        {
            socialAnxiety.GetComponent<SocialAnxietyAI>().OnTeleport();
        }

        audioManager.PlayPositionIndependentClip(teleport, 0.2f);

        // Re-arms the one-shot full-ammo and full-health flags for the new location.
        displayFullAmmoFullHealthMessages = true;
    }

    public int GetAmmo()
    {
        return ammo;
    }

    /// <summary>
    /// No clamp to maxAmmo is applied; a value above the icon count simply shows every icon.
    /// </summary>
    public void SetAmmo(int qty)
    {
        ammo = qty;
        PlayerPrefs.SetInt("PlayerAmmo", ammo);
        UpdateAmmoStackDisplay();
    }

    /// <summary>
    /// An anger hit never touches health. It is ignored while dead or invulnerable and can be
    /// deflected like RegisterHit. When nrResources is nonzero, it costs 2 score in endless mode or
    /// nrResources coins otherwise (both skipped when the Calm pref is set), then fires all
    /// remaining ammo in a frenzy and starts post-hit invulnerability. With zero nrResources it
    /// only plays the hit animation, fog warning and camera shake.
    /// </summary>
    public void AngerAttack(int nrResources)
    {
        if (!GetComponent<PlayerHealth>().alive)
            return;

        if (invulnerable)
            return;

        // Evade
        if (PlayerPrefs.GetInt("Deflect") != 0)
        {
            // A roll in [0, 100) below DeflectPercent deflects the hit. Example: DeflectPercent 20
            // and a roll of 35 let the hit through.
            System.Random rndDeflect = new System.Random(Globals.GetRndSeed());
            double percent = (rndDeflect.NextDouble() * 100);
            if (percent < boostsObj.DeflectPercent)
            {
                // Stopping the previous fade first keeps two coroutines from writing the sprite
                // colour at once.
                if (runningEvade != null)
                {
                    StopCoroutine(runningEvade);
                }

                runningEvade = StartCoroutine(EvadeSequence());

                MakeInvulnerable(invulnerabilityDurationAfterHit);
                mainScript.ShowFloatingText("Evade", "Evaded!", transform.position, GetComponent<Collider2D>().bounds);

                return;
            }
        }

        Anim.SetInteger("AnimationState", 11);

        warningFog.RegisterHit();

        mainCamera.GetComponent<CameraShaker>().StartShake();

        if (nrResources != 0)
        {
            if (PlayerPrefs.GetInt("Calm") == 0)
            {
                // Endless mode always costs 2 score, whatever nrResources is.
                if(mainScript.endless)
                {
                    DropScore(2);
                } else
                {
                    DropResources(nrResources);
                }
            }

            // The frenzy starts even when the Calm pref prevents the drop.
            StartFrenzy();

            MakeInvulnerable(invulnerabilityDurationAfterHit);
        }
    }

    /// <summary>
    /// Evade flash: fades the main sprite from opaque white to half-grey at half alpha over 0.1 s,
    /// holds for 0.3 s, then fades back over 0.1 s.
    /// </summary>
    private IEnumerator EvadeSequence()
    {
        SpriteRenderer sprite = transform.Find("MainSprite").gameObject.GetComponent<SpriteRenderer>();
        Color originalColor = new Color(1.0f, 1.0f, 1.0f, 1.0f);
        Color targetColor = new Color(0.5f, 0.5f, 0.5f, 0.5f);
        float duration = 0.0f;
        float totalDuration = 0.1f;

        while (duration < totalDuration)
        {
            // step 0 -> 1
            var factor = duration / totalDuration;
            // factor runs from 0 toward 1. Example: 0.05 s into the 0.1 s fade gives factor 0.5
            // and colour (0.75, 0.75, 0.75, 0.75).
            sprite.color = (1.0f - factor) * originalColor + factor * targetColor;
            yield return null;
            duration += Time.deltaTime;
        }

        yield return new WaitForSeconds(0.3f);

        originalColor = new Color(0.5f, 0.5f, 0.5f, 0.5f);
        targetColor = new Color(1.0f, 1.0f, 1.0f, 1.0f);
        duration = 0.0f;
        totalDuration = 0.1f;

        while (duration < totalDuration)
        {
            // step 0 -> 1
            var factor = duration / totalDuration;
            sprite.color = (1.0f - factor) * originalColor + factor * targetColor;
            yield return null;
            duration += Time.deltaTime;
        }
    }

    /// <summary>
    /// Social anxiety and rejection wave hits both use animation state 6; all damage handling lives
    /// in RegisterHit.
    /// </summary>
    public void SocialAnxietyAttack(int damage)
    {
        if (!GetComponent<PlayerHealth>().alive)
            return;

        RegisterHit(damage, 6);
    }

    public void DepressionAttack(int damage)
    {
        if (!GetComponent<PlayerHealth>().alive)
            return;

        // Set before RegisterHit, so it sticks even when the hit is absorbed by invulnerability or
        // deflected; Attack stays blocked until the next Teleport.
        depressionAttached = true;
        RegisterHit(damage, 7);
    }

    public void RejectionWaveAttack(int damage)
    {
        if (!GetComponent<PlayerHealth>().alive)
            return;

        RegisterHit(damage, 6);
    }

    /// <summary>
    /// Spawns the free-shot label on the camera's Canvas just above the player. The point is the
    /// collider's top plus 30% of its height, converted to viewport space (0 to 1) and scaled by
    /// the canvas rect. Example: viewport (0.5, 0.25) on a 1920 by 1080 canvas gives anchored
    /// position (960, 270).
    /// </summary>
    private void ShowFreeShotAnimation()
    {
        GameObject canvasObj = mainCamera.gameObject.transform.Find("Canvas").gameObject;
        GameObject freeShotObj = (GameObject)Instantiate(Resources.Load("Prefabs/Miscellaneous/FreeShot"), canvasObj.transform);
        freeShotObj.GetComponent<FreeShot>().Initialize();
        Vector3 worldPosition = transform.position;
        worldPosition.y = GetComponent<Collider2D>().bounds.max.y + GetComponent<Collider2D>().bounds.size.y * 0.3f;
        Vector3 viewPortPos = mainCamera.WorldToViewportPoint(worldPosition);
        Rect canvasRect = canvasObj.GetComponent<Canvas>().GetComponent<RectTransform>().rect;
        Vector2 actualPosInCanvas = new Vector2(viewPortPos.x * canvasRect.width, viewPortPos.y * canvasRect.height);
        freeShotObj.GetComponent<RectTransform>().anchoredPosition = actualPosInCanvas;

        freeShots.Add(freeShotObj);
    }

    public void DestroyFreeShots()
    {
        foreach(GameObject freeShot in freeShots)
        {
            Destroy(freeShot);
        }

        freeShots.Clear();
    }

    /// <summary>
    /// Removes nr coins from the PlayerPrefs total, clamped at zero. Example: 3 coins and nr 5 give
    /// a drop of -3, leaving 0 and showing -3; with 0 coins nothing changes and no text appears.
    /// </summary>
    protected void DropResources(int nr)
    {
        int currentResources = PlayerPrefs.GetInt("Resources");

        int resourceDrop = -nr;

        if (currentResources + resourceDrop < 0)
            resourceDrop = -currentResources;

        if (resourceDrop != 0)
        {
            PlayerPrefs.SetInt("Resources", currentResources + resourceDrop);
            mainScript.ShowFloatingText("ResourceChange", resourceDrop, transform.position, GetComponent<Collider2D>().bounds);
        }
    }

    /// <summary>
    /// Applies the same zero clamp as DropResources to the CurrentScore pref and shows it as a
    /// score change.
    /// </summary>
    protected void DropScore(int nr)
    {
        int currentScore = PlayerPrefs.GetInt("CurrentScore");

        int scoreDrop = -nr;

        if (currentScore + scoreDrop < 0)
            scoreDrop = -currentScore;

        if (scoreDrop != 0)
        {
            PlayerPrefs.SetInt("CurrentScore", currentScore + scoreDrop);
            mainScript.ShowFloatingText("ScoreChange", scoreDrop, transform.position, GetComponent<Collider2D>().bounds);
        }
    }

    protected void StartFrenzy()
    {
        // The shot count is fixed at the current ammo. Ammo spent meanwhile is not subtracted, but
        // Attack fires nothing once ammo reaches zero.
        int shotsLeft = ammo;

        StartCoroutine(ExecuteFrenzy(shotsLeft));
    }

    /// <summary>
    /// Fires one shot per step and waits timeBetweenFrenzyShots between shots by yielding a nested
    /// call with one fewer shot. Example: with 3 shots, they fire at 0, t and 2t, and the call with
    /// 0 ends the chain.
    /// </summary>
    private IEnumerator ExecuteFrenzy(int shotsLeft)
    {
        if (shotsLeft == 0)
            yield break;

        System.Random rnd = new System.Random(Globals.GetRndSeed());
        float randomAngle = Mathf.PI * 2.0f * (float)rnd.NextDouble();
        // The target is a fresh PathTarget placed 1000 units from the player in a random
        // direction, and Attack aims at it with stopAtFirstMob set.
        Vector3 randomDir = new Vector3(Mathf.Cos(randomAngle), Mathf.Sin(randomAngle), 0.0f) * 1000.0f;
        Vector3 pos = transform.position + randomDir;
        GameObject target = (GameObject)Instantiate(Resources.Load("Prefabs/Mobs/PathTarget"), pos, Quaternion.identity);

        Attack(target, true);

        yield return new WaitForSeconds(timeBetweenFrenzyShots);

        shotsLeft--;

        yield return ExecuteFrenzy(shotsLeft);
    }

    /// <summary>
    /// Shared damage path for non-anger attacks. It counts the hit and ignores it while
    /// invulnerable. Otherwise it sets the given animation state and may deflect the hit; if not
    /// deflected, it applies damage through PlayerHealth, logs the change and starts
    /// invulnerability, the fog warning, camera shake and hit sound.
    /// </summary>
    private void RegisterHit(int damage, int newAnimationState)
    {
        hitsTaken++;


        if (invulnerable)
            return;

        // The hit animation is set before the deflect roll, so it plays even for an evaded hit.
        Anim.SetInteger("AnimationState", newAnimationState);

        // Evade
        if (PlayerPrefs.GetInt("Deflect") != 0)
        {
            System.Random rndDeflect = new System.Random(Globals.GetRndSeed());
            double percent = (rndDeflect.NextDouble() * 100);
            if (percent < boostsObj.DeflectPercent)
            {
                if (runningEvade != null)
                {
                    StopCoroutine(runningEvade);
                }

                runningEvade = StartCoroutine(EvadeSequence());
                MakeInvulnerable(invulnerabilityDurationAfterHit);
                mainScript.ShowFloatingText("Evade", "Evaded!", transform.position, GetComponent<Collider2D>().bounds);

                return;
            }
        }

        int oldHealth = GetComponent<PlayerHealth>().GetHealth();

        GetComponent<PlayerHealth>().Hit(damage);

        int newHealth = GetComponent<PlayerHealth>().GetHealth();

        Record.Event("player got hit", oldHealth.ToString(), newHealth.ToString(), string.Empty, string.Empty, string.Empty);

        warningFog.RegisterHit();

        MakeInvulnerable(invulnerabilityDurationAfterHit);

        mainCamera.GetComponent<CameraShaker>().StartShake();
        audioManager.PlayPositionIndependentClip(hit);
    }

    /// <summary>
    /// Restarts the window from now rather than extending it, so a shorter duration replaces a
    /// longer one that is still running.
    /// </summary>
    public void MakeInvulnerable(float duration)
    {
        invulnerable = true;
        invulnerabilityDuration = duration;
        invulnerableStartTime = Time.time;
    }

    /// <summary>
    /// Sets disappearing at once and disappeared after disappearTime seconds; callers poll
    /// Disappeared to learn when that time has passed.
    /// </summary>
    private IEnumerator Disappear()
    {
        FindObjectOfType<PlayerPortal>().StartDisappearingSound();

        disappearing = true;
        Anim.SetInteger("AnimationState", 4);

        yield return new WaitForSeconds(disappearTime);

        disappeared = true;
    }

    public void StartDisappear()
    {
        StartCoroutine(Disappear());
    }

    public bool Disappeared()
    {
        return disappeared;
    }

    public void UpdateAmmoStackDisplay()
    {
        for(int i=0; i<ammoStack.Count; i++)
        {
            // Example: ammo 2 with five icons shows indices 0 and 1 and hides indices 2 to 4.
            ammoStack[i].SetActive(i < ammo);
        }
    }

    /// <summary>
    /// Clears the persisted ammo but not the ammo field, and sets animation state 9, the same value
    /// TriggerEndSequence2 sets.
    /// </summary>
    public void Die()
    {
        PlayerPrefs.SetInt("PlayerAmmo", 0);
        audioManager.PlayPositionIndependentClip(death);
        Anim.SetInteger("AnimationState", 9);
    }

    public void ShowHealedAnimation()
    {
        GameObject healObject = (GameObject)Instantiate(Resources.Load("Prefabs/Player/HealEffect"), transform);
        healObject.transform.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
        audioManager.PlayPositionIndependentClip(healingClip);
    }

    /// <summary>
    /// Restores full health and rearms every shield whose Bought pref is 1. It also plays state 10
    /// with a scroll effect 100 units above the player and grants
    /// invulnerabilityDurationAfterRevival seconds of protection.
    /// </summary>
    public void Revive()
    {
        Anim.SetInteger("AnimationState", 10);

        GameObject newScroll = (GameObject)Instantiate(Resources.Load("Prefabs/Miscellaneous/RevivalScrollAnimation"), transform);
        newScroll.transform.localPosition = new Vector3(0.0f, 100.0f, 0.0f);

        GetComponent<PlayerHealth>().SetHealth(GetComponent<PlayerHealth>().maxHealth);

        if (PlayerPrefs.GetInt("Bought Shield 1") == 1)
        {
            PlayerPrefs.SetInt("Shield 1", 1);
        }

        if (PlayerPrefs.GetInt("Bought Shield 2") == 1)
        {
            PlayerPrefs.SetInt("Shield 2", 1);
        }

        if (PlayerPrefs.GetInt("Bought Shield 3") == 1)
        {
            PlayerPrefs.SetInt("Shield 3", 1);
        }

        GetComponent<Player>().MakeInvulnerable(invulnerabilityDurationAfterRevival);

        audioManager.PlayPositionIndependentClip(reviveClip);
    }

    public bool DepressionAttached()
    {
        return depressionAttached;
    }

    public int NrHitsTaken()
    {
        return hitsTaken;
    }
}
