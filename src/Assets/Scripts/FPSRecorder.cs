/*
 * Records the frame number and integer rate of every frame that runs below 60 frames per second.
 */
using System.Collections.Generic;
using UnityEngine;

//Note: this also records the time taken by moving the freaking actual mouse
public class FPSRecorder : MonoBehaviour
{
    public struct FrameFPS
    {
        public int FrameIdx;
        public int FPS;
    }

    private List<FrameFPS> FPS;
    private int CurrentFrameIdx;

    void Start()
    {
        FPS = new List<FrameFPS>();
        CurrentFrameIdx = 0;
    }

    void Update()
    {
        ++CurrentFrameIdx;
        int fps = (int)(1.0 / Time.deltaTime);
        if (fps < 60)
        {
            FrameFPS frame;
            frame.FPS = fps;
            frame.FrameIdx = CurrentFrameIdx;
            FPS.Add(frame);
        }
    }

    public List<FrameFPS> GetRecordedFPS()
    {
        List<FrameFPS> FPS = new List<FrameFPS>();
        foreach (var frame in this.FPS)
        {
            FPS.Add(frame);
        }
        // Returns a copy and then clears the stored list, so each call returns only the slow
        // frames recorded since the call before it.
        this.FPS.Clear();
        return FPS;
    }
}
