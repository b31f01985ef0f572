/*
 * Scales the object up and down around the scale it had at Awake. StartPulsing starts a
 * self-repeating Transition coroutine, plus a timer that calls StopPulsing when totalPulseTime is
 * positive. StopPulsing stops all coroutines and restores the scale. With autoStart set, enabling
 * and disabling the object start and stop the pulse.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Pulse : MonoBehaviour
{
    public float transitionTime;
    public float peakDelay;
    public float percentGrowth;

    public bool alternateUpDown = true;
    public bool autoStart;
    public float totalPulseTime;

    Vector3 initialScale;

    void Awake ()
    {
        initialScale = transform.localScale;
    }

    void OnEnable()
    {
        if (autoStart)
        {
            StartPulsing();
        }
    }

    private void OnDisable()
    {
        if (autoStart)
        {
            StopPulsing();
        }
    }

    public void StartPulsing ()
    {
        StartCoroutine(Transition(true));
        if (totalPulseTime > 0)
        {
            StartCoroutine(StopPulsingAfter(totalPulseTime));
        }
    }

    public void StopPulsing ()
    {
        StopAllCoroutines();
        transform.localScale = initialScale;
    }

    IEnumerator StopPulsingAfter (float duration)
    {
        yield return new WaitForSeconds(duration);
        StopPulsing();
    }

    /// <summary>
    /// Each transition lerps between 1 and 1 + percentGrowth/100 over transitionTime and holds for
    /// peakDelay. It then either reverses direction or snaps back to the base scale and grows
    /// again. Example: percentGrowth 20 scales between 1.0 and 1.2 times the initial scale.
    /// </summary>
    IEnumerator Transition(bool goingUp)
    {
        float startTime = Time.time;
        float endTime = startTime + transitionTime;
        float growth = 0;
        
        while (endTime >= Time.time)
        {
            float start = 0;
            float end = 0;
            if (goingUp)
            {
                start = 1.0f;
                end = 1 + (percentGrowth / 100);
            }
            else
            {
                start = 1 + (percentGrowth / 100);
                end = 1.0f;
            }

            // Lerp clamps its fraction, so a frame slightly past endTime still lands exactly on
            // the target.
            growth = Mathf.Lerp(start, end, (Time.time - startTime) / transitionTime);

            transform.localScale = initialScale * growth;

            yield return null;
        }

        yield return new WaitForSeconds(peakDelay);

        if (alternateUpDown)
        {
            yield return Transition(!goingUp);
        }
        else
        {
            transform.localScale = initialScale;
            yield return Transition(true);
        }
    }
}
