/*
 * Shows an on-screen frame-rate readout with two numbers. The first is the lowest rolling average
 * seen so far and the second is the current average of the last 30 frames.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FPSDisplay : MonoBehaviour
{
    float deltaTime = 0.0f;

    private int smallestAverageFPS;
    private int currentFrameIdx;
    private Queue<int> lastFPS = new Queue<int>();
    private int averageRange = 30; //how many frames are we averaging
    private int averageFPS;
    private bool first = true;

    void Start()
    {
        first = true;
        currentFrameIdx = 0;
    }

    // Update is called once per frame
    void Update()
    {
        // Per-frame rate truncated to an integer; a deltaTime of 0.02 s gives 50.
        int fps = (int)(1.0 / Time.deltaTime);
        lastFPS.Enqueue(fps);
        if (lastFPS.Count > averageRange)
        {
            lastFPS.Dequeue();
        }

        ++currentFrameIdx;

        //avoid initial bug
        if (currentFrameIdx < 100)
        {
            return;
        }

        averageFPS = 0;
        foreach (var avFPS in lastFPS)
        {
            averageFPS += avFPS;
        }
        // Integer division; values 59, 60 and 62 average to 60.
        averageFPS /= lastFPS.Count;

        if (first || averageFPS < smallestAverageFPS)
        {
            smallestAverageFPS = averageFPS;
            first = false;
        }
    }

    private void OnGUI()
    {
        int w = Screen.width, h = Screen.height;

        GUIStyle style = new GUIStyle();

        Rect rect = new Rect(0, 0, w, h * 20 / 100);
        style.alignment = TextAnchor.UpperLeft;
        // The label's height and font size are both a fifth of the screen height, 216 pixels on a
        // 1080-pixel screen.
        style.fontSize = h * 20 / 100;
        style.normal.textColor = new Color(0.0f, 0.0f, 0.5f, 1.0f);
        string text = smallestAverageFPS.ToString() + " " + averageFPS.ToString();
        GUI.Label(rect, text, style);
    }

}
