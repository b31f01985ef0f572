/*
 * Fades a UI Text in, and optionally out, by changing only its alpha from a coroutine started in
 * Start. The text turns transparent at once and waits TimeUntilFadeIn. It then rises to opaque
 * over FadeInDuration and, when TimeUntilFadeOut is positive, waits that long and falls back to
 * transparent.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TextAppear : MonoBehaviour
{
    public float TimeUntilFadeIn;
    public float FadeInDuration;
    public float TimeUntilFadeOut;
    public float FadeOutDuration;

    void Start()
    {
        StartCoroutine(Execute());
    }

    // Update is called once per frame
    void Update()
    {
    }

    IEnumerator Execute()
    {
        Color col = GetComponent<Text>().color;
        GetComponent<Text>().color = new Color(col.r, col.g, col.b, 0.0f);

        yield return new WaitForSeconds(TimeUntilFadeIn);

        // fade in
        {
            float startTime = Time.time;
            float endTime = startTime + FadeInDuration;
            // The loop runs until the end time passes, and Lerp clamps its fraction to 1, so a
            // late last frame still gives full alpha. Example: FadeInDuration 2 with 1 s elapsed
            // gives alpha 0.5.
            while (endTime >= Time.time) {
                float alpha = Mathf.Lerp(0.0f, 1.0f, (Time.time - startTime) / FadeInDuration);
                GetComponent<Text>().color = new Color(col.r, col.g, col.b, alpha);
                yield return null;
            }
        }

        // don't keep appearing
        if (TimeUntilFadeOut > 0) {
            yield return new WaitForSeconds(TimeUntilFadeOut);

            // fade out
            {
                float startTime = Time.time;
                float endTime = startTime + FadeOutDuration;
                while (endTime >= Time.time) {
                    float alpha = Mathf.Lerp(1.0f, 0.0f, (Time.time - startTime) / FadeOutDuration);
                    GetComponent<Text>().color = new Color(col.r, col.g, col.b, alpha);
                    yield return null;
                }
                // Forces zero alpha after the loop, since the last frame inside it can leave a
                // small alpha.
                GetComponent<Text>().color = new Color(col.r, col.g, col.b, 0.0f);
            }
        }

        yield return null;
    }
}
