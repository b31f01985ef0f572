/*
 * Runs one terror mob as a per-frame state machine whose Waiting and Terrorizing states follow the
 * shared cycle of TerrorHiveMind instead of a timer of their own. Update calls the handler of the
 * current state, and each handler runs its entry actions only on the frame after a switch. OnHit
 * and Freeze are called from outside and only set flags. Handlers read those flags on later frames
 * to enter Hit or Frozen, then return to the state that was interrupted. OnSpawned registers the
 * mob with the hive mind, and LeaveHiveMind unregisters it at most once per registration.
 */
using UnityEngine;

public class TerrorAI : MonoBehaviour
{
    public float timeBeforeFirstTerrorAttack;
    public float timeBetweenTerrorAttacks;
    public float activeTimeForTerrorAttack;
    public float hitTime;

    public AudioClip hit;
    public AudioClip attack;
    public AudioClip death;

    public bool startsOnMap;

    private float lastStateChangeMoment;
    private GameObject player;

    /// <summary>
    /// True during the one Update after a state switch, so each handler runs its entry actions
    /// once; OnSpawned also sets it to force Waiting's entry actions.
    /// </summary>
    bool stateJustChanged;

    private enum State
    {
        Dead,
        Waiting,
        Terrorizing,
        Frozen,
        Hit
    }

    MinimapBehavior minimapBehavior;
    SpawnDrops spawnDrops;

    /// <summary>
    /// Set by Freeze and cleared by OnSpawned, on death while frozen, or when Frozen ends; only
    /// Waiting, Terrorizing and Hit act on it.
    /// </summary>
    bool freeze;
    /// <summary>
    /// Holds the Time.time of the latest Freeze call, not a duration.
    /// </summary>
    float timeSinceFreeze;
    Animator Anim;
    bool wasTerrorizingWhenFrozen;

    /// <summary>
    /// Set by OnHit and cleared by Hit; the two wasTerrorizingWhen flags decide whether Hit and
    /// Frozen go back to Terrorizing or to Waiting.
    /// </summary>
    bool wasJustHit;
    bool wasTerrorizingWhenHit;

    GameObject icon;
    Sprite icon1;
    Sprite icon2;
    Sprite icon3;

    TerrorHiveMind hiveMind;

    AudioManager audioManager;

    /// <summary>
    /// Defaults to Dead, the enum's first value. A mob without startsOnMap therefore does nothing
    /// until OnSpawned, because Dead's actions need stateJustChanged, which starts false.
    /// </summary>
    private State currentState;

    private bool addedAsActive;

    void Start()
    {

        player = Globals.GetPlayerObject();

        minimapBehavior = FindObjectOfType<MinimapBehavior>();

        spawnDrops = FindObjectOfType<SpawnDrops>();

        Anim = transform.Find("MainSprite").gameObject.GetComponent<Animator>();
        icon = transform.Find("Icon").gameObject;

        Sprite [] sprites = Resources.LoadAll<Sprite>("Images/Icons/Icons");
        foreach (Sprite s in sprites) {
            if (s.name == "TerrorIcon1") {
                icon1 = s;
            }
            else if (s.name == "TerrorIcon2") {
                icon2 = s;
            }
            else if (s.name == "TerrorIcon3") {
                icon3 = s;
            }
        }

        audioManager = FindObjectOfType<AudioManager>();

        if (startsOnMap) {
            OnSpawned();
        }
    }

    /// <summary>
    /// Restores health, expiration, flags and the Waiting state, so a dead mob object can be
    /// reused; setting stateJustChanged runs Waiting's entry actions on the next Update even if the
    /// state was already Waiting.
    /// </summary>
    void OnSpawned() {
        hiveMind = FindObjectOfType<TerrorHiveMind>();
        hiveMind.AddActiveTerror();
        addedAsActive = true;
        transform.Find("Visibility").gameObject.GetComponent<SpriteRenderer>().enabled = true;
        wasJustHit = false;
        freeze = false;
        stateJustChanged = true;
        GetComponent<MobHealth>().SetHealth(GetComponent<MobHealth>().startHealth);
        GetComponent<MobExpiration>().ResetExpiration();
        currentState = State.Waiting;
    }

    void OnDestroy() {
        LeaveHiveMind();
    }

    /// <summary>
    /// Dead, OnDestroy and Terrorize (when the player dies) all reach this; addedAsActive keeps the
    /// hive mind's counter from dropping twice for one registration.
    /// </summary>
    void LeaveHiveMind() {
        if (addedAsActive) {
            hiveMind.RemoveActiveTerror();
            addedAsActive = false;
        }
    }

    void Dead()
    {
        // Entry actions run once; no check here leaves Dead, so the mob stays in it until
        // OnSpawned.
        if (stateJustChanged) {

            // FindObjectOfType returns null when the scene has no SpawnDrops, and drops are then
            // skipped.
            if (spawnDrops)
            {
                spawnDrops.RegisterDeath(gameObject, spawnDrops.TerrorHealthDropRate, spawnDrops.TerrorResourceDropRate, spawnDrops.TerrorResourceDropAmount, GetComponent<MobHealth>().maxHealth, spawnDrops.TerrorBoostDropRate, spawnDrops.TerrorConsumableDropRate);
            }

            LeaveHiveMind();

            Record.Event("mob dead", "terror", "", "", "", "");

            Anim.SetInteger("AnimationState", (int)MobAnimation.Dead);
            GetComponent<MobExpiration>().StartExpiration();
            transform.Find("Visibility").gameObject.GetComponent<SpriteRenderer>().enabled = false;

            audioManager.PlayClip(death, transform.position);

            icon.transform.localPosition = new Vector3(17.517f, 99.003f, 0.0f);
            icon.GetComponent<SpriteRenderer>().sprite = icon3;
        }
    }

    void Wait()
    {
        if (stateJustChanged) {
            Anim.SetInteger("AnimationState", (int)MobAnimation.Idle);

            icon.transform.localPosition = new Vector3(0.017f, 0.003f, 0);
            icon.GetComponent<SpriteRenderer>().sprite = icon1;
        }

        // While the player is dead, the mob stays in Waiting and ignores its own death, hits,
        // freezes and the shared cycle.
        if (!player.GetComponent<PlayerHealth>().alive) {
            return;
        }

        // The order of checks sets priority: death first, then a hit, then a freeze, then the hive
        // mind's phase.
        if (!GetComponent<MobHealth>().alive) {
            currentState = State.Dead;
            return;
        }

        if (wasJustHit) {
            currentState = State.Hit;
            wasTerrorizingWhenHit = false;
            return;
        }

        if (freeze) {
            currentState = State.Frozen;
            wasTerrorizingWhenFrozen = false;
            return;
        }

        if (hiveMind.CurrentlyTerrorizing()) {
            currentState = State.Terrorizing;
            return;
        }
    }

    void Terrorize()
    {
        if (stateJustChanged) {
            
            Anim.SetInteger("AnimationState", (int)MobAnimation.Attack);

            icon.transform.localPosition = new Vector3(17.517f, 99.003f, 0.0f);
            icon.GetComponent<SpriteRenderer>().sprite = icon2;

            // Sound played in AudioManager
            audioManager.PlayPositionIndependentClip(attack);
        }

        // Leaving the hive mind stops this mob from counting toward the active phase; once no
        // terrors are registered, the hive mind ends that phase.
        if (!player.GetComponent<PlayerHealth>().alive) {
            LeaveHiveMind();
            currentState = State.Waiting;
            return;
        }

        if (!GetComponent<MobHealth>().alive) {
            Record.Event("mob attack", "terror", "stop darkness", "", "", "");
            currentState = State.Dead;
            return;
        }

        if (wasJustHit) {
            currentState = State.Hit;
            wasTerrorizingWhenHit = true;
            return;
        }

        if (freeze) {
            this.StopAllCoroutines();
            currentState = State.Frozen;
            return;
        }

        // Every terror polls the same hive mind flag, so they enter and leave Terrorizing on the
        // same frame.
        if (!hiveMind.CurrentlyTerrorizing()) {
            currentState = State.Waiting;
            return;
        }
    }

    void Frozen()
    {
        if (stateJustChanged) {
            // Zero speed pauses the animation; each exit below sets the speed back to 1.
            Anim.speed = 0.0f;
        }
        
        if (!GetComponent<MobHealth>().alive) {
            Record.Event("mob attack", "terror", "stop darkness", "", "", "");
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

        // Measured from the latest Freeze call, so calling Freeze again restarts the count.
        // Example: frozen at 12.0 s and not frozen again, the mob leaves once Time.time passes
        // 17.0.
        float t = Time.time - timeSinceFreeze;
        if (t > 5.0f) {
            freeze = false;
            Anim.speed = 1.0f;
            if (wasTerrorizingWhenFrozen) {
                currentState = State.Terrorizing;
            }
            else {
                currentState = State.Waiting;
            }
        }
    }

    // Update is called once per frame
    void Update()
    {
        // Apart from OnSpawned, stateJustChanged is set only here, by comparing the state before
        // and after the handler runs.
        State previousState = currentState;

        switch(currentState) {
            case State.Dead:
                Dead();
                break;
            case State.Waiting:
                Wait();
                break;
            case State.Terrorizing:
                Terrorize();
                break;
            case State.Frozen:
                Frozen();
                break;
            case State.Hit:
                Hit();
                break;
        }

        stateJustChanged = previousState != currentState;
        if (stateJustChanged) {
            lastStateChangeMoment = Time.time;
        }
    }

    public void Freeze() {
        freeze = true;
        timeSinceFreeze = Time.time;
    }

    /// <summary>
    /// A hit arriving while already in Hit restarts the hit animation and timer instead of queuing
    /// another Hit.
    /// </summary>
    public void OnHit() {
        Globals.Splash(transform.position);
        wasJustHit = true;
    }

    void Hit() {
        if (stateJustChanged) {
            wasJustHit = false;

            Anim.SetInteger("AnimationState", (int)MobAnimation.Hit);

            audioManager.PlayClip(hit, transform.position);
        }
        
        if (!GetComponent<MobHealth>().alive) {
            currentState = State.Dead;
            return;
        }

        // The entry frame cleared wasJustHit above, so this fires only for a hit arriving during
        // Hit, or for a freeze pending on entry. Either one restarts the timer, the animation and
        // the sound.
        if (wasJustHit || (stateJustChanged && freeze)) {

            lastStateChangeMoment = Time.time;
            Anim.Play("TerrorHit", -1, 0.0f);
            wasJustHit = false;

            audioManager.PlayClip(hit, transform.position);
            return;
        }

        // Example: with hitTime 0.5 and the last restart at 3.0 s, the mob leaves Hit once
        // Time.time passes 3.5. A pending freeze wins over returning to the interrupted state.
        float t = Time.time - lastStateChangeMoment;
        if (t > hitTime) {
            if (freeze) {
                currentState = State.Frozen;
            }
            else if (wasTerrorizingWhenHit) {
                currentState = State.Terrorizing;
            }
            else {
                currentState = State.Waiting;
            }
        }
    }
}
