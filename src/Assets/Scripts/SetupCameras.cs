/*
 * Splits a 1920 by 1080 design area, fitted to the screen with bars, into three camera viewports
 * found by tag: a 1080-square main view, an 840-square minimap and an 840 by 240 menu strip below
 * the minimap. The Handedness preference puts the main view on the left or the right, and the
 * other two fill the remaining 840-wide column.
 */
using UnityEngine;

public class SetupCameras : MonoBehaviour
{
    void Awake()
    {
        DoSetupCameras();

    }
    

    /// <summary>
    /// Screen size and Handedness are read on each call, so a later call applies their current
    /// values.
    /// </summary>
    public void DoSetupCameras() {
        GameObject mainCamera = GameObject.FindGameObjectWithTag("MainCamera");
        GameObject minimap = GameObject.FindGameObjectWithTag("Minimap");
        GameObject menuCamera = GameObject.FindGameObjectWithTag("MenuCamera");
        
        float menuWidth = 1080f, menuHeight = 1080f;
        float playerOriginalXStart = 0f, playerOriginalYStart = 0f;
        float playerOriginalXEnd = 840f - playerOriginalXStart, playerOriginalYEnd = 840f - playerOriginalYStart;
        float minimapOrigXWidth = 840f - playerOriginalXStart;
        float minimapOrigYWidth = 240f;
        float originalWidth = 1080f, originalHeight = 1920f;

        float screenWidth = Screen.width, screenHeight = Screen.height;
        float actualFactor = screenWidth/screenHeight;
        float realFactor = originalHeight/originalWidth;
        // calculate how the screen is displaying our black bars
        float usableWidth, usableHeight;
        // A screen wider than 16:9 keeps full height and gets side bars; e.g. 2400x1080 gives
        // usable 1920x1080, topLeftX 0.1 and unitWidth 0.8.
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
        // Viewport fraction per design pixel: horizontal pixels span 1920 (originalHeight) and
        // vertical ones 1080 (originalWidth); in the example playerWidth = 1080 * 0.8 / 1920 =
        // 0.45 and the 840 column is 0.35, ending at 0.9.
        float unitXWidth = unitWidth / originalHeight; float unitYWidth= unitHeight / originalWidth;
        float playerOrigXStart = playerOriginalXStart*unitXWidth; float playerOrigYStart = playerOriginalYStart*unitYWidth; 
        float playerWidth=menuWidth*unitXWidth, playerHeight=menuHeight*unitYWidth;
        float playerOrigXEnd = playerOriginalXEnd*unitXWidth; float playerOrigYEnd = playerOriginalYEnd*unitYWidth; 
        float minimapOrigXWidth2 = minimapOrigXWidth*unitXWidth; float minimapOrigYWidth2 = minimapOrigYWidth*unitYWidth;

        // Any value other than "Left", including an unset one, takes the else layout.
        bool handednessLeft = PlayerPrefs.GetString("Handedness") == "Left";
        if (handednessLeft)
        {
            // Viewport y counts up from the bottom, so the minimap sits on top of the 240-pixel
            // menu strip; 240 + 840 fills the 1080 height.
            Rect minimapRect2 = new Rect(topLeftX + playerWidth + playerOrigXStart, topLeftY+ minimapOrigYWidth2+playerOrigYStart, playerOrigXEnd, playerOrigYEnd);
            minimap.GetComponent<Camera>().rect = minimapRect2;

            // rect1 has the player
            Rect rect1 = new Rect(topLeftX, topLeftY, playerWidth, playerHeight);
            mainCamera.GetComponent<Camera>().rect = rect1;
            
            // rect3 has the menus
            Rect rect3 = new Rect(topLeftX + playerWidth + playerOrigXStart, topLeftY, minimapOrigXWidth2, minimapOrigYWidth2);
            menuCamera.GetComponent<Camera>().rect = rect3;

        }
        else
        {
            // Mirror of the branch above: minimap and menu take the left 840-pixel column and the
            // main view starts 840 pixels in.
            Rect minimapRect2 = new Rect(topLeftX, topLeftY + minimapOrigYWidth2 + playerOrigYStart, playerOrigXEnd, playerOrigYEnd);
            minimap.GetComponent<Camera>().rect = minimapRect2;

            // rect1 has the player
            Rect rect1 = new Rect(topLeftX + playerOrigXEnd + playerOrigXStart, topLeftY, playerWidth, playerHeight);
            mainCamera.GetComponent<Camera>().rect = rect1;
            
            // rect3 has the menus
            Rect rect3 = new Rect(topLeftX, topLeftY, minimapOrigXWidth2, minimapOrigYWidth2);
            menuCamera.GetComponent<Camera>().rect = rect3;


        }

    }
}
