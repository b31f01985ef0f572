/*
 * While the object is enabled, fades the SpriteRenderer color back and forth between startColor
 * and endColor, each leg lasting fadeDuration. Disabling stops the fade and restores the color
 * captured in OnEnable.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PulseColor : MonoBehaviour
{
    public Color startColor;
    public Color endColor;
    public float fadeDuration;

    Color originalColor;

    void OnEnable ()
    {
        originalColor = GetComponent<SpriteRenderer>().color;
        StartCoroutine(Transition(true));
    }

    private void OnDisable()
    {
        StopAllCoroutines();
        GetComponent<SpriteRenderer>().color = originalColor;
    }

    IEnumerator Transition(bool goingUp)
    {
        float startTime = Time.time;
        float endTime = startTime + fadeDuration;
        while (endTime >= Time.time)
        {
            // The loop condition keeps this fraction between 0 and 1, and on the way down it is
            // inverted so the color runs from endColor back to startColor.
            float change = (Time.time - startTime) / fadeDuration;
            if (!goingUp)
            {
                change = 1.0f - change;
            }

            Color diffCol = endColor - startColor;

            Color newCol = startColor + (diffCol * change);

            GetComponent<SpriteRenderer>().color = newCol;
            yield return null;
        }

        yield return Transition(!goingUp);
    }
}
