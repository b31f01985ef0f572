/*
 * Logs numbered gameplay events as one semicolon-separated line: a running index, the active scene
 * name, the event name and up to five details, left empty when omitted.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class Record : MonoBehaviour
{
    static int eventIdx;

    static Record()
    {
    }

    public static void Event(string eventName, string details1 = "", string details2 = "", string details3 = "", string details4 = "", string details5 = "")
    {
        // The counter is static, so numbering continues across scene loads.
        Debug.Log(eventIdx++ + ";" + SceneManager.GetActiveScene().name + ";" + eventName + ";" + details1 + ";" + details2 + ";" + details3 + ";" + details4 + ";" + details5);
    }
}
