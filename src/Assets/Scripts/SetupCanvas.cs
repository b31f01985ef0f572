/*
 * On enable, scales the canvas by the smaller of the two screen-to-1920x1080 ratios, so the whole
 * design fits.
 */
using UnityEngine;

public class SetupCanvas : MonoBehaviour
{
    void OnEnable()
    {
        Canvas c = GetComponent<Canvas>();
        float ratioWidth = Screen.width / (1920f);
        float ratioHeight = Screen.height / (1080f);
        c.scaleFactor = Mathf.Min(ratioWidth, ratioHeight);
    }

}
