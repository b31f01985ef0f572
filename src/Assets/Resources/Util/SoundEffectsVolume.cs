/*
 * Tracks whether this UI control is being dragged and, when a drag ends, tells the scene's
 * StartMenu that the sound effects volume changed.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class SoundEffectsVolume : MonoBehaviour, IEndDragHandler, IBeginDragHandler {
    private bool isBeingDragged;
    StartMenu menu;

    void Start () {
        menu = FindObjectOfType<StartMenu>();
    }

	public bool IsBeingDragged() {
        return isBeingDragged;
    }

    public void OnEndDrag(PointerEventData data) {
        Debug.Log("drag end");
        isBeingDragged = false;
        menu.SoundEffectsVolumeChanged();
    }

    public void OnBeginDrag(PointerEventData data) {
        Debug.Log("drag start");
        isBeingDragged = true;
    }
}
