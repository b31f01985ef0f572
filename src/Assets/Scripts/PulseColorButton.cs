/*
 * Fades a UI Image color between startColor and endColor in legs of transitionTime, alternating
 * direction. StartPulsing begins the fade, with an optional timer of totalPulseTime. When it ends,
 * StopPulsing stops every coroutine and restores the color captured at Awake. With autoStart set,
 * enabling and disabling tie the pulse to the object's active state.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PulseColorButton : MonoBehaviour
{
    public Color startColor;
    public Color endColor;
    public float transitionTime;

    public bool autoStart;
    public float totalPulseTime;

    Color originalColor;

    /// <summary>
    /// Capturing the color in Awake rather than OnEnable means the restore color is the one the
    /// Image had at load, not a later pulsed color.
    /// </summary>
    void Awake ()
    {
        originalColor = GetComponent<Image>().color;
    }

    void OnEnable ()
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
        GetComponent<Image>().color = originalColor;
    }

    IEnumerator StopPulsingAfter(float duration)
    {
        yield return new WaitForSeconds(duration);
        StopPulsing();
    }

    IEnumerator Transition(bool goingUp)
    {
        float startTime = Time.time;
        float endTime = startTime + transitionTime;
        while (endTime >= Time.time)
        {
            float change = (Time.time - startTime) / transitionTime;
            if (!goingUp)
            {
                change = 1.0f - change;
            }

            Color diffCol = endColor - startColor;

            Color newCol = startColor + (diffCol * change);

            GetComponent<Image>().color = newCol;
            yield return null;
        }

        // Each leg starts the next one in the opposite direction, so the pulse runs until it is
        // stopped.
        yield return Transition(!goingUp);
    }
}
