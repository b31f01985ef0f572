/*
 * In Awake, before the children's fade coroutines start, adds one delay to every direct child's
 * TextAppear fade-in wait.
 */
using UnityEngine;
using UnityEngine.UI;

public class TextAppearDelayer : MonoBehaviour
{
    public float GlobalApparitionDelay;

    void Awake()
    {
        foreach (Transform child in transform) {
            child.gameObject.GetComponent<TextAppear>().TimeUntilFadeIn += GlobalApparitionDelay;
        }
    }
}
