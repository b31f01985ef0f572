/*
 * Drives one social anxiety mob as a per-frame state machine. Update calls the handler for the
 * current State, the handler may switch state, and Update then marks the next frame as the new
 * state's first so its entry block runs once. Roaming picks random free path targets, and Aiming
 * walks toward the player once both share a minimap region. Attacking faces the player while a
 * coroutine fires projectiles. Hits, freezes and death arrive through OnHit, Freeze and MobHealth
 * and are checked by the states in priority order. Fictional mobs start by appearing, deal no
 * damage and despawn themselves after dying.
 */
using Pathfinding;
using PathologicalGames;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SocialAnxietyAI : MonoBehaviour {
    public float stunnedTime;
    public float roamingRadius;
    public float minTimeBetweenRoams;
    public float maxTimeBetweenRoams;
    public float minPauseBetweenHits;
    public float maxPauseBetweenHits;
    public float pauseBeforeFirstHit;
    public float attackWindupDurationBeforeSound;
    public float attackWindupDurationAfterSound;
    public float totalAttackDuration;
    public float hitTime;
    public bool roamInOriginalRegion;
    public float projectileOffsetX;
    public float projectileOffsetY;
    public float appearanceTime;
    public AudioClip attack;
    public AudioClip hit;
    public AudioClip death;

    private float lastStateChangeMoment;
    private GameObject player;
    /// <summary>
    /// True only during the first Update of a new state, so each handler runs its setup once.
    /// </summary>
    private bool stateJustChanged;
    private MinimapBehavior minimapBehavior;
    private GameObject target;
    /// <summary>
    /// False makes Roam pick a new destination; ResetTarget clears it after a pause at the target.
    /// </summary>
    private bool targetSet;
    private bool resetTargetTimerStarted;
    private bool fictional;
    private bool wasJustHit;
    private GridGraph gridGraph;
    private SpawnDrops spawnDrops;
    private Boosts boostsObj;
    private Globals globals;
    /// <summary>
    /// Set by Freeze; states switch to Frozen when they see it, and it stays set until Frozen thaws
    /// or the mob dies.
    /// </summary>
    private bool freeze;
    /// <summary>
    /// Holds the Time.time of the latest Freeze call; Frozen thaws five seconds after it.
    /// </summary>
    private float timeSinceFreeze;
    
    private Animator Anim;
    private AudioManager audioManager;

    enum State {
        Appearing,
        Roaming,
        Attacking,
        Dead,
        Hit,
        Aiming,
        Frozen
    }
    State currentState;

    // Use this for initialization
    void Start() {
        player = Globals.GetPlayerObject();
        minimapBehavior = FindObjectOfType<MinimapBehavior>();
        gridGraph = (GridGraph)FindObjectOfType<AstarPath>().graphs[0];
        spawnDrops = FindObjectOfType<SpawnDrops>();
        boostsObj = FindObjectOfType<Boosts>();
        globals = FindObjectOfType<Globals>();
        Anim = GetComponent<Animator>();
        audioManager = FindObjectOfType<AudioManager>();
        
        OnSpawned();

    }

    /// <summary>
    /// Resets per-life state: fictional mobs begin in Appearing and real ones in Roaming, health is
    /// refilled and expiration restarted. A fresh path target is spawned from the Main pool each
    /// time.
    /// </summary>
    void OnSpawned() {
        resetTargetTimerStarted = false;
        wasJustHit = false;
        freeze = false;
        if (fictional) {
            currentState = State.Appearing;
        } else {
            currentState = State.Roaming;
        }
        stateJustChanged = true;
        lastStateChangeMoment = Time.time;
        target = PoolManager.Pools["Main"].Spawn("PathTarget").gameObject;
        GetComponent<MobHealth>().SetHealth(GetComponent<MobHealth>().startHealth);

        GetComponent<MobExpiration>().ResetExpiration();

    }

    /// <summary>
    /// Finds the minimap region holding the player's rigidbody position and checks whether any part
    /// of the mob overlaps it; Aim later needs the whole mob inside before attacking.
    /// </summary>
    bool InSameRegion(GameObject mob, GameObject player) {
        Rigidbody2D rigidbody = player.GetComponent<Rigidbody2D>();
        Vector2 pos = minimapBehavior.Region(rigidbody.position);
        return minimapBehavior.MobPartiallyInRegion(mob, pos);
    }

    /// <summary>
    /// Fictional mobs stand in animation state 4 for appearanceTime seconds and then roam; only a
    /// freeze can cut this short.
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

    /// <summary>
    /// The order of checks sets priority. A dead player keeps the mob idle in Roaming; after that,
    /// its own death, a pending hit, the player's region and a freeze each switch state, stopping
    /// the ResetTarget coroutine first.
    /// </summary>
    void Roam() {
        if (stateJustChanged) {
            GetComponent<Pathing>().zombie = false;
            GetComponent<Pathing>().SetTarget(null);
            targetSet = false;
            Anim.SetInteger("AnimationState", 0);
        }

        if (!player.GetComponent<PlayerHealth>().alive) {
            GetComponent<Pathing>().zombie = false;
            GetComponent<Pathing>().SetTarget(null);
            targetSet = false;
            Anim.SetInteger("AnimationState", 0);
            return;
        }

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
            currentState = State.Aiming;
            return;
        }
        if (freeze) {
            StopAllCoroutines();
            currentState = State.Frozen;
            return;
        }

        // The new destination lies inside the mob's own minimap region or within roamingRadius of
        // it; clearing the timer flag lets the next arrival start a new wait.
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

        // The flag starts the wait coroutine only once on arrival instead of every frame spent
        // standing at the target.
        if (!resetTargetTimerStarted && GetComponent<Pathing>().AtTarget()) {
            StartCoroutine(ResetTarget());
            resetTargetTimerStarted = true;
            return;
        }
    }

    /// <summary>
    /// Waits a random time between the roam limits, then clears targetSet; min 2, max 6 and a draw
    /// of 0.25 give 2 + 4 × 0.25 = 3 seconds.
    /// </summary>
    IEnumerator ResetTarget() {
        System.Random rnd = new System.Random(Globals.GetRndSeed());
        float timeToWait = minTimeBetweenRoams + (maxTimeBetweenRoams - minTimeBetweenRoams) * (float)rnd.NextDouble();
        yield return new WaitForSeconds(timeToWait);
        targetSet = false;
        yield return null;
    }

    /// <summary>
    /// On entry starts the firing coroutine, then checks exits each frame and stops that coroutine
    /// on any of them. It faces the player by turning 180 degrees about y when the player is to the
    /// left.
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
        if (!InSameRegion(gameObject, player)) {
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
    
        Vector3 target = player.transform.position;
        
        if (target.x < transform.position.x) {
            transform.localEulerAngles = new Vector3(0.0f, 180.0f, 0.0f);
        } else {
            transform.localEulerAngles = new Vector3(0.0f, 0.0f, 0.0f);
        }

    }

    /// <summary>
    /// Waits pauseBeforeFirstHit once, then repeats attack cycles until Attack stops all coroutines
    /// on leaving the state.
    /// </summary>
    IEnumerator AttackPlayer() {
        yield return new WaitForSeconds(pauseBeforeFirstHit);
        while (true) {
            yield return AttackPlayerRepeatedly();
        }
    }
    /// <summary>
    /// One cycle: windup, attack sound, more windup, projectile launch, the rest of
    /// totalAttackDuration, then a random pause.
    /// </summary>
    IEnumerator AttackPlayerRepeatedly() {
        Anim.SetInteger("AnimationState", 3);
        yield return new WaitForSeconds(attackWindupDurationBeforeSound);
        audioManager.PlayClip(attack, transform.position);
        yield return new WaitForSeconds(attackWindupDurationAfterSound);
        //---attack---
        Vector3 myPos = gameObject.transform.position;
        Vector3 dir = Vector3.right;
        // Turning the right vector by the mob's facing gives (-1,0,0) when it is rotated 180
        // degrees, so the X offset puts the projectile in front.
        dir = Quaternion.Euler(transform.rotation.eulerAngles) * dir;
        myPos += dir * projectileOffsetX;
        myPos.y = myPos.y + projectileOffsetY;
        GameObject newProjectile = (GameObject)Instantiate(Resources.Load("Prefabs/Mobs/" + "SocialAnxietyProjectile"), new Vector2(myPos.x, myPos.y), Quaternion.identity);
        if (IsFictional()) {
            newProjectile.GetComponent<Projectile>().MakeFictional();
        }
        newProjectile.GetComponent<Projectile>().attackTags.Add("Player");
        Vector2 moveDir = (player.transform.position - myPos).normalized;
        newProjectile.GetComponent<MoveStraight>().move = moveDir;
        if (PlayerPrefs.GetInt("Slower projectiles") != 0) {
            // The slower projectiles boost scales speed by (100 - percent) / 100; 20 percent turns
            // 500 into 400.
            newProjectile.GetComponent<MoveStraight>().speed = newProjectile.GetComponent<MoveStraight>().speed * (100f - boostsObj.SlowerProjectilesPercent) / 100f;
        }
        if (fictional) {
            newProjectile.GetComponent<Projectile>().damage = 0;
            SpriteRenderer[] srs = newProjectile.GetComponentsInChildren<SpriteRenderer>();
            // Fictional projectiles do no damage and hide the second SpriteRenderer among the
            // projectile's children.
            srs[1].enabled = false;
        }
        // Remaining attack time: a total of 1.5 with windups of 0.4 and 0.3 waits 0.8 seconds.
        yield return new WaitForSeconds(totalAttackDuration - attackWindupDurationBeforeSound - attackWindupDurationAfterSound);
        Anim.SetInteger("AnimationState", 0);
        System.Random rnd = new System.Random(Globals.GetRndSeed());
        float timeToWait = minPauseBetweenHits + (maxPauseBetweenHits - minPauseBetweenHits) * (float)rnd.NextDouble();
        yield return new WaitForSeconds(timeToWait);
    }

    /// <summary>
    /// Dead never leaves on its own, and its effects run once on entry. Real mobs play death
    /// animation and sound, roll drops scored by their max health and release their path target.
    /// Fictional ones only log, and after stunnedTime they despawn the target and themselves.
    /// </summary>
    void Dead() {
        if (stateJustChanged) {
            GetComponent<Pathing>().zombie = true;
            if (fictional) {
                Anim.SetInteger("AnimationState", 5);
                Record.Event("mob dead", "social anxiety", "fictional", string.Empty, string.Empty, string.Empty);
            } else {
                Anim.SetInteger("AnimationState", 2);
                audioManager.PlayClip(death, transform.position);
                if (spawnDrops) {
                    spawnDrops.RegisterDeath(
                        gameObject,
                        spawnDrops.SocialAnxietyHealthDropRate,
                        spawnDrops.SocialAnxietyResourceDropRate,
                        spawnDrops.SocialAnxietyResourceDropAmount,
                        GetComponent<MobHealth>().maxHealth,
                        spawnDrops.SocialAnxietyBoostDropRate,
                        spawnDrops.SocialAnxietyConsumableDropRate);
                }
                Record.Event("mob dead", "social anxiety", string.Empty, string.Empty, string.Empty, string.Empty);
                PoolManager.Pools["Main"].Despawn(target.transform);
            }
            GetComponent<MobExpiration>().StartExpiration();
        }
        float duration = Time.time - lastStateChangeMoment;
        if (duration > stunnedTime && fictional) {
            PoolManager.Pools["Main"].Despawn(target.transform);
            PoolManager.Pools["Main"].Despawn(gameObject.transform);
        }
    }

    // Update is called once per frame
    void Update() {
        State previousState = currentState;

        switch (currentState) {
            case State.Appearing:
                Appear();
                break;
            case State.Roaming:
                Roam();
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
            case State.Aiming:
                Aim();
                break;
            case State.Frozen:
                Frozen();
                break;
        }

        // A change made by a handler takes effect on the next frame, when the new handler sees
        // stateJustChanged and its timer starts from now; for example, Roam sets Aiming, and one
        // frame later Aim targets the player.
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
    /// Fictional mobs hide their Icon child sprite; MakeReal shows it again.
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
    /// Plays the splash and, while the mob lives, a hit effect matching its facing, then leaves
    /// wasJustHit for the current state to handle on its next Update.
    /// </summary>
    public void OnHit() {
        Globals.Splash(transform.position);
        if (GetComponent<MobHealth>().alive) {
            var go = (GameObject)Instantiate(Resources.Load("Prefabs/Mobs/SocialAnxietyHitEffect"), transform.position, Quaternion.identity);
            go.transform.localEulerAngles = transform.localEulerAngles;
        }
        wasJustHit = true;
    }

    /// <summary>
    /// Stuns for hitTime seconds after the latest hit; another hit restarts the timer and the hit
    /// animation from its first frame. Afterwards the mob goes to Frozen if a freeze is pending,
    /// otherwise to Roaming.
    /// </summary>
    void Hit() {
        if (stateJustChanged) {
            // Clearing the flag here keeps the entering hit from being counted again below.
            wasJustHit = false;
            GetComponent<Pathing>().zombie = true;
            Anim.SetInteger("AnimationState", 1);
            audioManager.PlayClip(hit, transform.position);
        }

        if (!GetComponent<MobHealth>().alive) {
            currentState = State.Dead;
            return;
        }

        if (wasJustHit) {
            lastStateChangeMoment = Time.time;
            Anim.Play("SocialAnxietyHit", -1, 0f);
            wasJustHit = false;
            audioManager.PlayClip(hit, transform.position);
            return;
        }

        float duration = Time.time - lastStateChangeMoment;
        if (duration > hitTime) {
            if (freeze) {
                currentState = State.Frozen;
            } else {
                currentState = State.Roaming;
            }
            return;
        }
    }

    /// <summary>
    /// Walks toward the player and switches to Attacking only once the whole mob is inside the
    /// player's region; partial overlap just keeps it aiming.
    /// </summary>
    void Aim() {
        if (stateJustChanged) {
            GetComponent<Pathing>().zombie = false;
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

        if (!InSameRegion(gameObject, player)) {
            currentState = State.Roaming;
            return;
        }

        if (freeze) {
            currentState = State.Frozen;
            return;
        }

        Vector2 region = minimapBehavior.Region(player.transform.position);
        if (minimapBehavior.MobCompletelyInRegion(gameObject, region)) {
            currentState = State.Attacking;
            return;
        }

    }

    public void OnTeleport() {
        
    }

    /// <summary>
    /// The freeze takes effect when the current state next checks the flag (Dead never does).
    /// </summary>
    public void Freeze() {
        freeze = true;
        timeSinceFreeze = Time.time;
    }

    /// <summary>
    /// Pauses animator and pathing. A hit leaves freeze set, so Hit returns here: frozen at 10 s
    /// and hit at 12 s with hitTime 1, the mob re-enters Frozen at 13 s and thaws after 15 s.
    /// </summary>
    void Frozen() {
        if (stateJustChanged) {
            Anim.speed = 0.0f;
            GetComponent<Pathing>().zombie = false;
            GetComponent<Pathing>().SetTarget(null);
        }

        if (!GetComponent<MobHealth>().alive) {
            freeze = false;
            Anim.speed = 1.0f;
            currentState = State.Dead;
            return;
        }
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
