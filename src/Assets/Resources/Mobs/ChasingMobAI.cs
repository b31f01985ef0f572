/*
 * Runs a per-frame state machine. Update calls the handler for currentState, and each handler
 * checks its exits in priority order and only sets currentState. Update then marks the first frame
 * of a new state, so each handler does its one-time setup on that frame. Movement goes through the
 * Pathing component: Roam aims it at a pooled PathTarget object, Chase aims it at the player, and
 * the other states clear it. OnHit, Freeze and OnTeleport only set flags that later frames act on.
 * Subclasses supply the attack (HitPlayer) and the drops (RegisterDeath).
 */
using PathologicalGames;
using System.Collections;
using UnityEngine;

// What Depression and Anger share: they roam, chase the player in his region and attack him once they touch him.
// The tag names the kind ("Depression", "Anger"): the boost "Slower <kind>" slows it and its hit clip is "<kind>Hit".
public abstract class ChasingMobAI : MonoBehaviour {
    public float speed = 10f;
    public float slowerSpeedFactor = 0.5f;
    public float stunnedTime = 1f;
    public float roamingRadius = 500f;
    public float minTimeBetweenRoams = 1f;
    public float maxTimeBetweenRoams = 3f;
    public float minPauseBetweenHits = 1f;
    public float maxPauseBetweenHits = 2f;
    public float attackWindupDuration = 0.3f;
    public float totalAttackDuration = 0.6f;
    public float hitTime = 0.5f;
    public bool roamInOriginalRegion;
    public float appearanceTime = 0.5f;
    public AudioClip attack;
    public AudioClip hit;
    public AudioClip death;

    /// <summary>
    /// Set only by MakeFictional and MakeReal. It is protected so subclasses can weaken their hit,
    /// as AngerAI does.
    /// </summary>
    protected bool fictional;
    private float lastStateChangeMoment;
    private GameObject player;
    /// <summary>
    /// True only on the first frame a handler runs in a new state. Update sets it, and so does
    /// OnSpawned.
    /// </summary>
    private bool stateJustChanged;
    private MinimapBehavior minimapBehavior;
    /// <summary>
    /// PathTarget object taken from the "Main" pool on each spawn. Roam moves it to random points
    /// for Pathing to follow.
    /// </summary>
    private GameObject target;
    private bool targetSet;
    private bool resetTargetTimerStarted;
    /// <summary>
    /// Set by OnHit, read by every handler except Appear, and cleared by Hit.
    /// </summary>
    private bool wasJustHit;
    private bool playerTeleported;
    private SpawnDrops spawnDrops;
    private Globals globals;
    private TouchingPlayer touchingPlayer;
    private bool freeze;
    /// <summary>
    /// Time.time of the latest Freeze call. Frozen measures its 5 seconds from here, not from
    /// entering the state.
    /// </summary>
    private float timeSinceFreeze;

    private Animator Anim;
    private AudioManager audioManager;

    enum State {
        Appearing,
        Roaming,
        Chasing,
        Attacking,
        Dead,
        Hit,
        Frozen
    }
    State currentState;

    // Use this for initialization
    void Start() {
        player = Globals.GetPlayerObject();
        minimapBehavior = FindObjectOfType<MinimapBehavior>();
        spawnDrops = FindObjectOfType<SpawnDrops>();
        globals = FindObjectOfType<Globals>();
        touchingPlayer = GetComponentInChildren<TouchingPlayer>();
        Anim = GetComponent<Animator>();
        audioManager = FindObjectOfType<AudioManager>();

        // OnSpawned runs here too, so the first instance gets the same reset as a pooled respawn.
        OnSpawned();
    }

    /// <summary>
    /// Clears the event flags and restarts in Appearing (fictional) or Roaming. It spawns a fresh
    /// PathTarget, restores startHealth and resets expiration.
    /// </summary>
    void OnSpawned() {
        resetTargetTimerStarted = false;
        wasJustHit = false;
        playerTeleported = false;
        freeze = false;
        if (fictional) {
            currentState = State.Appearing;
        } else {
            currentState = State.Roaming;
        }
        // Forces the first handler to do its setup even if the state equals the one before
        // despawning.
        stateJustChanged = true;
        lastStateChangeMoment = Time.time;
        target = PoolManager.Pools["Main"].Spawn("PathTarget").gameObject;
        GetComponent<MobHealth>().SetHealth(GetComponent<MobHealth>().startHealth);

        GetComponent<MobExpiration>().ResetExpiration();
    }

    /// <summary>
    /// Maps the player's position to a minimap region and asks whether any part of the mob lies in
    /// it.
    /// </summary>
    bool InSameRegion(GameObject mob, GameObject player) {
        Rigidbody2D rigidbody = player.GetComponent<Rigidbody2D>();
        Vector2 pos = minimapBehavior.Region(rigidbody.position);
        return minimapBehavior.MobPartiallyInRegion(mob, pos);
    }

    float Speed() {
        // The PlayerPrefs key is "Slower " plus the lowercased tag. Any nonzero value scales the
        // speed, for example 10 × 0.5 = 5.
        if (PlayerPrefs.GetInt("Slower " + tag.ToLower()) != 0) {
            return speed * slowerSpeedFactor;
        }
        return speed;
    }

    /// <summary>
    /// Plays animation state 4 with no path target. It moves to Roaming after appearanceTime,
    /// unless a freeze comes first.
    /// </summary>
    void Appear() {
        if (stateJustChanged) {
            GetComponent<Pathing>().zombie = false;
            GetComponent<Pathing>().SetTarget(null);
            Anim.SetInteger("AnimationState", 4);
        }
        if (freeze) {
            currentState = State.Frozen;
            return;
        }
        float duration = Time.time - lastStateChangeMoment;
        if (duration > appearanceTime) {
            currentState = State.Roaming;
            return;
        }
    }

    void Roam() {
        if (stateJustChanged) {
            GetComponent<Pathing>().zombie = false;
            GetComponent<Pathing>().speed = Speed();
            GetComponent<Pathing>().SetTarget(null);
            targetSet = false;
            Anim.SetInteger("AnimationState", 0);
        }

        // While the player is dead the mob idles and returns before the checks below. A hit or
        // death is acted on only once the player is alive again, and a new roam target is picked
        // then.
        if (!player.GetComponent<PlayerHealth>().alive) {
            GetComponent<Pathing>().zombie = false;
            GetComponent<Pathing>().SetTarget(null);
            targetSet = false;
            Anim.SetInteger("AnimationState", 0);
            return;
        }

        // Exit priority is death, then hit, then the player's region, then freeze.
        // StopAllCoroutines cancels a pending ResetTarget so it cannot clear targetSet later.
        if (!GetComponent<MobHealth>().alive) {
            StopAllCoroutines();
            currentState = State.Dead;
            return;
        }
        if (wasJustHit) {
            StopAllCoroutines();
            currentState = State.Hit;
            return;
        }
        if (InSameRegion(gameObject, player)) {
            StopAllCoroutines();
            currentState = State.Chasing;
            return;
        }
        if (freeze) {
            StopAllCoroutines();
            currentState = State.Frozen;
            return;
        }

        // Picks a free point either in the mob's current region or within roamingRadius of it,
        // then waits a frame.
        if (!targetSet) {
            if (roamInOriginalRegion) {
                Vector2 region = minimapBehavior.Region(transform.position);
                target.transform.position = globals.GetFreeRandomPositionInRegion(region, gameObject.transform.position);
            } else {
                target.transform.position = globals.GetFreeRandomPosition(gameObject.transform.position, roamingRadius);
            }
            GetComponent<Pathing>().SetTarget(target);
            targetSet = true;
            resetTargetTimerStarted = false;
            return;
        }

        // On arrival the timer starts only once. ResetTarget later clears targetSet, so the next
        // frame picks a new point.
        if (!resetTargetTimerStarted && GetComponent<Pathing>().AtTarget()) {
            StartCoroutine(ResetTarget());
            resetTargetTimerStarted = true;
            return;
        }
    }

    IEnumerator ResetTarget() {
        // A new generator is seeded from Globals.GetRndSeed on each call. The wait is min + (max −
        // min) × r, for example 1 + 2 × 0.25 = 1.5 s.
        System.Random rnd = new System.Random(Globals.GetRndSeed());
        float timeToWait = minTimeBetweenRoams + (maxTimeBetweenRoams - minTimeBetweenRoams) * (float)rnd.NextDouble();
        yield return new WaitForSeconds(timeToWait);
        targetSet = false;
        yield return null;
    }

    /// <summary>
    /// Pathing follows the player for as long as the mob overlaps the player's region.
    /// </summary>
    void Chase() {
        if (stateJustChanged) {
            GetComponent<Pathing>().zombie = false;
            GetComponent<Pathing>().speed = Speed();
            GetComponent<Pathing>().SetTarget(player);
        }
        if (!GetComponent<MobHealth>().alive) {
            currentState = State.Dead;
            return;
        }
        if (wasJustHit) {
            currentState = State.Hit;
            return;
        }
        // Leaving the region, or the player dying, sends it back to Roaming. Roam's setup then
        // clears the path target.
        if (!InSameRegion(gameObject, player)) {
            currentState = State.Roaming;
            return;
        }
        if (freeze) {
            currentState = State.Frozen;
            return;
        }
        if (!player.GetComponent<PlayerHealth>().alive) {
            currentState = State.Roaming;
            return;
        }

        // playerTeleported is cleared so a teleport from before this contact does not end the
        // attack at once.
        if (touchingPlayer.IsTouching()) {
            playerTeleported = false;
            currentState = State.Attacking;
            return;
        }
    }

    /// <summary>
    /// The AttackPlayer loop starts once on entry. Every exit below stops it, so no hit lands after
    /// the state is left.
    /// </summary>
    void Attack() {
        if (stateJustChanged) {
            GetComponent<Pathing>().zombie = false;
            GetComponent<Pathing>().SetTarget(null);
            StartCoroutine(AttackPlayer());
        }
        if (!GetComponent<MobHealth>().alive) {
            currentState = State.Dead;
            StopAllCoroutines();
            return;
        }
        if (wasJustHit) {
            currentState = State.Hit;
            StopAllCoroutines();
            return;
        }
        // Set by OnTeleport. Only this state reacts to it.
        if (playerTeleported) {
            currentState = State.Roaming;
            StopAllCoroutines();
            return;
        }
        if (freeze) {
            currentState = State.Frozen;
            StopAllCoroutines();
            return;
        }
        if (!player.GetComponent<PlayerHealth>().alive) {
            currentState = State.Roaming;
            StopAllCoroutines();
            return;
        }

        // This local shadows the target field and only decides which way the mob faces.
        Vector3 target = player.transform.position;

        // A 180° turn about y mirrors the sprite so it faces a player on its left.
        if (target.x < transform.position.x) {
            transform.localEulerAngles = new Vector3(0.0f, 180.0f, 0.0f);
        } else {
            transform.localEulerAngles = new Vector3(0.0f, 0.0f, 0.0f);
        }
    }

    /// <summary>
    /// Each cycle plays the attack animation and clip, hits after attackWindupDuration, and waits
    /// out the rest of totalAttackDuration. It then idles for a random pause. With the defaults one
    /// cycle lasts 0.3 + 0.3 + 1–2 s, that is 1.6–2.6 s.
    /// </summary>
    IEnumerator AttackPlayer() {
        while (true) {
            Anim.SetInteger("AnimationState", 3);
            audioManager.PlayClip(attack, transform.position);
            yield return new WaitForSeconds(attackWindupDuration);
            //---attack---
            HitPlayer(player.GetComponent<Player>());
            yield return new WaitForSeconds(totalAttackDuration - attackWindupDuration);
            Anim.SetInteger("AnimationState", 0);
            System.Random rnd = new System.Random(Globals.GetRndSeed());
            float timeToWait = minPauseBetweenHits + (maxPauseBetweenHits - minPauseBetweenHits) * (float)rnd.NextDouble();
            yield return new WaitForSeconds(timeToWait);
        }
    }

    // One attack on the player it touches.
    protected abstract void HitPlayer(Player player);

    // Its drops, by its kind's rates.
    protected abstract void RegisterDeath(SpawnDrops spawnDrops);

    /// <summary>
    /// On entry the pathing goes zombie. A fictional mob plays state 5 and logs. A real one plays
    /// state 2 and the death clip, registers drops when a SpawnDrops exists, and returns its
    /// PathTarget to the pool. Both start expiration.
    /// </summary>
    void Dead() {
        if (stateJustChanged) {
            GetComponent<Pathing>().zombie = true;
            if (fictional) {
                Anim.SetInteger("AnimationState", 5);
                Record.Event("mob dead", tag.ToLower(), "fictional", string.Empty, string.Empty, string.Empty);
            } else {
                Anim.SetInteger("AnimationState", 2);
                audioManager.PlayClip(death, transform.position);
                if (spawnDrops) {
                    RegisterDeath(spawnDrops);
                }
                Record.Event("mob dead", tag.ToLower(), string.Empty, string.Empty, string.Empty, string.Empty);
                PoolManager.Pools["Main"].Despawn(target.transform);
            }
            GetComponent<MobExpiration>().StartExpiration();
        }
        float duration = Time.time - lastStateChangeMoment;
        // Only a fictional mob despawns itself and its target here, once stunnedTime has passed
        // since death.
        if (duration > stunnedTime && fictional) {
            PoolManager.Pools["Main"].Despawn(target.transform);
            PoolManager.Pools["Main"].Despawn(gameObject.transform);
        }
    }

    // Update is called once per frame
    void Update() {
        // Handlers change only currentState. The comparison below derives stateJustChanged and the
        // state's start time from it.
        State previousState = currentState;

        switch (currentState) {
            case State.Appearing:
                Appear();
                break;
            case State.Roaming:
                Roam();
                break;
            case State.Chasing:
                Chase();
                break;
            case State.Attacking:
                Attack();
                break;
            case State.Dead:
                Dead();
                break;
            case State.Hit:
                Hit();
                break;
            case State.Frozen:
                Frozen();
                break;
        }

        if (currentState != previousState) {
            stateJustChanged = true;
            lastStateChangeMoment = Time.time;
        } else {
            stateJustChanged = false;
        }
    }

    public bool IsFictional() {
        return fictional;
    }

    /// <summary>
    /// Hides the child "Icon" sprite. The Appearing start takes effect only at the next OnSpawned.
    /// </summary>
    public void MakeFictional() {
        fictional = true;
        SpriteRenderer sr = transform.Find("Icon").GetComponent<SpriteRenderer>();
        sr.enabled = false;
    }

    public void MakeReal() {
        fictional = false;
        SpriteRenderer sr = transform.Find("Icon").GetComponent<SpriteRenderer>();
        sr.enabled = true;
    }

    /// <summary>
    /// The splash shows at once, while the reaction waits for the next Update to reach a handler.
    /// </summary>
    public void OnHit() {
        Globals.Splash(transform.position);
        wasJustHit = true;
    }

    /// <summary>
    /// On entry it clears the flag, stops steering, plays state 1 and the hit clip.
    /// </summary>
    void Hit() {
        if (stateJustChanged) {
            wasJustHit = false;
            GetComponent<Pathing>().zombie = true;
            Anim.SetInteger("AnimationState", 1);
            audioManager.PlayClip(hit, transform.position);
        }

        if (!GetComponent<MobHealth>().alive) {
            currentState = State.Dead;
            return;
        }

        // A further hit restarts the "<tag>Hit" clip and the timer. Hits at 0 s and 0.3 s with
        // hitTime 0.5 end the state at about 0.8 s.
        if (wasJustHit) {
            lastStateChangeMoment = Time.time;
            Anim.Play(tag + "Hit", -1, 0f);
            wasJustHit = false;
            audioManager.PlayClip(hit, transform.position);
            return;
        }

        float duration = Time.time - lastStateChangeMoment;
        // A freeze that arrived during or before the hit is resumed instead of roaming.
        if (duration > hitTime) {
            if (freeze) {
                currentState = State.Frozen;
            } else {
                currentState = State.Roaming;
            }
            return;
        }
    }

    // The player teleported: stop the attack and follow him to his new position.
    public void OnTeleport() {
        // Repath makes Pathing recompute toward its target. The flag is only acted on in Attack.
        playerTeleported = true;
        GetComponent<Pathing>().Repath();
    }

    /// <summary>
    /// Only sets the flag, which the handlers turn into the Frozen state. A repeat call restarts
    /// the 5-second window.
    /// </summary>
    public void Freeze() {
        freeze = true;
        timeSinceFreeze = Time.time;
    }

    /// <summary>
    /// Stops the animator and clears the path target until death, a hit, or 5 s after the last
    /// Freeze call.
    /// </summary>
    void Frozen() {
        if (stateJustChanged) {
            Anim.speed = 0.0f;
            GetComponent<Pathing>().zombie = false;
            GetComponent<Pathing>().SetTarget(null);
        }

        if (!GetComponent<MobHealth>().alive) {
            // freeze is cleared so that after a later respawn no handler jumps straight to Frozen.
            freeze = false;
            Anim.speed = 1.0f;
            currentState = State.Dead;
            return;
        }
        // freeze stays set, so Hit returns here afterwards for whatever remains of the 5 seconds.
        if (wasJustHit) {
            Anim.speed = 1.0f;
            currentState = State.Hit;
            return;
        }

        float duration = Time.time - timeSinceFreeze;
        if (duration > 5.0f) {
            freeze = false;
            Anim.speed = 1.0f;
            currentState = State.Roaming;
            return;
        }
    }
}
