/*
 * Stores which button closed the box as Yes, No or Ok, then hides the box, first unpausing
 * MainScript when unpause is set.
 */
using UnityEngine;

public class MessageBox : MonoBehaviour {
    public enum Results { Yes, No, Ok };
    public bool unpause;

    private Results Result;

    public void Yes() {
        Result = Results.Yes;
        Close();
    }

    public void No() {
        Result = Results.No;
        Close();
    }
    
    public void Ok() {
        Result = Results.Ok;
        Close();
    }

    private void Close() {
        if (unpause) {
            Object.FindObjectOfType<MainScript>().Unpause();
        }
        gameObject.SetActive(false);
    }
}
