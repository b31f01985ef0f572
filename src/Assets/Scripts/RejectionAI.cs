/*
 * Drives a boss as a per-frame state machine over Idle, Hit, Attacking, Frozen and End. Update
 * calls the handler for the current state, and the handlers only set currentState. Update then
 * sets stateJustChanged and stamps lastStateChangeMoment, so the new handler runs its entry
 * actions on the next frame. Outside calls feed in through flags: OnHit sets wasJustHit, Freeze
 * sets freeze and TriggerEndSequence sets endTriggered. Attacks send the auxiliaries away and
 * later bring them back, and IsProtected reports whether any auxiliary is still alive.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using PathologicalGames;

public class RejectionAI : MonoBehaviour
{
    enum State {Idle, Hit, Attacking, Frozen, End};

    public float hitTime;
    public float attackTime;
    public float timeBetweenAttacks;
    public AudioClip attack;

    /// <summary>
    /// Start sets this to Idle with stateJustChanged true, so Idle's entry action runs on the first
    /// frame.
    /// </summary>
    State currentState;
    float lastStateChangeMoment;
    bool stateJustChanged;
    bool wasJustHit;

    bool freeze;
    float timeSinceFreeze;

    Animator Anim;

    bool endTriggered;
    /// <summary>
    /// Holds the time the last attack ended, or the Start time; Idle compares the time elapsed
    /// since then against timeBetweenAttacks.
    /// </summary>
    float timeSinceLastAttack;
    float attackStartMoment;

    CameraShaker cameraShaker;

    public bool waveAttackEnabled = true;

    List<RejectionAuxAI> auxiliaries = new List<RejectionAuxAI>();

    AudioManager audioManager;

    private void Awake()
    {
    }

    void Start()
    {
        currentState = State.Idle;
        stateJustChanged = true;
        
        Anim = transform.GetComponent<Animator>();

        timeSinceLastAttack = Time.time;

        auxiliaries.AddRange(FindObjectsOfType<RejectionAuxAI>());

        cameraShaker = FindObjectOfType<CameraShaker>();

        // Gender "Female" swaps both the animator controller and the idle sprite; any other value
        // keeps the default controller and the sprite already on the object.
        if (PlayerPrefs.GetString("Gender") == "Female")
        {
            Anim.runtimeAnimatorController = Resources.Load<RuntimeAnimatorController>("Animations/Rejection/RejectionFem");
            transform.Find("Icon").GetComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>("Images/Mobs/Rejection/Fem_RejectionIdle01");
        }
        else
        {
            Anim.runtimeAnimatorController = Resources.Load<RuntimeAnimatorController>("Animations/Rejection/Rejection");
        }

        audioManager = FindObjectOfType<AudioManager>();
    }

    /// <summary>
    /// Checks run in priority order: end, then hit, then freeze, then the attack timer. Example: if
    /// a hit and a freeze arrive on the same frame, Hit runs first and hands over to Frozen once it
    /// finishes.
    /// </summary>
    void Idle()
    {
        if (stateJustChanged)
        {
            Anim.SetInteger("AnimationState", 0);
        }

        if (endTriggered)
        {
            currentState = State.End;
            return;
        }

        if (wasJustHit)
        {
            currentState = State.Hit;
            return;
        }

        if (freeze)
        {
            currentState = State.Frozen;
            return;
        }

        if (Time.time - timeSinceLastAttack > timeBetweenAttacks)
        {
            currentState = State.Attacking;
            return;
        }
    }

    /// <summary>
    /// Pausing the animator holds the current pose for the frozen period.
    /// </summary>
    void Frozen()
    {
        if (stateJustChanged)
        {
            // Freeze animation.
            Anim.speed = 0;
        }

        if (endTriggered)
        {
            freeze = false;
            Anim.speed = 1;
            currentState = State.End;
            return;
        }

        if (wasJustHit)
        {
            Anim.speed = 1;
            currentState = State.Hit;
            return;
        }

        float now = Time.time;
        float duration = now - timeSinceFreeze;
        // Five seconds after the last Freeze call the boss thaws, its attack timer restarts and
        // the auxiliaries are told to emerge.
        if (duration > 5)
        {
            timeSinceLastAttack = Time.time;
            freeze = false;
            Anim.speed = 1;
            currentState = State.Idle;

            foreach (RejectionAuxAI aux in auxiliaries)
            {
                aux.OnEmerge();
            }
            return;
        }
    }

    /// <summary>
    /// Entry clears the hit flag, and a further hit while already in Hit restarts both the clip and
    /// the hitTime window.
    /// </summary>
    void Hit()
    {
        if (stateJustChanged)
        {
            wasJustHit = false;
            Anim.SetInteger("AnimationState", 1);
        }

        if (endTriggered)
        {
            currentState = State.End;
            return;
        }

        // On entry while a freeze is pending, the hit clip is also replayed from its start.
        if (wasJustHit || (stateJustChanged && freeze))
        {
            lastStateChangeMoment = Time.time;
            Anim.Play("RejectionHit", -1, 0f);
            wasJustHit = false;
            return;
        }

        float now = Time.time;
        float duration = now - lastStateChangeMoment;
        // After hitTime, goes back to Frozen if a freeze is still pending, and otherwise to Idle.
        if (duration > hitTime)
        {
            if (freeze)
            {
                currentState = State.Frozen;
            }
            else
            {
                currentState = State.Idle;
            }
            return;
        }
    }

    /// <summary>
    /// On entry, switches to the attack animation, sends the auxiliaries away, records the start
    /// time and plays the attack clip. After attackTime it returns to Idle and brings the
    /// auxiliaries back.
    /// </summary>
    void Attacking()
    {
        if (stateJustChanged)
        {
            Anim.SetInteger("AnimationState", 2);

            foreach (RejectionAuxAI aux in auxiliaries)
            {
                aux.OnRetreat();
            }

            attackStartMoment = Time.time;
            audioManager.PlayPositionIndependentClip(attack);
        }

        if (endTriggered)
        {
            currentState = State.End;
            return;
        }

        if (freeze)
        {
            currentState = State.Frozen;
            return;
        }

        float now = Time.time;
        float duration = now - attackStartMoment;
        if (duration > attackTime)
        {
            timeSinceLastAttack = Time.time;
            currentState = State.Idle;

            foreach (RejectionAuxAI aux in auxiliaries)
            {
                aux.OnEmerge();
            }
            return;
        }
    }

    /// <summary>
    /// Spawns a wave from the "Main" pool at a fixed world position and shakes the camera, but only
    /// while waveAttackEnabled is set.
    /// </summary>
    void GenerateRejectionWave()
    {
        if (waveAttackEnabled)
        {
            PoolManager.Pools["Main"].Spawn("RejectionWave", new Vector2(4138f, -989f), Quaternion.identity);
            cameraShaker.StartShake();
        }
    }

    /// <summary>
    /// Entry creates the end sequence prefab at a fixed position and deactivates this object, which
    /// stops further Update calls.
    /// </summary>
    void End ()
    {
        if (stateJustChanged)
        {
            Instantiate(Resources.Load("Prefabs/Mobs/EndSequencePrefab"), new Vector3(2891.0f, 510.0f, 3.0f), Quaternion.identity);
            gameObject.SetActive(false);
        }
    }

    void Update()
    {
        State oldState = currentState;

        switch (currentState)
        {
            case State.Idle:
                Idle();
                break;
            case State.Hit:
                Hit();
                break;
            case State.Attacking:
                Attacking();
                break;
            case State.Frozen:
                Frozen();
                break;
            case State.End:
                End();
                break;
        }

        // Computed after the handler ran, so the flag reflects a change made this frame and is
        // seen by the next handler call.
        stateJustChanged = !(oldState == currentState);
        if (stateJustChanged)
        {
            lastStateChangeMoment = Time.time;
        }
    }

    public void Freeze()
    {
        freeze = true;
        timeSinceFreeze = Time.time;
        // Pushing both attack timers forward by five seconds, the freeze length, keeps frozen time
        // from counting toward the attack cooldown or the attack length.
        timeSinceLastAttack += 5;
        attackStartMoment += 5;
    }

    public void OnHit()
    {
        // Hits that arrive during an attack are ignored.
        if (currentState != State.Attacking)
        {
            wasJustHit = true;
        }
    }

    public bool IsProtected ()
    {
        foreach (RejectionAuxAI aux in auxiliaries)
        {
            if (aux.GetComponent<MobHealth>().alive)
            {
                return true;
            }
        }

        return false;
    }

    public void TriggerEndSequence ()
    {
        endTriggered = true;
    }

    /// <summary>
    /// The list is emptied now and refilled two frames later by the coroutine; until then
    /// IsProtected returns false.
    /// </summary>
    public void UpdateRejectionAuxConnections ()
    {
        auxiliaries.Clear();
        StartCoroutine(UpdateRejectionAuxConnectionsImpl());
    }

    IEnumerator UpdateRejectionAuxConnectionsImpl ()
    {
        yield return null;
        yield return null;

        RejectionAuxAI[] auxies = FindObjectsOfType<RejectionAuxAI>();
        foreach (RejectionAuxAI auxAI in auxies)
        {
            // Entries whose GameObject compares equal to null are skipped.
            if (auxAI.gameObject == null)
            {
                continue;
            }
            auxiliaries.Add(auxAI);
        }
    }

}
