/*
 * Sets this object's camera viewport to the largest 16:9 area that fits centred on the screen,
 * leaving bars at the sides or at top and bottom.
 */
using UnityEngine;

public class SetupSingleCamera : MonoBehaviour
{
    void Awake()
    {

        float originalWidth = 1080f, originalHeight = 1920f;

        float screenWidth = Screen.width, screenHeight = Screen.height;
        float actualFactor = screenWidth / screenHeight;
        float realFactor = originalHeight / originalWidth;
        // calculate how the screen is displaying our black bars
        float usableWidth, usableHeight;
        if (actualFactor > realFactor)
        {
            usableHeight = Screen.height;
            usableWidth = usableHeight * realFactor;
        }
        else
        {
            usableWidth = screenWidth;
            usableHeight = usableWidth / realFactor;
        }

        float topLeftX = (screenWidth - usableWidth) / 2.0f / screenWidth;
        float topLeftY = (screenHeight - usableHeight) / 2.0f / screenHeight;
        float unitWidth = usableWidth / screenWidth; float unitHeight = usableHeight / screenHeight;

        // E.g. a 1080x1080 screen is narrower than 16:9, giving usable 1080x607.5, topLeftY
        // 0.21875 and height 0.5625.
        Rect rect1 = new Rect(topLeftX,topLeftY,unitWidth,unitHeight);
        GetComponent<Camera>().rect = rect1;
    }

}
