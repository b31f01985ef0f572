/*
 * Applies the same three-viewport layout as the tag-based camera setup, then scales every viewport
 * about the screen centre by a factor taken from the TrailerImage object's x scale divided by
 * 1.81. Awake caches the cameras and the image and lays out once; Update redraws the minimap's
 * grid and lays out again whenever that factor changes, so animating the image's scale zooms the
 * whole layout.
 */
using UnityEngine;

public class SetupCamerasTrailer : MonoBehaviour
{
    /// <summary>
    /// Found once in Awake and reused by every Update.
    /// </summary>
    private GameObject mainCamera;
    private GameObject minimap;
    private GameObject menuCamera;
    private GameObject trailerImage;

    /// <summary>
    /// -100 differs from any ordinary scale ratio, so the first Update redraws the grid and redoes
    /// the layout even though Awake already set it.
    /// </summary>
    private float previousFactor = -100f;
    void Awake()
    {
        mainCamera = GameObject.FindGameObjectWithTag("MainCamera");
        minimap = GameObject.FindGameObjectWithTag("Minimap");
        menuCamera = GameObject.FindGameObjectWithTag("MenuCamera");
        trailerImage = GameObject.Find("TrailerImage");

        float actualScreenWidth = Screen.width;
        float actualScreenHeight = Screen.height;
        // A scale of 1.81 gives factor 1 and the unscaled layout; 0.905 gives 0.5.
        float customFactor = trailerImage.transform.localScale.x / 1.81f; // this has to be "manualy input" to allow a non-symmetrical factor

        // Both sides are multiplied by one factor, so the aspect ratio and every fraction computed
        // in DoSetupCameras match the real screen; the factor takes effect only through
        // CustomViewportRect.
        float customScreenWidth = actualScreenWidth * customFactor;
        float customScreenHeight = actualScreenHeight * customFactor;

        DoSetupCameras(customScreenWidth, customScreenHeight);

    }

    /// <summary>
    /// Handedness is re-read on each call, so a redo triggered in Update also picks up a changed
    /// preference.
    /// </summary>
    private void DoSetupCameras(float customScreenWidth, float customScreenHeight)
    {
        float menuWidth = 1080f, menuHeight = 1080f;
        float playerOriginalXStart = 0f, playerOriginalYStart = 0f;
        float playerOriginalXEnd = 840f - playerOriginalXStart, playerOriginalYEnd = 840f - playerOriginalYStart;
        float minimapOrigXWidth = 840f - playerOriginalXStart;
        float minimapOrigYWidth = 240f;
        float originalWidth = 1080f, originalHeight = 1920f;

        // calculate how the screen is displaying our black bars
        float actualFactor = customScreenWidth / customScreenHeight;
        float realFactor = originalHeight / originalWidth;
        float usableWidth, usableHeight;
        if (actualFactor > realFactor)
        {
            usableHeight = customScreenHeight;
            usableWidth = usableHeight * realFactor;
        }
        else
        {
            usableWidth = customScreenWidth;
            usableHeight = usableWidth / realFactor;
        }

        // calculating important values to set positions etc.
        float topLeftX = (customScreenWidth - usableWidth) / 2.0f / customScreenWidth;
        float topLeftY = (customScreenHeight - usableHeight) / 2.0f / customScreenHeight;
        float unitWidth = usableWidth / customScreenWidth; float unitHeight = usableHeight / customScreenHeight;
        float unitXWidth = unitWidth / originalHeight; float unitYWidth = unitHeight / originalWidth;
        float playerOrigXStart = playerOriginalXStart * unitXWidth; float playerOrigYStart = playerOriginalYStart * unitYWidth;
        float playerWidth = menuWidth * unitXWidth, playerHeight = menuHeight * unitYWidth;
        float playerOrigXEnd = playerOriginalXEnd * unitXWidth; float playerOrigYEnd = playerOriginalYEnd * unitYWidth;
        float minimapOrigXWidth2 = minimapOrigXWidth * unitXWidth; float minimapOrigYWidth2 = minimapOrigYWidth * unitYWidth;

        // update cameras according to our calculations
        bool handednessLeft = PlayerPrefs.GetString("Handedness") == "Left";
        if (handednessLeft)
        {
            Rect minimapRect2 = new Rect(topLeftX + playerWidth + playerOrigXStart, topLeftY + minimapOrigYWidth2 + playerOrigYStart, playerOrigXEnd, playerOrigYEnd);
            minimap.GetComponent<Camera>().rect = CustomViewportRect(minimapRect2, customScreenWidth, customScreenHeight);

            // rect1 has the player
            Rect rect1 = new Rect(topLeftX, topLeftY, playerWidth, playerHeight);
            mainCamera.GetComponent<Camera>().rect = CustomViewportRect(rect1, customScreenWidth, customScreenHeight);

            // rect3 has the menus
            Rect rect3 = new Rect(topLeftX + playerWidth + playerOrigXStart, topLeftY, minimapOrigXWidth2, minimapOrigYWidth2);
            menuCamera.GetComponent<Camera>().rect = CustomViewportRect(rect3, customScreenWidth, customScreenHeight);

        }
        else
        {
            Rect minimapRect2 = new Rect(topLeftX, topLeftY + minimapOrigYWidth2 + playerOrigYStart, playerOrigXEnd, playerOrigYEnd);
            minimap.GetComponent<Camera>().rect = CustomViewportRect(minimapRect2, customScreenWidth, customScreenHeight);

            // rect1 has the player
            Rect rect1 = new Rect(topLeftX + playerOrigXEnd + playerOrigXStart, topLeftY, playerWidth, playerHeight);
            mainCamera.GetComponent<Camera>().rect = CustomViewportRect(rect1, customScreenWidth, customScreenHeight);

            // rect3 has the menus
            Rect rect3 = new Rect(topLeftX, topLeftY, minimapOrigXWidth2, minimapOrigYWidth2);
            menuCamera.GetComponent<Camera>().rect = CustomViewportRect(rect3, customScreenWidth, customScreenHeight);


        }
    }
    /// <summary>
    /// Scales a viewport point about the centre (0.5, 0.5) by custom size over real size, which
    /// equals customFactor; e.g. at factor 0.5 the point (0.1, 0) becomes (0.3, 0.25).
    /// </summary>
    private Vector2 GetCustomPoint(Vector2 pt, float customScreenWidth, float customScreenHeight)
    {
        Vector2 displacement = pt - new Vector2(0.5f, 0.5f);
        Vector2 inCustomScreen = displacement * new Vector2(customScreenWidth / Screen.width, customScreenHeight / Screen.height);
        Vector2 inActualScreen = inCustomScreen + new Vector2(0.5f, 0.5f);
        return inActualScreen;
    }

    /// <summary>
    /// Maps the bottom-left and top-right corners through GetCustomPoint and takes width and height
    /// from their difference, so each side is multiplied by the factor; e.g. width 0.45 at factor
    /// 0.5 becomes 0.225.
    /// </summary>
    private Rect CustomViewportRect(Rect r, float customScreenWidth, float customScreenHeight)
    {
        return new Rect
        {
            x = GetCustomPoint(new Vector2(r.x, r.y), customScreenWidth, customScreenHeight).x,
            y = GetCustomPoint(new Vector2(r.x,r.y), customScreenWidth, customScreenHeight).y,
            width = GetCustomPoint(new Vector2(r.x+r.width, r.y+r.height), customScreenWidth, customScreenHeight).x - GetCustomPoint(new Vector2(r.x,r.y), customScreenWidth, customScreenHeight).x,
            height = GetCustomPoint(new Vector2(r.x + r.width, r.y + r.height), customScreenWidth, customScreenHeight).y - GetCustomPoint(new Vector2(r.x, r.y), customScreenWidth, customScreenHeight).y,
        };
    }


    private void Update()
    {
        float actualScreenWidth = Screen.width;
        float actualScreenHeight = Screen.height;

        // Computed the same way as in Awake; the exact comparison below means any change in the
        // image's x scale triggers a redo.
        float customFactor = trailerImage.transform.localScale.x / 1.81f;

        float customScreenWidth = actualScreenWidth * customFactor;
        float customScreenHeight = actualScreenHeight * customFactor;

        if (customFactor != previousFactor)
        {
            minimap.GetComponent<MinimapBehavior>().RedrawGrid();
            DoSetupCameras(customScreenWidth, customScreenHeight);
            previousFactor = customFactor;
        }
    }
}
