/*
 * Holds private camera, render-texture and transform fields plus a 200 by 200 size.
 */
using UnityEngine;

public class ScreenshotTaker : MonoBehaviour
{
    // state
    private Transform targetPlane;
    private Camera screenshotCam;
    private RenderTexture renderTex;
    private int width=200,height=200;

    void Awake() {
    }
    

    private Texture2D CaptureScreenshot()
    {
        return null;
    }
}
