/*
 * Turns off the device's screen sleep timeout once, when this component starts.
 */
using UnityEngine;

public class NeverSleep : MonoBehaviour
{
    void Start()
    {
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
    }
}
