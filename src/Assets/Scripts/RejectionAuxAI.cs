/*
 * Drives a Rejection helper as a five-state machine. Each Update runs the handler of the current
 * state. A handler does its entry work only on the frame after a switch, then reads the flags set
 * by OnHit, Freeze, OnRetreat and OnEmerge to choose the next state. Death read from MobHealth
 * outranks every other transition, and Dead has no way out. Retreating marks the MobExpiration
 * expired, and going back to Idle unmarks it.
 */
using UnityEngine;

public class RejectionAuxAI : MonoBehaviour
{
    enum State {Idle, Retreated, Hit, Frozen, Dead};

    public float hitTime = 0.5f;
    public AudioClip hit;
    public AudioClip death;

    State currentState;
    float lastStateChangeMoment;
    /// <summary>
    /// Update sets this to true after it sees a switch, so a state's entry work runs on the frame
    /// after the switch. Start sets it so that Idle's entry work runs on the first frame.
    /// </summary>
    bool stateJustChanged;
    bool wasJustHit;

    // Set while Rejection attacks: the helper hides and can't be targeted.
    bool retreat;

    bool freeze;
    /// <summary>
    /// Holds the Time.time of the last Freeze call, not an elapsed time. Frozen ends once more than
    /// 5 seconds have passed since that moment.
    /// </summary>
    float timeSinceFreeze;

    Animator Anim;

    AudioManager audioManager;

    void Start()
    {
        currentState = State.Idle;
        stateJustChanged = true;

        Anim = GetComponent<Animator>();

        audioManager = FindObjectOfType<AudioManager>();
    }

    void Idle()
    {
        if (stateJustChanged)
        {
            Anim.SetInteger("AnimationState", 0);
            GetComponent<MobExpiration>().SetExpired(false);
        }

        if (!GetComponent<MobHealth>().alive)
        {
            currentState = State.Dead;
            return;
        }

        // The checks run in the order dead, hit, freeze, retreat. A hit that comes in the same
        // frame as a Freeze is handled first, and the freeze waits until Hit ends.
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

        if (retreat)
        {
            currentState = State.Retreated;
            return;
        }
    }

    void Retreated()
    {
        if (stateJustChanged)
        {
            Anim.SetInteger("AnimationState", 3);
            GetComponent<MobExpiration>().SetExpired(true);
        }

        if (!GetComponent<MobHealth>().alive)
        {
            currentState = State.Dead;
            return;
        }

        // wasJustHit is not read here. A hit flagged while retreated stays pending, and Idle turns
        // it into Hit once retreat is cleared.
        if (freeze)
        {
            currentState = State.Frozen;
            return;
        }

        if (!retreat)
        {
            currentState = State.Idle;
            return;
        }
    }

    void Frozen()
    {
        if (stateJustChanged)
        {
            // Freeze animation.
            Anim.speed = 0;
        }

        if (!GetComponent<MobHealth>().alive)
        {
            freeze = false;
            Anim.speed = 1;
            currentState = State.Dead;
            return;
        }

        // freeze stays true on the way to Hit, so Hit comes back here afterwards and re-enters
        // with speed 0. The 5 seconds still count from the Freeze call.
        if (wasJustHit)
        {
            Anim.speed = 1;
            currentState = State.Hit;
            return;
        }

        // Example: a Freeze at t = 10 ends on the first frame after t = 15. Another Freeze call
        // before then restarts the 5 seconds.
        float now = Time.time;
        float duration = now - timeSinceFreeze;
        if (duration > 5)
        {
            freeze = false;
            Anim.speed = 1;
            currentState = retreat ? State.Retreated : State.Idle;
            return;
        }
    }

    void Hit()
    {
        if (stateJustChanged)
        {
            // Clears the hit that caused the switch, so the check below does not count it a second
            // time.
            wasJustHit = false;
            Anim.SetInteger("AnimationState", 1);
            audioManager.PlayClip(hit, transform.position);
        }

        if (!GetComponent<MobHealth>().alive)
        {
            currentState = State.Dead;
            return;
        }

        // A further hit during Hit restarts the hitTime window and plays the sound again without
        // leaving the state.
        if (wasJustHit)
        {
            lastStateChangeMoment = Time.time;
            wasJustHit = false;
            audioManager.PlayClip(hit, transform.position);
            return;
        }

        float now = Time.time;
        float duration = now - lastStateChangeMoment;
        if (duration > hitTime)
        {
            if (freeze)
            {
                currentState = State.Frozen;
            }
            else
            {
                currentState = retreat ? State.Retreated : State.Idle;
            }
            return;
        }
    }

    void Dead()
    {
        if (stateJustChanged)
        {
            Anim.SetInteger("AnimationState", 2);
            audioManager.PlayClip(death, transform.position);
            Record.Event("mob dead", "rejection aux", gameObject.name, "", "", "");
            GetComponent<MobExpiration>().StartExpiration();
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
            case State.Retreated:
                Retreated();
                break;
            case State.Hit:
                Hit();
                break;
            case State.Frozen:
                Frozen();
                break;
            case State.Dead:
                Dead();
                break;
        }

        stateJustChanged = !(oldState == currentState);
        if (stateJustChanged)
        {
            lastStateChangeMoment = Time.time;
        }
    }

    public bool IsDead()
    {
        return !GetComponent<MobHealth>().alive;
    }

    public void Freeze()
    {
        freeze = true;
        timeSinceFreeze = Time.time;
    }

    public void OnHit()
    {
        Globals.Splash(transform.position);
        wasJustHit = true;
    }

    public void OnEmerge()
    {
        retreat = false;
    }

    public void OnRetreat()
    {
        retreat = true;
    }
}
