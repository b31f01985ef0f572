/*
 * Slides a UI element left and right on its anchored position without end, while the swing time
 * and distance ramp from start to end values. Start seeds the two private values and runs both
 * coroutines: Increase rewrites them each frame and Shake re-reads them each frame, so a change
 * takes effect mid-swing.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class ScreenShaker : MonoBehaviour
{
    public float ShakeDurationStart;
    public float ShakeDurationEnd; // how long the big shake goes on for, total
    public float ShakeSizeStart;
    public float ShakeSizeEnd; // how powerful the shake is
    public float IncreaseDuration; //how long the difference between the big shake and small shake is
    /// <summary>
    /// Live swing time and distance; after Start only Increase writes them.
    /// </summary>
    private float ShakeDuration;
    private float ShakeSize;

    void Start()
    {
        ShakeDuration = ShakeDurationStart;
        ShakeSize = ShakeSizeStart;
        StartCoroutine(Increase());
        StartCoroutine(Shake());
        
    }

    IEnumerator Increase()
    {
        var startTime = Time.time;
        var endTime = startTime + IncreaseDuration;

        while (endTime >= Time.time)
        {
            // t never passes 1 inside the loop, so afterwards both values keep the last frame's
            // result, which can sit just short of the End fields.
            ShakeDuration = Mathf.Lerp(ShakeDurationStart, ShakeDurationEnd, (Time.time - startTime) / IncreaseDuration);
            ShakeSize = Mathf.Lerp(ShakeSizeStart, ShakeSizeEnd, (Time.time - startTime) / IncreaseDuration);
            yield return null;
        }

        yield return null;
    }



    IEnumerator Shake()
    {
        RectTransform rectTrans = gameObject.GetComponent<RectTransform>();
        Vector2 origPos = rectTrans.anchoredPosition;

        while (true)
        {
            {
                Vector2 position = rectTrans.anchoredPosition;
                var startTime = Time.time;
                // Each half-swing lasts ShakeDuration / 2 and starts wherever the element is now;
                // e.g. duration 0.2 and size 10 move it 10 units left over 0.1 s, then 10 right.
                var endTime = startTime + ShakeDuration / 2;


                while (endTime >= Time.time)
                {
                    var delta = Mathf.Lerp(0, ShakeSize, (Time.time - startTime) / (ShakeDuration / 2));
                    rectTrans.anchoredPosition = new Vector3(position.x - delta, position.y);
                    yield return null;
                }
            }

            {
                // Because the position is re-read here, the two halves cancel only when ShakeSize
                // held steady through both.
                Vector2 position = rectTrans.anchoredPosition;
                var startTime = Time.time;
                var endTime = startTime + ShakeDuration / 2;


                while (endTime >= Time.time)
                {
                    var delta = Mathf.Lerp(0, ShakeSize, (Time.time - startTime) / (ShakeDuration / 2));
                    rectTrans.anchoredPosition = new Vector3(position.x + delta, position.y);
                    yield return null;
                }
            }
        }
    }
}
