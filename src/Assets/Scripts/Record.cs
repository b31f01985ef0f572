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
    }
}
